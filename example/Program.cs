using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.Services;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Example {
  /// <summary>
  /// The start. Plays the engine's and the device's part for the game: an Android device, the
  /// frames, and the presses of the debug sequence, which open the debug console. Prints every
  /// console entry as group/name, then runs the entries named on the command line.
  /// </summary>
  public static class Program {
    const string SENTRY_DSN_ENV = "LORVARELGAME_SENTRY_DSN";

    public static void Main(string[] args) {
      Application.platform = RuntimePlatform.Android;
      Application.bundleIdentifier = "com.beltelor.example";
      var device = new Device();
      AndroidJavaHost.registerClass("com.unity3d.player.UnityPlayer", device);
      AndroidJavaHost.registerClass("com.beltelor.tlplib.referrer.InstallReferrerReceiver", device);
      AndroidJavaHost.registerClass("com.beltelor.tlplib.LORVARELBridge", device);

      // Without a DSN there is no error-reporting entry, so no ping is sent.
      var dsn = Environment.GetEnvironmentVariable(SENTRY_DSN_ENV);
      if (!string.IsNullOrEmpty(dsn)) LORVARELSettings.errorReportingData = ImmutableArray.Create(
        new LORVARELGame.ErrorReportingData(
          new ErrorReporter.AppInfo(Application.bundleIdentifier, GeneratedBuildInfo.bundleVersion, "Example"),
          SentryAPI.DSN.fromStr(dsn).fold(err => throw new ArgumentException(err), _ => _),
          onlySendUniqueErrors: true, addTags: _ => { }, addExtras: _ => { },
          pingSentryAppAggregator: true
        )
      );

      var analyticsSettings = new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty);
      var analytics = new LORVARELAnalytics(
        analyticsSettings, new AnalyticsBackendStandIn("GA"), new AnalyticsBackendStandIn("Crunchy")
      );
      LORVARELGame.gameStart(analytics);

      var config = new LORVARELConfig(
        subVersionIsLatest: true,
        forceInitAdNetworks: new LORVARELConfig.ForceInitAdNetworks(ImmutableHashSet.Create(AdNetwork.TestNetwork)),
        bannerTypes: ImmutableDictionary<AdNetwork, BannerCfg.Type>.Empty.Add(AdNetwork.MobFox, BannerCfg.Type.Bottom),
        interstitials: ImmutableHashSet.Create(AdNetwork.MobFox, AdNetwork.SuperAwesome),
        incentivized: ImmutableHashSet<AdNetwork>.Empty,
        offerwalls: ImmutableHashSet<AdNetwork>.Empty,
        analyticsEventWhitelist: new LORVARELConfig.AnalyticsEventWhitelist(ImmutableHashSet.Create("DConsoleInvoked")),
        deviceGeocoding: new Data.GeocodeResult("lt").some(),
        loopMe: F.t(loopMe(1), loopMe(2), loopMe(3), loopMe(4), loopMe(5), loopMe(6), loopMe(7), loopMe(8)),
        mobFox: new MobFoxCfg("example-mobfox"),
        revmob: new RevMobCfg("example-revmob", true, new Rect(0, 0, 320, 50), new Rect(0, 1870, 320, 50)),
        smaato: new SmaatoCfg(1, 2, 3, 4, 5, false, "", ""),
        superAwesome: new SuperAwesomeCfg(
          ImmutableArray<SuperAwesomeCfg.Banner>.Empty, new SuperAwesomeCfg.AdId(1),
          new SuperAwesomeCfg.AdId(2), new SuperAwesomeCfg.AdId(3), parentalGate: false
        )
      );
      new LORVARELGame(true, Future.successful(config), analytics, analyticsSettings);

      var deps = new AdNetworkProvider.FactoryInitDependencies(config, analytics, new AdTargetingData());
      var providers = AdNetworkProvider.factories.collect(f => f.create(deps, F.none<ITiming>())).ToArray();
      Console.WriteLine($"Ad network providers: {providers.Select(p => p.network).mkStringEnum(", ")}");
      LORVARELGeocoder.instance.geocode().onComplete(r => Console.WriteLine($"Geocoding: {r}"));

      // The debug sequence, pressed at the centre of each region of a 2x2 grid (0 is top left).
      foreach (var region in new[] { 0, 1, 3, 1, 0, 2, 3, 2, 3 }) {
        Input.hostPressMouse(new Vector2(
          (region % 2 + 0.5f) * Screen.width / 2, Screen.height - (region / 2 + 0.5f) * Screen.height / 2
        ));
        Engine.step(0.05f, 2);
      }

      Console.WriteLine($"Debug console open: {DConsole.instance.isShown}");
      foreach (var entry in DConsole.instance.entryNames) Console.WriteLine(entry);
      foreach (var entry in args) Console.WriteLine($"{entry} => {DConsole.instance.run(entry)}");

      // With a DSN, a second of frames in real time, so that the ping under way is sent.
      if (!string.IsNullOrEmpty(dsn)) for (var i = 0; i < 20; i++) {
        Thread.Sleep(50);
        Engine.step(0.05f);
      }
    }

    /// <summary>
    /// The Android device, as the Java classes the game asks for answer: the activity, its package
    /// info and telephony, the install referrer that the store left, and the country of the last
    /// known location.
    /// </summary>
    sealed class Device {
      public readonly string versionName = "1.0.0";
      public Device currentActivity => this;
      public string getPackageName() => Application.bundleIdentifier;
      public Device getPackageManager() => this;
      public Device getPackageInfo(string packageName, int flags) => this;
      public Device getSystemService(string name) => this;
      public string getSimCountryIso() => "lt";
      public string getNetworkCountryIso() => "lt";
      public int getPhoneType() => 1;
      public string getReferrer(object activity) => "utm_source=example&utm_medium=start";
      public void countryCodeFromLastKnownLocation(AndroidJavaProxy listener) =>
        listener.Invoke("onCountryCode", new object[] { "lt" });
    }

    static LoopMeCfg loopMe(int slot) => new LoopMeCfg($"banner{slot}", $"interstitial{slot}", $"rewarded{slot}");
  }
}
