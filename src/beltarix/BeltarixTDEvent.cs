/*
 * Plain holder pairing an event name with its parameter dictionary. The dictionary is kept as the
 * same reference that was passed in, so later changes to it show through.
 */
using System.Collections.Generic;

namespace com.beltelor.LORVARELGame.beltarix {
  public class BeltarixTDEvent : IBeltarixTDEvent {
    public string eventName { get; }
    public IDictionary<string, string> beltarixParams { get; }

    public BeltarixTDEvent(
      string eventName, IDictionary<string, string> beltarixParams
    ) {
      this.eventName = eventName;
      this.beltarixParams = beltarixParams;
    }
  }
}
