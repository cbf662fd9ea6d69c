using System.Reflection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using OnePF;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Tests {
  /// <summary>
  /// Each test starts from a fresh engine: no prefs, objects, coroutines or Java players, time 0,
  /// an empty store, and a debug console with no handlers from an earlier test.
  /// </summary>
  public abstract class EngineTest {
    protected EngineTest() {
      Engine.reset();
      OpenIABStore.reset();
      SuperAwesome.SuperAwesomeHost.reset();
      RevMobHost.reset();
      typeof(DConsole).GetField("onShow", BindingFlags.Instance | BindingFlags.NonPublic)
        .SetValue(DConsole.instance, null);
    }
  }
}
