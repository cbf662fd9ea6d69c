using System;
using System.Collections;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>
  /// Runs coroutines on the engine without a MonoBehaviour of the caller's: a hidden helper
  /// object, made on first use and kept across scene loads, hosts them.
  /// </summary>
  public static class ASync {
    static ASyncHelperBehaviour _behaviour;

    static ASyncHelperBehaviour behaviour {
      get {
        // Unity's == also answers null for a destroyed object, so a lost helper is made again.
        if (_behaviour == null) {
          var go = new GameObject("LORVARELLib ASync Helper");
          UnityEngine.Object.DontDestroyOnLoad(go);
          _behaviour = go.AddComponent<ASyncHelperBehaviour>();
        }
        return _behaviour;
      }
    }

    /// <summary>Starts it now: it runs up to its first yield before this returns.</summary>
    public static Coroutine StartCoroutine(IEnumerator coroutine) => new Coroutine(behaviour, coroutine);

    /// <summary>Runs action once `seconds` of scaled game time have passed.</summary>
    public static Coroutine WithDelay(float seconds, Action action) =>
      StartCoroutine(withDelayEnum(seconds, action));

    static IEnumerator withDelayEnum(float seconds, Action action) {
      yield return new WaitForSeconds(seconds);
      action();
    }
  }

  class ASyncHelperBehaviour : MonoBehaviour { }

  /// <summary>A running coroutine of the engine that can be stopped.</summary>
  public sealed class Coroutine {
    readonly MonoBehaviour host;
    readonly UnityEngine.Coroutine unityCoroutine;
    /// <summary>True once it has run to its end or been stopped.</summary>
    public bool finished { get; private set; }

    internal Coroutine(MonoBehaviour host, IEnumerator coroutine) {
      this.host = host;
      unityCoroutine = host.StartCoroutine(track(coroutine));
    }

    IEnumerator track(IEnumerator coroutine) {
      while (coroutine.MoveNext()) yield return coroutine.Current;
      finished = true;
    }

    public void stop() {
      finished = true;
      if (host != null && unityCoroutine != null) host.StopCoroutine(unityCoroutine);
    }
  }
}
