using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab {
    public interface IAPStateProvider {
        IAPState getState(IAP iap);
    }

    /// <summary>What billing knows of one IAP.</summary>
    public interface IAPState {
        IRxVal<bool> everBeenPurchased { get; }
        /// <summary>The price as the store shows it; completes once the store has told it.</summary>
        Future<StorePrice> storePrice { get; }
    }

    /// <summary>An IAP state whose purchased flag is kept in the prefs, so it outlives the run.</summary>
    public abstract class IAPStatePrefStored : IAPState {
        protected readonly PrefVal<bool> _purchased;

        protected IAPStatePrefStored(IAP iap) {
            _purchased = PrefVal.player.boolean($"IAPStatePrefStored_purchased_{iap.uniqueId}", false);
        }

        public IRxVal<bool> everBeenPurchased => _purchased;
        public abstract Future<StorePrice> storePrice { get; }
    }

    /// <summary>A price as the store formats it, with its currency, e.g. "€1.99".</summary>
    public struct StorePrice {
        public readonly string price;

        public StorePrice(string price) {
            this.price = price;
        }

        public override string ToString() => $"{nameof(StorePrice)}({price})";
    }
}
