/*
 * Builds a DOTween sequence that plays the given tweeners one after another in enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

namespace com.beltelor.LORVARELGame.Utils {
    public static class DOTweenUtils {
        public static Sequence sequence(this IEnumerable<Tweener> tweeners) =>
            tweeners.Aggregate(DOTween.Sequence(), (s, t) => s.Append(t));
    }
}
