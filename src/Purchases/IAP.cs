/*
 * Defines serializable in-app purchase entries edited in the Unity inspector: a store listing with
 * a title and description, and an abstract IAP holding an Android SKU, a fallback price in euro
 * cents and an optional sweet pricing group. Editor hooks trim and normalize the text fields, and
 * validate gathers problems as message strings for the caller. At runtime the store SKU is derived
 * from the Android SKU, which is prefixed with the bundle identifier on iPhone or Amazon builds
 * and then rewritten by the sweet pricing group when a variant is served. Small value structs pair
 * SKUs with prices and with the IAP they came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AdvancedInspector;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Components.Validation;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.LORVARELGame.Purchases {
    [Serializable]
    [AdvancedInspector]
    public class IAPListing : IMB_OnValidate {
        /// <summary>
        /// These limits drive both the truncation in OnValidate and the inspector help shown next
        /// to each field.
        /// </summary>
        const int MAX_LENGTH_TITLE = 55;
        const int MAX_LENGTH_DESCRIPTION = 80;

        AdvancedInspector.HelpItem titleHelp =>
            FieldValidations.strHelp(() => title, MAX_LENGTH_TITLE);
        AdvancedInspector.HelpItem descriptionHelp =>
            FieldValidations.strHelp(() => description, MAX_LENGTH_DESCRIPTION, false);

        [Help("titleHelp")]
        public string title = "";
        [Help("descriptionHelp")]
        public string description = "";

        public override string ToString() => $"{nameof(IAPListing)}[" +
            $"{nameof(title)}: {title}, " +
            $"{nameof(description)}: {description}" +
        "]";

        [Inspect, UsedImplicitly]
        void inspectorPrintTitleToConsole() => Log.info(title);

        /// <summary>
        /// Cuts both fields to 55 and 80 characters, so an over-long value typed in the inspector
        /// is shortened rather than only flagged.
        /// </summary>
        public void OnValidate() {
            title = title.trimTo(MAX_LENGTH_TITLE);
            description = description.trimTo(MAX_LENGTH_DESCRIPTION);
        }

        /// <summary>
        /// Yields at most one message, and only for a title that is blank after trimming
        /// whitespace; the description may stay empty.
        /// </summary>
        public IEnumerable<string> validate =>
            title.Trim().isEmpty().opt($"{nameof(title)} can't be empty").asEnum();
    }

    [Serializable]
    [AdvancedInspector]
    public abstract class IAP {
        /// <summary>
        /// Currency of the fallback price, matching the euro cents stored in priceEuroCents.
        /// </summary>
        public const string CURRENCY_CODE = "EUR";
        const int MAX_LENGTH_ANDROID_SKU = 141;

        /// <summary>
        /// FormerlySerializedAs keeps data saved under the old field name loading into this renamed
        /// field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("defaultLanguageListing")] 
        IAPListing _defaultLanguageListing;
        
        [SerializeField, Help("androidSkuHelp")]
        string androidSku;

        [SerializeField]
        SweetPricingGroupOption _sweetPricing;

        /// <summary>
        /// When the length check reports nothing, a warning is shown instead, so a note sits next
        /// to the SKU even when its value is valid.
        /// </summary>
        AdvancedInspector.HelpItem androidSkuHelp =>
            FieldValidations.strHelp(() => androidSku, MAX_LENGTH_ANDROID_SKU).mapVal(
                help => help.Type == HelpType.None
                      ? new AdvancedInspector.HelpItem(
                          HelpType.Warning,
                          "Take care when changing this value, this is tied to Google Play purchases!"
                      )
                      : help
            );

        /// <summary>
        /// This value is used to generate default price point when sweet pricing is not
        /// enabled and for fallbacks.
        /// </summary>
        [SerializeField, RangeValue(50f, 35000f)]
        int priceEuroCents = 50;
        /// <summary>
        /// Set by each subclass: false for PermanentIAP, and true for ConsumableIAP and, through
        /// it, VirtualCurrencyIAP.
        /// </summary>
        public abstract bool consumable { get; }

        /// <summary>
        /// Lets subclasses that declare no constructor, such as ConsumableIAP, be created with
        /// field defaults.
        /// </summary>
        protected IAP() { }

        /// <summary>
        /// Stores the price as its cents and wraps the optional group in a serializable holder; the
        /// cents are not checked against the inspector range of 50 to 35000.
        /// </summary>
        protected IAP(
            IAPListing defaultLanguageListing,
            Price price, string androidSku, Option<SweetPricingGroup> sweetPricing
        ) {
            _defaultLanguageListing = defaultLanguageListing;
            priceEuroCents = price.cents;
            this.androidSku = androidSku;
            _sweetPricing = new SweetPricingGroupOption(sweetPricing);
        }

        public IAPListing defaultLanguageListing => _defaultLanguageListing;

        /// <remarks>
        /// This price will be used only for display purposes and fallbacks.
        /// </remarks>
        public Price price => new Price(priceEuroCents);
        public Option<SweetPricingGroup> sweetPricing => _sweetPricing;

        /// <summary>
        /// Android SKU is the best candidate because it is an all-encompassing unique
        /// ID that has no duplicates and can be created for each variation of the IAP.
        /// </summary>
        public string uniqueId => androidSku;

        /// <summary>
        /// The steps run in order: null becomes "", the value is cut to 141 characters and
        /// lowercased, then each character outside a-z, 0-9, underscore and dot becomes one
        /// underscore, so "Gems-100 Pack" turns into "gems_100_pack".
        /// </summary>
        public void onValidate() {
            defaultLanguageListing?.OnValidate();

            if (androidSku == null) androidSku = "";
            androidSku = androidSkuValidationRegex.Replace(
                androidSku.trimTo(MAX_LENGTH_ANDROID_SKU).ToLower(), "_"
            );
        }
        
        [HideInInspector]
        public static readonly Regex androidSkuValidationRegex =
            new Regex("[^a-z0-9_\\.]");
        /// <summary>
        /// Combines the SKU emptiness message with the listing's messages, each prefixed
        /// "defaultLanguageListing: ", into one flat sequence; an empty result means nothing was
        /// found.
        /// </summary>
        public IEnumerable<string> validate => new[] {
            androidSku.Trim().isEmpty()
                .opt($"{nameof(androidSku)} cannot be empty").asEnum(),
            defaultLanguageListing.validate.Select(s => $"{nameof(defaultLanguageListing)}: {s}")
        }.flatten();

        /// <summary>
        /// On iPhone, or when the Amazon define is set, the SKU is prefixed with the bundle
        /// identifier, so bundle "a.b" and SKU "gems_100" give "a.b.gems_100"; other platforms use
        /// the Android SKU unchanged.
        /// </summary>
        string baseSku(RuntimePlatform platform) =>
            platform == RuntimePlatform.IPhonePlayer || Defines.UNITY_AMAZON_REGULAR
                ? $"{Application.bundleIdentifier}.{androidSku}"
                : androidSku;

        public StoreAndSPSkus skuForSession(
            RuntimePlatform platform,
            Option<Variant> variantOpt
        ) {
            var baseSku = this.baseSku(platform);
            // Only when both the group and the variant are present does the variant pick the sweet
            // pricing SKU for the group's product id, which the group then turns into the store
            // SKU; otherwise there is no sweet pricing SKU and the base SKU is used.
            var result = sweetPricing.zip(variantOpt).fold(
                // This case shouldn't normally happen, but since its a normal flow when
                // experiment isn't serving stuff, we shouldn't report errors here (they
                // would go through BadConfigException).
                () => new StoreAndSPSkus(Option<SPSku>.None, baseSku),
                t => {
                    var spSku = t._2.getProductSku(t._1.productId);
                    var storeSku = t._1.transformSku(baseSku, spSku);
                    return new StoreAndSPSkus(spSku.some(), storeSku);
                }
            );

            // Checking isDebug first means the message is not built at all when debug logging is
            // off.
            if (Log.isDebug) Log.rdebug($"{nameof(IAP)}#{nameof(skuForSession)}({this}) = {result}, spGroup = {sweetPricing}");
            
            return result;
        }

        public IEnumerable<SkuAndPrice> allSkusForPlatform(
            RuntimePlatform platform,
            bool sweetPricingEnabled
        ) {
            var baseSku = this.baseSku(platform);
            var baseSkuAndPrice = new SkuAndPrice(baseSku, price);
            // The loop returns on the group's value, so a set group replaces the plain result with
            // its own SKUs derived from the base SKU and price; with sweet pricing disabled or no
            // group, only the base pair is returned.
            if (sweetPricingEnabled) {
                foreach (var group in sweetPricing) {
                    return group.allSkus(baseSkuAndPrice);
                }
            }
            return baseSkuAndPrice.Yield();
        }
    }

    [Serializable]
    [AdvancedInspector]
    public class PermanentIAP : IAP {
        public override bool consumable => false;

        public PermanentIAP(
            IAPListing defaultLanguageListing,
            Price price, string androidSku, Option<SweetPricingGroup> sweetPricing
        ) : base(defaultLanguageListing, price, androidSku, sweetPricing) { }

        public override string ToString() => $"{nameof(PermanentIAP)}({uniqueId})";
    }

    [Serializable]
    [AdvancedInspector]
    public class ConsumableIAP : IAP {
        public override bool consumable => true;

        public override string ToString() => $"{nameof(ConsumableIAP)}({uniqueId})";
    }
    
    [Serializable]
    [AdvancedInspector]
    public class VirtualCurrencyIAP : ConsumableIAP {
        [SerializeField, FormerlySerializedAs("amount")]
        int _amount;

        [SerializeField, FormerlySerializedAs("extraAmount")]
        int _extraAmount;

        public int amount => _amount;
        public int extraAmount => _extraAmount;
        /// <summary>
        /// For example, amount 100 and extraAmount 20 give 120, which ToString shows as
        /// "100+20=120".
        /// </summary>
        public int totalAmount => amount + extraAmount;

        public override string ToString() =>
            $"{nameof(VirtualCurrencyIAP)}({uniqueId}, {amount}+{extraAmount}={totalAmount})";
    }
    
    /// <summary>
    /// Value pair of a store SKU and its price, where two pairs are equal only when both fields
    /// match.
    /// </summary>
    public struct SkuAndPrice : IEquatable<SkuAndPrice> {
        public readonly string sku;
        public readonly Price price;

        public SkuAndPrice(string sku, Price price) {
            this.sku = sku;
            this.price = price;
        }

        public bool Equals(SkuAndPrice other) {
            return string.Equals(sku, other.sku) && price == other.price;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is SkuAndPrice && Equals((SkuAndPrice) obj);
        }

        /// <summary>
        /// Combines the two hashes using the multiplier 397; unchecked lets the product wrap on
        /// overflow instead of throwing, and a null SKU counts as 0.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                return ((sku != null ? sku.GetHashCode() : 0) * 397) ^ price.GetHashCode();
            }
        }

        public static bool operator ==(SkuAndPrice left, SkuAndPrice right) {
            return left.Equals(right);
        }

        public static bool operator !=(SkuAndPrice left, SkuAndPrice right) {
            return !left.Equals(right);
        }

        public override string ToString() => $"{nameof(SkuAndPrice)}[{sku} @ {price}c]";      
    }
    
    /// <summary>
    /// Ties a SKU and price back to the IAP that produced it.
    /// </summary>
    public struct SkuAndPriceWithOriginalIAP {
        public readonly SkuAndPrice skuAndPrice;
        public readonly IAP originalIAP;

        public SkuAndPriceWithOriginalIAP(SkuAndPrice skuAndPrice, IAP originalIap) {
            this.skuAndPrice = skuAndPrice;
            originalIAP = originalIap;
        }

        public bool Equals(SkuAndPriceWithOriginalIAP other) {
            // The IAP is compared with the static object.Equals, which accepts null on either
            // side.
            return skuAndPrice.Equals(other.skuAndPrice) && Equals(originalIAP, other.originalIAP);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is SkuAndPriceWithOriginalIAP && Equals((SkuAndPriceWithOriginalIAP) obj);
        }

        public override int GetHashCode() {
            unchecked {
                return (skuAndPrice.GetHashCode() * 397) ^ (originalIAP != null ? originalIAP.GetHashCode() : 0);
            }
        }

        public override string ToString() => $"{nameof(SkuAndPriceWithOriginalIAP)}[" +
            $"{nameof(skuAndPrice)}: {skuAndPrice}, " +
            $"{nameof(originalIAP)}: {originalIAP} " +
        "]";
    }

    /// <summary>
    /// Pairs an IAP that has not been validated yet with a path string.
    /// </summary>
    public struct UnvalidatedIAP {
        public readonly string path;
        public readonly IAP iap;

        public UnvalidatedIAP(string path, IAP iap) {
            this.path = path;
            this.iap = iap;
        }
    }
}
