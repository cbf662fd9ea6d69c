// Tuples with the library's element names (_1, _2, ...). Records give them value equality.
namespace System {
  public sealed record Tpl<P1, P2>(P1 _1, P2 _2) {
    public override string ToString() => $"({_1},{_2})";
  }

  public sealed record Tpl<P1, P2, P3>(P1 _1, P2 _2, P3 _3) {
    public override string ToString() => $"({_1},{_2},{_3})";
  }

  public sealed record Tpl<P1, P2, P3, P4, P5, P6, P7, P8>(
    P1 _1, P2 _2, P3 _3, P4 _4, P5 _5, P6 _6, P7 _7, P8 _8
  ) {
    public override string ToString() => $"({_1},{_2},{_3},{_4},{_5},{_6},{_7},{_8})";
  }
}
