// Stand-in for UnityEngine's serialization and inspector attributes (SerializeField,
// HideInInspector, RangeAttribute, UnityEngine.Serialization.FormerlySerializedAs). They only
// mark code for Unity's serializer and editor, neither of which exists here.
using System;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute { }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HideInInspector : Attribute { }

  public abstract class PropertyAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class RangeAttribute : PropertyAttribute {
    public readonly float min, max;

    public RangeAttribute(float min, float max) {
      this.min = min;
      this.max = max;
    }
  }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class FormerlySerializedAsAttribute : Attribute {
    public string oldName { get; }
    public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
  }
}
