// Stand-in for the AdvancedInspector editor extension: its attributes (AdvancedInspector, Help,
// Inspect, RangeValue) only mark code for the Unity editor, which is not here; HelpItem and
// HelpType are the help boxes that the Help attribute's method returns.
using System;

namespace AdvancedInspector {
  public enum HelpType { None, Info, Warning, Error }

  public class HelpItem {
    public HelpType Type { get; set; }
    public string Message { get; set; }

    public HelpItem(HelpType type, string message) {
      Type = type;
      Message = message;
    }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
  public class AdvancedInspectorAttribute : Attribute { }

  /// The member named `methodName` gives the field's help box.
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
  public class HelpAttribute : Attribute {
    public readonly string methodName;
    public HelpAttribute(string methodName) { this.methodName = methodName; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
  public class InspectAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class RangeValueAttribute : Attribute {
    public readonly float min, max;

    public RangeValueAttribute(float min, float max) {
      this.min = min;
      this.max = max;
    }
  }
}
