using System;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>major.minor.bugfix, shown with a separator of choice.</summary>
  public readonly struct VersionNumber : IEquatable<VersionNumber> {
    public readonly uint major, minor, bugfix;
    public readonly char separator;

    public VersionNumber(uint major, uint minor, uint bugfix, char separator = '.') {
      this.major = major;
      this.minor = minor;
      this.bugfix = bugfix;
      this.separator = separator;
    }

    public VersionNumber withSeparator(char separator) => new VersionNumber(major, minor, bugfix, separator);

    public string asString => $"{major}{separator}{minor}{separator}{bugfix}";

    // The separator only changes how it is shown.
    public bool Equals(VersionNumber o) => major == o.major && minor == o.minor && bugfix == o.bugfix;
    public override bool Equals(object obj) => obj is VersionNumber v && Equals(v);
    public override int GetHashCode() => HashCode.Combine(major, minor, bugfix);
    public override string ToString() => $"{nameof(VersionNumber)}({asString})";
  }
}
