using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Every ad partner the game knows. LoopMe has eight slots, each with its own keys in the
  /// config.
  /// </summary>
  public enum AdNetwork {
    TestNetwork,
    AdMob,
    AdBuddiz,
    Amazon,
    AppLovin,
    AdColony,
    Chartboost,
    RevMob,
    UnityAds,
    Epom,
    InMobi,
    Inneractive,
    MoPub,
    Smaato,
    SmaatoVideo,
    Supersonic,
    Kidoz,
    AppNext,
    OGury,
    InLocoMedia,
    SuperAwesome,
    SuperAwesomeVideo,
    MobFox,
    MediaBrix,
    AirPush,
    LoopMe1,
    LoopMe2,
    LoopMe3,
    LoopMe4,
    LoopMe5,
    LoopMe6,
    LoopMe7,
    LoopMe8,
    Aerserv,
    YouAPPi,
    YouAPPiVideo
  }

  public static class AdNetwork_ {
    public static readonly Str<AdNetwork> str = new Str.LambdaStr<AdNetwork>(a => a.ToString());

    public static readonly ISerializedRW<AdNetwork> serializedRW = SerializedRW.enumByName<AdNetwork>();
  }

  public enum AdType { Banner, Interstitial, Rewarded, Offerwall }

  /// <summary>What a partner reports after trying to load an ad.</summary>
  public enum CacheResult { Ad, Fail, NoFill, Expired }
}
