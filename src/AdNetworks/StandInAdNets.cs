/*
 * Gives each of twenty-two partners its own public class holding a static factory field, in the
 * same shape as SmaatoAdNet.factory and SuperAwesomeAdNet.factory. All of them are built by one
 * helper and differ only in the AdNetwork value they pass.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

// Stand-ins: these partners' SDKs are ad services, which are not rebuilt here. Each factory is
// its partner's AdNetwork value, supported on Android; its initializer calls no SDK and it offers
// no ad format, so the provider builds it only when forced, and then with every format off.
namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// A static class with no access modifier is internal, so only code in this assembly reaches the
  /// helper; the partner classes below are public.
  /// </summary>
  static class StandInAdNet {
    /// <summary>
    /// Each call builds a new factory, so every partner class holds its own instance, created when
    /// that class is first initialised.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork network) =>
      new AdNetworkProvider.Factory<Unit>(
        network, new[] { RuntimePlatform.Android },
        initData => AdNetworkProviderHelpers.createData(F.unit)
      );
  }

  /// <summary>
  /// The test network is built exactly like the others; nothing here treats it differently.
  /// </summary>
  public static class TestAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.TestNetwork);
  }

  public static class AdMobAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AdMob);
  }

  public static class AdBuddizAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AdBuddiz);
  }

  public static class AmazonAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Amazon);
  }

  public static class AppLovinAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AppLovin);
  }

  public static class AdColonyAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AdColony);
  }

  public static class ChartboostAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Chartboost);
  }

  public static class UnityAdsAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.UnityAds);
  }

  public static class EpomAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Epom);
  }

  public static class InMobiAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.InMobi);
  }

  public static class InneractiveAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Inneractive);
  }

  public static class MoPubAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.MoPub);
  }

  public static class SupersonicAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Supersonic);
  }

  public static class KidozAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Kidoz);
  }

  public static class AppNextAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AppNext);
  }

  public static class OGuryAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.OGury);
  }

  public static class InLocoMediaAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.InLocoMedia);
  }

  public static class MediaBrixAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.MediaBrix);
  }

  public static class AirPushAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.AirPush);
  }

  public static class AerservAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.Aerserv);
  }

  public static class YouAPPiAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.YouAPPi);
  }

  /// <summary>
  /// YouAPPi and YouAPPiVideo are separate AdNetwork values, so each gets its own factory, as
  /// SmaatoAdNet and SmaatoVideoAdNet do.
  /// </summary>
  public static class YouAPPiVideoAdNet {
    public static readonly AdNetworkProvider.IFactory factory = StandInAdNet.factory(AdNetwork.YouAPPiVideo);
  }
}
