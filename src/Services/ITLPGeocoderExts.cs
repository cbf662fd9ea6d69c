/*
 * Looks up the device country code for geocoding, with a debug console override kept in player
 * prefs that takes precedence over the geocoder's own lookup.
 */
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Services {
    public static class ITLPGeocoderExts {
        /// <summary>
        /// Loaded at construction, so an override saved in an earlier session applies at once; None
        /// means no override.
        /// </summary>
        static readonly PrefVal<Option<string>> countryCodeOverride =
            PrefVal.player.create(
                "ITLPGeocoderExts_countryCodeOverride",
                Option<string>.None,
                PrefValRW.opt(SerializedRW.str),
                loadOnConstruction: true
            );

        static ITLPGeocoderExts() {
            // The registrar is filled each time the console is shown: "reset" clears the override,
            // the five codes set it, and "current" returns it.
            DConsole.instance.onShow += dc => {
                var r = dc.registrarFor("ITLPGeocoderExts");

                void register(string code) =>
                    r.register(code, () => countryCodeOverride.value = code.some());

                r.register("reset", () => countryCodeOverride.value = F.none<string>());

                register("us");
                register("in");
                register("br");
                register("uk");
                register("ru");

                r.register("current", () => countryCodeOverride.value);
            };
        }

        /// <summary>
        /// A set override completes immediately with that code; otherwise the geocoder's Android
        /// country code is awaited, and a found code is wrapped in a GeocodeResult.
        /// </summary>
        public static Future<Option<GeocodeResult>> geocode(
            this ITLPGeocoder geocoder
        ) =>
            countryCodeOverride
            .value.fold(
                () => geocoder.androidCountryCode,
                country => Future<Option<string>>.successful(country.some())
            )
            .map(codeOpt => codeOpt.map(code => new GeocodeResult(code)));
    }
}
