using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib {
  public interface ITLPGeocoder {
    /// <summary>The device's country code (ISO 3166-1 alpha-2), if it can be found.</summary>
    Future<Option<string>> androidCountryCode { get; }
  }

  /// <summary>The library's own Java side (com.beltelor.tlplib.LORVARELBridge).</summary>
  public static class LORVARELBridge {
    const string CLASS_NAME = "com.beltelor.tlplib.LORVARELBridge";

    /// <summary>
    /// Geocodes the last known location on the Java side, which answers later through a listener.
    /// Left is the Java side's error; Right(None) means there is no known location.
    /// Each read asks anew.
    /// </summary>
    public static Future<Either<string, Option<string>>> countryCodeFromLastKnownLocation =>
      Future.a<Either<string, Option<string>>>(p =>
        new AndroidJavaClass(CLASS_NAME).CallStatic(
          "countryCodeFromLastKnownLocation", new CountryCodeListener(p)
        )
      );

    sealed class CountryCodeListener : AndroidJavaProxy {
      readonly Promise<Either<string, Option<string>>> promise;

      public CountryCodeListener(Promise<Either<string, Option<string>>> promise)
        : base(CLASS_NAME + "$CountryCodeListener") {
        this.promise = promise;
      }

      // Java passes null when there is no known location.
      void onCountryCode(string code) =>
        promise.tryComplete(Either<string, Option<string>>.Right(F.opt(code)));

      void onError(string error) =>
        promise.tryComplete(Either<string, Option<string>>.Left(error));
    }
  }
}
