/*
 * Tests cover the Sentry reporting pieces: sendPing posting to a local HTTP listener, the platform
 * check behind SentryAndroidAPI.instance, the bridge's onError turning log events into bridge
 * calls, init picking the error reporting entry that matches the bridge's DSN, and the level
 * mapping. State fixed once per process is tested in a Fresh process, reached through T, S and
 * call by reflection. The Java bridge and java.util.HashMap are replaced by SB and JMap through
 * AndroidJavaHost registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using com.beltelor.LORVARELGame.Vendor.SentryAndroid;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Xunit;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;
using J = UnityEngine.AndroidJavaObject;
using static com.beltelor.LORVARELGame.Vendor.SentryAndroid.SentryAndroidAPI.EventLevel;

namespace com.beltelor.LORVARELGame.Tests {
  // Plays java.util.HashMap.
  class JMap {
    /// <summary>
    /// put overwrites an existing key, and get gives null for a missing one.
    /// </summary>
    public readonly Dictionary<object, object> d = new();
    void put(object k, object v) => d[k] = v;
    object get(string k) => d.GetValueOrDefault(k);
    public override string ToString() => string.Join(",", d.Select(kv => $"{kv.Key}={kv.Value}"));
  }

  public class SentryTests : EngineTest {
    [Fact]
    public void sendPing() {
      using var http = localHttp(out var port);
      // The context wait starts before sendPing so the request is caught.
      var ctx = http.GetContextAsync();
      Application.platform = RuntimePlatform.Android;
      var dsn = DSN.fromStr($"http://k@127.0.0.1:{port}/sub/9").rightValue.get;
      var www = Vendor.SentryAppAggregator.sendPing(dsn, "g", new VersionNumber(1, 2, 3, '_'), Log.defaultLogger);
      Assert.True(ctx.Wait(5000));
      var req = ctx.Result.Request;
      // The ping goes to /ping, although the DSN's path is /sub/9.
      Assert.Equal("/ping", req.Url.AbsolutePath);
      // The version renders as 1.2.3, joined with dots.
      Assert.Equal("app=g&platform=Android&version=1.2.3", new StreamReader(req.InputStream).ReadToEnd());
      // Closing the response lets the request finish; both waits are capped at 5 s.
      ctx.Result.Response.Close();
      Assert.True(www.completion.Wait(5000));
      Assert.Null(www.error);
    }

    // instance is fixed once per process: each case runs in a Fresh one.
    [Theory]
    [InlineData(RuntimePlatform.Android, true)]
    [InlineData(RuntimePlatform.LinuxPlayer, false)]
    public void instanceOnlyOnAndroid(RuntimePlatform p, bool some) =>
      Assert.Equal(some, new Fresh(p).S(typeof(SentryAndroidAPI), "instance").isSome);

    // Java objects are dynamic so that it also plays the bridge of a Fresh process.
    class SB {
      public List<string> calls = new();
      public List<object> levels = new();
      public string dsn = "";
      string getDSN() => dsn;
      void setStaticTags(dynamic m) => calls.Add($"T {m.player}");
      void setStaticExtras(dynamic m) => calls.Add($"E {m.player}");
      /// <summary>
      /// The last field records whether the final argument was null.
      /// </summary>
      void setUser(string i, string n, string ip, string e, dynamic x) => calls.Add($"U {i}/{n}/{ip}/{e}/{x == null}");
      /// <summary>
      /// Joins methods, files and lines with commas and the three lists with '|', writing a missing
      /// file as "null".
      /// </summary>
      object getSentryStackTraceElems(string[] m, string[] f, int[] l) =>
        $"{string.Join(",", m)}|{string.Join(",", f.Select(s => s ?? "null"))}|{string.Join(",", l)}";
      void report(dynamic st, string msg, dynamic lv, string c, dynamic t, dynamic x) {
        levels.Add(lv);
        calls.Add($"R {st.player} {msg} {c} {t.player} {x.player}");
      }
    }

    // Built by its private constructor, as instance does.
    [Fact]
    public void createOnError() {
      var sb = new SB();
      AndroidJavaHost.registerClass("com.beltelor.sentry_android.SentryAndroidBridge", sb);
      AndroidJavaHost.registerConstructor("java.util.HashMap", _ => new JMap());
      // Builds the first non-public nested type of SentryAndroidAPI through its private
      // constructor.
      var bridge = (SentryAndroidAPI.IBridge) Activator.CreateInstance(typeof(SentryAndroidAPI).GetNestedTypes(BindingFlags.NonPublic)[0], true);
      var n = 0;
      var onError = bridge.createOnError(new SendOnErrorData(
        new ExtraData(add => add($"k{++n}", "v"), add => add("x", $"{n}")),
        F.some(new UserInterface(F.some(new UserInterface.Id("7")), F.some("u"), F.some(new UserInterface.IpAddress("ip")), default, new Dictionary<string, string>())),
        new Dictionary<string, Tag> { { "a", new Tag("1") } }, new Dictionary<string, string> { { "b", "2" } }
      ));
      BacktraceElem be(string m, int line) =>
        new(m, line < 0 ? F.none<BacktraceElem.FileInfo>() : F.some(new BacktraceElem.FileInfo("g.cs", line)));
      // The culprit becomes G.f, the frame after the UnityEngine.Debug one; the second event, with
      // only a Debug frame, gets "unknown".
      onError(new(LogType.Error, "m1", ImmutableList.Create(be("UnityEngine.Debug.LogError", -1), be("G.f", 7))));
      onError(new(LogType.Warning, "m2", ImmutableList.Create(be("UnityEngine.Debug.Log", -1))));
      const string screen = "Screen:Orientation=Portrait,Screen:Resolution=1080x1920";
      // Tags, extras and user are sent once before any report; the user's default email prints as
      // an empty string.
      Assert.Equal(new[] {
        "T a=1", "E b=2", "U 7/u/ip//True",
        $"R UnityEngine.Debug.LogError,G.f|null,g.cs|-1,7 m1 G.f {screen},k1=v x=1",
        $"R UnityEngine.Debug.Log|null|-1 m2 unknown {screen},k2=v x=2"
      }, sb.calls);
      // Error maps to ERROR and Warning to WARNING.
      Assert.Equal(new[] { ERROR.java, WARNING.java }, sb.levels);
    }

    // instance and init are once per process: run in a Fresh one.
    [Fact]
    public void initRegistersOnlyTheEntryOfTheBridgesDsn() {
      var f = new Fresh(RuntimePlatform.Android);
      var sb = new SB { dsn = "http://k:s@sentry.local/3" };
      f.call(typeof(AndroidJavaHost), "registerClass", "com.beltelor.sentry_android.SentryAndroidBridge", sb);
      f.call(typeof(AndroidJavaHost), "registerConstructor", "java.util.HashMap", (Func<object[], object>) (_ => new JMap()));
      var erd = f.T(typeof(LORVARELGame.ErrorReportingData));
      var entries = Array.CreateInstance(erd, 3);
      // Entry i gets product app{i} and a DSN for project i + 2, so only app1 has project 3.
      for (var i = 0; i < 3; i++) entries.SetValue(Activator.CreateInstance(erd,
        Activator.CreateInstance(f.T(typeof(ErrorReporter.AppInfo)), "b", f.S(typeof(GeneratedBuildInfo), "bundleVersion"), $"app{i}"),
        f.call(typeof(DSN), "fromStr", $"http://k@sentry.local/{i + 2}").rightValue.get, false, null, null, false
      ), i);
      // Builds ImmutableArray through the array overload of Create, because the element type is
      // known only in the Fresh process.
      f.T(typeof(Init.LORVARELSettings)).GetProperty("errorReportingData").SetValue(null, typeof(ImmutableArray).GetMethods()
        .Single(m => m.Name == "Create" && m.GetParameters() is [{ ParameterType.IsArray: true }])
        .MakeGenericMethod(erd).Invoke(null, new object[] { entries }));
      f.call(typeof(Init.LORVARELErrorReporting), "init");
      f.call(typeof(Debug), "LogError", "boom");
      // The bridge's DSN also has a secret, yet it still selects app1, the entry for project 3;
      // the extras are empty.
      Assert.Equal(new[] { "T App:BundleIdentifier=b,App:ProductName=app1,App:BundleVersion=1.0.0,App:Platform=Android", "E " },
        sb.calls.Take(2));
      // The one LogError gives exactly one report.
      Assert.Single(sb.calls, c => c.StartsWith("R "));
    }

    [Fact]
    public void eventLevel() {
      // LogLevel values, in enum order, map to DEBUG through FATAL; value 9 throws.
      Assert.Equal(new[] { DEBUG, INFO, WARNING, ERROR, FATAL }, Enum.GetValues<LogLevel>().Select(fromLogLevel));
      Assert.Throws<ArgumentOutOfRangeException>(() => fromLogLevel((LogLevel) 9));
    }
  }
}
