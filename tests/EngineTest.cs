using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Logger;
using OnePF;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Tests {
  /// <summary>
  /// Each test starts from a fresh engine: no prefs, objects, coroutines or Java players, time 0,
  /// an empty store, a debug console with no handlers from an earlier test, and the log level and
  /// the ad settings at their defaults. The messages the engine logs during the test are in logs.
  /// </summary>
  public abstract class EngineTest : IDisposable {
    protected readonly List<(LogType type, string message)> logs = new();
    protected IEnumerable<string> logLines => logs.Select(l => $"{l.type} {l.message}");

    protected EngineTest() {
      Engine.reset();
      OpenIABStore.reset();
      SuperAwesome.SuperAwesomeHost.reset();
      RevMobHost.reset();
      typeof(DConsole).GetField("onShow", BindingFlags.Instance | BindingFlags.NonPublic)
        .SetValue(DConsole.instance, null);
      // Touched here, on the default platform, so that LORVARELGame's static constructor never
      // runs after a test has set Android (there it reads the app version through Java).
      LORVARELGame.adNetworkLogging.value = false;
      AdNetworkProvider.devForceInitAdNetworks.value = ImmutableHashSet<AdNetwork>.Empty;
      ReadLogLevel.level.value = default;
      Log.defaultLogger.GetType().GetField("_level", BindingFlags.NonPublic | BindingFlags.Instance)
        .SetValue(Log.defaultLogger, null);
      Application.logMessageReceived += onLog;
    }

    void onLog(string m, string s, LogType t) => logs.Add((t, m));

    protected static HttpListener localHttp(out int port) {
      var tcp = new TcpListener(IPAddress.Loopback, 0);
      tcp.Start();
      port = ((IPEndPoint) tcp.LocalEndpoint).Port;
      tcp.Stop();
      var http = new HttpListener();
      http.Prefixes.Add($"http://127.0.0.1:{port}/");
      http.Start();
      return http;
    }

    protected static void resetGameStart() =>
      typeof(LORVARELGame).GetField("gameStartCalled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

    public void Dispose() => Application.logMessageReceived -= onLog;
  }
}
