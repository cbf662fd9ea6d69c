// Stand-in for UnityEngine's player loop, Time and coroutines (Coroutine, WaitForSeconds,
// WaitForSecondsRealtime; any other yielded value waits for the next frame).
// Nothing runs on its own: the host advances frames and time with the stand-in-only
// Engine.step and clears everything with Engine.reset.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  /// Stand-in only: the host's side of the player loop.
  public static class Engine {
    /// One frame: time advances by `seconds` (scaled by Time.timeScale for game time), then
    /// Update runs on every live active behaviour, then coroutines advance.
    public static void step(float seconds = 0f) {
      Time.advance(seconds);
      Input.nextFrame();
      foreach (var b in Objects.behaviours.ToArray())
        if (b.gameObject.activeInHierarchy) Objects.message(b, "Update");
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
    public static float realtimeSinceStartup { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }

    internal static void advance(float seconds) {
      realtimeSinceStartup += seconds;
      time += seconds * timeScale;
      frameCount++;
    }

    internal static void reset() {
      time = realtimeSinceStartup = 0f;
      timeScale = 1f;
      frameCount = 0;
    }
  }

  public sealed class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class WaitForSecondsRealtime {
    internal readonly float seconds;
    public WaitForSecondsRealtime(float time) { seconds = time; }
  }

  public sealed class Coroutine {
    internal readonly IEnumerator routine;
    internal bool done;
    // Every wait lasts at least until the next frame.
    internal int yieldFrame;
    internal float resumeAtTime, resumeAtRealtime;

    internal Coroutine(IEnumerator routine) { this.routine = routine; }

    internal bool canResume =>
      Time.frameCount > yieldFrame && Time.time >= resumeAtTime && Time.realtimeSinceStartup >= resumeAtRealtime;

    /// Runs up to the next yield (or to the end).
    internal void advance() {
      if (!routine.MoveNext()) {
        done = true;
        return;
      }
      yieldFrame = Time.frameCount;
      resumeAtTime = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
      resumeAtRealtime = routine.Current is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0f;
    }
  }

  static class Coroutines {
    static readonly List<Coroutine> running = new List<Coroutine>();

    internal static Coroutine start(IEnumerator routine) {
      var coroutine = new Coroutine(routine);
      running.Add(coroutine);
      coroutine.advance();
      if (coroutine.done) running.Remove(coroutine);
      return coroutine;
    }

    internal static void stop(Coroutine coroutine) {
      coroutine.done = true;
      running.Remove(coroutine);
    }

    /// Resumes every coroutine whose wait is over.
    internal static void advanceAll() {
      foreach (var c in running.ToArray()) {
        if (c.done || !c.canResume) continue;
        c.advance();
        if (c.done) running.Remove(c);
      }
    }

    internal static void reset() {
      foreach (var c in running) c.done = true;
      running.Clear();
    }
  }
}
