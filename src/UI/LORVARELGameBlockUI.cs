using UnityEngine;

namespace com.beltelor.LORVARELGame {
  /// <summary>
  /// Covers the screen so the game's UI gets no input, e.g. while an ad is up, with a spinner
  /// that can be shown on it. Loaded from the "LORVARELGame BlockUI" prefab.
  /// </summary>
  public class LORVARELGameBlockUI : MonoBehaviour {
    public Transform spinner;

    void Awake() {
      // The prefab's art is not in this build: its placeholder comes without a spinner, so a
      // blank one is made here.
      if (spinner == null) {
        var go = new GameObject("Spinner");
        go.transform.SetParent(transform);
        spinner = go.transform;
      }
    }
  }

  /// <summary>How the UI is blocked: with or without the spinner.</summary>
  public struct BlockUI {
    public readonly bool showSpinner;

    public BlockUI(bool showSpinner) {
      this.showSpinner = showSpinner;
    }

    public override string ToString() => $"{nameof(BlockUI)}({nameof(showSpinner)}: {showSpinner})";
  }
}
