using System;

namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>Either a left value (often the error) or a right value.</summary>
  public readonly struct Either<A, B> : IEquatable<Either<A, B>> {
    readonly A left;
    readonly B right;
    /// <summary>
    /// Tells the sides apart, so Left(x) and Right(x) are never equal, even when both values are
    /// default.
    /// </summary>
    readonly bool isLeft;

    Either(A left, B right, bool isLeft) {
      this.left = left;
      this.right = right;
      this.isLeft = isLeft;
    }

    public static Either<A, B> Left(A a) => new Either<A, B>(a, default, true);
    public static Either<A, B> Right(B b) => new Either<A, B>(default, b, false);

    public Option<B> rightValue => isLeft ? Option<B>.None : F.some(right);

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isLeft ? onLeft(left) : onRight(right);

    public bool Equals(Either<A, B> other) =>
      isLeft == other.isLeft && (isLeft
        ? System.Collections.Generic.EqualityComparer<A>.Default.Equals(left, other.left)
        : System.Collections.Generic.EqualityComparer<B>.Default.Equals(right, other.right));
    public override bool Equals(object obj) => obj is Either<A, B> e && Equals(e);
    /// <summary>
    /// The right hash is bit-inverted so Left(v) and Right(v) don't share a hash. A null gives 0 on
    /// the left and ~0 = -1 on the right.
    /// </summary>
    public override int GetHashCode() => isLeft ? left?.GetHashCode() ?? 0 : ~(right?.GetHashCode() ?? 0);

    public override string ToString() => isLeft ? $"Left({left})" : $"Right({right})";
  }
}
