/*
 * Wraps the OpenIAB plugin: Initial builds store options from the init data, listens once for the
 * billing-supported or billing-not-supported event, and completes billingSupported with a
 * Supported instance or None. Initial and Supported share one IAPStateStorage instance, which
 * Initial hands to Supported when it builds it. Supported queries the inventory as soon as it is
 * built, retrying two recognised error responses, then marks purchased IAPs and completes their
 * store prices. Purchases and consumptions go through queues whose handlers subscribe to OpenIAB
 * events, call OpenIAB, and unsubscribe when the first success or failure event arrives.
 */
namespace com.beltelor.LORVARELGame.tlpiab
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using com.beltelor.LORVARELGame.Analytics;
    using com.beltelor.LORVARELGame.Purchases;
    using com.beltelor.LORVARELGame.sweet_pricing;
    using com.beltelor.LORVARELLib.Concurrent;
    using com.beltelor.LORVARELLib.Data;
    using com.beltelor.LORVARELLib.Extensions;
    using com.beltelor.LORVARELLib.Functional;
    using com.beltelor.LORVARELLib.Logger;
    using com.beltelor.LORVARELLib.Reactive;
    using com.beltelor.LORVARELLib.Retry;
    using OnePF;
    using Rackspace.Collections.Immutable;
    using UnityEngine;

    static class TLPIABOpenIAB {
        public class Initial : ITLPIAB, IAPStateProvider {
            public const string TAG = "TLPIAB"; // In the non-initialized phase we log as TLPIAB

            /// <summary>
            /// The same storage instance is passed to Supported when billing is supported; the
            /// lambda supplies an IAPStateOpenIAB for a given IAP.
            /// </summary>
            readonly IAPStateStorage<IAPStateOpenIAB> states =
                new IAPStateStorage<IAPStateOpenIAB>(iap => new IAPStateOpenIAB(iap));

            public Initial(
                LORVARELAnalytics analytics, TLPIAB.InitData data, ImmutableArray<IAP> iaps,
                Option<SweetPricingInitialized> sweetPricing
            ) {
                // Set up before OpenIAB.init, so the listeners and the event manager already exist
                // when init runs; the Supported result is upcast to ITLPSupportedIAB.
                billingSupported = Future.a<Option<Supported>>(p => 
                    initListeners(p, analytics, iaps, sweetPricing)
                ).map(opt => opt.map<ITLPSupportedIAB>(iab => iab));

                OpenIAB.enableDebugLogging(Log.isDebug, $"[{TAG}]");
                var options = dataToOptions(data);
                // dataToOptions sets neither of these, so both apply on every platform branch.
                options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
                options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
                OpenIAB.init(options);
            }

            public Future<Option<ITLPSupportedIAB>> billingSupported { get; }
            public IAPState getState(IAP iap) => states.getState(iap);

            /// <summary>
            /// Chooses stores from data.os: the ios branch allows only "appstore", while the
            /// Android branch prefers STORE_GOOGLE, also allows STORE_AMAZON, and registers the
            /// public key for STORE_GOOGLE only.
            /// </summary>
            static Options dataToOptions(TLPIAB.InitData data) {
                return data.os.fold(
                    ios => new Options {
                        prefferedStoreNames = new[] { "appstore" },
                        availableStoreNames = new[] { "appstore" },
                    },
                    ao => {
                        var options = new Options {
                            prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE },
                            availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE, OpenIAB_Android.STORE_AMAZON },
                        };
                        options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, ao.publicKey);
                        
                        return options;
                    }
                );
            }
            
            /// <summary>
            /// Each handler removes both subscriptions before completing the promise, so whichever
            /// event arrives first decides the result and a later event cannot complete it again.
            /// </summary>
            void initListeners(
                Promise<Option<Supported>> billingSupported, LORVARELAnalytics analytics, ImmutableArray<IAP> iaps,
                Option<SweetPricingInitialized> sweetPricing
            ) {
                // Declared as null first so both handlers can capture it; it is assigned below
                // before either handler is subscribed, so it is set by the time they run.
                Action unsubscribe = null;
                Action onBillingSupported = () => {
                    unsubscribe();
                    if (Log.isInfo) Log.info($"[{TAG}] Billing is supported.");
                    // The shared states go to Supported, so prices and purchase flags it records
                    // land in the same storage Initial.getState reads.
                    billingSupported.complete(new Supported(analytics, iaps, states, sweetPricing).some());
                };
                Action<string> onBillingNotSupported = error => {
                    unsubscribe();
                    if (Log.isInfo) Log.info($"[{TAG}] Billing is not supported: {error}");
                    billingSupported.complete(F.none<Supported>());
                };
                unsubscribe = () => {
                    OpenIABEventManager.billingSupportedEvent -= onBillingSupported;
                    OpenIABEventManager.billingNotSupportedEvent -= onBillingNotSupported;
                };
                OpenIABEventManager.billingSupportedEvent += onBillingSupported;
                OpenIABEventManager.billingNotSupportedEvent += onBillingNotSupported;
                
                // The OpenIABEventManager component, whose events were just subscribed, is created
                // only after the handlers are attached.
                new GameObject().AddComponent<OpenIABEventManager>();
            }
        }
        
        /// <summary>
        /// Live billing: owns the inventory query, the purchase queue and the consume queue, all
        /// writing results into the shared state storage.
        /// </summary>
        class Supported : ITLPSupportedIAB, IAPStateProvider {
            const string TAG = "TLPIAB";
            
            readonly ASyncNAtATimeQueue<IAP, Option<PurchaseResult>> purchaseProductQueue;
            readonly IAPStateStorage<IAPStateOpenIAB> states;
            readonly Option<SweetPricingInitialized> sweetPricingOpt;
            /// <summary>
            /// Completed when the first successful inventory query has been registered; purchase
            /// failures with code 7 look into it.
            /// </summary>
            readonly Future<Inventory> inventoryF;

            public Supported(
                LORVARELAnalytics analytics, ImmutableArray<IAP> iaps, IAPStateStorage<IAPStateOpenIAB> states,
                Option<SweetPricingInitialized> sweetPricingOpt
            ) {
                this.states = states;
                this.sweetPricingOpt = sweetPricingOpt;
                // The query starts immediately, so inventoryF may still be pending when the first
                // purchase is queued.
                inventoryF = fetchInventory(
                    analytics, iaps, sweetPricingOpt.map(_ => _.variant), states
                );
                // Created in the constructor because it is an instance method call, which C# does
                // not allow in a field initializer; its handler reads sweetPricingOpt, states and
                // inventoryF.
                purchaseProductQueue = createPurchaseProductQueue(analytics);
            }
            
            public IAPState getState(IAP iap) => states.getState(iap);
            
            public void trackStoreView() => sweetPricingOpt.trackStoreView();

            /// <summary>
            /// Decides the purchased flag both when registering inventory and when a purchase
            /// succeeds.
            /// </summary>
            static bool isPurchased(Purchase purchase) => purchase.PurchaseState == 0;

            /// <summary>
            /// Restored SKUs come back through the transactionRestoredEvent handler attached in
            /// fetchInventory.
            /// </summary>
            public void restorePurchases() => OpenIAB.restoreTransactions();

            public Future<Option<PurchaseResult>> purchase(IAP iap) => 
                purchaseProductQueue.enqueue(iap);

            /// <summary>
            /// Builds SKU maps, subscribes to inventory events, and starts a Retry that runs the
            /// query; the returned future completes only through onSuccess.
            /// </summary>
            static Future<Inventory> fetchInventory(
                LORVARELAnalytics analytics, ImmutableArray<IAP> iaps, Option<Variant> spVariant,
                IAPStateStorage<IAPStateOpenIAB> states
            ) {
                Promise<Inventory> promise;
                var future = Future.async<Inventory>(out promise);
                
                Action unsubscribe = null;
                
                // Each IAP maps to every SKU it has on this platform, passing whether a
                // sweet-pricing variant exists.
                var iapToStoreSkus = iaps.toDict(
                    a => a,
                    a => a.allSkusForPlatform(Application.platform, spVariant.isSome).ToImmutableList()
                );

                // Flattens to store SKU -> IAP, so every SKU of an IAP maps back to it: if IAP A
                // has SKUs a1 and a2, both a1 and a2 resolve to A.
                var storeSkuToIap = iapToStoreSkus.
                    SelectMany(kv => kv.Value, (kv, sku) => F.kv(sku.sku, kv.Key)).
                    toDict();

                // Only one SKU per IAP is queried, the one skuForSession picks for this platform
                // and variant, so three IAPs give a query of three SKUs.
                var storeSkusThatWillBeQueried = iapToStoreSkus.
                    Select(a => a.Key.skuForSession(Application.platform, spVariant).store).
                    ToArray();
                
                if (Log.isVerbose) {
                    Log.verbose($"[{TAG}] {nameof(storeSkusThatWillBeQueried)}: {storeSkusThatWillBeQueried.mkStringEnum(", ")}");
                    Log.verbose($"[{TAG}] {nameof(storeSkuToIap)}: {storeSkuToIap.mkString('\n')}");
                }

                Action doQuery = () => OpenIAB.queryInventory(storeSkusThatWillBeQueried);
                
                // Unsubscribes first so repeated success events from later queries do not register
                // inventory or complete the promise again.
                Action<Inventory> onSuccess = inventory => {
                    unsubscribe();
                    if (Log.isVerbose) Log.verbose($"[{TAG}] {nameof(inventory)}: {inventory}");
                    registerInventory(inventory, storeSkuToIap, states);
                    promise.complete(inventory);
                };
                
                // Each attempt calls doQuery; the onFailure handler given here unsubscribes both
                // inventory listeners and reports AE_TLPIAB_QuerySKUsError.
                var retry = new Retry<string>(
                    maxTries: 5, tryInterval: 2,
                    op: doQuery,
                    onFailure: msg => {
                        unsubscribe();
                        analytics.report(new AE_TLPIAB_QuerySKUsError(msg));
                        if (Log.isInfo) Log.info(msg);
                    },
                    timeScale: TimeScale.Realtime
                );

                // We may get a failure initially if there is no connectivity,
                // so such errors are retried.
                Action<string> onFailure = error => {
                    // Built lazily so the SKU list is only turned into a string when a message is
                    // actually logged or passed on.
                    Fn<string> msgGen = () => $"Querying for skus {storeSkusThatWillBeQueried.asDebugString()} failed with {error}";
                    // If it's one of the listed exceptions/codes, retry
                    if (error.Contains("(response: 6:Error)") || 
                        error.Contains("(response: -1001:Remote exception during initialization)")
                    ) {
                        // Returning here keeps the listeners attached so the next attempt's result
                        // still reaches onSuccess or onFailure.
                        retry.failure(msgGen);
                        return;
                    }
                    // Any other error is logged and both inventory listeners are removed, so no
                    // later query result reaches this future.
                    Log.error(msgGen());
                    unsubscribe();
                };
                
                unsubscribe = () => {
                    OpenIABEventManager.queryInventorySucceededEvent -= onSuccess;
                    OpenIABEventManager.queryInventoryFailedEvent -= onFailure;
                };
                
                // This handler stays subscribed after the query finishes, so restores triggered
                // later by restorePurchases still mark the matching IAP purchased; it matches any
                // known SKU, not only queried ones.
                OpenIABEventManager.transactionRestoredEvent += sku => {
                    var iapOpt = storeSkuToIap.get(sku);
                    if (iapOpt.isSome) {
                        var iap = iapOpt.get;
                        var state = states.getState(iap);
                        state.setPurchased(true);
                    }
                    else {
                        if (Log.isWarn) Log.warn(
                            $"SKU '{sku}' was restored via {nameof(OpenIABEventManager.transactionRestoredEvent)}, " +
                            $"but it could not be found in store sku -> iap map"
                        );
                    }
                };

                // Subscribed before retry.start so the first attempt's result is not missed.
                OpenIABEventManager.queryInventorySucceededEvent += onSuccess;
                OpenIABEventManager.queryInventoryFailedEvent += onFailure;

                retry.start();

                return future;
            }

            /// <summary>
            /// Purchase flags are set before prices are completed; both use the same SKU -&gt; IAP
            /// map.
            /// </summary>
            static void registerInventory(
                Inventory inventory, Dictionary<string, IAP> storeSkuToIAP, IAPStateStorage<IAPStateOpenIAB> states
            ) {
                setPurchasedStates(inventory.GetAllPurchases(), storeSkuToIAP, states);
                setIAPPrices(inventory.GetAllAvailableSkus(), storeSkuToIAP, states);
            }
            
            /// <summary>
            /// Several SKUs of one IAP fall into one group, and the IAP counts as purchased if any
            /// of them is: with a1 purchased and a2 not, A becomes purchased. Groups without any
            /// purchase set the flag to false explicitly.
            /// </summary>
            static void setPurchasedStates(
                IEnumerable<Purchase> purchases, IDictionary<string, IAP> storeSkuToIAP, 
                IAPStateStorage<IAPStateOpenIAB> states) {
                // Groups purchases by IAP.
                var iapGroup = purchases.GroupBy(a => storeSkuToIAP.get(a.Sku));
                foreach (var group in iapGroup) {
                    if (group.Key.isSome) {
                        // Reached only after the isSome check above.
                        var iap = group.Key.__unsafeGetValue;
                        var anyPurchased = group.Any(isPurchased);
                        var state = states.getState(iap);
                        state.setPurchased(anyPurchased);
                    }
                    else {
                        // For unmapped SKUs only purchased entries are logged; unpurchased ones
                        // are ignored.
                        foreach (var purchase in group) {
                            if (isPurchased(purchase)) {
                                if (Log.isError) Log.error(
                                    $"Store SKU '{purchase.Sku}' was previously purchased, but we can't find an IAP " +
                                    "to map it to!"
                                );
                            }
                        }
                    }
                }
            }

            static void setIAPPrices(
                IEnumerable<SkuDetails> skuDetailses, Dictionary<string, IAP> storeSkuToIAP,
                IAPStateStorage<IAPStateOpenIAB> states
            ) {
                // The first price for an IAP wins because tryComplete fails once the promise is
                // set; if details for both a1 and a2 of IAP A arrive, the second is logged as an
                // error.
                foreach (var skuDetails in skuDetailses) {
                    var sku = skuDetails.Sku;
                    var iapOpt = storeSkuToIAP.get(sku);
                    if (iapOpt.isSome) {
                        var iap = iapOpt.get;
                        var state = states.getState(iap);
                        var storePrice = new StorePrice(skuDetails.Price);
                        var succeeded = state.storePricePromise.tryComplete(storePrice);
                        if (!succeeded)
                        {
                            if (Log.isError)
                            {
                                Log.error(
                                    $"Details for SKU '{sku}' mapped to {iap}/{storePrice}, but its store price was already " +
                                    $"set to {state.storePrice}!"
                                );
                            }
                        }
                    }
                    else {
                        if (Log.isError) Log.error(
                            $"Details for sku '{sku}' were fetched, but we could not map this SKU to an IAP!"
                        );
                    }
                } 
            }

            /// <summary>
            /// Consumption is deferred: the purchase is queued for consumption only when the
            /// result's lambda is invoked.
            /// </summary>
            PurchaseResult purchaseToResult(Purchase purchase) =>
                new PurchaseResultLambda(() => consumeQueue.enqueue(purchase));

            #region queues

            /// <summary>
            /// Each consumption subscribes to both consume events, calls OpenIAB.consumeProduct,
            /// and completes with None on success or the error message on failure.
            /// </summary>
            readonly ASyncNAtATimeQueue<Purchase, Option<ErrorMsg>> consumeQueue =
                ASyncNAtATimeQueue.a<Purchase, Option<ErrorMsg>>(
                    (purchase, promise) => {
                        // https://stackoverflow.com/a/26821759
                        Action<Purchase> onSuccess = null;
                        // Both handlers are declared as null first so unsubscribe can capture them
                        // before they are assigned.
                        Action<string /* error */> onError = null;
                        var unsubscribe = new Action(() => {
                            OpenIABEventManager.consumePurchaseSucceededEvent -= onSuccess;
                            OpenIABEventManager.consumePurchaseFailedEvent -= onError;
                        });
                        onSuccess = _purchase => {
                            unsubscribe();
                            // tryComplete rather than complete, so a second event for the same
                            // call does not throw.
                            promise.tryComplete(Option<ErrorMsg>.None);
                        };
                        onError = error => {
                            unsubscribe();
                            if (Log.isWarn) Log.warn($"Failed consumption of {purchase}: {error}");
                            promise.tryComplete(new ErrorMsg(error).some());
                        };

                        OpenIABEventManager.consumePurchaseSucceededEvent += onSuccess;
                        OpenIABEventManager.consumePurchaseFailedEvent += onError;

                        OpenIAB.consumeProduct(purchase);
                    }
                );
    
            /// <summary>
            /// Each purchase subscribes to the purchase events, asks OpenIAB to buy the session
            /// SKU, and completes with Some result on success or None for each handled failure.
            /// </summary>
            ASyncNAtATimeQueue<IAP, Option<PurchaseResult>> createPurchaseProductQueue(LORVARELAnalytics analytics) =>
                ASyncNAtATimeQueue.a<IAP, Option<PurchaseResult>>(
                    (iap, promise) => {
                        // Uses the same skuForSession choice as the inventory query, so the bought
                        // SKU matches the one whose price was fetched.
                        var sku = iap.skuForSession(Application.platform, sweetPricingOpt.map(_ => _.variant));
                        
                        // https://stackoverflow.com/a/26821759
                        Action unsubscribe = null;
                        Action<Purchase> onSuccess = purchase => {
                            // Records the purchase and tracks it for sweet pricing before
                            // completing, so the state is updated by the time the caller sees the
                            // result.
                            states.getState(iap).setPurchased(isPurchased(purchase));
                            sweetPricingOpt.trackPurchase(sku.sweetPricing);
                            unsubscribe();
                            analytics.report(new AE_TLPIAB_Purchase(sku.store, Option<AE_TLPIAB_Purchase.Error>.None));
                            promise.complete(purchaseToResult(purchase).some());
                        };
                        Action<int, string> onFailure = (errorNo, errorMsg) => {
                            unsubscribe();
                            var msg = $"Purchasing {sku} failed with {errorMsg} ({errorNo})";
                            analytics.report(new AE_TLPIAB_Purchase(sku.store, 
                                new AE_TLPIAB_Purchase.Error(errorNo, errorMsg).some()));
                            // User cancelled purchase flow or the store could not serve the request:
                            // -1005 = USER_CANCELED
                            // -1002 = Query inventory was successful.
                            // -1003 = Google Play service is invalid
                            // 6 = Error
                            const int USER_CANCELED = -1005, OK = -1002, InvalidService = -1003, ERROR = 6;
                            // These codes complete with None without an error log.
                            if (errorNo == USER_CANCELED || errorNo == OK || errorNo == InvalidService || errorNo == ERROR) promise.complete(F.none<PurchaseResult>());
                            // 7 = item already owned by user
                            else if (errorNo == 7) {
                                // openIAB fires purchased event without us purchasing, we should not allow this.
                                // We query the inventory a single time before-hand, so the purchase
                                // should be accessible there.
                                if (inventoryF.value.isSome) {
                                    // The purchase is looked up by the store SKU; if found, its
                                    // result lets the caller consume it like a fresh purchase.
                                    var inventory = inventoryF.value.get;
                                    var purchaseOption = F.opt(inventory.GetPurchase(sku.store));
                                    purchaseOption.voidFold(
                                        () => {
                                            if (Log.isWarn) Log.warn($"Store returned that '{sku}' is already purchased, but we couldn't find it " +
                                                      "in the retrieved inventory!");
                                            promise.complete(F.none<PurchaseResult>());
                                        },
                                        purchase => promise.complete(F.some(purchaseToResult(purchase)))
                                    );
                                    return;
                                }
                                else if (Log.isInfo) Log.info($"{msg} (inventory not fetched yet, returning None)");
                                // When the inventory future has not completed yet, the owned item
                                // cannot be looked up, so the call ends with None.
                                promise.complete(F.none<PurchaseResult>());
                            }
                            else {
                                // Unlisted codes are logged as an exception with the SKU, message
                                // and code.
                                if (Log.isError) Log.error(new Exception(msg));
                                promise.complete(F.none<PurchaseResult>());
                            }
                        };

                        unsubscribe = () => {
                            OpenIABEventManager.purchaseSucceededEvent -= onSuccess;
                            OpenIABEventManager.purchaseFailedEvent -= onFailure;
                        };

                        // Subscribed before purchaseProduct, so the outcome of this call is
                        // caught.
                        OpenIABEventManager.purchaseSucceededEvent += onSuccess;
                        OpenIABEventManager.purchaseFailedEvent += onFailure;

                        OpenIAB.purchaseProduct(sku.store);
                    }
                );

            #endregion
        }
    }
}
