using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// One analytics event: its name, which the GA whitelist is matched against, and its parameters
  /// in the order they are sent.
  /// </summary>
  public abstract class AnalyticsEvent {
    public readonly string name;
    public readonly ImmutableArray<KeyValuePair<string, string>> parameters;

    protected AnalyticsEvent(string name, params KeyValuePair<string, string>[] parameters) {
      this.name = name;
      this.parameters = parameters.ToImmutableArray();
    }

    public override string ToString() =>
      $"{name}({string.Join(", ", parameters.Select(kv => $"{kv.Key}={kv.Value}"))})";
  }
}
