// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaException). There is no JVM: the host registers C# objects that play Java classes
// (stand-in-only AndroidJavaHost); calls reach the player's member of that name by reflection.
// Calls on an unregistered class or on an object with no player do nothing and return default
// (an empty AndroidJavaObject where one is asked for, so that chains of calls do nothing too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class AndroidJavaException : Exception {
    public AndroidJavaException(string message) : base(message) { }
  }

  public class AndroidJavaObject {
    internal readonly string className;

    public AndroidJavaObject(string className, params object[] args) {
      this.className = className;
      player = AndroidJavaHost.construct(className, args);
    }

    internal AndroidJavaObject(string className, object player, bool wrapped) {
      this.className = className;
      this.player = player;
    }

    /// Stand-in only: the C# object that plays this Java object (null when nothing plays it).
    public virtual object player { get; }
    object statics => AndroidJavaHost.statics(className);

    public void Call(string methodName, params object[] args) => JavaPlayers.call(player, methodName, args);
    public T Call<T>(string methodName, params object[] args) => JavaPlayers.call<T>(player, methodName, args);
    public void CallStatic(string methodName, params object[] args) => JavaPlayers.call(statics, methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) => JavaPlayers.call<T>(statics, methodName, args);
    public T Get<T>(string fieldName) => JavaPlayers.get<T>(player, fieldName);
    public T GetStatic<T>(string fieldName) => JavaPlayers.get<T>(statics, fieldName);
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className, null, true) { }

    /// The class's statics player, looked up at each call so a later registration is seen.
    public override object player => AndroidJavaHost.statics(className);
  }

  public class AndroidJavaProxy {
    public readonly AndroidJavaClass javaInterface;

    public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }

    /// As Java calls a listener: the C# method of that name and argument count on this object.
    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      args = args ?? new object[0];
      var result = JavaPlayers.invoke(JavaPlayers.findMethod(GetType(), methodName, args), this, args);
      return result == null ? null : AndroidJavaHost.wrap(result);
    }
  }

  /// Stand-in only: the host's registry of the C# objects that play Java classes.
  public static class AndroidJavaHost {
    static readonly Dictionary<string, object> classes = new Dictionary<string, object>();
    static readonly Dictionary<string, Func<object[], object>> constructors =
      new Dictionary<string, Func<object[], object>>();

    /// `statics` plays the class's static methods and fields (and AndroidJavaClass calls).
    public static void registerClass(string className, object statics) => classes[className] = statics;

    /// `ctor` plays `new AndroidJavaObject(className, args)`; what it returns plays the object.
    public static void registerConstructor(string className, Func<object[], object> ctor) =>
      constructors[className] = ctor;

    /// A Java object played by `player`, as Java would hand one to C#.
    public static AndroidJavaObject wrap(object player) =>
      player as AndroidJavaObject ?? new AndroidJavaObject(player.GetType().FullName, player, true);

    public static void reset() {
      classes.Clear();
      constructors.Clear();
    }

    internal static object statics(string className) => classes.TryGetValue(className, out var statics) ? statics : null;

    internal static object construct(string className, object[] args) =>
      constructors.TryGetValue(className, out var ctor) ? ctor(args) : null;
  }

  static class JavaPlayers {
    const BindingFlags ANY =
      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static IEnumerable<MemberInfo> members(Type type) {
      for (var t = type; t != null; t = t.BaseType)
        foreach (var m in t.GetMembers(ANY)) yield return m;
    }

    internal static MethodInfo findMethod(Type type, string name, object[] args) =>
      (MethodInfo) members(type).FirstOrDefault(m =>
        m is MethodInfo mi && m.Name == name && mi.GetParameters().Length == args.Length
      );

    /// Java objects reach C# as AndroidJavaObjects; everything else as it is.
    internal static object invoke(MethodInfo method, object target, object[] args) {
      var parameters = method.GetParameters();
      var converted = args.Select((a, i) =>
        parameters[i].ParameterType == typeof(AndroidJavaObject) && a != null ? AndroidJavaHost.wrap(a) : a
      ).ToArray();
      try { return method.Invoke(target, converted); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    internal static object call(object player, string name, object[] args) {
      if (player == null) return null;
      var method = findMethod(player.GetType(), name, args);
      if (method != null) return invoke(method, player, args);
      // Every Java object has toString.
      if (name == "toString" && args.Length == 0) return player.ToString();
      throw new AndroidJavaException(
        $"java.lang.NoSuchMethodError: no method with name='{name}' and {args.Length} arguments in {player.GetType()}"
      );
    }

    internal static T call<T>(object player, string name, object[] args) => result<T>(player, () => call(player, name, args));

    internal static T get<T>(object player, string name) => result<T>(player, () => {
      var member = members(player.GetType()).First(m => m.Name == name && (m is FieldInfo || m is PropertyInfo));
      return member is FieldInfo f ? f.GetValue(player) : ((PropertyInfo) member).GetValue(player);
    });

    /// With no player: an empty AndroidJavaObject where one is asked for, else default.
    static T result<T>(object player, Func<object> run) {
      if (player == null)
        return typeof(T) == typeof(AndroidJavaObject)
          ? (T) (object) new AndroidJavaObject(null, null, true)
          : default(T);
      var value = run();
      if (value == null) return default(T);
      return typeof(T) == typeof(AndroidJavaObject) ? (T) (object) AndroidJavaHost.wrap(value) : (T) value;
    }
  }
}
