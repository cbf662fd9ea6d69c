using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public static class ErrorReporter {
    public struct AppInfo {
      public readonly string bundleIdentifier, productName;
      public readonly VersionNumber bundleVersion;

      public AppInfo(string bundleIdentifier, VersionNumber bundleVersion, string productName) {
        this.bundleIdentifier = bundleIdentifier;
        this.bundleVersion = bundleVersion;
        this.productName = productName;
      }

      public override string ToString() =>
        $"{nameof(AppInfo)}[{bundleIdentifier}, {bundleVersion.asString}, {productName}]";
    }

    public struct ErrorData {
      public readonly LogType errorType;
      public readonly string message;
      public readonly ImmutableList<BacktraceElem> backtrace;

      public ErrorData(LogType errorType, string message, ImmutableList<BacktraceElem> backtrace) {
        this.errorType = errorType;
        this.message = message;
        this.backtrace = backtrace;
      }
    }

    public delegate void OnError(ErrorData data);

    /// <summary>The log types that are errors: Error, Assert and Exception.</summary>
    public static bool isError(LogType type) =>
      type == LogType.Error || type == LogType.Assert || type == LogType.Exception;

    /// <summary>
    /// Hands every error the engine logs (Error, Assert, Exception) to onError. With
    /// onlySendUniqueErrors, an error whose type, message and backtrace were already handed over
    /// in this run is skipped, so a message repeated each frame is reported once.
    /// </summary>
    public static void registerToUnity(OnError onError, bool onlySendUniqueErrors) {
      var seen = new HashSet<string>();
      Application.logMessageReceived += (message, backtrace, type) => {
        if (!isError(type)) return;
        if (onlySendUniqueErrors && !seen.Add($"{type}\n{message}\n{backtrace}")) return;
        onError(new ErrorData(type, message, BacktraceElem.parseUnityBacktrace(backtrace)));
      };
    }
  }

  /// <summary>Tags and extras that the game adds to each error report.</summary>
  public sealed class ExtraData {
    public delegate void AddTag(string key, string value);
    public delegate void AddExtra(string key, string value);

    public readonly Act<AddTag> addTags;
    public readonly Act<AddExtra> addExtras;

    public ExtraData(Act<AddTag> addTags, Act<AddExtra> addExtras) {
      this.addTags = addTags;
      this.addExtras = addExtras;
    }

    // Called on every report, so tags and extras reflect the game's state at that moment.
    public void addTagsToDictionary(IDictionary<string, Reporting.SentryAPI.Tag> dict) =>
      addTags?.Invoke((k, v) => dict[k] = new Reporting.SentryAPI.Tag(v));

    public void addExtrasToDictionary(IDictionary<string, string> dict) =>
      addExtras?.Invoke((k, v) => dict[k] = v);
  }
}
