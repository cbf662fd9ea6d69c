// Stand-in for UnityEngine's player loop, Time and coroutines (Coroutine, YieldInstruction,
// WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction).
// Nothing runs on its own: the host advances frames and time with the stand-in-only
// Engine.step and clears everything with Engine.reset.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  /// Stand-in only: the host's side of the player loop.
  public static class Engine {
    /// One frame: time advances by `seconds` (scaled by Time.timeScale for game time), then
    /// Update runs on every live active behaviour (Start first, once), then coroutines advance.
    public static void step(float seconds = 0f) {
      Time.advance(seconds);
      Input.nextFrame();
      foreach (var behaviour in Objects.behaviours.ToArray()) behaviour.runUpdate();
      Coroutines.advanceAll();
    }

    public static void step(float seconds, int frames) {
      for (var i = 0; i < frames; i++) step(seconds);
    }

    /// Back to a fresh process: no objects, coroutines, prefs, Java players or input; time 0;
    /// host settings back to their defaults.
    public static void reset() {
      Coroutines.reset();
      Objects.reset();
      Resources.reset();
      PlayerPrefs.DeleteAll();
      AndroidJavaHost.reset();
      Input.reset();
      Time.reset();
      Application.reset();
      Debug.isDebugBuild = false;
      Screen.reset();
      AudioListener.volume = 1f;
    }
  }

  public static class Time {
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float realtimeSinceStartup => unscaledTime;
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }

    internal static void advance(float seconds) {
      unscaledDeltaTime = seconds;
      deltaTime = seconds * timeScale;
      unscaledTime += seconds;
      time += deltaTime;
      frameCount++;
    }

    internal static void reset() {
      time = unscaledTime = deltaTime = unscaledDeltaTime = 0f;
      timeScale = 1f;
      frameCount = 0;
    }
  }

  public class YieldInstruction { }

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction { }

  /// Unity runs these as nested enumerators: the coroutine waits while keepWaiting holds.
  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
  }

  public class WaitForSecondsRealtime : CustomYieldInstruction {
    readonly float waitUntil;
    public WaitForSecondsRealtime(float time) { waitUntil = Time.realtimeSinceStartup + time; }
    public override bool keepWaiting => Time.realtimeSinceStartup < waitUntil;
  }

  public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator routine;
    internal bool done;
    // What the coroutine waits for before it resumes; any wait except for another coroutine
    // lasts at least until the next frame.
    internal int yieldFrame;
    internal float resumeAtTime = float.NegativeInfinity;
    internal float resumeAtRealtime = float.NegativeInfinity;
    internal Coroutine waitingFor;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner;
      this.routine = routine;
    }

    internal bool canResume =>
      waitingFor != null
        ? waitingFor.done
        : Time.frameCount > yieldFrame && Time.time >= resumeAtTime
          && Time.realtimeSinceStartup >= resumeAtRealtime;

    /// Runs up to the next yield that has to wait (or to the end).
    internal void advance() {
      while (true) {
        waitingFor = null;
        resumeAtTime = resumeAtRealtime = float.NegativeInfinity;
        if (!routine.MoveNext()) {
          done = true;
          return;
        }
        yieldFrame = Time.frameCount;
        switch (routine.Current) {
          case WaitForSeconds w:
            resumeAtTime = Time.time + w.seconds;
            return;
          case Coroutine c:
            if (c.done) continue;
            waitingFor = c;
            return;
          case IEnumerator nested:
            var child = Coroutines.start(owner, nested);
            if (child.done) continue;
            waitingFor = child;
            return;
          default:
            // null, WaitForEndOfFrame and anything else: the next frame.
            return;
        }
      }
    }
  }

  static class Coroutines {
    static readonly List<Coroutine> running = new List<Coroutine>();

    internal static Coroutine start(MonoBehaviour owner, IEnumerator routine) {
      var coroutine = new Coroutine(owner, routine);
      running.Add(coroutine);
      coroutine.advance();
      if (coroutine.done) running.Remove(coroutine);
      return coroutine;
    }

    internal static void stop(Coroutine coroutine) {
      coroutine.done = true;
      running.Remove(coroutine);
    }

    internal static void stopAll(MonoBehaviour owner) {
      foreach (var c in running.ToArray())
        if (c.owner == (object) owner) stop(c);
    }

    /// Resumes every coroutine whose wait is over; passes repeat so that a coroutine waiting
    /// for one that finished in this frame resumes in this frame too.
    internal static void advanceAll() {
      bool progressed;
      do {
        progressed = false;
        foreach (var c in running.ToArray()) {
          if (c.done) continue;
          // A coroutine stops with its behaviour's object being destroyed or deactivated.
          if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy) {
            stop(c);
            continue;
          }
          if (!c.canResume) continue;
          c.advance();
          progressed = true;
          if (c.done) running.Remove(c);
        }
      } while (progressed);
    }

    internal static void reset() {
      foreach (var c in running) c.done = true;
      running.Clear();
    }
  }
}
