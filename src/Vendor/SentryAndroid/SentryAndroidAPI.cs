/*
 * Connects error reporting to a Java Sentry bridge class on Android. The bridge is exposed as an
 * option that holds a value only when the app runs on Android. createOnError pushes the static
 * tags, extras and user to the Java side once, then returns a callback that gathers dynamic tags
 * and extras for each error and calls the Java report method. Stack traces are passed as three
 * parallel arrays, and the log level is turned into the Java event level enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;
using UnityEngine;
using EnumBuilder = com.beltelor.LORVARELLib.Android.Bindings.java.lang.EnumBuilder;


namespace com.beltelor.LORVARELGame.Vendor.SentryAndroid {
  public static class SentryAndroidAPI {
    /// <summary>
    /// Reading Bridge.instance here creates the bridge during this class's static initialization on
    /// Android. Other platforms never touch the Java classes.
    /// </summary>
    public static readonly Option<IBridge> instance =
      Application.platform == RuntimePlatform.Android
      ? Bridge.instance.some<IBridge>()
      : Option<IBridge>.None;

    public interface IBridge {
      ErrorReporter.OnError createOnError(SendOnErrorData sendData);
      string dsn { get; }
    }

    class Bridge : IBridge {
      /// <summary>
      /// Lazy, so the Java class is loaded only when the bridge is first requested.
      /// </summary>
      private static readonly LazyVal<IBridge> _instance = F.lazy<IBridge>(() => new Bridge());
      public static IBridge instance => _instance.get;

      private readonly AndroidJavaClass klass;
      public string dsn { get; }

      private Bridge() {
        klass = new AndroidJavaClass("com.beltelor.sentry_android.SentryAndroidBridge");
        // Read once at construction; later reads of dsn return this cached value.
        dsn = klass.CallStatic<string>("getDSN");
      }

      private void setStaticTags(IDictionary<string, Tag> tags) =>
        klass.CallStatic("setStaticTags", GCFreeHashMap.a(tags, _ => _.s).map.java);

      private void setStaticExtras(IDictionary<string, string> extras) =>
        klass.CallStatic("setStaticExtras", GCFreeHashMap.a(extras).map.java);

      private void setUser(UserInterface user) =>
        klass.CallStatic(
          "setUser", user.id.map(_ => _.value).getOrNull(), user.username.getOrNull(),
          user.ipAddress.map(_ => _.value).getOrNull(), user.email.getOrNull(),
          user.extras.isEmpty() ? null : GCFreeHashMap.a(user.extras).map.java
        );

      private void report(
        ICollection<BacktraceElem> stackTrace, string msg, IDictionary<string, Tag> tags,
        IDictionary<string, string> extras, LogLevel level, string culprit
      ) {
        klass.CallStatic(
          "report", createLorvarelSentryStackTrace(stackTrace), msg,
          EventLevel.fromLogLevel(level).java, culprit, GCFreeHashMap.a(tags, _ => _.s).map.java,
          GCFreeHashMap.a(extras).map.java
        );
      }

      private AndroidJavaObject createLorvarelSentryStackTrace(ICollection<BacktraceElem> backTrace) {
        // The three arrays are index-aligned: element i of each describes backtrace frame i.
        var methods = backTrace.ToArray(e => e.method);
        // A frame without file info gets a null file and line -1, so a frame with only a method
        // name becomes (method, null, -1).
        var files = backTrace.ToArray(e => e.fileInfo.fold(default(string), fi => fi.file));
        var lines = backTrace.ToArray(e => e.fileInfo.fold(-1, fi => fi.lineNo));
        return klass.csjo("getSentryStackTraceElems", methods, files, lines);
      }

      public ErrorReporter.OnError createOnError(SendOnErrorData sendData) {
        // These run once per createOnError call, before any error is reported, so every later
        // report carries the same static context.
        setStaticTags(sendData.staticTags);
        setStaticExtras(sendData.staticExtras);
        // Runs only when a user is present.
        foreach (var user in sendData.userOpt) setUser(user);

        return errorData => {
          var data = new SentryAPI.ErrorData(errorData);
          // Tags and extras are rebuilt for each error, so the values added by addExtraData
          // reflect the moment of that error.
          var tags = SentryAPI.dynamicTags();
          sendData.addExtraData.addTagsToDictionary(tags);
          var extras = new Dictionary<string, string>();
          sendData.addExtraData.addExtrasToDictionary(extras);

          // Sends the original backtrace; a missing culprit is sent as "unknown".
          report(
            data.original.backtrace, data.message, tags, extras,
            data.logLevel, data.culprit.getOrElse("unknown")
          );
        };
      }
    }

    /** https://github.com/getsentry/sentry-java/blob/master/sentry/src/main/java/io/sentry/event/Event.java#L476 **/
    public sealed class EventLevel : com.beltelor.LORVARELLib.Android.Bindings.java.lang.Enum {
      /// <summary>
      /// The builder looks up the constants of the Java enum io.sentry.event.Event$Level by name.
      /// </summary>
      private static readonly EnumBuilder<EventLevel> builder = EnumBuilder.a(
        "io.sentry.event.Event$Level", jo => new EventLevel(jo)
      );

      private EventLevel(AndroidJavaObject java) : base(java) { }

      public static readonly EventLevel
        FATAL = builder.a("FATAL"),
        ERROR = builder.a("ERROR"),
        WARNING = builder.a("WARNING"),
        INFO = builder.a("INFO"),
        DEBUG = builder.a("DEBUG");

      public static EventLevel fromLogLevel(LogLevel level) {
        switch (level) {
          case LogLevel.FATAL: return FATAL;
          case LogLevel.ERROR: return ERROR;
          case LogLevel.WARNING: return WARNING;
          case LogLevel.INFO: return INFO;
          case LogLevel.DEBUG: return DEBUG;
          // A LogLevel without a matching constant throws instead of falling back to a default.
          default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }
      }
    }
  }
}
