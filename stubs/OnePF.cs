// Stand-in for the OpenIAB (OnePF) billing SDK: OpenIAB, Options, OpenIAB_Android, Inventory,
// Purchase, SkuDetails and OpenIABEventManager's static events. There is no store: the store is
// what a test's own calls on the stand-in-only OpenIABStore put in it (SKU details with prices,
// owned purchases, SKUs the user pays for, failing queries).
//
// Behaviour: billing is supported. A purchase of a SKU that OpenIABStore.markPaid marked is
// paid (it becomes owned and purchaseSucceededEvent is raised); a purchase of an owned SKU
// fails with 7 (item already owned); any other purchase fails with -1005 (user cancelled), or
// with the store error that OpenIABStore.failNextPurchaseWith set.
// queryInventory answers the queried SKUs' details and every owned purchase. consumeProduct
// removes an owned purchase. restoreTransactions raises transactionRestoredEvent for each owned
// SKU.
//
// Delivery: as on a device, where the store answers through UnitySendMessage, every answer is
// queued and raised by a live OpenIABEventManager in its Update, that is on the next
// Engine.step after the call. Answers wait while no OpenIABEventManager exists.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF {
  public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_SKIP, VERIFY_ONLY_KNOWN }

  public enum SearchStrategy { INSTALLER, BEST_FIT, INSTALLER_THEN_BEST_FIT }

  public class Options {
    public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
    public SearchStrategy storeSearchStrategy = SearchStrategy.INSTALLER;
    public string[] prefferedStoreNames = new string[0];
    public string[] availableStoreNames = new string[0];
    public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
  }

  public static class OpenIAB_Android {
    public const string STORE_GOOGLE = "com.google.play";
    public const string STORE_AMAZON = "com.amazon.apps";
  }

  public class SkuDetails {
    public string Sku { get; }
    public string Price { get; }

    internal SkuDetails(string sku, string price) {
      Sku = sku;
      Price = price;
    }

    public override string ToString() => $"[SkuDetails: SKU = {Sku}, price = {Price}]";
  }

  public class Purchase {
    public string Sku { get; }
    /// 0 purchased, 1 cancelled, 2 refunded; every purchase here is purchased.
    public int PurchaseState => 0;

    internal Purchase(string sku) { Sku = sku; }

    public override string ToString() => $"SKU:{Sku};PurchaseState:{PurchaseState}";
  }

  public class Inventory {
    readonly Dictionary<string, SkuDetails> skuMap;
    readonly Dictionary<string, Purchase> purchaseMap;

    internal Inventory(Dictionary<string, SkuDetails> skuMap, Dictionary<string, Purchase> purchaseMap) {
      this.skuMap = skuMap;
      this.purchaseMap = purchaseMap;
    }

    public List<Purchase> GetAllPurchases() => purchaseMap.Values.ToList();
    public List<SkuDetails> GetAllAvailableSkus() => skuMap.Values.ToList();
    public Purchase GetPurchase(string sku) => purchaseMap.TryGetValue(sku, out var p) ? p : null;

    public override string ToString() =>
      "{purchaseMap:{" + string.Join(",", purchaseMap.Select(kv => $"\"{kv.Key}\":{{{kv.Value}}}")) + "}," +
      "skuMap:{" + string.Join(",", skuMap.Select(kv => $"\"{kv.Key}\":{{{kv.Value}}}")) + "}}";
  }

  public static class OpenIAB {
    static bool debugLogging;
    static string debugTag = "OpenIAB";

    public static void enableDebugLogging(bool enabled, string tag) {
      debugLogging = enabled;
      debugTag = tag;
    }

    public static void init(Options options) {
      log($"init: stores {string.Join(", ", options.availableStoreNames)}");
      OpenIABStore.answer(() => OpenIABEventManager.billingSupported());
    }

    public static void queryInventory(string[] skus) {
      log($"queryInventory: {string.Join(", ", skus)}");
      if (OpenIABStore.failingQueries > 0) {
        OpenIABStore.failingQueries--;
        var error = OpenIABStore.queryError;
        OpenIABStore.answer(() => OpenIABEventManager.queryInventoryFailed(error));
        return;
      }
      var inventory = new Inventory(
        skus.Where(OpenIABStore.skus.ContainsKey).Distinct().ToDictionary(s => s, s => OpenIABStore.skus[s]),
        new Dictionary<string, Purchase>(OpenIABStore.owned)
      );
      OpenIABStore.answer(() => OpenIABEventManager.queryInventorySucceeded(inventory));
    }

    public static void purchaseProduct(string sku) {
      log($"purchaseProduct: {sku}");
      if (OpenIABStore.purchaseError is var (code, message)) {
        OpenIABStore.purchaseError = null;
        failPurchase(code, message);
      }
      else if (OpenIABStore.owned.ContainsKey(sku))
        failPurchase(7, "Unable to buy item (response: 7:Item Already Owned)");
      else if (OpenIABStore.paid.Contains(sku)) {
        var purchase = new Purchase(sku);
        OpenIABStore.owned[sku] = purchase;
        OpenIABStore.answer(() => OpenIABEventManager.purchaseSucceeded(purchase));
      }
      else failPurchase(-1005, "User canceled. (response: -1005:User cancelled)");
    }

    static void failPurchase(int code, string message) =>
      OpenIABStore.answer(() => OpenIABEventManager.purchaseFailed(code, message));

    public static void consumeProduct(Purchase purchase) {
      log($"consumeProduct: {purchase.Sku}");
      if (OpenIABStore.owned.Remove(purchase.Sku))
        OpenIABStore.answer(() => OpenIABEventManager.consumePurchaseSucceeded(purchase));
      else {
        var error = $"Error consuming sku {purchase.Sku} (response: 8:Item not owned)";
        OpenIABStore.answer(() => OpenIABEventManager.consumePurchaseFailed(error));
      }
    }

    public static void restoreTransactions() {
      log("restoreTransactions");
      foreach (var sku in OpenIABStore.owned.Keys.ToList())
        OpenIABStore.answer(() => OpenIABEventManager.transactionRestored(sku));
    }

    static void log(string message) {
      if (debugLogging) Debug.Log($"{debugTag} {message}");
    }
  }

  /// Receives the store's answers and raises them as its static events.
  public class OpenIABEventManager : MonoBehaviour {
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<Inventory> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<Purchase> purchaseSucceededEvent;
    public static event Action<int, string> purchaseFailedEvent;
    public static event Action<Purchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;
    public static event Action<string> transactionRestoredEvent;

    internal static void billingSupported() => billingSupportedEvent?.Invoke();
    internal static void queryInventorySucceeded(Inventory i) => queryInventorySucceededEvent?.Invoke(i);
    internal static void queryInventoryFailed(string error) => queryInventoryFailedEvent?.Invoke(error);
    internal static void purchaseSucceeded(Purchase p) => purchaseSucceededEvent?.Invoke(p);
    internal static void purchaseFailed(int code, string error) => purchaseFailedEvent?.Invoke(code, error);
    internal static void consumePurchaseSucceeded(Purchase p) => consumePurchaseSucceededEvent?.Invoke(p);
    internal static void consumePurchaseFailed(string error) => consumePurchaseFailedEvent?.Invoke(error);
    internal static void transactionRestored(string sku) => transactionRestoredEvent?.Invoke(sku);

    void Update() => OpenIABStore.deliver();
  }

  /// Stand-in only: what the store holds and answers, set by a test's own calls.
  public static class OpenIABStore {
    internal static readonly Dictionary<string, SkuDetails> skus = new Dictionary<string, SkuDetails>();
    internal static readonly Dictionary<string, Purchase> owned = new Dictionary<string, Purchase>();
    internal static readonly HashSet<string> paid = new HashSet<string>();
    internal static int failingQueries;
    internal static string queryError;
    internal static (int, string)? purchaseError;
    static readonly Queue<Action> answers = new Queue<Action>();

    /// The store sells `sku` at `price` (the store's price text, e.g. "€0.99").
    public static void addSku(string sku, string price) => skus[sku] = new SkuDetails(sku, price);

    /// The user pays for every purchase of `sku`.
    public static void markPaid(string sku) => paid.Add(sku);

    /// The user already owns `sku`.
    public static void addOwned(string sku) => owned[sku] = new Purchase(sku);

    /// The next `times` inventory queries fail with `error`.
    public static void failQueriesWith(string error, int times) {
      queryError = error;
      failingQueries = times;
    }

    /// The next purchase fails with the store's error `code` and `message`.
    public static void failNextPurchaseWith(int code, string message) => purchaseError = (code, message);

    public static IEnumerable<string> ownedSkus => owned.Keys.ToList();

    public static void reset() {
      skus.Clear();
      owned.Clear();
      paid.Clear();
      failingQueries = 0;
      queryError = null;
      purchaseError = null;
      answers.Clear();
    }

    internal static void answer(Action raise) => answers.Enqueue(raise);

    internal static void deliver() {
      // Answers queued while delivering wait for the next frame, as a new message would.
      var count = answers.Count;
      for (var i = 0; i < count && answers.Count > 0; i++) answers.Dequeue()();
    }
  }
}
