// Stand-in for UnityEngine's Application, RuntimePlatform, Debug and LogType: the host sets the
// platform, editor and debug-build flags; Debug writes to Console.Out and raises
// Application.logMessageReceived with a Unity-style stack trace.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace UnityEngine {
  /// <summary>
  /// Only part of Unity's RuntimePlatform is listed here, with Unity's numbers for those members.
  /// </summary>
  public enum RuntimePlatform {
    OSXEditor = 0,
    OSXPlayer = 1,
    WindowsPlayer = 2,
    WindowsEditor = 7,
    IPhonePlayer = 8,
    Android = 11,
    LinuxPlayer = 13,
    LinuxEditor = 16,
    WebGLPlayer = 17,
    WSAPlayerX86 = 18,
    WSAPlayerX64 = 19,
    WSAPlayerARM = 20,
    PS4 = 25,
    XboxOne = 27,
    tvOS = 31,
    Switch = 32
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceived;

    /// Set by the host.
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    /// <summary>
    /// Settable here so the host can pick them, while Unity's isEditor and platform are read-only.
    /// </summary>
    public static bool isEditor { get; set; }
    public static string bundleIdentifier { get; set; } = "";

    internal static void reset() {
      platform = RuntimePlatform.LinuxPlayer;
      isEditor = false;
      bundleIdentifier = "";
    }

    internal static void raiseLog(string condition, string stackTrace, LogType type) =>
      logMessageReceived?.Invoke(condition, stackTrace, type);
  }

  public static class Debug {
    /// Set by the host.
    public static bool isDebugBuild { get; set; }

    public static void Log(object message) => log(LogType.Log, message);
    public static void LogWarning(object message) => log(LogType.Warning, message);
    public static void LogError(object message) => log(LogType.Error, message);
    public static void LogAssertion(object message) => log(LogType.Assert, message);

    public static void LogException(Exception e) =>
      write($"{e.GetType().Name}: {e.Message}", unityStackTrace(new StackTrace(e, true)), LogType.Exception);

    /// The stack trace starts at the public Debug method.
    static void log(LogType type, object message) =>
      write(message == null ? "Null" : message.ToString(), unityStackTrace(new StackTrace(1, true)), type);

    static void write(string condition, string stackTrace, LogType type) {
      // Every log type goes to Console.Out, where Unity sends it to its own console and log file.
      Console.Out.WriteLine(condition);
      Application.raiseLog(condition, stackTrace, type);
    }

    /// Unity writes one frame per line: `Type:Method(ParamType, ...) (at file:line)`.
    static string unityStackTrace(StackTrace trace) {
      var sb = new StringBuilder();
      foreach (var frame in trace.GetFrames()) {
        var method = frame.GetMethod();
        if (method == null) continue;
        var type = method.DeclaringType == null ? "" : method.DeclaringType.FullName;
        var parameters = string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name));
        sb.Append($"{type}:{method.Name}({parameters})");
        var file = frame.GetFileName();
        if (file != null) sb.Append($" (at {file}:{frame.GetFileLineNumber()})");
        sb.Append('\n');
      }
      return sb.ToString();
    }
  }
}
