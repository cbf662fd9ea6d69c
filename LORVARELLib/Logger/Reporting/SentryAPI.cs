using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  /// <summary>The Sentry data model: where to report, and what a report carries.</summary>
  public static class SentryAPI {
    public sealed class DSN {
      public readonly Uri reportingUrl;

      public DSN(Uri reportingUrl) { this.reportingUrl = reportingUrl; }

      /// <summary>
      /// "scheme://public[:secret]@host[:port][/path]/project" → the store endpoint
      /// scheme://host:port[/path]/api/project/store/.
      /// </summary>
      public static Either<string, DSN> fromStr(string dsn) {
        if (!Uri.TryCreate(dsn, UriKind.Absolute, out var uri) || uri.Host.Length == 0)
          return Either<string, DSN>.Left($"DSN '{dsn}' is not an absolute URL");
        if (uri.UserInfo.Length == 0)
          return Either<string, DSN>.Left($"DSN '{dsn}' has no public key");
        var path = uri.AbsolutePath.TrimEnd('/');
        var slash = path.LastIndexOf('/');
        var projectId = path.Substring(slash + 1);
        if (projectId.Length == 0)
          return Either<string, DSN>.Left($"DSN '{dsn}' has no project id");
        return Either<string, DSN>.Right(new DSN(
          new Uri($"{uri.Scheme}://{uri.Host}:{uri.Port}{path.Substring(0, slash)}/api/{projectId}/store/")
        ));
      }

      public override string ToString() => $"{nameof(DSN)}[{reportingUrl}]";
    }

    /// <summary>Sentry cuts tag values at 200 characters, so longer ones are cut here.</summary>
    public struct Tag {
      public const int MAX_LENGTH = 200;
      public readonly string s;

      public Tag(string s) {
        this.s = s?.trimTo(MAX_LENGTH);
      }

      public override string ToString() => s;
    }

    public struct UserInterface {
      public struct Id {
        public readonly string value;
        public Id(string value) { this.value = value; }
      }

      public struct IpAddress {
        public readonly string value;
        public IpAddress(string value) { this.value = value; }
      }

      public readonly Option<Id> id;
      public readonly Option<string> username, email;
      public readonly Option<IpAddress> ipAddress;
      public readonly IDictionary<string, string> extras;

      public UserInterface(
        Option<Id> id, Option<string> username, Option<IpAddress> ipAddress, Option<string> email,
        IDictionary<string, string> extras
      ) {
        this.id = id;
        this.username = username;
        this.ipAddress = ipAddress;
        this.email = email;
        this.extras = extras;
      }
    }

    /// <summary>
    /// What a reporter sends besides the error: the tags and extras fixed for the run, the ones
    /// added on each error, and the user.
    /// </summary>
    public struct SendOnErrorData {
      public readonly ExtraData addExtraData;
      public readonly Option<UserInterface> userOpt;
      public readonly IDictionary<string, Tag> staticTags;
      public readonly IDictionary<string, string> staticExtras;

      public SendOnErrorData(
        ExtraData addExtraData, Option<UserInterface> userOpt,
        IDictionary<string, Tag> staticTags, IDictionary<string, string> staticExtras
      ) {
        this.addExtraData = addExtraData;
        this.userOpt = userOpt;
        this.staticTags = staticTags;
        this.staticExtras = staticExtras;
      }
    }

    /// <summary>The tags that are fixed for the run: the app and the platform.</summary>
    public static Dictionary<string, Tag> staticTags(ErrorReporter.AppInfo appInfo) =>
      new Dictionary<string, Tag> {
        { "App:BundleIdentifier", new Tag(appInfo.bundleIdentifier) },
        { "App:ProductName", new Tag(appInfo.productName) },
        { "App:BundleVersion", new Tag(appInfo.bundleVersion.asString) },
        { "App:Platform", new Tag(Application.platform.ToString()) }
      };

    /// <summary>Tags that can change during the run, read at the moment of each error.</summary>
    public static Dictionary<string, Tag> dynamicTags() =>
      new Dictionary<string, Tag> {
        { "Screen:Orientation", new Tag(Screen.orientation.ToString()) },
        { "Screen:Resolution", new Tag($"{Screen.width}x{Screen.height}") }
      };

    /// <summary>An engine error as Sentry sees it.</summary>
    public struct ErrorData {
      public readonly ErrorReporter.ErrorData original;

      public ErrorData(ErrorReporter.ErrorData original) { this.original = original; }

      public string message => original.message;

      public LogLevel logLevel {
        get {
          switch (original.errorType) {
            case LogType.Warning: return LogLevel.WARNING;
            case LogType.Log: return LogLevel.INFO;
            default: return LogLevel.ERROR;
          }
        }
      }

      /// <summary>
      /// The first frame outside the logging itself (the engine's Debug and this library's
      /// Logger), which is where the error was raised.
      /// </summary>
      public Option<string> culprit => original.backtrace.find(e =>
        !e.method.StartsWith("UnityEngine.Debug") &&
        !e.method.StartsWith("com.beltelor.LORVARELLib.Logger.")
      ).map(e => e.method);
    }
  }
}
