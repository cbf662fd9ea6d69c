// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence and DOTween.Sequence(). Nothing
// animates here; a Sequence keeps the tweens appended to it in order.
using System.Collections.Generic;

namespace DG.Tweening {
  public abstract class Tween {
    public object id;
  }

  public class Tweener : Tween {
    /// Stand-in only: DOTween makes tweeners through its shortcuts, which are not here.
    public Tweener(object id = null) { this.id = id; }
  }

  public sealed class Sequence : Tween {
    readonly List<Tween> _tweens = new List<Tween>();

    internal Sequence() { }

    /// Stand-in only: the appended tweens, in order.
    public IReadOnlyList<Tween> tweens => _tweens;

    /// `t` plays after everything appended before it.
    public Sequence Append(Tween t) {
      _tweens.Add(t);
      return this;
    }
  }

  public static class DOTween {
    public static Sequence Sequence() => new Sequence();
  }
}
