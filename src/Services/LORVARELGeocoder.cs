/*
 * Provides two geocoders: a no-op one whose country code future is left unfulfilled, and a real
 * one that reads the country once, when its static instance is created.
 */
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Services {
    public class LORVARELGeocoderNoOp : ITLPGeocoder {
        LORVARELGeocoderNoOp() { }

        public Future<Option<string>> androidCountryCode { get; } =
            Future<Option<string>>.unfulfilled;

        public static readonly LORVARELGeocoderNoOp instance = new LORVARELGeocoderNoOp();
    }

    public class LORVARELGeocoder : ITLPGeocoder {
        public Future<Option<string>> androidCountryCode { get; }

        LORVARELGeocoder() {
            // Off Android the answer is an immediate None. On Android the phone's country ISO is
            // used when present; otherwise the country from the last known location is awaited,
            // with its right value flattened, so a left result or a missing code becomes None.
            androidCountryCode =
                Application.platform != RuntimePlatform.Android
                    ? Future.successful(Option<string>.None)
                    : AndroidActivity.current.telephonyManager.phoneCountryIso.fold(
                        () => LORVARELBridge
                              .countryCodeFromLastKnownLocation
                              .map(_ => _.rightValue.flatten())
                        , country =>
                            Future.successful(F.some(country))
                    );
        }

        public static readonly ITLPGeocoder instance = new LORVARELGeocoder();
    }
}
