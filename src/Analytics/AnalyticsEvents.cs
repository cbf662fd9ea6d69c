using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>An ad partner went through one step of fetching an ad of a type.</summary>
  public sealed class AE_LORVARELAds_AdFetch : AnalyticsEvent {
    public AE_LORVARELAds_AdFetch(AdNetwork network, AdType type, AdFetchReportState state) : base(
      "LORVARELAds_AdFetch",
      F.kv("adNetwork", Str.s(network, AdNetwork_.str)),
      F.kv("adType", type.ToString()),
      F.kv("state", Str.s(state, AdFetchReportState_.str))
    ) { }
  }

  /// <summary>An ad partner's provider was set up, or its setup failed.</summary>
  public sealed class AE_LORVARELAds_AdNetworkInit : AnalyticsEvent {
    public AE_LORVARELAds_AdNetworkInit(AdNetwork network, bool success) : base(
      "LORVARELAds_AdNetworkInit",
      F.kv("adNetwork", Str.s(network, AdNetwork_.str)),
      F.kv("success", success ? "true" : "false")
    ) { }
  }

  /// <summary>
  /// Where the install came from; first says whether this is the first time it is reported on
  /// this device.
  /// </summary>
  public sealed class AE_Referrer : AnalyticsEvent {
    public AE_Referrer(GAReferrer referrer, bool first) : base("Referrer", referrerParams(referrer, first)) { }

    // The campaign fields that the referrer holds, then first.
    static KeyValuePair<string, string>[] referrerParams(GAReferrer r, bool first) {
      var ps = new List<KeyValuePair<string, string>>();
      void add(string key, Option<string> value) {
        foreach (var v in value) ps.Add(F.kv(key, v));
      }
      add("source", r.source);
      add("medium", r.medium);
      add("term", r.term);
      add("content", r.content);
      add("campaign", r.campaign);
      ps.Add(F.kv("first", first ? "true" : "false"));
      return ps.ToArray();
    }
  }

  /// <summary>The debug console's secret sequence was entered.</summary>
  public sealed class AE_DConsoleInvoked : AnalyticsEvent {
    public AE_DConsoleInvoked() : base("DConsoleInvoked") { }
  }

  /// <summary>A store purchase flow ended, paid or with the store's error.</summary>
  public sealed class AE_TLPIAB_Purchase : AnalyticsEvent {
    public struct Error {
      public readonly int code;
      public readonly string message;

      public Error(int code, string message) {
        this.code = code;
        this.message = message;
      }
    }

    public AE_TLPIAB_Purchase(string sku, Option<Error> error) : base(
      "TLPIAB_Purchase",
      error.fold(
        () => new[] { F.kv("sku", sku), F.kv("result", "success") },
        e => new[] {
          F.kv("sku", sku), F.kv("result", "error"),
          F.kv("errorCode", e.code.ToString()), F.kv("errorMessage", e.message)
        }
      )
    ) { }
  }

  /// <summary>Querying the store's inventory failed for good, after its retries.</summary>
  public sealed class AE_TLPIAB_QuerySKUsError : AnalyticsEvent {
    public AE_TLPIAB_QuerySKUsError(string message) : base(
      "TLPIAB_QuerySKUsError",
      F.kv("message", message)
    ) { }
  }
}
