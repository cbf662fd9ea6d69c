// Stand-in for the analytics servers (Google Analytics, Crunchy). There is no server here: it
// records each event it is sent, with its parameters, and writes it to the console.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace com.beltelor.LORVARELGame.Analytics {
  public sealed class AnalyticsBackendStandIn : IAnalyticsBackend {
    readonly string name;
    readonly List<AnalyticsEvent> _sent = new List<AnalyticsEvent>();

    public AnalyticsBackendStandIn(string name) {
      this.name = name;
    }

    /// <summary>Every event sent so far, oldest first.</summary>
    public ImmutableList<AnalyticsEvent> sent => _sent.ToImmutableList();

    /// <summary>Answers with the event's number at this backend and the event.</summary>
    public string send(AnalyticsEvent e) {
      _sent.Add(e);
      var answer = $"{name} #{_sent.Count}: {e}";
      Console.WriteLine($"[analytics] {answer}");
      return answer;
    }
  }
}
