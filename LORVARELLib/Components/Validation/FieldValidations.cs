using System;
using AdvancedInspector;

namespace com.beltelor.LORVARELLib.Components.Validation {
  public static class FieldValidations {
    /// <summary>
    /// Inspector help for a string field: an error when it is required but blank, a warning when
    /// it is longer than maxLength (OnValidate trims it), and the length otherwise.
    /// </summary>
    public static HelpItem strHelp(Fn<string> getter, int maxLength, bool required = true) {
      var s = getter() ?? "";
      if (required && s.Trim().Length == 0) return new HelpItem(HelpType.Error, "Can't be empty!");
      if (s.Length > maxLength)
        return new HelpItem(HelpType.Warning, $"Too long: {s.Length}/{maxLength} characters, the rest is cut.");
      return new HelpItem(HelpType.None, $"{s.Length}/{maxLength} characters.");
    }
  }
}
