/*
 * Holds a time span as whole milliseconds, which converts to float seconds; an int extension
 * builds one from seconds.
 */
namespace com.beltelor.LORVARELLib.Data {
  /// <summary>A span of time, kept in milliseconds.</summary>
  public readonly struct Duration {
    public readonly int millis;

    public Duration(int millis) { this.millis = millis; }

    /// <summary>
    /// Float division keeps fractions: 1500 millis gives 1.5.
    /// </summary>
    public float seconds => millis / 1000f;
  }

  public static class DurationExts {
    /// <summary>
    /// For example, 3.second() gives 3000 millis.
    /// </summary>
    public static Duration second(this int v) => new Duration(v * 1000);
  }
}
