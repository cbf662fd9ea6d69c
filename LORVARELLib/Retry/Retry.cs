using System;
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Retry {
  /// <summary>Which clock a wait runs on.</summary>
  public enum TimeScale : byte {
    /// <summary>Game time: scaled by Time.timeScale, stopped while the game is paused.</summary>
    Unity,
    /// <summary>Real time, unaffected by Time.timeScale.</summary>
    Realtime
  }

  /// <summary>
  /// Runs op up to maxTries times: the caller reports each failed try with failure(), which
  /// schedules the next try tryInterval seconds later, or, after the last try, calls onFailure.
  /// </summary>
  public sealed class Retry<A> {
    readonly int maxTries;
    readonly float tryInterval;
    readonly Action op;
    readonly Act<A> onFailure;
    readonly TimeScale timeScale;
    int tries;

    public Retry(int maxTries, float tryInterval, Action op, Act<A> onFailure, TimeScale timeScale) {
      this.maxTries = maxTries;
      this.tryInterval = tryInterval;
      this.op = op;
      this.onFailure = onFailure;
      this.timeScale = timeScale;
    }

    public void start() {
      tries = 1;
      op();
    }

    /// <summary>The message is only needed after the last try, so it is made only then.</summary>
    public void failure(Fn<A> msg) {
      if (tries < maxTries) {
        tries++;
        ASync.StartCoroutine(retryLater());
      }
      else onFailure(msg());
    }

    IEnumerator retryLater() {
      if (timeScale == TimeScale.Realtime) yield return new WaitForSecondsRealtime(tryInterval);
      else yield return new WaitForSeconds(tryInterval);
      op();
    }
  }
}
