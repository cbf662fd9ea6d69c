/*
 * Wraps an error message in a value type whose equality and hash depend only on the text.
 */
namespace com.beltelor.LORVARELLib.Data {
  /// <summary>An error described by its message only.</summary>
  public readonly struct ErrorMsg : System.IEquatable<ErrorMsg> {
    public readonly string s;

    public ErrorMsg(string s) { this.s = s; }

    public bool Equals(ErrorMsg other) => s == other.s;
    public override bool Equals(object obj) => obj is ErrorMsg e && Equals(e);
    /// <summary>
    /// A null message hashes to 0, and two null messages are equal.
    /// </summary>
    public override int GetHashCode() => s?.GetHashCode() ?? 0;
    public override string ToString() => $"{nameof(ErrorMsg)}({s})";
  }
}
