/*
 * Chooses the billing implementation: the editor gets EditorTLPIAB, builds without init data get
 * the FakeTLPIAB singleton, and builds with data get TLPIABOpenIAB.Initial with the analytics,
 * IAPs and sweet pricing.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Logic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab {
    public static class TLPIAB {
        public static ITLPIAB create(
            LORVARELAnalytics analytics, Option<InitData> opts, ImmutableArray<IAP> iaps,
            Option<SweetPricingInitialized> sweetPricing
        ) {
            return Application.isEditor
                ? new EditorTLPIAB(sweetPricing)
                : opts.fold(
                    (ITLPIAB) FakeTLPIAB.instance,
                    data =>
                        new TLPIABOpenIAB.Initial(analytics, data, iaps, sweetPricing)
                );
        }

        public struct InitData {
            /// <summary>
            /// The left side carries the iOS settings, which hold no data, and the right side
            /// carries the Android public key.
            /// </summary>
            public readonly Either<IOSInitData, AndroidInitData> os;

            public InitData(Either<IOSInitData, AndroidInitData> os) {
                this.os = os;
            }
        }

        /// <summary>
        /// Has no fields, so its shared instance serves as the left side of InitData.
        /// </summary>
        public struct IOSInitData {
            public static readonly IOSInitData instance = new IOSInitData();
        }

        public struct AndroidInitData {
            public readonly string publicKey;

            public AndroidInitData(string publicKey) {
                this.publicKey = publicKey;
            }
        }
    }
}
