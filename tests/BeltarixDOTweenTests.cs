/*
 * Checks the Beltarix API wrappers over Android Java objects and a DOTween sequence helper, using
 * map to build Java map objects that hold a single key.
 */
using System.Linq;
using com.beltelor.LORVARELGame.beltarix;
using com.beltelor.LORVARELGame.Utils;
using com.beltelor.LORVARELLib.Functional;
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  public class BeltarixDOTweenTests : EngineTest {
    [Fact]
    public void init() => Assert.Equal("Some(None)", BeltarixApi.init(true).value.ToString());

    /// <summary>
    /// Wraps a JMap holding only the pair k to v as a Java object, the form AdCloseResult reads its
    /// fields from.
    /// </summary>
    static AndroidJavaObject map(string k, string v) => AndroidJavaHost.wrap(new JMap { d = { [k] = v } });

    [Theory]
    [InlineData("boom", "Some(boom)")]
    [InlineData("", "None")]
    public void adCloseResult(string msg, string err) {
      // An empty error message counts as no error, so the result shows None.
      var r = new BeltarixApi.AdCloseResult(BeltarixApi.AdCloseReason.Skipped, map("Ad Network", "X"), F.some(map("Error Msg", msg)));
      Assert.Equal($"reason: Skipped, adNetwork: X, errorInBetween: {err}", r.ToString());
    }

    [Fact]
    public void adCloseResultReadFails() {
      // Reading from a wrapped empty string fails: the default reason prints as Finished, the
      // network as N/A and the error as None, and one Exception is logged.
      var r = new BeltarixApi.AdCloseResult(default, AndroidJavaHost.wrap(""), F.some(map("Error Msg", "e")));
      Assert.Equal("reason: Finished, adNetwork: N/A, errorInBetween: None Exception", $"{r} {string.Concat(logs.Select(l => l.type))}");
    }

    [Fact]
    public void sequence() {
      var ts = new[] { new Tweener(1), new Tweener(2), new Tweener(3) };
      // sequence keeps the tweens in the order given.
      Assert.Equal(ts, ts.sequence().tweens);
    }
  }
}
