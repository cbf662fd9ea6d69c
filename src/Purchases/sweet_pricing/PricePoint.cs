/*
 * Serializable pairing of a sweet pricing product SKU with a price, stored as a raw string and a
 * cent count and wrapped into SPSku and Price on read.
 */
using System;
using AdvancedInspector;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.unity_serialization;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.LORVARELGame.Purchases.sweet_pricing {
    [Serializable]
    public struct PricePoint {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field names loading into these
        /// fields.
        /// </summary>
        [SerializeField, FormerlySerializedAs("productId")] 
        string spProductSku;
        
        [SerializeField, FormerlySerializedAs("priceInCents")]
        int _priceInCents;

        public PricePoint(SPSku spProductSku, Price price) {
            this.spProductSku = spProductSku.sku;
            _priceInCents = price.cents;
        }

        public SPSku productSku => new SPSku(spProductSku);
        public Price price => new Price(_priceInCents);

        /// <summary>
        /// Shows the cents as a decimal with two places, so 199 becomes 1.99.
        /// </summary>
        public override string ToString() => $"{nameof(PricePoint)}[{_priceInCents / 100.0:F} for {productSku}]";
    }
}
