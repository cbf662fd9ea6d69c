/*
 * Caches one state per IAP, creating it with the given factory the first time that IAP is
 * requested and returning the same object afterwards.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.tlpiab {
    class IAPStateStorage<A> where A : IAPState {
        readonly Fn<IAP, A> createA;
        readonly Dictionary<IAP, A> states = new Dictionary<IAP, A>();

        public IAPStateStorage(Fn<IAP, A> createA) {
            this.createA = createA;
        }

        public A getState(IAP iap) {
            return states.getOrUpdate(iap, () => createA(iap));
        }
    }
}
