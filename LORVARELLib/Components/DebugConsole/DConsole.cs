using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  /// <summary>The object an entry acts on, if there is one at the time it runs.</summary>
  public delegate Option<A> HasObjFn<A>();

  /// <summary>
  /// The debug console. Its entries are not kept between openings: each show() runs the onShow
  /// handlers, which register the entries afresh, so they see the game's state of that moment.
  /// The view here is plain: entryNames lists the entries as "group/name", run(name) runs one and
  /// returns the text the console shows for it.
  /// </summary>
  public sealed class DConsole {
    public static readonly DConsole instance = new DConsole();

    /// <summary>Both values, for registering one entry per value.</summary>
    public static readonly ImmutableArray<bool> bools = ImmutableArray.Create(false, true);

    public event Act<DConsole> onShow;

    readonly List<Entry> entries = new List<Entry>();

    public bool isShown { get; private set; }
    public IEnumerable<string> entryNames => entries.Select(e => e.fullName).ToArray();

    DConsole() { }

    public void show() {
      entries.Clear();
      onShow?.Invoke(this);
      isShown = true;
    }

    public DConsoleRegistrar registrarFor(string group) => new DConsoleRegistrar(this, group);

    internal void add(string group, string name, Fn<string> run) =>
      entries.Add(new Entry($"{group}/{name}", run));

    /// <summary>
    /// Runs the entry and returns what the console shows. An exception from the entry is logged
    /// through the engine, as the engine logs exceptions thrown from UI callbacks, and its text
    /// is shown. For a name that no entry has, the console says so.
    /// </summary>
    public string run(string groupSlashName) {
      var entry = entries.FirstOrDefault(e => e.fullName == groupSlashName);
      if (entry == null) return $"No debug console entry '{groupSlashName}'";
      try {
        return entry.run();
      }
      catch (Exception e) {
        Debug.LogException(e);
        return $"{e.GetType().Name}: {e.Message}";
      }
    }

    /// <summary>
    /// A group named `name` with a toggle per value of `all`, each saying whether the stored set
    /// holds that value.
    /// </summary>
    public void registerHashSet<A>(string name, PrefVal<ImmutableHashSet<A>> hashSet, IEnumerable<A> all) {
      var r = registrarFor(name);
      foreach (var a in all) {
        r.registerToggle(
          a.ToString(),
          () => hashSet.value.Contains(a),
          on => hashSet.value = on ? hashSet.value.Add(a) : hashSet.value.Remove(a)
        );
      }
    }

    /// <summary>
    /// The screen is split into width x height regions, numbered left to right, top to bottom
    /// (0 is top left). Pressing them in the order of `sequence` completes it.
    /// </summary>
    public struct DebugSequenceMouseData {
      public readonly int width, height;
      public readonly ImmutableList<int> sequence;

      public DebugSequenceMouseData(int width, int height, ImmutableList<int> sequence) {
        this.width = width;
        this.height = height;
        this.sequence = sequence;
      }

      public int regionOf(Vector3 screenPos) {
        var col = Mathf.Clamp((int) (screenPos.x * width / Screen.width), 0, width - 1);
        // Screen y grows upwards, regions are numbered from the top.
        var row = Mathf.Clamp((int) ((Screen.height - screenPos.y) * height / Screen.height), 0, height - 1);
        return row * width + col;
      }
    }

    /// <summary>
    /// Watches mouse presses every frame; when the sequence is completed, opens the console and
    /// emits. A wrong press resets the progress (or makes it 1, if it is the sequence's start).
    /// </summary>
    public static Reactive.IObservable<Unit> registerDebugSequence(DebugSequenceMouseData data) {
      var completed = new Subject<Unit>();
      var go = new GameObject("DConsole debug sequence");
      UnityEngine.Object.DontDestroyOnLoad(go);
      go.AddComponent<DebugSequenceWatcher>().init(data, () => {
        instance.show();
        completed.push(F.unit);
      });
      return completed;
    }

    sealed class Entry {
      public readonly string fullName;
      public readonly Fn<string> run;

      public Entry(string fullName, Fn<string> run) {
        this.fullName = fullName;
        this.run = run;
      }
    }
  }

  sealed class DebugSequenceWatcher : MonoBehaviour {
    DConsole.DebugSequenceMouseData data;
    Action onComplete;
    int progress;

    public void init(DConsole.DebugSequenceMouseData data, Action onComplete) {
      this.data = data;
      this.onComplete = onComplete;
    }

    void Update() {
      if (onComplete == null || !Input.GetMouseButtonDown(0)) return;
      var region = data.regionOf(Input.mousePosition);
      if (region == data.sequence[progress]) progress++;
      else progress = region == data.sequence[0] ? 1 : 0;
      if (progress == data.sequence.Count) {
        progress = 0;
        onComplete();
      }
    }
  }

  /// <summary>Registers entries of one group.</summary>
  public sealed class DConsoleRegistrar {
    readonly DConsole console;
    readonly string group;

    public DConsoleRegistrar(DConsole console, string group) {
      this.console = console;
      this.group = group;
    }

    static string show<A>(A a) => a is string s ? s : a.asDebugString();

    public void register<A>(string name, Fn<A> run) => console.add(group, name, () => show(run()));

    public void register(string name, Action run) => console.add(group, name, () => {
      run();
      return "";
    });

    /// <summary>Runs on the object when there is one; otherwise says that there is none.</summary>
    public void register<Obj>(string name, HasObjFn<Obj> objOpt, Act<Obj> run) =>
      console.add(group, name, () => objOpt().fold(
        () => $"No {typeof(Obj).Name} to run this on.",
        obj => { run(obj); return ""; }
      ));

    /// <summary>Each run flips the value and shows the new one.</summary>
    public void registerToggle(string name, Fn<bool> getter, Act<bool> setter) =>
      console.add(group, name, () => {
        setter(!getter());
        return show(getter());
      });

    public void registerToggle(string name, Ref<bool> reference) =>
      registerToggle(name, () => reference.value, v => reference.value = v);

    /// <summary>
    /// For dangerous actions: the action runs only on the `times`-th run in a row; the runs
    /// before it show how many are left.
    /// </summary>
    public void registerCountdown(string name, int times, Action act) {
      var left = times;
      console.add(group, name, () => {
        left--;
        if (left > 0) return $"Run {left} more time(s) to do it.";
        left = times;
        act();
        return "";
      });
    }
  }
}
