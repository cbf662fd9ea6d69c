/*
 * Shortcut to the reactive flag that tells whether the provider's state for an IAP was ever
 * purchased.
 */
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab {
    public static class IAPStateProviderExts {
        public static IRxVal<bool> purchaseState(this IAPStateProvider provider, Purchases.IAP iap) =>
            provider.getState(iap).everBeenPurchased;
    }
}
