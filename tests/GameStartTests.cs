/*
 * Checks gameStart. It runs its work once until the gameStartCalled flag is reset, applies the
 * stored log level and reports the install referrer only once. It pings the error aggregator for
 * the entries that ask and sets up the ErrorsInYourFace console entries. start installs the error
 * reporting entries, resets the flag and calls gameStart with analytics sent to the Crunchy
 * backend.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using UnityEngine;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  public class GameStartTests : EngineTest {
    DConsole dc = DConsole.instance;
    AnalyticsBackendStandIn crunchy = new("Crunchy");
    LORVARELAnalytics analytics =>
      new LORVARELAnalytics(new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty), crunchy, crunchy);

    void start(params LORVARELGame.ErrorReportingData[] es) {
      LORVARELSettings.errorReportingData = es.ToImmutableArray();
      // Clearing gameStartCalled lets each start call run the start work again.
      resetGameStart();
      LORVARELGame.gameStart(analytics);
    }

    IEnumerable<string> referrers => crunchy.sent.OfType<AE_Referrer>().Select(e => $"{e}");

    [Fact]
    public void startsOnceAndReportsReferrerOnce() {
      // Cleared so the referrer counts as not yet reported.
      LORVARELAnalyticsReportReferrer.referrerReported.value = false;
      ReadLogLevel.level.value = F.some(Log.Level.WARN);
      start();
      // The stored WARN level reaches the default logger.
      Assert.Equal(Log.Level.WARN, Log.defaultLogger.level);
      // Still on the default platform, so no referrer is read.
      Assert.Empty(referrers);
      var j = new Phone().android();
      start();
      // A second call without resetting the flag does nothing, so the Java init count stays 1.
      LORVARELGame.gameStart(analytics);
      Assert.Equal(1, j.rocq);
      Assert.Equal(new[] { "Referrer(source=s, first=true)" }, referrers);
      // The reported flag is persisted, so the next start sends no second referrer even though
      // init runs again.
      Assert.Equal(1, PlayerPrefs.GetInt("LORVARELAnalyticsReportReferrer_referrerReported"));
      start();
      Assert.Equal(2, j.rocq);
      Assert.Single(referrers);
    }

    [Fact]
    public async Task pingsAggregatorForEntriesThatAsk() {
      using var http = localHttp(out var port);
      Application.bundleIdentifier = "a";
      // Builds an entry with only the DSN and the ping flag set.
      LORVARELGame.ErrorReportingData er(SentryAPI.DSN d, bool ping) => new(default, d, false, null, null, ping);
      // No DSN: a ping would throw.
      start(er(null, false), er(SentryAPI.DSN.fromStr($"http://k@127.0.0.1:{port}/p/7").rightValue.get, true));
      // Waits up to ten seconds for the ping from the entry that asks for one.
      var c = await http.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
      Assert.Equal("/ping", c.Request.RawUrl);
      // The body gives the app, the platform and the version as form fields.
      Assert.Equal("app=a&platform=LinuxPlayer&version=1.0.0", new StreamReader(c.Request.InputStream).ReadToEnd());
      c.Response.Close();
      start();
    }

    [Theory]
    [InlineData(true, false, false, true)]
    [InlineData(false, true, false, true)]
    [InlineData(false, false, true, true)]
    [InlineData(false, false, false, false)]
    public void errorsInYourFaceEnabled(bool editor, bool debug, bool pref, bool on) {
      Application.isEditor = editor;
      Debug.isDebugBuild = debug;
      if (pref) PlayerPrefs.SetInt("ErrorsInYourFace_enabled", 1);
      // Enabled when running in the editor, in a debug build, or when the pref is set; otherwise
      // off.
      start();
      dc.show();
      // The entry answers with the opposite of the state start left.
      Assert.Equal((!on).ToString(), dc.run("ErrorsInYourFace/Enabled now"));
    }

    [Fact]
    public void errorsInYourFaceEntries() {
      start();
      dc.show();
      // PrefVal reads True, and the pref is stored as 1.
      Assert.Equal("True", dc.run("ErrorsInYourFace/Enabled PrefVal"));
      Assert.Equal(1, PlayerPrefs.GetInt("ErrorsInYourFace_enabled"));
      // Each Test entry returns nothing and logs "<type> test." at that type; the Exception entry
      // carries an "Exception: " prefix.
      foreach (var t in Enum.GetValues<LogType>()) Assert.Equal("", dc.run($"ErrorsInYourFace/Test {t}"));
      Assert.Equal(Enum.GetValues<LogType>().Select(t => $"{t} {(t == LogType.Exception ? "Exception: " : "")}{t} test."),
        logLines.Where(l => l.EndsWith(" test.")));
    }
  }
}
