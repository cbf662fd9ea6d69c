using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Logic {
    /// <summary>Billing where the game gave no store data: it is not supported.</summary>
    public class FakeTLPIAB : ITLPIAB {
        public static readonly FakeTLPIAB instance = new FakeTLPIAB();

        FakeTLPIAB() { }

        public Future<Option<ITLPSupportedIAB>> billingSupported { get; } =
            Future.successful(Option<ITLPSupportedIAB>.None);
    }
}
