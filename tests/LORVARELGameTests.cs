using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Xunit;
using static UnityEngine.ScreenOrientation;

namespace com.beltelor.LORVARELGame.Tests {
  public class LORVARELGameTests : EngineTest {
    AnalyticsBackendStandIn crunchy = new("Crunchy");
    LORVARELAnalyticsSettings settings = new(ImmutableHashSet.Create("x"));
    DConsole dc = DConsole.instance;
    /// <summary>
    /// Set by each game() call through the out parameter; a second call in one test would replace
    /// it.
    /// </summary>
    Promise<LORVARELConfig> config;

    /// <summary>
    /// p selects portrait when true and landscape when false.
    /// </summary>
    LORVARELGame game(bool p = true) {
      return new LORVARELGame(p, Future.async(out config),
        new LORVARELAnalytics(settings, crunchy, crunchy), settings, sleepTimeout: 42);
    }

    const string er = "LORVARELGame - Errors/";
    string run(string e) => dc.run("LORVARELGame/" + e);
    /// <summary>
    /// Results come back in the order of names, each name joined to the group prefix.
    /// </summary>
    string[] runAll(string group, params string[] names) => names.Select(n => dc.run(group + n)).ToArray();

    [Theory, InlineData(true), InlineData(false)]
    public void orientationsAndSleep(bool p) {
      // Portrait expects two orientations and landscape three.
      Assert.Equal(p ? new[] { Portrait, PortraitUpsideDown } : new[] { Landscape, LandscapeLeft, LandscapeRight },
        game(p).screenOrientations);
      // Both portrait autorotate flags must equal p and both landscape flags must equal !p.
      Assert.Equal(new[] { p, p, !p, !p }, new[] {
        Screen.autorotateToPortrait, Screen.autorotateToPortraitUpsideDown,
        Screen.autorotateToLandscapeLeft, Screen.autorotateToLandscapeRight
      });
      Assert.Equal(42, Screen.sleepTimeout);
    }

    [Fact]
    public void whitelistAndGeocodingOnConfig() {
      game();
      dc.show();
      // Before the config arrives, the whitelist comes from settings ("x") and geocoding is None;
      // completing the promise at the next step replaces both.
      Assert.Equal("x", run("GA whitelist"));
      Assert.Equal("None", run("Config geocoding result"));
      // Only the whitelist and geocode arguments matter to this test; every other argument is null
      // or default.
      config.complete(new LORVARELConfig(false, null, null, null, null, null,
        new LORVARELConfig.AnalyticsEventWhitelist(ImmutableHashSet.Create("a")), F.some(new GeocodeResult("us")),
        default, null, null, null, null));
      Assert.Equal("a", run("GA whitelist"));
      Assert.Equal("Some(GeocodeResult(us))", run("Config geocoding result"));
    }

    [Fact]
    public void consoleEntries() {
      Debug.isDebugBuild = true;
      PlayerPrefs.SetInt("k", 1);
      game();
      dc.show();
      Assert.Equal(new[] {
        LORVARELGame.appVersion ?? "null", "42", LORVARELGameAnalytics.clientId,
        "Crunchy #1: Referrer(medium=dconsole-test-referrer, first=true)",
        "Crunchy #2: Referrer(medium=dconsole-test-referrer, first=false)"
      }, runAll("LORVARELGame/", "App Version", "LORVARELConfig Version", "Analytics ID",
        "Send test referrer first", "Send test referrer non-first"));
      // The counter reads #3 because the two referrer entries above already sent events #1 and #2.
      Assert.Contains("#3: LORVARELAds_AdFetch(", dc.run("LORVARELAnalytics/Send AE_LORVARELAds_AdFetch"));
      // The first four runs only count down, 4, 3, 2, 1; the key set above survives them and is
      // removed only on the fifth run.
      for (var i = 4; i > 0; i--) Assert.Equal($"Run {i} more time(s) to do it.", run("Clear PlayerPrefs"));
      Assert.True(PlayerPrefs.HasKey("k"));
      run("Clear PlayerPrefs");
      Assert.False(PlayerPrefs.HasKey("k"));

      runAll(er, "Generate example backtrace", "Log warn msg", "Log error msg");
      var ex = dc.run(er + "Throw Exception");
      Assert.Equal("Exception: Well, you've requested a test exception, so here you have it!", ex);
      // logLines comes from EngineTest and holds the formatted log output.
      Assert.Contains(logLines, l => l.StartsWith("Log [LORVARELGame] UBT:"));
      Assert.Contains("Warning [LORVARELGame] DConsole test warn message.", logLines);
      Assert.Contains("Error [LORVARELGame] DConsole test error message.", logLines);
      Assert.Contains("Exception " + ex, logLines);
      // No Android phone is set up here, unlike in androidEntries, and the list holds no entry
      // with "Android" in its name.
      Assert.DoesNotContain(dc.entryNames, n => n.Contains("Android"));

      foreach (var p in new[] { LORVARELGame.adNetworkLogging, LORVARELGame.adNetworkTestMode }) {
        var v = p.value;
        // The entry name is the part of the preference key after its first underscore.
        var n = "LORVARELGame - Ads/" + p.key.Split('_')[1];
        // Running the entry flips the flag and prints the new value; the second run at the end of
        // the loop flips it back, so later tests see the old value.
        Assert.Equal((!v).ToString(), dc.run(n));
        Assert.Equal(!v, p.value);
        dc.run(n);
      }

      const string d = "devForceInitAdNetworks/";
      var nets = AdNetworkProvider.factories.Select(f => f.adNetwork).ToArray();
      var forced = AdNetworkProvider.devForceInitAdNetworks;
      // Exactly one entry per ad network factory, in factory order.
      Assert.Equal(nets.Select(n => d + n), dc.entryNames.Where(n => n.StartsWith(d)));
      var had = forced.value.Contains(nets[0]);
      // The entry toggles that network's membership in the forced set; the second run restores it.
      Assert.Equal((!had).ToString(), dc.run(d + nets[0]));
      Assert.Equal(!had, forced.value.Contains(nets[0]));
      dc.run(d + nets[0]);
    }

    [Fact]
    public void androidEntries() {
      var phone = new Phone().android();
      AndroidJavaHost.registerConstructor("java.lang.StackTraceElement", a => string.Join(":", a));
      AndroidJavaHost.registerConstructor("com.beltelor.tlplib.crash_reporting.UnityError",
        a => $"{a[0]} at {string.Join(",", ((AndroidJavaObject[]) a[1]).Select(e => e.player))}");
      Debug.isDebugBuild = true;
      game();
      dc.show();
      var r = runAll("Android/", "SIM Country code", "Network Country code", "Phone Type", "Phone Country code",
        "Install Referrer", "Last Known Location Country Code", "Install GAReferrer");
      // The first five results are compared exactly; the last two only need to contain their
      // value.
      Assert.Equal(new[] { "Some(us)", "Some(gb)", "GSM", "Some(us)", "Some(utm_source=s)" }, r.Take(5));
      Assert.Contains("Some(fr)", r[5]);
      Assert.Contains("source: Some(s)", r[6]);
      Assert.Equal(new[] { "True", "", "" },
        runAll(er, "FirebaseCrash initialized?", "Firebase test report", "Firebase test report wo stacktrace"));
      const string t = "Warning: DConsole test at com.test.dconsole:TestReport";
      // The report without a stack trace ends in "::-1", an element with an empty file and line
      // -1.
      Assert.Equal(new[] { t + ":test.cs:100", t + "WOStacktrace::-1" }, phone.firebaseReports);
      dc.run(er + "Generate example Android backtrace");
      Assert.Contains(logLines, l => l.StartsWith("Log [LORVARELGame] ABT: "));
    }

    void press(params int[] regions) {
      // Regions split the screen in quarters: r % 2 picks the column (x 270 or 810) and r / 2 the
      // row (y 1440 or 480); region 3 presses (810, 480). Each press gets two zero-time frames.
      foreach (var r in regions) Input.hostPressMouse(new Vector2(r % 2 * 540 + 270, 1440 - r / 2 * 960));
      Engine.step(0, regions.Length * 2);
    }

    [Fact]
    public void debugSequence() {
      game();
      var shows = 0;
      dc.onShow += _ => shows++;
      // This sequence ends 2, 2 where the full one ends 2, 3, so the console stays closed.
      press(0, 1, 3, 1, 0, 2, 3, 2, 2);
      Assert.Equal(0, shows);
      // The nine-press pattern 0,1,3,1,0,2,3,2,3 is given twice here, right after the failed
      // attempt, and opens the console twice; each opening sends one AE_DConsoleInvoked.
      press(0, 1, 3, 1, 0, 2, 3, 2, 3, 0, 1, 3, 1, 0, 2, 3, 2, 3);
      Assert.Equal(2, shows);
      Assert.Equal(2, crunchy.sent.Count(e => e is AE_DConsoleInvoked));
    }

    /// <summary>
    /// Reads the count of the engine's private static running-coroutine collection by reflection.
    /// </summary>
    static int coroutines => ((dynamic) typeof(Engine).Assembly.GetType("UnityEngine.Coroutines")
      .GetField("running", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;

    [Fact]
    public void gameSoundFades() {
      var s = new Subject<bool>();
      LORVARELGame.disableGameSound(s, Log.defaultLogger);
      // With timeScale at 0 the volume still moves, so the fade does not depend on scaled time.
      Time.timeScale = 0;
      // Each push starts one coroutine that moves the volume from its current level to the target
      // over 0.2 s, reaching halfway after 0.1 s: from 0.2 to 1 it is 0.6 midway.
      void fade(bool off, float mid, float end) {
        s.push(off);
        Assert.Equal(1, coroutines);
        Engine.step(0.1f);
        Assert.Equal(mid, AudioListener.volume, 3);
        Engine.step(0.1f, 2);
        Assert.Equal(end, AudioListener.volume, 3);
      }
      AudioListener.volume = 0.2f;
      fade(false, 0.6f, 1);
      fade(true, 0.5f, 0);
      // After 0.1 s the volume is 0.5; the next push then fades from 0.5, giving 0.25 midway, and
      // the coroutine count staying at 1 shows the new fade replaced the old one.
      s.push(false);
      Engine.step(0.1f);
      fade(true, 0.25f, 0);
      fade(false, 0.5f, 1);
    }

    [Fact]
    public void uiBlocker() {
      var s = new Subject<Option<BlockUI>>();
      LORVARELGame.disableUIInput(s, Log.defaultLogger);
      GameObject blocker() => GameObject.Find("LORVARELGame BlockUI(Clone)");
      Assert.Null(blocker());
      // Some creates the blocker object, and its flag sets whether the spinner is active; a second
      // Some reuses the same object, and None removes it.
      s.push(F.some(new BlockUI(true)));
      var b = blocker().GetComponent<LORVARELGameBlockUI>();
      Assert.True(b.spinner.gameObject.activeSelf);
      s.push(F.some(new BlockUI(false)));
      Assert.False(b.spinner.gameObject.activeSelf);
      s.push(Option<BlockUI>.None);
      Assert.Null(blocker());
    }
  }
}
