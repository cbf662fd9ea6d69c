/*
 * Checks the geocoder. The device geocoder takes the country from the phone's SIM, network or last
 * location; the tests also cover the console overrides with their pref, and the no-op geocoder.
 * Phone answers the Java calls the code makes by name, and every registered Java class resolves to
 * that same Phone. Fresh loads Stubs, LORVARELLib and LORVARELGame into a new load context, so a
 * test gets new static state and can register console entries again. It reaches their types and
 * statics by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using com.beltelor.LORVARELGame.Services;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using UnityEngine;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  // The game, library and engine afresh: static state as in a new process.
  sealed class Fresh : AssemblyLoadContext {
    /// <summary>
    /// Only these three are loaded into this context from the output folder; returning null leaves
    /// every other assembly to the default context.
    /// </summary>
    protected override Assembly Load(AssemblyName n) =>
      n.Name is "Stubs" or "LORVARELLib" or "LORVARELGame"
        ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, n.Name + ".dll")) : null;

    /// <summary>
    /// Maps a type of this process to its copy here, by assembly name and full name.
    /// </summary>
    public Type T(Type t) => LoadFromAssemblyName(t.Assembly.GetName()).GetType(t.FullName);
    public dynamic S(Type t, string field) => T(t).GetField(field).GetValue(null);
    /// <summary>
    /// Takes the first public static method with that name and argument count; parameter types are
    /// not compared.
    /// </summary>
    public dynamic call(Type t, string m, params object[] a) =>
      T(t).GetMethods().First(x => x.Name == m && x.GetParameters().Length == a.Length).Invoke(null, a);

    /// <summary>
    /// Sets platform on the copy of Application, converting the value to the copy's own
    /// RuntimePlatform.
    /// </summary>
    public Fresh(RuntimePlatform p) =>
      T(typeof(Application)).GetProperty("platform").SetValue(null, Enum.ToObject(T(typeof(RuntimePlatform)), p));
  }

  // Plays the phone's Java side.
  class Phone {
    /// <summary>
    /// Counts calls of the rocq init, which GameStartTests checks.
    /// </summary>
    public int rocq;
    public string sim = "us", net = "gb", loc = "fr";
    /// <summary>
    /// The activity and every system service are this Phone, so all calls land here.
    /// </summary>
    Phone currentActivity => this;
    void initialize(object a) => rocq++;
    string getReferrer(object a) => "utm_source=s";
    Phone getSystemService(string s) => this;
    string getSimCountryIso() => sim;
    string getNetworkCountryIso() => net;
    int getPhoneType() => 1;
    /// <summary>
    /// Without a location it reports an error to the listener instead of a code.
    /// </summary>
    void countryCodeFromLastKnownLocation(AndroidJavaProxy l) =>
      l.Invoke(loc == null ? "onError" : "onCountryCode", new object[] { loc ?? "e" });
    public List<object> firebaseReports = new();
    bool isSingletonInitialized() => true;
    /// <summary>
    /// Keeps the player object behind each reported Java object.
    /// </summary>
    void report(AndroidJavaObject t) => firebaseReports.Add(t.player);

    public Phone android() {
      // Registers this Phone for each Java class used at start and in geocoding.
      foreach (var c in new[] { "com.unity3d.player.UnityPlayer", "io.rocq.sdk.RocqAnalytics",
        "com.beltelor.tlplib.referrer.InstallReferrerReceiver", "com.beltelor.tlplib.LORVARELBridge",
        "com.google.firebase.crash.FirebaseCrash" })
        AndroidJavaHost.registerClass(c, this);
      Application.platform = RuntimePlatform.Android;
      return this;
    }
  }

  public class GeocodingTests : EngineTest {
    // Console entries are registered once per process: run in a Fresh one.
    [Fact]
    public void geocode() {
      var f = new Fresh(RuntimePlatform.Android);
      // The SIM says lt, the network code is empty and there is no location.
      f.call(typeof(AndroidJavaHost), "registerClass", "com.unity3d.player.UnityPlayer", new Phone { sim = "lt", net = "", loc = null });
      // The geocoder's constructor is not public, hence CreateInstance with nonPublic true.
      var device = Activator.CreateInstance(f.T(typeof(LORVARELGeocoder)), true);
      var noOp = f.S(typeof(LORVARELGeocoderNoOp), "instance");
      string geo(object g) => f.call(typeof(ITLPGeocoderExts), "geocode", g).value.ToString();
      string R(string c) => $"Some(Some(GeocodeResult({c})))";
      var dc = f.S(typeof(DConsole), "instance");
      // The device geocoder answers with the SIM country.
      Assert.Equal(R("lt"), geo(device));
      dc.show();
      // Each country entry sets an override, which is kept in a pref and which even the no-op
      // geocoder then returns.
      foreach (var c in new[] { "us", "in", "br", "uk", "ru" }) {
        dc.run("ITLPGeocoderExts/" + c);
        Assert.Equal(R(c), geo(noOp));
      }
      Assert.True(f.call(typeof(PlayerPrefs), "HasKey", "ITLPGeocoderExts_countryCodeOverride"));
      dc.run("ITLPGeocoderExts/reset");
      // After the reset the device geocoder answers from the SIM again.
      Assert.Equal(R("lt"), geo(device));
      // With the override gone, the no-op geocoder gives None, also after the engine is stepped.
      f.call(typeof(Engine), "step", 60f, 3);
      Assert.Equal("None", geo(noOp));
    }

    [Theory]
    [InlineData(false, "br", "de", "Some(None)")]
    [InlineData(true, "br", "de", "Some(Some(br))")]
    [InlineData(true, "", "de", "Some(Some(de))")]
    [InlineData(true, "", null, "Some(None)")]
    public void countryCode(bool android, string iso, string loc, string expected) {
      new Phone { sim = iso, net = "", loc = loc }.android();
      if (!android) Application.platform = RuntimePlatform.LinuxPlayer;
      var g = (ITLPGeocoder) Activator.CreateInstance(typeof(LORVARELGeocoder), true);
      Assert.Equal(expected, g.androidCountryCode.value.ToString());
    }
  }
}
