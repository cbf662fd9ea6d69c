/*
 * Adapts the SuperAwesome Unity plugin to the game's ad types. Banners are built per load by
 * createBanner; SABanner turns their native load events into CacheResult pushes, and
 * SABannerAggregator merges several banners into one load stream and plays the first that has an
 * ad. Interstitial, video and app wall ads each register a single static native callback per
 * class. saCallbackDispatch routes that callback by ad id to a Subject in a per-class dictionary,
 * and each SAAd instance registers its id there in its constructor. SAAd keeps a hasAd flag that
 * adLoaded sets and play clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SuperAwesomeHelpers : AdNetworkProviderHelpers {
    /// <summary>
    /// Only Top and Bottom map to positions; any other value falls through to F.matchErr, which is
    /// given the label "Type" and the value's name.
    /// </summary>
    public static SuperAwesome.SABannerPosition convert(Configuration.BannerCfg.Type type) {
      switch (type) {
        case Configuration.BannerCfg.Type.Top: return SuperAwesome.SABannerPosition.TOP;
        case Configuration.BannerCfg.Type.Bottom: return SuperAwesome.SABannerPosition.BOTTOM;
      }
      return F.matchErr<SuperAwesome.SABannerPosition>("Type", type.ToString());
    }

    /// <summary>
    /// Configures parental gate, position, size, colour and test mode on a fresh native banner,
    /// wraps the callback, then starts loading. A size outside the four listed cases, or a colour
    /// other than GRAY or TRANSPARENT, leaves that setter uncalled.
    /// </summary>
    protected static SuperAwesome.SABannerAd createBanner(
      AdNetwork network,
      SuperAwesomeCfg.AdId placementId, 
      SuperAwesome.SABannerPosition position,
      SuperAwesomeCfg.BannerSize size,
      SuperAwesomeCfg.BannerColor color,
      bool parentalGateEnabled, bool testMode,
      Act<SuperAwesomeCfg.AdId, SuperAwesome.SAEvent> callback = null
    ) {
      var sa = SuperAwesome.SABannerAd.createInstance();
      if (parentalGateEnabled) sa.enableParentalGate(); else sa.disableParentalGate();
      sa.position = position;

      switch (size) {
        case SuperAwesomeCfg.BannerSize.LEADER_300_50: sa.setSize_300_50(); break;
        case SuperAwesomeCfg.BannerSize.LEADER_320_50: sa.setSize_320_50(); break;
        case SuperAwesomeCfg.BannerSize.LEADER_728_90: sa.setSize_728_90(); break;
        case SuperAwesomeCfg.BannerSize.MPU_300_250: sa.setSize_300_250(); break;
      }
      switch (color) {
        case SuperAwesomeCfg.BannerColor.GRAY: sa.setColorGray(); break;
        case SuperAwesomeCfg.BannerColor.TRANSPARENT: sa.setColorTransparent(); break;
      }
      if (testMode) sa.enableTestMode(); else sa.disableTestMode();
      // The wrapper turns the raw int id into an AdId, logs in debug builds, then forwards to the
      // optional callback; with a null callback, events are only logged.
      sa.setCallback(new Action<int, SuperAwesome.SAEvent>((_id, evt) => {
        var id = new SuperAwesomeCfg.AdId(_id);
        if (Log.isDebug) log0(network, $"banner id {id} event: {evt}");
        if (callback != null) callback(id, evt);
      }));
      // The callback is set before load, so events raised by this load reach it.
      sa.load(placementId.id);
      return sa;
    }

    /// <summary>
    /// Builds the shared native callback: each event is looked up by id in subjects, and if no
    /// Subject is registered for that id, the event is logged and dropped.
    /// </summary>
    protected static Action<int, SuperAwesome.SAEvent> saCallbackDispatch(
      AdNetwork network, string name,
      Dictionary<SuperAwesomeCfg.AdId, Subject<SuperAwesome.SAEvent>> subjects
    ) => (_id, saEvent) => {
      var id = new SuperAwesomeCfg.AdId(_id);
      if (Log.isDebug) log0(network, $"{name} id {id} event: {saEvent}");
      foreach (var subject in subjects.get(id)) {
        subject.push(saEvent);
      }
    };

    /// <summary>
    /// Only shown, clicked and closed are forwarded; load events and any others reach no listener
    /// here.
    /// </summary>
    protected static SingleSubscriberAdEventListeners createSingleSubscriberAdEventListeners(SAAd ad) {
      var single = new SingleSubscriberAdEventListeners();
      ad.events.subscribe(evt => {
        switch (evt) {
          case SuperAwesome.SAEvent.adShown: single.shown.push(F.unit); break;
          case SuperAwesome.SAEvent.adClicked: single.clicked.push(F.unit); break;
          case SuperAwesome.SAEvent.adClosed: single.closed.push(F.unit); break;
        }
      });
      return single;
    }

    /// <summary>
    /// Id, parental gate and test mode are fixed at construction and reapplied by subclasses on
    /// every load.
    /// </summary>
    protected abstract class SABase {
      protected readonly SuperAwesomeCfg.AdId id;
      protected readonly bool parentalGate;
      protected readonly bool testMode;

      protected SABase(SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode) {
        this.id = id;
        this.parentalGate = parentalGate;
        this.testMode = testMode;
      }
    }

    protected class SABanner : SABase, IStr {
      public readonly SuperAwesome.SABannerPosition position;
      public readonly SuperAwesomeCfg.BannerSize size;
      /// <summary>
      /// None before the first load and after close.
      /// </summary>
      private Option<SuperAwesome.SABannerAd> banner;

      public LORVARELLib.Reactive.IObservable<CacheResult> events => _events;
      /// <summary>
      /// Receives Ad on adLoaded and Fail on adFailedToLoad; other native events are not forwarded.
      /// </summary>
      private readonly ISubject<CacheResult> _events = new Subject<CacheResult>();

      public SABanner(
        SuperAwesomeCfg.AdId id, BannerCfg.Type type, SuperAwesomeCfg.BannerSize size,
        bool parentalGate, bool testMode
      ) : base(id, parentalGate, testMode) {
        position = convert(type);
        this.size = size;
      }

      public string asString() => size.ToString();

      public void load() {
        // The native banner of an earlier load is closed before it is replaced, so it is not left
        // open.
        close();
        banner = createBanner(
          AdNetwork.SuperAwesome, id, position, size, SuperAwesomeCfg.BannerColor.TRANSPARENT,
          parentalGate, testMode, (id, evt) => {
            switch (evt) {
              case SuperAwesome.SAEvent.adLoaded:
                _events.push(CacheResult.Ad);
                break;
              case SuperAwesome.SAEvent.adFailedToLoad:
                _events.push(CacheResult.Fail);
                break;
            }
          }
        ).some();
      }

      /// <summary>
      /// False while no native banner exists, for example after close.
      /// </summary>
      public bool hasAdAvailable() => banner.map(b => b.hasAdAvailable()).getOrElse(false);

      public void play() {
        // Does nothing if no banner has been loaded.
        foreach (var b in banner) b.play();
      }

      public void close() {
        foreach (var b in banner) b.close();
        banner = banner.none;
      }
    }

    /// <summary>
    /// Loads several banners at once and plays the first one, in array order, that has an ad; array
    /// order therefore sets priority.
    /// </summary>
    protected class SABannerAggregator {
      private readonly System.Collections.Immutable.ImmutableArray<SABanner> banners;

      public LORVARELLib.Reactive.IObservable<CacheResult> loadResult => _loadResult;

      private Option<SABanner> active = Option<SABanner>.None;
      private readonly Subject<CacheResult> _loadResult = new Subject<CacheResult>();

      public SABannerAggregator(System.Collections.Immutable.ImmutableArray<SABanner> banners) {
        this.banners = banners;
        foreach (var banner in banners) {
          // Ad is always forwarded, but Fail only when no banner holds an ad. Example: if B
          // already has an ad when A fails, nothing is pushed; if A and B both fail, Fail is
          // pushed after each, so listeners can see it twice.
          banner.events.subscribe(kind => {
            if (kind == CacheResult.Ad) {
              _loadResult.push(kind);
            } else if (kind == CacheResult.Fail) {
              if (!hasAdAvailable()) _loadResult.push(kind);
            }
          });
        }
      }

      public void load() {
        foreach (var banner in banners) {
          // Banners that still hold an ad are skipped, so reloading does not close an ad that is
          // ready to play.
          if (!banner.hasAdAvailable()) banner.load();
        }
      }

      /// <summary>
      /// On success, remembers the banner in active so close can find it; returns false and leaves
      /// active unchanged when no banner has an ad.
      /// </summary>
      public bool play() {
        foreach (var b in banners) {
          if (b.hasAdAvailable()) {
            active = b.some();
            b.play();
            return true;
          }
        }
        return false;
      }

      public bool hasAdAvailable() => banners.Any(b => b.hasAdAvailable());

      /// <summary>
      /// Closes only the banner that was played; the others keep their loaded ads. The loop runs at
      /// most once because active holds at most one banner.
      /// </summary>
      public void close() {
        foreach (var b in active) {
          b.close();
          active = active.none;
        }
      }
    }

    protected abstract class SAAd : SABase {
      public readonly LORVARELLib.Reactive.IObservable<SuperAwesome.SAEvent> events;
      /// <summary>
      /// Pushed right after the native load call, so it marks the request being made, not the ad
      /// arriving.
      /// </summary>
      protected readonly ISubject<Unit> _onLoad = new Subject<Unit>();
      public LORVARELLib.Reactive.IObservable<Unit> onLoad => _onLoad;
      private readonly RxRef<bool> _hasAd = new RxRef<bool>(false);
      public IRxVal<bool> hasAd => _hasAd;

      public abstract void load();
      protected abstract void _play();

      /// <summary>
      /// Each subclass holds one of these statically, so its dictionary and native callback are
      /// shared by all instances of that subclass.
      /// </summary>
      protected class CallbackData {
        public readonly Action<int, SuperAwesome.SAEvent> callback;
        public readonly Dictionary<SuperAwesomeCfg.AdId, Subject<SuperAwesome.SAEvent>> subjects
          = new Dictionary<SuperAwesomeCfg.AdId, Subject<SuperAwesome.SAEvent>>();

        public CallbackData(string name) {
          callback = SuperAwesomeHelpers.saCallbackDispatch(AdNetwork.SuperAwesome, name, subjects);
        }
      }

      protected SAAd(
        SuperAwesomeCfg.AdId id,
        bool parentalGate,
        bool testMode,
        CallbackData data
      ) : base(id, parentalGate, testMode) {
        // Adds a Subject for this id if none exists; two instances with the same id share one
        // Subject and both receive its events.
        events = data.subjects.getOrUpdate(id, () => new Subject<SuperAwesome.SAEvent>());
        events.subscribe(saEvent => {
          if (saEvent == SuperAwesome.SAEvent.adLoaded) _hasAd.value = true;
        });
      }

      public void play() {
        // The flag is cleared as soon as play is called and becomes true again only on the next
        // adLoaded.
        _hasAd.value = false;
        _play();
      }
    }

    protected class SAInterstitial : SAAd {
      private static readonly CallbackData callbackData;
      /// <summary>
      /// The static constructor runs once, before the first instance is built, so the native
      /// callback is registered once and the dictionary exists before any constructor adds to it.
      /// </summary>
      static SAInterstitial() {
        callbackData = new CallbackData("Interstitial");
        SuperAwesome.SAInterstitialAd.setCallback(callbackData.callback);
      }

      public SAInterstitial(
        SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode
      )
      : base(id, parentalGate, testMode, callbackData) { }

      public override void load() {
        // Test mode and parental gate are global on the native class, so each load reapplies this
        // instance's settings, replacing those of the previous load.
        if (testMode) SuperAwesome.SAInterstitialAd.enableTestMode(); else SuperAwesome.SAInterstitialAd.disableTestMode();
        if (parentalGate) SuperAwesome.SAInterstitialAd.enableParentalGate(); else SuperAwesome.SAInterstitialAd.disableParentalGate();
        SuperAwesome.SAInterstitialAd.load((int) id);
        _onLoad.push(F.unit);
      }

      /// <summary>
      /// Asks the native plugin directly, independent of the hasAd flag kept from events.
      /// </summary>
      public bool hasAvailable() => SuperAwesome.SAInterstitialAd.hasAdAvailable((int) id);

      protected override void _play() => SuperAwesome.SAInterstitialAd.play((int) id);
    }

    protected sealed class SAVideo : SAAd {
      private static readonly CallbackData callbackData;
      static SAVideo() {
        callbackData = new CallbackData("Video");
        SuperAwesome.SAVideoAd.setCallback(callbackData.callback);
      }

      public SAVideo(
        SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode
      ) : base(id, parentalGate, testMode, callbackData) { }

      public override void load() {
        if (testMode) SuperAwesome.SAVideoAd.enableTestMode(); else SuperAwesome.SAVideoAd.disableTestMode();
        // The video class takes parental gate as a single boolean setter instead of separate
        // enable and disable calls.
        SuperAwesome.SAVideoAd.setIsParentalGateEnabled(parentalGate);
        SuperAwesome.SAVideoAd.load((int) id);
        _onLoad.push(F.unit);
      }

      public bool hasAvailable() => SuperAwesome.SAVideoAd.hasAdAvailable((int) id);

      protected override void _play() => SuperAwesome.SAVideoAd.play((int) id);
    }

    protected sealed class SAAppWallInstance : SAAd {
      private static readonly CallbackData callbackData;
      static SAAppWallInstance() {
        callbackData = new CallbackData("AppWall");
        SuperAwesome.SAAppWall.setCallback(callbackData.callback);
      }

      public SAAppWallInstance(
        SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode
      ) : base(id, parentalGate, testMode, callbackData) { }

      public override void load() {
        if (testMode) SuperAwesome.SAAppWall.enableTestMode(); else SuperAwesome.SAAppWall.disableTestMode();
        if (parentalGate) SuperAwesome.SAAppWall.enableParentalGate(); else SuperAwesome.SAAppWall.disableParentalGate();
        // The back button is enabled on every app wall load, with no setting to turn it off.
        SuperAwesome.SAAppWall.enableBackButton();
        SuperAwesome.SAAppWall.load((int) id);
        _onLoad.push(F.unit);
      }

      public bool hasAvailable() => SuperAwesome.SAAppWall.hasAdAvailable((int) id);

      protected override void _play() => SuperAwesome.SAAppWall.play((int) id);
    }
  }
}
