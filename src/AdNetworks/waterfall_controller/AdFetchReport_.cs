/*
 * Builds an AdFetchReport callback for one ad type: each call with a network and a fetch state
 * sends an AE_LORVARELAds_AdFetch event through the given analytics.
 */
using com.beltelor.LORVARELGame.Analytics;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdFetchReport_ {
    public static AdFetchReport create(LORVARELAnalytics analytics, AdType type) => (network, state) =>
      analytics.report(new AE_LORVARELAds_AdFetch(network, type, state));
  }
}
