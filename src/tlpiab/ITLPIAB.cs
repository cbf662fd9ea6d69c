using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.tlpiab {
    /// <summary>In-app billing, before it is known whether the device supports it.</summary>
    public interface ITLPIAB {
        /// <summary>Completes with the billing client once supported, with None if not.</summary>
        Future<Option<ITLPSupportedIAB>> billingSupported { get; }
    }

    /// <summary>In-app billing on a device that supports it.</summary>
    public interface ITLPSupportedIAB : IAPStateProvider {
        /// <summary>Completes with the paid purchase, or None when nothing was paid.</summary>
        Future<Option<PurchaseResult>> purchase(IAP iap);
        void restorePurchases();
        /// <summary>Tells sweet pricing that the player looks at the store.</summary>
        void trackStoreView();
    }

    /// <summary>A paid purchase; a consumable is consumed through it, which may fail.</summary>
    public interface PurchaseResult {
        Future<Option<ErrorMsg>> consume();
    }
}
