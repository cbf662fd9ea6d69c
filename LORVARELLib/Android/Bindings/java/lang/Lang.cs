using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  public class Throwable : JavaBinding {
    public Throwable(AndroidJavaObject java) : base(java) { }

    public string message => java.Call<string>("getMessage");
  }

  /// <summary>A Java enum value; subclasses get theirs from an EnumBuilder.</summary>
  public class Enum : JavaBinding {
    protected Enum(AndroidJavaObject java) : base(java) { }
  }

  public static class EnumBuilder {
    public static EnumBuilder<A> a<A>(string javaClassName, Fn<AndroidJavaObject, A> create) =>
      new EnumBuilder<A>(javaClassName, create);
  }

  /// <summary>Makes the C# values of one Java enum class from its static fields.</summary>
  public sealed class EnumBuilder<A> {
    readonly AndroidJavaClass klass;
    readonly Fn<AndroidJavaObject, A> create;

    public EnumBuilder(string javaClassName, Fn<AndroidJavaObject, A> create) {
      klass = new AndroidJavaClass(javaClassName);
      this.create = create;
    }

    public A a(string fieldName) => create(klass.GetStatic<AndroidJavaObject>(fieldName));
  }

  /// <summary>One frame of a Java stack trace, shown the way Java prints it.</summary>
  public struct StackTraceElement {
    readonly string declaringClass, methodName, fileName;
    readonly int lineNumber;

    public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber) {
      this.declaringClass = declaringClass;
      this.methodName = methodName;
      this.fileName = fileName;
      this.lineNumber = lineNumber;
    }

    public AndroidJavaObject asJava() => new AndroidJavaObject(
      "java.lang.StackTraceElement", declaringClass, methodName, fileName, lineNumber
    );

    public override string ToString() =>
      $"{declaringClass}.{methodName}(" +
      (fileName == null ? "Unknown Source" : lineNumber >= 0 ? $"{fileName}:{lineNumber}" : fileName) +
      ")";
  }
}
