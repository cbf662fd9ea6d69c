namespace com.beltelor.LORVARELLib.Components.Interfaces {
  /// <summary>
  /// The engine's OnValidate message (an inspector value changed), for objects that are not
  /// MonoBehaviours themselves and get it passed on by their owner.
  /// </summary>
  public interface IMB_OnValidate {
    void OnValidate();
  }
}
