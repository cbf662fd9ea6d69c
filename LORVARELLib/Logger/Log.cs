using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  /// <summary>
  /// The static front of the default logger, so that game code can write
  /// `if (Log.isDebug) Log.rdebug(...)` without holding a logger.
  /// </summary>
  public static class Log {
    /// <summary>Ordered by verbosity: a logger at level L writes messages at L and below.</summary>
    public enum Level : byte { NONE, ERROR, WARN, INFO, DEBUG, VERBOSE }

    /// <summary>
    /// Until a level is set, it is DEBUG in debug builds and INFO in release builds
    /// (Debug.isDebugBuild).
    /// </summary>
    public static readonly ILog defaultLogger = new UnityLog();

    public static bool willLog(Level level) => defaultLogger.willLog(level);
    public static void log(Level level, object msg) => defaultLogger.log(level, msg);

    public static bool isVerbose => willLog(Level.VERBOSE);
    public static bool isDebug => willLog(Level.DEBUG);
    public static bool isInfo => willLog(Level.INFO);
    public static bool isWarn => willLog(Level.WARN);
    public static bool isError => willLog(Level.ERROR);

    public static void verbose(object msg) => log(Level.VERBOSE, msg);
    /// <summary>Debug message that is written in release builds too, when the level allows.</summary>
    public static void rdebug(object msg) => log(Level.DEBUG, msg);
    public static void info(object msg) => log(Level.INFO, msg);
    public static void warn(object msg) => log(Level.WARN, msg);
    public static void error(object msg) => log(Level.ERROR, msg);
    public static void error(Exception ex) => defaultLogger.error(ex);
    public static void error(object msg, Exception ex) => defaultLogger.error(msg, ex);
  }

  public interface ILog {
    Log.Level level { get; set; }
    bool willLog(Log.Level level);
    void log(Log.Level level, object msg);
    void error(Exception ex);
    void error(object msg, Exception ex);
    /// <summary>A logger that prefixes its messages with scope and follows this one's level.</summary>
    ILog withScope(string scope);
  }

  public static class ILogExts {
    public static bool isDebug(this ILog log) => log.willLog(Log.Level.DEBUG);
    public static bool isInfo(this ILog log) => log.willLog(Log.Level.INFO);
    public static bool isWarn(this ILog log) => log.willLog(Log.Level.WARN);

    public static void debug(this ILog log, object msg) => log.log(Log.Level.DEBUG, msg);
    public static void info(this ILog log, object msg) => log.log(Log.Level.INFO, msg);
    public static void warn(this ILog log, object msg) => log.log(Log.Level.WARN, msg);
    public static void error(this ILog log, object msg) => log.log(Log.Level.ERROR, msg);
  }

  /// <summary>
  /// Writes through the engine's Debug, so that Application.logMessageReceived (error reporting,
  /// ErrorsInYourFace) sees every message.
  /// </summary>
  sealed class UnityLog : ILog {
    readonly UnityLog parent;
    readonly string scope;
    Log.Level? _level;

    public UnityLog(UnityLog parent = null, string scope = null) {
      this.parent = parent;
      this.scope = scope;
    }

    // A scoped logger without a level of its own follows its parent, so setting the default
    // logger's level later also applies to the scoped ones made earlier.
    public Log.Level level {
      get => _level ?? parent?.level ?? (Debug.isDebugBuild ? Log.Level.DEBUG : Log.Level.INFO);
      set => _level = value;
    }

    public bool willLog(Log.Level l) => l <= level;

    string line(object msg) => scope == null ? $"{msg}" : $"{scope} {msg}";

    public void log(Log.Level l, object msg) {
      if (!willLog(l)) return;
      switch (l) {
        case Log.Level.ERROR: Debug.LogError(line(msg)); break;
        case Log.Level.WARN: Debug.LogWarning(line(msg)); break;
        default: Debug.Log(line(msg)); break;
      }
    }

    public void error(Exception ex) {
      if (willLog(Log.Level.ERROR)) Debug.LogException(ex);
    }

    // One error holding both: reporters get the exception's text and its own stack in the
    // message, and the backtrace of the place that logged it.
    public void error(object msg, Exception ex) {
      if (willLog(Log.Level.ERROR)) Debug.LogError($"{line(msg)}\n{ex}");
    }

    public ILog withScope(string s) => new UnityLog(this, scope == null ? s : $"{scope} {s}");
  }

  /// <summary>Severity of a reported error, as error reporters (Sentry) name them.</summary>
  public enum LogLevel : byte { DEBUG, INFO, WARNING, ERROR, FATAL }
}
