/*
 * Offers two ways to consume a purchase: one that does nothing and reports no error at once, and
 * one that runs a supplied function.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.tlpiab {
    public class PurchaseResultNoOp : PurchaseResult {
        PurchaseResultNoOp() {}

        public Future<Option<ErrorMsg>> consume() =>
            Future.successful(Option<ErrorMsg>.None);

        public static readonly PurchaseResult instance = new PurchaseResultNoOp();
    }

    public class PurchaseResultLambda : PurchaseResult {
        readonly Fn<Future<Option<ErrorMsg>>> _consume;

        public PurchaseResultLambda(Fn<Future<Option<ErrorMsg>>> consume) {
            _consume = consume;
        }

        /// <summary>
        /// Calls the function anew on every consume call and returns its future.
        /// </summary>
        public Future<Option<ErrorMsg>> consume() => _consume();
    }
}
