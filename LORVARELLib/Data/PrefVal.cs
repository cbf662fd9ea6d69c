using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>
  /// A value kept in PlayerPrefs under a key. Setting it writes it there (and saves the prefs
  /// when saveOnEveryWrite) and pushes it to subscribers.
  /// </summary>
  public sealed class PrefVal<A> : IRxRef<A> {
    public readonly string key;
    readonly A defaultValue;
    readonly IPrefValueRW<A> rw;
    readonly bool saveOnEveryWrite;
    // Made on the first read, unless loaded at construction.
    RxRef<A> _rx;

    public PrefVal(
      string key, A defaultValue, IPrefValueRW<A> rw, bool saveOnEveryWrite, bool loadOnConstruction
    ) {
      this.key = key;
      this.defaultValue = defaultValue;
      this.rw = rw;
      this.saveOnEveryWrite = saveOnEveryWrite;
      if (loadOnConstruction) { var _ = rx; }
    }

    RxRef<A> rx => _rx ??= new RxRef<A>(rw.read(key, defaultValue));

    public A value {
      get => rx.value;
      set {
        var r = rx;
        rw.write(key, value);
        if (saveOnEveryWrite) PlayerPrefs.Save();
        r.value = value;
      }
    }

    public ISubscription subscribe(Act<A> onEvent) => rx.subscribe(onEvent);

    public override string ToString() => $"{nameof(PrefVal<A>)}({key}: {value})";
  }

  public static class PrefVal {
    public static readonly PrefValStorage player = new PrefValStorage();
  }

  /// <summary>Makes PrefVals stored in the player's PlayerPrefs.</summary>
  public sealed class PrefValStorage {
    public PrefVal<bool> boolean(string key, bool defaultValue, bool saveOnEveryWrite = true) =>
      create(key, defaultValue, PrefValRW.boolean, saveOnEveryWrite);

    /// <summary>Starts as the empty set when nothing is stored.</summary>
    public PrefVal<ImmutableHashSet<A>> hashSet<A>(string key, ISerializedRW<A> rw) =>
      create(key, ImmutableHashSet<A>.Empty, PrefValRW.hashSet(rw));

    /// <summary>Without loadOnConstruction the stored value is read on first use.</summary>
    public PrefVal<A> create<A>(
      string key, A defaultValue, IPrefValueRW<A> rw,
      bool saveOnEveryWrite = true, bool loadOnConstruction = false
    ) => new PrefVal<A>(key, defaultValue, rw, saveOnEveryWrite, loadOnConstruction);
  }
}
