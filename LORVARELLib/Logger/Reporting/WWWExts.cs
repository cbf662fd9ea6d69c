using System.Collections;
using System.Text;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  public static class WWWExts {
    /// <summary>
    /// Fire-and-forget requests have no caller waiting on them, so their outcome is logged here
    /// once the request is done: a failure as a warning, a success at debug level.
    /// </summary>
    public static void trackWWWSend(this WWW www, string prefix, WWWForm form) =>
      ASync.StartCoroutine(track(www, prefix, form));

    static IEnumerator track(WWW www, string prefix, WWWForm form) {
      while (!www.isDone) yield return null;
      // The form's body is in the message, so the log says what was (or was not) sent.
      string sent() => Encoding.UTF8.GetString(form.data);
      if (www.error != null) {
        if (Log.isWarn) Log.warn($"{prefix} send of '{sent()}' to {www.url} failed with: {www.error}");
      }
      else if (Log.isDebug) Log.rdebug($"{prefix} send of '{sent()}' to {www.url} succeeded: {www.text}");
    }
  }
}
