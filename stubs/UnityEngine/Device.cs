// Stand-in for UnityEngine's device-facing statics: Screen, SleepTimeout, ScreenOrientation,
// PlayerPrefs (kept in memory), AudioListener and Input (mouse presses made by the host with the
// stand-in-only Input.hostPressMouse).
using System.Collections.Generic;

namespace UnityEngine {
  public enum ScreenOrientation {
    Unknown = 0,
    Portrait = 1,
    PortraitUpsideDown = 2,
    LandscapeLeft = 3,
    Landscape = 3,
    LandscapeRight = 4,
    AutoRotation = 5
  }

  public static class SleepTimeout {
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
  }

  public static class Screen {
    public static int width { get; set; } = 1080;
    public static int height { get; set; } = 1920;
    public static bool autorotateToPortrait { get; set; } = true;
    public static bool autorotateToPortraitUpsideDown { get; set; } = true;
    public static bool autorotateToLandscapeLeft { get; set; } = true;
    public static bool autorotateToLandscapeRight { get; set; } = true;
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

    internal static void reset() {
      width = 1080;
      height = 1920;
      autorotateToPortrait = autorotateToPortraitUpsideDown = true;
      autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
      orientation = ScreenOrientation.Portrait;
      sleepTimeout = SleepTimeout.SystemSetting;
    }
  }

  public static class AudioListener {
    public static float volume { get; set; } = 1f;
  }

  /// In memory: a value read back has the type it was stored with, else the default is returned.
  public static class PlayerPrefs {
    static readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static void SetInt(string key, int value) => values[key] = value;
    public static void SetString(string key, string value) => values[key] = value;
    public static int GetInt(string key) => get(key, 0);
    public static string GetString(string key) => get(key, "");
    public static bool HasKey(string key) => values.ContainsKey(key);
    public static void DeleteKey(string key) => values.Remove(key);
    public static void DeleteAll() => values.Clear();
    /// The values live in memory only, so they are already where Save would write them.
    public static void Save() { }

    static T get<T>(string key, T defaultValue) =>
      values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;
  }

  /// The left mouse button (0) only; a host press goes down on the next Engine.step and up on
  /// the step after it. Presses queue up in order.
  public static class Input {
    enum Press { None, Down, Up }

    static readonly Queue<Vector2> pending = new Queue<Vector2>();
    static Press press;

    public static Vector3 mousePosition { get; private set; }
    public static bool GetMouseButtonDown(int button) => button == 0 && press == Press.Down;

    /// Stand-in only: a tap at this screen point.
    public static void hostPressMouse(Vector2 screenPosition) => pending.Enqueue(screenPosition);

    internal static void nextFrame() {
      if (press == Press.Down) press = Press.Up;
      else if (pending.Count > 0) {
        mousePosition = pending.Dequeue();
        press = Press.Down;
      }
      else press = Press.None;
    }

    internal static void reset() {
      pending.Clear();
      press = Press.None;
      mousePosition = default;
    }
  }
}
