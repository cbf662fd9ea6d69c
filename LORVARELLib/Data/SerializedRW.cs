using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>Turns values into text and back; reading fails (None) on text it can't parse.</summary>
  public interface ISerializedRW<A> {
    string serialize(A a);
    Option<A> deserialize(string serialized);
  }

  public static class SerializedRW {
    public static readonly ISerializedRW<string> str = lambda(s => s, s => s.some());

    public static ISerializedRW<A> lambda<A>(Fn<A, string> serialize, Fn<string, Option<A>> deserialize) =>
      new Lambda<A>(serialize, deserialize);

    /// <summary>
    /// An enum value stored by name, so adding or reordering values never changes what a stored
    /// value means; a name the enum doesn't have reads as None.
    /// </summary>
    public static ISerializedRW<A> enumByName<A>() where A : struct, Enum => lambda<A>(
      a => a.ToString(),
      s => Enum.TryParse(s, out A a) && Enum.IsDefined(a) ? a.some() : Option<A>.None
    );

    sealed class Lambda<A> : ISerializedRW<A> {
      readonly Fn<A, string> _serialize;
      readonly Fn<string, Option<A>> _deserialize;

      public Lambda(Fn<A, string> serialize, Fn<string, Option<A>> deserialize) {
        _serialize = serialize;
        _deserialize = deserialize;
      }

      public string serialize(A a) => _serialize(a);
      public Option<A> deserialize(string serialized) => _deserialize(serialized);
    }
  }
}
