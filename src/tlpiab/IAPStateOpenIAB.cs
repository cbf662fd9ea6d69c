/*
 * Holds a purchase state whose store price future is completed through an internal promise and
 * whose purchased flag can be set directly.
 */
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELGame.tlpiab {
    class IAPStateOpenIAB : IAPStatePrefStored {
        internal readonly Promise<StorePrice> storePricePromise;
        public override Future<StorePrice> storePrice { get; }

        public IAPStateOpenIAB(IAP iap) : base(iap) {
            storePrice = Future<StorePrice>.async(out storePricePromise);
        }

        public void setPurchased(bool purchased) => _purchased.value = purchased;
    }
}
