// Stand-in for the RevMob Unity SDK (global classes RevMob, RevMobBanner, RevMobFullscreen).
// There is no ad server: an ad is created by the game, and the session start, its load result
// and the rewarded video's end come when the host (a test or the example) calls the stand-in-only
// members of RevMobHost / the ad objects.
//
// The SDK calls back the listener GameObject named in RevMob.Start, as the Unity plugin does,
// with GameObject.SendMessage(method, string arg). Every message carries ONE string argument,
// so each receiving method takes (string arg). The messages, each sent at once (synchronously)
// from the call that causes it:
//   SessionIsStarted(string "")             RevMobHost.startSession()
//   AdDidReceive(string adType)             banner / fullscreen loaded: hostReceive()
//   AdDidFail(string adType)                banner / fullscreen failed to load: hostFail()
//   AdDisplayed(string adType)              Show() on a loaded ad (or on its load after Show())
//   VideoStarted(string "")                 ShowVideo() on a loaded fullscreen
//   RewardedVideoLoaded(string "")          rewarded video loaded: hostReceive()
//   RewardedVideoNotCompletelyLoaded(string "")  rewarded video failed to load: hostFail()
//   RewardedVideoStarted(string "")         ShowRewardedVideo() on a loaded rewarded video
//   RewardedVideoFinished(string "")        rewarded video watched to its end: hostFinish()
//   UserClosedTheAd(string adType)          the user closed a shown ad: hostClose()
// adType is "Banner" (RevMobBanner), "Fullscreen" (CreateFullscreen) or "" (CreateRewardedVideo).
// A released ad sends nothing more.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RevMob {
  public const string VERSION = "9.2.0";

  readonly Dictionary<string, string> appIds;
  readonly string gameObjectName;

  RevMob(Dictionary<string, string> appIds, string gameObjectName) {
    this.appIds = appIds;
    this.gameObjectName = gameObjectName;
  }

  /// The session starts when the host says so (RevMobHost.startSession).
  [Obsolete("Use RevMob.Start(Dictionary<string, string> appIds, string gameObjectName, ...) with a session listener instead.")]
  public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName) {
    var session = new RevMob(appIds, gameObjectName);
    RevMobHost.session = session;
    return session;
  }

  public void PrintEnvironmentInformation() {
    var appId = appIds.TryGetValue("Android", out var id) ? id : "(none)";
    Debug.Log(
      $"[RevMob] SDK version: {VERSION}, app id: {appId}, platform: {Application.platform}, " +
      $"listener: {gameObjectName}, session started: {RevMobHost.sessionStarted}"
    );
  }

  public RevMobBanner CreateBanner(int x, int y, int width, int height) {
    var banner = new RevMobBanner(this, new Rect(x, y, width, height));
    RevMobHost._banners.Add(banner);
    return banner;
  }

  public RevMobFullscreen CreateFullscreen() => createFullscreen(false);
  public RevMobFullscreen CreateRewardedVideo() => createFullscreen(true);

  RevMobFullscreen createFullscreen(bool rewarded) {
    var fullscreen = new RevMobFullscreen(this, rewarded);
    RevMobHost._fullscreens.Add(fullscreen);
    return fullscreen;
  }

  internal void send(string method, string arg) {
    var listener = GameObject.Find(gameObjectName);
    if (listener != null) listener.SendMessage(method, arg);
  }
}

/// What the ads share: loading state, a pending Show and release.
public abstract class RevMobAd {
  protected readonly RevMob session;
  public bool isLoaded { get; private set; }
  public bool isShown { get; protected set; }
  public bool isReleased { get; private set; }
  bool showWhenLoaded;
  string showMessage, showArg;

  protected RevMobAd(RevMob session) { this.session = session; }

  protected abstract string receivedMessage { get; }
  protected abstract string failedMessage { get; }
  protected abstract string adType { get; }

  protected void send(string method, string arg) {
    if (!isReleased) session.send(method, arg);
  }

  // Stand-in only: the host answers the ad's load.
  public void hostReceive() {
    if (isReleased) return;
    isLoaded = true;
    send(receivedMessage, adType);
    if (showWhenLoaded) display();
  }

  public void hostFail() {
    if (isReleased) return;
    showWhenLoaded = false;
    send(failedMessage, adType);
  }

  /// An ad shown before it has loaded appears when it loads.
  protected void show(string message, string arg) {
    if (isReleased) return;
    showMessage = message;
    showArg = arg;
    if (isLoaded) display(); else showWhenLoaded = true;
  }

  void display() {
    showWhenLoaded = false;
    isShown = true;
    send(showMessage, showArg);
  }

  // Stand-in only: the user closes the shown ad.
  public void hostClose() {
    if (!isShown) return;
    Hide();
    send("UserClosedTheAd", adType);
  }

  public void Hide() {
    showWhenLoaded = false;
    isShown = false;
  }

  public void Release() {
    Hide();
    isReleased = true;
  }
}

public class RevMobBanner : RevMobAd {
  public readonly Rect rect;

  internal RevMobBanner(RevMob session, Rect rect) : base(session) { this.rect = rect; }

  protected override string receivedMessage => "AdDidReceive";
  protected override string failedMessage => "AdDidFail";
  protected override string adType => "Banner";

  public void Show() => show("AdDisplayed", adType);
}

public class RevMobFullscreen : RevMobAd {
  public readonly bool rewarded;

  internal RevMobFullscreen(RevMob session, bool rewarded) : base(session) { this.rewarded = rewarded; }

  protected override string receivedMessage => rewarded ? "RewardedVideoLoaded" : "AdDidReceive";
  protected override string failedMessage => rewarded ? "RewardedVideoNotCompletelyLoaded" : "AdDidFail";
  protected override string adType => rewarded ? "" : "Fullscreen";

  public void Show() => show("AdDisplayed", adType);
  public void ShowVideo() => show("VideoStarted", "");
  public void ShowRewardedVideo() => show("RewardedVideoStarted", "");

  // Stand-in only: the rewarded video was watched to its end.
  public void hostFinish() {
    if (isReleased) return;
    isShown = false;
    send("RewardedVideoFinished", "");
  }
}

/// Stand-in only: the host's side of the RevMob service.
public static class RevMobHost {
  internal static readonly List<RevMobBanner> _banners = new List<RevMobBanner>();
  internal static readonly List<RevMobFullscreen> _fullscreens = new List<RevMobFullscreen>();

  /// The last session RevMob.Start returned.
  internal static RevMob session;
  public static bool sessionStarted { get; private set; }
  /// Ads in the order the game created them (CreateFullscreen and CreateRewardedVideo both).
  public static IReadOnlyList<RevMobBanner> banners => _banners;
  public static IReadOnlyList<RevMobFullscreen> fullscreens => _fullscreens;

  public static void startSession() {
    sessionStarted = true;
    session.send("SessionIsStarted", "");
  }

  public static void reset() {
    session = null;
    sessionStarted = false;
    _banners.Clear();
    _fullscreens.Clear();
  }
}
