namespace com.beltelor.LORVARELLib.Data {
  /// <summary>major.minor.bugfix, shown with a separator of choice.</summary>
  public readonly struct VersionNumber {
    public readonly uint major, minor, bugfix;
    /// <summary>
    /// default(VersionNumber) has separator '\0', not the constructor's '.'.
    /// </summary>
    public readonly char separator;

    public VersionNumber(uint major, uint minor, uint bugfix, char separator = '.') {
      this.major = major;
      this.minor = minor;
      this.bugfix = bugfix;
      this.separator = separator;
    }

    public VersionNumber withSeparator(char separator) => new VersionNumber(major, minor, bugfix, separator);

    /// <summary>
    /// For example, 1, 2, 3 with separator '_' gives "1_2_3".
    /// </summary>
    public string asString => $"{major}{separator}{minor}{separator}{bugfix}";

    public override string ToString() => $"{nameof(VersionNumber)}({asString})";
  }
}
