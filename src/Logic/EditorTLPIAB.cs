using System.Globalization;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Logic {
    /// <summary>
    /// Billing in the editor, which has no store: billing is supported, but nothing is ever
    /// paid. A purchase answers None and no IAP is ever purchased; store views go to sweet
    /// pricing as on a device.
    /// </summary>
    public class EditorTLPIAB : ITLPIAB, ITLPSupportedIAB {
        const string TAG = "EditorTLPIAB";

        readonly Option<SweetPricingInitialized> sweetPricing;
        readonly IAPStateStorage<State> states = new IAPStateStorage<State>(iap => new State(iap));

        public EditorTLPIAB(Option<SweetPricingInitialized> sweetPricing) {
            this.sweetPricing = sweetPricing;
            billingSupported = Future.successful(F.some<ITLPSupportedIAB>(this));
        }

        public Future<Option<ITLPSupportedIAB>> billingSupported { get; }

        public IAPState getState(IAP iap) => states.getState(iap);

        public Future<Option<PurchaseResult>> purchase(IAP iap) {
            if (Log.isInfo) Log.info($"[{TAG}] {iap} is not paid: there is no store in the editor.");
            return Future.successful(F.none<PurchaseResult>());
        }

        public void restorePurchases() {
            if (Log.isInfo) Log.info($"[{TAG}] Nothing to restore: nothing is paid in the editor.");
        }

        public void trackStoreView() => sweetPricing.trackStoreView();

        /// <summary>Never purchased; its store price is the IAP's own price in euros.</summary>
        class State : IAPState {
            public IRxVal<bool> everBeenPurchased { get; } = RxVal.cached(false);
            public Future<StorePrice> storePrice { get; }

            public State(IAP iap) {
                storePrice = Future.successful(new StorePrice(
                    $"{(iap.price.cents / 100m).ToString("F2", CultureInfo.InvariantCulture)} {IAP.CURRENCY_CODE}"
                ));
            }
        }
    }
}
