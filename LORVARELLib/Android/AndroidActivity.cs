using System;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  /// <summary>The game's Android activity.</summary>
  public sealed class AndroidActivity : JavaBinding {
    AndroidActivity(AndroidJavaObject java) : base(java) { }

    /// <summary>The engine's player keeps the running activity in its static currentActivity.</summary>
    public static AndroidActivity current => new AndroidActivity(
      new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity")
    );

    public string packageName => java.Call<string>("getPackageName");

    public TelephonyManager telephonyManager =>
      new TelephonyManager(java.Call<AndroidJavaObject>("getSystemService", "phone"));

    /// <summary>The app's version name, from its package info.</summary>
    public static string versionName {
      get {
        var activity = current;
        return activity.java
          .Call<AndroidJavaObject>("getPackageManager")
          .Call<AndroidJavaObject>("getPackageInfo", activity.packageName, 0)
          .Get<string>("versionName");
      }
    }

    /// <summary>
    /// The install referrer (a query string, e.g. "utm_source=x&amp;utm_medium=y") that the
    /// library's receiver (com.beltelor.tlplib.referrer.InstallReferrerReceiver) stored when the
    /// store installed the app; None if none was stored.
    /// </summary>
    public static Option<string> installReferrer {
      get => new AndroidJavaClass("com.beltelor.tlplib.referrer.InstallReferrerReceiver")
        .CallStatic<string>("getReferrer", current.java).nonEmptyOpt();
    }

    // On a device the action would be queued to the Java UI thread. Here there is only the one
    // thread, so it runs at once and everything queued after it runs after it, as on a device.
    public static void runOnUI(Action action) => action();

    public static Future<A> runOnUI<A>(Fn<A> f) => Future.successful(f());
  }

  /// <summary>android.telephony.TelephonyManager.</summary>
  public sealed class TelephonyManager : JavaBinding {
    public enum PhoneType { None = 0, GSM = 1, CDMA = 2, SIP = 3 }

    public TelephonyManager(AndroidJavaObject java) : base(java) { }

    // Java answers "" when it does not know.
    Option<string> str(string method) => java.Call<string>(method).nonEmptyOpt();

    public Option<string> simCountryIso => str("getSimCountryIso");
    public Option<string> networkCountryIso => str("getNetworkCountryIso");
    public PhoneType phoneType => (PhoneType) java.Call<int>("getPhoneType");

    /// <summary>
    /// The country of the phone: the SIM's, else the network's. On CDMA networks the network
    /// country is unreliable, so there only the SIM's counts. The network is asked only when the
    /// SIM gives none, each Java call being a trip over the bridge.
    /// </summary>
    public Option<string> phoneCountryIso {
      get {
        var sim = simCountryIso;
        return sim.isSome || phoneType == PhoneType.CDMA ? sim : networkCountryIso;
      }
    }
  }
}
