using System.Collections.Immutable;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>The app keys of one LoopMe slot, one per ad kind.</summary>
  public sealed class LoopMeCfg {
    public readonly string bannerAppKey, interstitialAppKey, rewardedAppKey;

    public LoopMeCfg(string bannerAppKey, string interstitialAppKey, string rewardedAppKey) {
      this.bannerAppKey = bannerAppKey;
      this.interstitialAppKey = interstitialAppKey;
      this.rewardedAppKey = rewardedAppKey;
    }
  }

  public sealed class MobFoxCfg {
    /// <summary>The inventory hash of the game's MobFox property.</summary>
    public readonly string propertyId;

    public MobFoxCfg(string propertyId) {
      this.propertyId = propertyId;
    }
  }

  public sealed class RevMobCfg {
    public readonly string appId;
    /// <summary>Release a banner when hiding it, so the next show needs a fresh one.</summary>
    public readonly bool reloadBannerOnHide;
    /// <summary>Where the top and bottom banners go, in screen pixels.</summary>
    public readonly Rect topBannerRect, bottomBannerRect;

    public RevMobCfg(
      string appId, bool reloadBannerOnHide, Rect topBannerRect, Rect bottomBannerRect
    ) {
      this.appId = appId;
      this.reloadBannerOnHide = reloadBannerOnHide;
      this.topBannerRect = topBannerRect;
      this.bottomBannerRect = bottomBannerRect;
    }
  }

  public sealed class SmaatoCfg {
    public readonly long publisherId;
    public readonly int bannerAdSpaceId, interstitialAdSpaceId, videoAdSpaceId, rewardedAdSpaceId;
    /// <summary>Ad request settings; the video ads use them as well.</summary>
    public readonly bool bannerEnableCoppa;
    public readonly string bannerSearchQuery, bannerKeywordList;

    public SmaatoCfg(
      long publisherId, int bannerAdSpaceId, int interstitialAdSpaceId, int videoAdSpaceId,
      int rewardedAdSpaceId, bool bannerEnableCoppa, string bannerSearchQuery,
      string bannerKeywordList
    ) {
      this.publisherId = publisherId;
      this.bannerAdSpaceId = bannerAdSpaceId;
      this.interstitialAdSpaceId = interstitialAdSpaceId;
      this.videoAdSpaceId = videoAdSpaceId;
      this.rewardedAdSpaceId = rewardedAdSpaceId;
      this.bannerEnableCoppa = bannerEnableCoppa;
      this.bannerSearchQuery = bannerSearchQuery;
      this.bannerKeywordList = bannerKeywordList;
    }
  }

  public sealed class SuperAwesomeCfg {
    /// <summary>A SuperAwesome placement id.</summary>
    public struct AdId {
      public readonly int id;

      public AdId(int id) { this.id = id; }

      public static explicit operator int(AdId adId) => adId.id;

      public override string ToString() => id.ToString();
    }

    public enum BannerSize { LEADER_300_50, LEADER_320_50, LEADER_728_90, MPU_300_250 }
    public enum BannerColor { GRAY, TRANSPARENT }

    public struct Banner {
      public readonly AdId id;
      public readonly BannerSize size;

      public Banner(AdId id, BannerSize size) {
        this.id = id;
        this.size = size;
      }
    }

    /// <summary>The banner placements, in the order they are tried when showing.</summary>
    public readonly ImmutableArray<Banner> banners;
    public readonly AdId interstitialId, appWallId, videoId;
    public readonly bool parentalGate;

    public SuperAwesomeCfg(
      ImmutableArray<Banner> banners, AdId interstitialId, AdId appWallId, AdId videoId,
      bool parentalGate
    ) {
      this.banners = banners;
      this.interstitialId = interstitialId;
      this.appWallId = appWallId;
      this.videoId = videoId;
      this.parentalGate = parentalGate;
    }
  }
}
