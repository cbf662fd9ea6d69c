using System;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.unity_serialization {
  /// <summary>
  /// Option&lt;SweetPricingGroup&gt; in a form the engine can serialize: a flag and the value.
  /// </summary>
  [Serializable]
  public class SweetPricingGroupOption {
    [SerializeField] bool _isSome;
    [SerializeField] SweetPricingGroup _value;

    public SweetPricingGroupOption(Option<SweetPricingGroup> opt) {
      _isSome = opt.isSome;
      _value = opt.getOrNull();
    }

    public Option<SweetPricingGroup> value => _isSome ? F.some(_value) : Option<SweetPricingGroup>.None;

    // The engine fills a serialized field that the asset lacks with an empty instance; here such a
    // field stays null, which means none too.
    public static implicit operator Option<SweetPricingGroup>(SweetPricingGroupOption o) =>
      o == null ? Option<SweetPricingGroup>.None : o.value;
  }
}
