/*
 * Converts a bool to HasAd: true gives HasAd.HasAd and false gives HasAd.NoAd.
 */
namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class HasAd_ {
    public static HasAd asHasAd(this bool b) => b ? HasAd.HasAd : HasAd.NoAd;
  }
}
