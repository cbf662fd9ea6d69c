// Stand-in for DOTween (DG.Tweening): Tweener, Sequence and DOTween.Sequence(). Nothing
// animates here; a Sequence keeps the tweeners appended to it in order.
using System.Collections.Generic;

namespace DG.Tweening {
  public class Tweener {
    public object id;

    /// Stand-in only: DOTween makes tweeners through its shortcuts, which are not here.
    public Tweener(object id) { this.id = id; }
  }

  public sealed class Sequence {
    readonly List<Tweener> _tweens = new List<Tweener>();

    internal Sequence() { }

    /// Stand-in only: the appended tweeners, in order.
    public IReadOnlyList<Tweener> tweens => _tweens;

    /// `t` plays after everything appended before it.
    public Sequence Append(Tweener t) {
      _tweens.Add(t);
      return this;
    }
  }

  public static class DOTween {
    public static Sequence Sequence() => new Sequence();
  }
}
