using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Purchases {
    /// <summary>
    /// The SKUs of an IAP for this session: the store's, and sweet pricing's when a variant chose
    /// one.
    /// </summary>
    public struct StoreAndSPSkus {
        public readonly Option<SPSku> sweetPricing;
        public readonly string store;

        public StoreAndSPSkus(Option<SPSku> sweetPricing, string store) {
            this.sweetPricing = sweetPricing;
            this.store = store;
        }

        public override string ToString() =>
            $"{nameof(StoreAndSPSkus)}[{nameof(store)}: {store}, {nameof(sweetPricing)}: {sweetPricing}]";
    }
}
