namespace com.beltelor.LORVARELLib.Data {
  /// <summary>A span of time, kept in milliseconds.</summary>
  public readonly struct Duration : System.IEquatable<Duration> {
    public readonly int millis;

    public Duration(int millis) { this.millis = millis; }

    public float seconds => millis / 1000f;

    public bool Equals(Duration other) => millis == other.millis;
    public override bool Equals(object obj) => obj is Duration d && Equals(d);
    public override int GetHashCode() => millis;
    public override string ToString() => $"{nameof(Duration)}({millis}ms)";
  }

  public static class DurationExts {
    public static Duration second(this int v) => new Duration(v * 1000);
  }
}
