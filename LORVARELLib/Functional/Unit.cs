namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>The type with one value, for events and results that carry no data.</summary>
  public readonly struct Unit : System.IEquatable<Unit> {
    public static readonly Unit instance = new Unit();

    public bool Equals(Unit other) => true;
    public override bool Equals(object obj) => obj is Unit;
    public override int GetHashCode() => 0;
    public override string ToString() => "()";
  }
}
