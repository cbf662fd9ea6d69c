/*
 * Returns none for any original pricing and any IAP list, so this path never creates a replacement
 * ISweetPricing.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;


namespace com.beltelor.LORVARELGame.sweet_pricing {
  public static class EditorSweetPricingCreator {
    public static Option<ISweetPricing> a(ISweetPricing original, ImmutableArray<IAP> iaps) => F.none<ISweetPricing>();
  }
}
