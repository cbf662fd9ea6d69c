namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>A mutable cell that can be handed around, e.g. to a debug console toggle.</summary>
  public interface Ref<A> {
    A value { get; set; }
  }

  public static class Ref {
    public static Ref<A> a<A>(A value) => new SimpleRef<A>(value);

    class SimpleRef<A> : Ref<A> {
      public A value { get; set; }
      public SimpleRef(A value) { this.value = value; }
      public override string ToString() => $"{nameof(Ref)}({value})";
    }
  }
}
