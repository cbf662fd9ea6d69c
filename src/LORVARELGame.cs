/*
 * Sets up the game's app-wide services: logging level, error reporting, analytics, screen
 * orientation and sleep, and many debug console entries, plus helpers that fade game sound and
 * block UI input from observables. The static gameStart runs once per process and starts error
 * reporting, referrer reporting and the on-screen error display, while the constructor applies
 * orientation, copies the config's analytics whitelist once the config future completes, and
 * registers console handlers. Nearly all debug features are handlers added to
 * DConsole.instance.onShow, so their entries are built when the console raises that event, not
 * when they are registered. disableGameSound and disableUIInput are independent and each keeps its
 * own state inside its subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
#pragma warning disable 0168
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.Vendor;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.crash;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.crash_reporting;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.errors_in_your_face;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using Boolean = System.Boolean;
#pragma warning restore 0168

namespace com.beltelor.LORVARELGame
{
    /// <summary>
    /// Instances hold the orientation choice and analytics set in the constructor; the static
    /// members carry process-wide setup and the sound and input helpers.
    /// </summary>
    public class LORVARELGame
    {
        /// <summary>
        /// NeverSleep keeps the screen from dimming; the constructor uses it unless a caller passes
        /// another sleepTimeout.
        /// </summary>
        public const int DEFAULT_SLEEP_TIMEOUT = SleepTimeout.NeverSleep;

        /// <summary>
        /// Set only in the static constructor: "editor" in the editor, the activity's version name
        /// on Android, and left null on any other platform.
        /// </summary>
        public static readonly String appVersion;

        public readonly LORVARELAnalytics analytics;
        
        public readonly Boolean portrait;
        
        public readonly ScreenOrientation[] screenOrientations;

        /// <summary>
        /// Player-pref boolean with default false, exposed as a toggle in the Ads section of the
        /// debug console.
        /// </summary>
        public static readonly PrefVal<bool> adNetworkLogging = PrefVal.player.boolean("LORVARELGame_adNetworkLogging", false, true);
        
        public static readonly PrefVal<bool> adNetworkTestMode = PrefVal.player.boolean("LORVARELGame_adNetworkTestMode", false, true);

        static LORVARELGame() {
#pragma warning disable 162
            if (Application.isEditor) appVersion = "editor";
            else if (Application.platform == AndroidBindings.platform)
                appVersion = AndroidActivity.versionName;
#pragma warning restore 162
            Log.info($"App version: {appVersion}");
        }

        /// <summary>
        /// Set only after every step of gameStart has finished, so if a step throws, the next call
        /// runs all steps again.
        /// </summary>
        private static Boolean gameStartCalled;

        public static void gameStart(LORVARELAnalytics analytics) {
            // Not sure how this is even possible, but we keep receiving 
            // bug reports that we are initing SDK twice.
            if (gameStartCalled) return;
            
            // ReadLogLevel applies the stored log level to the default logger before anything else
            // logs.
            var log = Log.defaultLogger;
            ReadLogLevel.readLogLevel(log);

            LORVARELErrorReporting.init();
            RocqAnalytics.instance.initialize();

            // Pings the app aggregator only for entries whose pingSentryAppAggregator flag is set,
            // sending each entry's own DSN with the build's bundle id and version.
            foreach (var erd in LORVARELSettings.errorReportingData) {
                if (erd.pingSentryAppAggregator)
                    SentryAppAggregator.sendPing(
                        erd.sentryDsn, GeneratedBuildInfo.bundleIdentifier, GeneratedBuildInfo.bundleVersion, log
                    );
            }

            // Passes the stored "already reported" state and the current GA referrer, so the
            // report helper can decide whether the referrer still needs sending.
            LORVARELAnalyticsReportReferrer.report(
                analytics, 
                LORVARELAnalyticsReportReferrer.referrerReported,
                LORVARELAnalyticsGAClient.referrer
            );

            {
                // The stored preference is read once here; changing it later affects only the next
                // start, while the "Enabled now" toggle changes the live instance.
                var eiyfEnabled = PrefVal.player.boolean("ErrorsInYourFace_enabled", false, true);
                // The on-screen error display is forced on in the editor and in debug builds; in
                // release builds it follows the stored preference.
                var eiyf = new ErrorsInYourFace.Init(10) {
                    enabled =
#pragma warning disable 162
                Application.isEditor || Debug.isDebugBuild ||
#pragma warning restore 162
                eiyfEnabled.value
                };
                DConsole.instance.onShow += dc => {
                    var r = dc.registrarFor("ErrorsInYourFace");
                    r.registerToggle(
                        "Enabled now", 
                        () => eiyf.enabled,
                        v => eiyf.enabled = v
                    );
                    r.registerToggle(
                        "Enabled PrefVal", eiyfEnabled
                    );
                    // Registers one entry per LogType value, each logging a test message at that
                    // level to check the display.
                    foreach (var logType in EnumUtils.GetValues<LogType>())
                        r.register($"Test {logType}", () =>
                            DebugUtils.log(logType, $"{logType} test.")
                        );
                };
            }

            gameStartCalled = true;
        }

        /// <summary>
        /// Plain holder for GA setup values; the constructor stores the arrays and strings as
        /// given.
        /// </summary>
        public struct GoogleAnalyticsInitData {
            public readonly string[] trackingIds;
            public readonly string applicationName;
            public readonly string applicationVersion;

            public GoogleAnalyticsInitData(
                [NotNull] string[] trackingIds, [NotNull] string applicationName, 
                [NotNull] string applicationVersion
            ) {
                this.trackingIds = trackingIds;
                this.applicationName = applicationName;
                this.applicationVersion = applicationVersion;
            }
        }

        /// <summary>
        /// Settings for one error-reporting target; gameStart iterates
        /// LORVARELSettings.errorReportingData and uses sentryDsn and pingSentryAppAggregator from
        /// each.
        /// </summary>
        public struct ErrorReportingData {
            public readonly ErrorReporter.AppInfo appInfo;
            public readonly DSN sentryDsn;
            public readonly Boolean onlySendUniqueErrors;
            public readonly Boolean pingSentryAppAggregator;
            public readonly Act<ExtraData.AddTag> addTags;
            public readonly Act<ExtraData.AddExtra> addExtras;

            /// <summary>
            /// The parameter order differs from the field order: pingSentryAppAggregator comes last
            /// here, so positional callers must keep that order.
            /// </summary>
            public ErrorReportingData(
                ErrorReporter.AppInfo appInfo, DSN sentryDsn, Boolean onlySendUniqueErrors,
                Act<ExtraData.AddTag> addTags, Act<ExtraData.AddExtra> addExtras,
                Boolean pingSentryAppAggregator
            ) {
                this.appInfo = appInfo;
                this.sentryDsn = sentryDsn;
                this.onlySendUniqueErrors = onlySendUniqueErrors;
                this.addTags = addTags;
                this.addExtras = addExtras;
                this.pingSentryAppAggregator = pingSentryAppAggregator;
            }
        }

        /// <summary>
        /// Order matters only partly: the log level and error reporting are set first so later
        /// steps log with them; the timing scopes are opened and closed only when a timing option
        /// is given.
        /// </summary>
        public LORVARELGame(
            Boolean portrait, 
            Future<LORVARELConfig> configuration, LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings,
            Option<ITiming> timing = default(Option<ITiming>), int sleepTimeout = DEFAULT_SLEEP_TIMEOUT
        ) {
            // Logging
            foreach (var logLevel in ReadLogLevel.level.value)
                Log.defaultLogger.level = logLevel;
            // Scoped logger captured by the console handlers and the debug-sequence subscriber
            // below.
            var log = Log.defaultLogger.withScope($"[{nameof(LORVARELGame)}]");

            LORVARELErrorReporting.init();
            
            this.portrait = portrait;
            // Portrait allows both portrait orientations; otherwise three landscape values are
            // listed, and the autorotate flags below are set to match.
            screenOrientations = this.portrait
                ? new[] { ScreenOrientation.Portrait, ScreenOrientation.PortraitUpsideDown }
                : new[] { ScreenOrientation.Landscape, ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeRight };

            Screen.autorotateToLandscapeLeft = !this.portrait;
            Screen.autorotateToLandscapeRight = !this.portrait;
            Screen.autorotateToPortrait = this.portrait;
            Screen.autorotateToPortraitUpsideDown = this.portrait;
            Screen.sleepTimeout = sleepTimeout;

            foreach (var t in timing) t.openScope("analytics");
            // Runs when the config future completes; until then analyticsSettings.gaWhitelist
            // keeps whatever value it had.
            configuration.onComplete(cfg => {
                if (log.isDebug())
                    log.debug($"Setting analytics whitelists:\n" +
                              $"GA: {cfg.analyticsEventWhitelist.gaWhitelist.asDebugString()}");

                analyticsSettings.gaWhitelist.value = cfg.analyticsEventWhitelist.gaWhitelist;
            });

            this.analytics = analytics;

            DConsole.instance.onShow += dc => {
                var r = dc.registrarFor(nameof(LORVARELAnalytics));
                // Sends a synthetic ad-fetch event for the test network so the analytics pipeline
                // can be checked from the console.
                r.register($"Send {nameof(AE_LORVARELAds_AdFetch)}", () => analytics.report(
                    new AE_LORVARELAds_AdFetch(
                        AdNetwork.TestNetwork,
                        AdType.Interstitial,
                        AdNetworks.waterfall_controller.AdFetchReportState.Done
                    )
                ));
            };
            
            foreach (var t in timing) t.closeScope();
            foreach (var t in timing) t.openScope("dconsole");

            // DEBUG CONSOLE

            DConsole.instance.onShow += dc => {
                var r = dc.registrarFor(nameof(LORVARELGame));
                r.register("App Version", () => appVersion);
                // Returns a fixed number, not a value read from the configuration.
                r.register("LORVARELConfig Version", () => 42);
                r.register("Analytics ID", () => LORVARELGameAnalytics.clientId);
                {
                    // calling configuration.value before we actually get the results messes 
                    // up the performance
                    Fn<Option<GeocodeResult>> f = () => configuration.value.flatMap(c => c.deviceGeocoding);
                    r.register("Config geocoding result", f);
                }
                r.register("GA whitelist", () => { 
                    return analyticsSettings.gaWhitelist.value.mkString(", "); 
                });
                // Countdown entry: PlayerPrefs.DeleteAll runs only after the five-step countdown,
                // which wipes every stored preference, including the toggles above.
                r.registerCountdown("Clear PlayerPrefs", 5, PlayerPrefs.DeleteAll);
                // Registers one referrer test per value in DConsole.bools, passing it as the
                // event's "first" flag and labelling the entry "first" or "non-first".
                foreach (var first in DConsole.bools) {
                    var f = first ? "first" : "non-first";
                    r.register(
                        $"Send test referrer {f}", () =>
                            analytics.report(new AE_Referrer(new GAReferrer(
                                medium: "dconsole-test-referrer"
                            ), first)).crunchyResult.get
                    );
                }

                // Error reporting
                var er = dc.registrarFor($"{nameof(LORVARELGame)} - Errors");
                // Builds a backtrace from the current frame and logs each element, to check
                // backtrace capture without raising an error.
                er.register("Generate example backtrace", () => {
                    var backtrace = BacktraceElem.generateFromHere(0);
                    foreach (var elem in backtrace) log.debug($"UBT: {elem}");
                });

                if (Application.platform == AndroidBindings.platform) {
                    er.register("Generate example Android backtrace", () => {
                        var backtrace = BacktraceElem.generateFromHere(0);
                        foreach (var elem in backtrace)
                            log.debug($"ABT: {elem.asAndroid()}");
                    });
                    // When the firebase part is off, a no-op reporter takes its place so the
                    // entries below still register and run.
                    var firebaseCrash = Parts.firebase
                        ? (IFirebaseCrash) new FirebaseCrash() : new FirebaseCrashNoOp();
                    er.register("FirebaseCrash initialized?", () => firebaseCrash.isSingletonInitialized);
                    er.register("Firebase test report", () => {
                        firebaseCrash.report(UnityError.fromErrorData(new ErrorReporter.ErrorData(
                            LogType.Warning, $"{nameof(DConsole)} test", 
                            ImmutableList.Create(
                                new BacktraceElem(
                                    "com.test.dconsole:TestReport", F.some(new BacktraceElem.FileInfo("test.cs", 100))
                                )
                            )
                        )));
                    });
                    er.register("Firebase test report wo stacktrace", () => {
                        firebaseCrash.report(UnityError.fromErrorData(new ErrorReporter.ErrorData(
                            LogType.Warning, $"{nameof(DConsole)} test", 
                            ImmutableList.Create(
                                new BacktraceElem(
                                    "com.test.dconsole:TestReportWOStacktrace", Option<BacktraceElem.FileInfo>.None
                                )
                            )
                        )));
                    });
                }
                er.register("Log warn msg", () => log.warn($"{nameof(DConsole)} test warn message."));
                er.register("Log error msg", () => log.error($"{nameof(DConsole)} test error message."));
                // Thrown inside the console callback so the error-reporting path for uncaught
                // exceptions can be exercised.
                er.register("Throw Exception", () => {
                    throw new Exception("Well, you've requested a test exception, so here you have it!");
                });

                // Ad networks
                var ar = dc.registrarFor($"{nameof(LORVARELGame)} - Ads");
                ar.registerToggle("adNetworkLogging", adNetworkLogging);
                ar.registerToggle("adNetworkTestMode", adNetworkTestMode);
                // Offers every network from the registered factories as a choice and stores the
                // selection in devForceInitAdNetworks.
                dc.registerHashSet("devForceInitAdNetworks", 
                    AdNetworkProvider.devForceInitAdNetworks, 
                    AdNetworkProvider.factories.Select(f => f.adNetwork)
                );
            };

            // Android
            if (Application.platform == AndroidBindings.platform) {
                DConsole.instance.onShow += dc => {
                    var adr = dc.registrarFor("Android");
                    // The telephony manager is fetched once each time the handler runs; the
                    // entries read its properties only when invoked.
                    var tm = AndroidActivity.current.telephonyManager;
                    adr.register("SIM Country code", () => tm.simCountryIso);
                    adr.register("Network Country code", () => tm.networkCountryIso);
                    adr.register("Phone Type", () => tm.phoneType);
                    adr.register("Phone Country code", () => tm.phoneCountryIso);
                    adr.register("Last Known Location Country Code", 
                        () => LORVARELBridge.countryCodeFromLastKnownLocation);
                    adr.register("Install Referrer", () => AndroidActivity.installReferrer);
                    // Parses the install referrer query string into a GAReferrer only when one is
                    // present.
                    adr.register($"Install {nameof(GAReferrer)}", 
                        () => AndroidActivity.installReferrer.map(GAReferrer.fromQueryString)
                    );
                };
            }

            // Each time the registered debug sequence is detected, the subscriber logs it and
            // reports a console-invoked analytics event.
            DConsole.registerDebugSequence(
                new DConsole.DebugSequenceMouseData(2, 2,
                    ImmutableList.Create(0, 1, 3, 1, 0, 2, 3, 2, 3)
                )
                ).subscribe(_ => {
                    if (log.isInfo()) log.info("Debug console sequence invoked");
                    analytics.report(new AE_DConsoleInvoked());
                }
            );
            if (log.isInfo()) log.info("Debug console sequence registered.");
            
            foreach (var t in timing) t.closeScope();
        }

        /// <summary>
        /// Each value from disabledObs starts a 0.2 s fade, stopping any running one first.
        /// Example: volume 0.8, disabled=true stores 0.8 and fades to 0; disabled=false then fades
        /// back to the stored 0.8. If disabled=true arrives while that fade is still running, the
        /// stored 0.8 is kept rather than the half-faded volume.
        /// </summary>
        public static void disableGameSound(LORVARELLib.Reactive.IObservable<bool> disabledObs, ILog log) {
            // Holds the level to restore and the running fade coroutine; empty until the first
            // value arrives.
            var coroutineData = F.none<Tpl<float, LORVARELLib.Concurrent.Coroutine>>();
            disabledObs.subscribe(disabled => {
                if (log.isDebug()) log.debug($"Disable Game Sound change: disabled={disabled}");
                // A fade counts as running when the stored coroutine exists and has not finished.
                var fading = coroutineData.fold(false, t => !t._2.finished);
                foreach (var t in coroutineData) {
                    t._2.stop();
                }
                // While a fade still runs the volume is half-faded, so the level kept before stays.
                var currentLevel = disabled && !fading ? AudioListener.volume : coroutineData.fold(1f, t => t._1);
                // Restart from the level kept before, so toggling off and on before a fade finishes
                // does not keep the half-faded volume as its target.
                var coroutine = ASync.StartCoroutine(soundCoroutine(0.2f, disabled ? 0 : currentLevel));
                // Store the volume from before disabling began, so a later re-enable can return to
                // it. The first time, with no earlier fade, re-enabling fades to 1.
                coroutineData = F.t(currentLevel, coroutine).some();
            });
        }

        /// <summary>
        /// Fades AudioListener.volume from its current value to targetLevel over durationS seconds
        /// of real time, so a paused timeScale does not stall it.
        /// </summary>
        private static IEnumerator soundCoroutine(float durationS, float targetLevel) {
            var startLevel = AudioListener.volume;
            var startTime = Time.realtimeSinceStartup;
            var endTime = startTime + durationS;
            var t = startTime;
            // Example: start 0.8, target 0, duration 0.2 s; at 0.1 s in, InverseLerp gives 0.5 and
            // the volume is 0.4. With zero duration the loop is skipped.
            while (t < endTime) {
                AudioListener.volume = Mathf.Lerp(startLevel, targetLevel, Mathf.InverseLerp(startTime, endTime, t));
                yield return null;
                t = Time.realtimeSinceStartup;
            }
            // Sets the exact target after the loop, since the last frame inside it usually stops
            // short of the end time.
            AudioListener.volume = targetLevel;
        }

        /// <summary>
        /// Each call creates its own blocking overlay that survives scene loads; Some shows it and
        /// None hides it.
        /// </summary>
        public static void disableUIInput(LORVARELLib.Reactive.IObservable<Option<BlockUI>> disabledObs, ILog log) {
            // Loads the "LORVARELGame BlockUI" prefab from Resources; the overlay starts hidden
            // until the observable emits Some.
            var blockUI = GameObject.Instantiate(Resources.Load<LORVARELGameBlockUI>("LORVARELGame BlockUI"));
            GameObject.DontDestroyOnLoad(blockUI.gameObject);
            blockUI.gameObject.SetActive(false);

            disabledObs.subscribe(disabled => {
                if (log.isDebug()) log.debug($"Disable UI Input change: disabled={disabled}");
                blockUI.gameObject.SetActive(disabled.isSome);
                // Spinner visibility is set only when blocking; on None the spinner keeps its last
                // state, which is hidden with the overlay anyway.
                foreach (var data in disabled) {
                    blockUI.spinner.gameObject.SetActive(data.showSpinner);
                }
            });
        }
    }
}
