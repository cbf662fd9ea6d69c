/*
 * Connects the game's ad provider system to a Java ad SDK on Android, for banners and
 * interstitials. The factory's init step reads the config, creates one shared banner listener,
 * adds debug console commands and returns FactoryData. setupBanners and setupInterstitials receive
 * that data. They turn SDK listener callbacks into Subject pushes and event streams for the
 * provider helpers. MobFoxInterstitial makes its Java calls through AndroidActivity.runOnUI. The
 * two listener classes expose the Java callbacks as C# events.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.AdNetworkProviderHelpers;

// Docs:
// https://github.com/MobFox/unity_MobFox_SDK
// https://github.com/MobFox/Plugin_Android_MobFox_SDK
namespace com.beltelor.LORVARELGame.AdNetworks {
    public class MobFoxAdNet : AdNetworkProviderHelpers {
        /// <summary>
        /// Registered only for RuntimePlatform.Android. The init lambda's FactoryData is what
        /// setupBanners and setupInterstitials later get as data.
        /// </summary>
        public static readonly AdNetworkProvider.IFactory factory =
            new AdNetworkProvider.Factory<FactoryData>(
                NETWORK, new[] {RuntimePlatform.Android},
                initData => {
                    var mobCfg = initData.cfg.mobFox;

                    // One listener instance is shared by the debug console banners and by every
                    // banner from setupBanners, so handlers added to it accumulate and each banner
                    // event reaches all of them.
                    var bannerListener = new MobFoxBannerAdListener();
                    // Logging handlers are attached once, when init runs. Changing
                    // adNetworkLogging later neither adds nor removes them.
                    if (LORVARELGame.adNetworkLogging.value) {
                        bannerListener.noFill += logger0(NETWORK, "bannerListener#noFill");
                        bannerListener.clicked += logger0(NETWORK, "bannerListener#clicked");
                        bannerListener.closed += logger0(NETWORK, "bannerListener#closed");
                        bannerListener.loaded += logger0(NETWORK, "bannerListener#loaded");
                        bannerListener.finished += logger0(NETWORK, "bannerListener#finished");
                        bannerListener.failed += loggerAct<string>(NETWORK, "bannerListener#failed");
                    }

                    // Runs on every console show. Each run builds a new Java interstitial with a
                    // fresh listener and registers the commands again.
                    DConsole.instance.onShow += dc => {
                        var c = dc.registrarFor(NETWORK.ToString());
                        var interstitial = new MobFoxInterstitial(
                            mobCfg, createInterstitialListener());
                        c.register("Load interstitial", interstitial.load);
                        c.register("Show interstitial", interstitial.show);

                        // Read only when "Create banner" runs, so flipping the toggle affects only
                        // banners created after that.
                        var isTopBanner = Ref.a(false);
                        c.registerToggle("top banner", isTopBanner);
                        // Each "Create banner" replaces this reference. Show and Hide act only on
                        // the most recent banner.
                        Option<MobFoxBanner> banner = F.none<MobFoxBanner>();
                        // The lambda captures the variable, not its value, so it yields whatever
                        // banner holds at the moment of the call.
                        var getBanner = new HasObjFn<MobFoxBanner>(() => banner);
                        c.register("Create banner",
                            () => banner = new MobFoxBanner(
                                mobCfg, bannerListener, isTopBanner.value
                            ).some()
                        );
                        c.register("Show banner", getBanner, b => b.setVisibility(true));
                        c.register("Hide banner", getBanner, b => b.setVisibility(false));
                    };

                    return createData(new FactoryData(mobCfg, bannerListener));
                },
                setupBanners: (data, type) => {
                    // Any banner type other than Top passes false to the banner constructor.
                    var isTop = type == BannerCfg.Type.Top;
                    var bannerLoaded = new Subject<CacheResult>();

                    // These handlers go onto the shared listener, so each setupBanners call adds
                    // three more. While this banner is shown, its Subject ignores load results;
                    // they count again after hide.
                    var isShowing = false;
                    data.bannerAdListener.loaded += () => { if (!isShowing) bannerLoaded.push(CacheResult.Ad); };
                    data.bannerAdListener.failed += _ => { if (!isShowing) bannerLoaded.push(CacheResult.Fail); };
                    data.bannerAdListener.noFill += () => { if (!isShowing) bannerLoaded.push(CacheResult.NoFill); };
                    // The constructor gets the same shared listener as the handlers above, so
                    // results from any banner on it reach this Subject.
                    var banner = new MobFoxBanner(data.mobFoxCfg, data.bannerAdListener, isTop);

                    // show and hide only change visibility and the isShowing flag; loading is left
                    // to the load function.
                    return bannerFnsWithoutCheck(NETWORK, 
                        load: banner.load, 
                        show: () => {
                            banner.setVisibility(true);
                            isShowing = true;
                        }, 
                        hide: () => {
                            banner.setVisibility(false);
                            isShowing = false;
                        }, 
                        bannerLoaded: bannerLoaded
                    );
                },
                setupInterstitials: data => {
                    // Only Ad or Fail is ever pushed here, because the interstitial listener has
                    // no no-fill event.
                    var cacheResult = new Subject<CacheResult>();
                    var listener = createInterstitialListener();
                    listener.loaded += () => cacheResult.push(CacheResult.Ad);
                    listener.failed += _ => cacheResult.push(CacheResult.Fail);
                    // Forwards shown, clicked and closed. The finished and failed callbacks are
                    // not routed to these events.
                    var events = new SingleSubscriberAdEventListeners();
                    listener.shown += () => events.shown.push(F.unit);
                    listener.clicked += () => events.clicked.push(F.unit);
                    listener.closed += () => events.closed.push(F.unit);
                    var ad = Future.successful(
                        new MobFoxInterstitial(data.mobFoxCfg, listener)
                    );
                    // When we preload  even 1 second after the last load, it doesn't load
                    // the interstitial.
                    var interstitial = ad.flatMap(ad_ => Future.delay(
                        1.second(), F.unit
                    ).map(_ => ad_));
                    // Load and show are both chained on the delayed future, so neither reaches the
                    // Java object before the one-second delay set at setup has passed.
                    return interstitialFns(NETWORK,
                        () => interstitial.onComplete(ad_ => ad_.load()),
                        report => {
                            // The report subscription is made before show is requested, so events
                            // raised by that show can reach it.
                            events.subscribe(report);
                            interstitial.onComplete(ad_ => ad_.show());
                        },
                        cacheResult
                    );
                }
            );

        /// <summary>
        /// Used as the factory key, the console registrar name and the tag in every log line.
        /// </summary>
        const AdNetwork NETWORK = AdNetwork.MobFox;

        /// <summary>
        /// Shared state passed from init to setupBanners and setupInterstitials.
        /// </summary>
        struct FactoryData {
            public readonly MobFoxCfg mobFoxCfg;
            /// <summary>
            /// One instance shared by all banners made by this factory and by the console's
            /// banners.
            /// </summary>
            public readonly MobFoxBannerAdListener bannerAdListener;

            public FactoryData(MobFoxCfg mobFoxCfg, MobFoxBannerAdListener bannerAdListener) {
                this.mobFoxCfg = mobFoxCfg;
                this.bannerAdListener = bannerAdListener;
            }
        }

        /// <summary>
        /// Each call returns a new listener. The logging handlers are added only if
        /// adNetworkLogging is on at call time.
        /// </summary>
        public static MobFoxInterstitialAdListener createInterstitialListener() {
            var listener = new MobFoxInterstitialAdListener();
            if (LORVARELGame.adNetworkLogging.value) {
                listener.loaded += logger0(NETWORK, "interstitialListener#loaded");
                listener.clicked += logger0(NETWORK, "interstitialListener#clicked");
                listener.closed += logger0(NETWORK, "interstitialListener#closed");
                listener.failed += loggerAct<string>(NETWORK, "interstitialListener#failed");
                listener.finished += logger0(NETWORK, "interstitialListener#finished");
            }
            return listener;
        }
    }

    /// <summary>
    /// Wraps a Java interstitial object. Construction, load and show all go through
    /// AndroidActivity.runOnUI.
    /// </summary>
    public class MobFoxInterstitial {
        /// <summary>
        /// Assigned inside the runOnUI callback, so it stays null until that callback has run.
        /// </summary>
        AndroidJavaObject interstitial;

        public MobFoxInterstitial(MobFoxCfg cfg, MobFoxInterstitialAdListener listener) 
        {
            AndroidActivity.runOnUI(() => {
                interstitial = new AndroidJavaObject(
                    "com.mobfox.sdk.interstitialads.InterstitialAd",
                    AndroidActivity.current.java
                );
                // The C# listener is handed to the Java object. Its base class was given the Java
                // listener interface name, and its public methods carry the callback names.
                interstitial.Call("setListener", listener);
                interstitial.Call("setInventoryHash", cfg.propertyId);
            });
        }

        /// <summary>
        /// Neither method checks whether the ad has loaded; they just pass the call to the Java
        /// object.
        /// </summary>
        public void show() => AndroidActivity.runOnUI(() =>
            interstitial.Call("show"));

        public void load() => AndroidActivity.runOnUI(() =>
            interstitial.Call("load"));
    }

    /// <summary>
    /// Turns Java interstitial callbacks into C# events. Each callback ignores the ad object it
    /// receives and raises one event.
    /// </summary>
    public class MobFoxInterstitialAdListener : BaseAdListener {
        public event Act<string> failed;
        public event Action finished, loaded;
        public event Action closed, clicked, shown;

        public MobFoxInterstitialAdListener() : base("com.mobfox.sdk.interstitialads.InterstitialAdListener") { }

        public void onInterstitialLoaded(AndroidJavaObject a) => invoke(() => loaded);
        /// <summary>
        /// The Java exception is wrapped as a Throwable, and only its message is passed on to
        /// failed handlers.
        /// </summary>
        public void onInterstitialFailed(
            AndroidJavaObject a, 
            AndroidJavaObject exception
        ) => invoke(() => failed, new com.beltelor.LORVARELLib.Android.Bindings.java.lang.Throwable(exception).message);
        public void onInterstitialClosed(AndroidJavaObject a) => invoke(() => closed);
        /// <summary>
        /// Unlike the other callbacks, this one takes no arguments.
        /// </summary>
        public void onInterstitialFinished() => invoke(() => finished);
        public void onInterstitialClicked(AndroidJavaObject a) => invoke(() => clicked);
        public void onInterstitialShown(AndroidJavaObject a) => invoke(() => shown);
    }

    /// <summary>
    /// The banner counterpart of the interstitial listener. In place of shown, it has noFill.
    /// </summary>
    public class MobFoxBannerAdListener : BaseAdListener {
        public event Act<string> failed;
        public event Action finished, loaded;
        public event Action closed, clicked, noFill;

        public MobFoxBannerAdListener() : base("com.mobfox.sdk.bannerads.BannerListener") { }

        public void onBannerLoaded(AndroidJavaObject a) => invoke(() => loaded);
        public void onBannerError(
            AndroidJavaObject a, 
            AndroidJavaObject exception
        ) => invoke(() => failed, new com.beltelor.LORVARELLib.Android.Bindings.java.lang.Throwable(exception).message);
        public void onBannerClosed(AndroidJavaObject a) => invoke(() => closed);
        public void onBannerFinished() => invoke(() => finished);
        public void onBannerClicked(AndroidJavaObject a) => invoke(() => clicked);
        /// <summary>
        /// setupBanners turns this into CacheResult.NoFill, unlike the interstitial path, which has
        /// no such case.
        /// </summary>
        public void onNoFill(AndroidJavaObject a) => invoke(() => noFill);
    }
}
