// Stand-in for the SuperAwesome Unity SDK: SABannerAd, SAInterstitialAd, SAVideoAd, SAAppWall,
// SAEvent, SABannerPosition. There is no ad server: a load is only a request until the host (a
// test or the example) answers it through the stand-in-only SAAdUnit members that
// SuperAwesomeHost exposes (hostLoaded, hostFailedToLoad, hostClicked, hostEnded, hostClosed). Callbacks
// run at once, on the call that causes them.
using System;
using System.Collections.Generic;

namespace SuperAwesome {
  public enum SAEvent { adLoaded, adFailedToLoad, adAlreadyLoaded, adShown, adFailedToShow, adClicked, adEnded, adClosed }

  public enum SABannerPosition { TOP, BOTTOM }

  /// Stand-in only: one kind of ad (one banner, or all interstitials...): its settings, the
  /// placements loaded, and the host's answers.
  public class SAAdUnit {
    readonly HashSet<int> available = new HashSet<int>();
    readonly List<int> _loadRequests = new List<int>();
    Action<int, SAEvent> callback;

    public bool testMode { get; internal set; }
    public bool parentalGate { get; internal set; }
    public bool backButton { get; internal set; }
    /// The placement on screen, if any.
    public int? showing { get; private set; }
    /// Placement ids in the order load was called.
    public IReadOnlyList<int> loadRequests => _loadRequests;

    internal void setCallback(Action<int, SAEvent> value) => callback = value;

    internal void load(int id) {
      _loadRequests.Add(id);
      if (available.Contains(id)) send(id, SAEvent.adAlreadyLoaded);
    }

    internal bool hasAdAvailable(int id) => available.Contains(id);

    /// A loaded ad plays once.
    internal void play(int id) {
      if (!available.Remove(id)) {
        send(id, SAEvent.adFailedToShow);
        return;
      }
      showing = id;
      send(id, SAEvent.adShown);
    }

    internal void close() => showing = null;

    public void hostLoaded(int id) {
      available.Add(id);
      send(id, SAEvent.adLoaded);
    }

    public void hostFailedToLoad(int id) => send(id, SAEvent.adFailedToLoad);
    public void hostClicked(int id) => send(id, SAEvent.adClicked);
    /// A video played to its end.
    public void hostEnded(int id) => send(id, SAEvent.adEnded);

    public void hostClosed(int id) {
      if (showing == id) showing = null;
      send(id, SAEvent.adClosed);
    }

    internal void reset() {
      available.Clear();
      _loadRequests.Clear();
      showing = null;
      testMode = parentalGate = backButton = false;
    }

    void send(int id, SAEvent evt) => callback?.Invoke(id, evt);
  }

  public class SABannerAd {
    public readonly SAAdUnit unit = new SAAdUnit();
    int placementId;

    SABannerAd() { }

    public static SABannerAd createInstance() {
      var banner = new SABannerAd();
      SuperAwesomeHost._banners.Add(banner);
      return banner;
    }

    public SABannerPosition position { get; set; } = SABannerPosition.BOTTOM;
    /// Stand-in only: the size and background set.
    public int width { get; private set; } = 320;
    public int height { get; private set; } = 50;
    public bool transparent { get; private set; }

    public void setSize_300_50() => setSize(300, 50);
    public void setSize_320_50() => setSize(320, 50);
    public void setSize_728_90() => setSize(728, 90);
    public void setSize_300_250() => setSize(300, 250);
    void setSize(int w, int h) {
      width = w;
      height = h;
    }

    public void setColorGray() => transparent = false;
    public void setColorTransparent() => transparent = true;
    public void enableParentalGate() => unit.parentalGate = true;
    public void disableParentalGate() => unit.parentalGate = false;
    public void enableTestMode() => unit.testMode = true;
    public void disableTestMode() => unit.testMode = false;
    public void setCallback(Action<int, SAEvent> callback) => unit.setCallback(callback);

    public void load(int id) {
      placementId = id;
      unit.load(id);
    }

    public bool hasAdAvailable() => unit.hasAdAvailable(placementId);
    public void play() => unit.play(placementId);
    public void close() => unit.close();
  }

  public static class SAInterstitialAd {
    static SAAdUnit unit => SuperAwesomeHost.interstitial;

    public static void setCallback(Action<int, SAEvent> callback) => unit.setCallback(callback);
    public static void enableTestMode() => unit.testMode = true;
    public static void disableTestMode() => unit.testMode = false;
    public static void enableParentalGate() => unit.parentalGate = true;
    public static void disableParentalGate() => unit.parentalGate = false;
    public static void load(int id) => unit.load(id);
    public static bool hasAdAvailable(int id) => unit.hasAdAvailable(id);
    public static void play(int id) => unit.play(id);
  }

  public static class SAVideoAd {
    static SAAdUnit unit => SuperAwesomeHost.video;

    public static void setCallback(Action<int, SAEvent> callback) => unit.setCallback(callback);
    public static void enableTestMode() => unit.testMode = true;
    public static void disableTestMode() => unit.testMode = false;
    public static void setIsParentalGateEnabled(bool value) => unit.parentalGate = value;
    public static void load(int id) => unit.load(id);
    public static bool hasAdAvailable(int id) => unit.hasAdAvailable(id);
    public static void play(int id) => unit.play(id);
  }

  public static class SAAppWall {
    static SAAdUnit unit => SuperAwesomeHost.appWall;

    public static void setCallback(Action<int, SAEvent> callback) => unit.setCallback(callback);
    public static void enableTestMode() => unit.testMode = true;
    public static void disableTestMode() => unit.testMode = false;
    public static void enableParentalGate() => unit.parentalGate = true;
    public static void disableParentalGate() => unit.parentalGate = false;
    public static void enableBackButton() => unit.backButton = true;
    public static void load(int id) => unit.load(id);
    public static bool hasAdAvailable(int id) => unit.hasAdAvailable(id);
    public static void play(int id) => unit.play(id);
  }

  /// Stand-in only: the host's side of the SDK.
  public static class SuperAwesomeHost {
    internal static readonly List<SABannerAd> _banners = new List<SABannerAd>();

    /// Banners in the order createInstance made them.
    public static IReadOnlyList<SABannerAd> banners => _banners;
    public static readonly SAAdUnit interstitial = new SAAdUnit();
    public static readonly SAAdUnit video = new SAAdUnit();
    public static readonly SAAdUnit appWall = new SAAdUnit();

    /// Forgets banners, loads and settings; the static callbacks stay, as the game set them once.
    public static void reset() {
      _banners.Clear();
      interstitial.reset();
      video.reset();
      appWall.reset();
    }
  }
}
