// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaRunnable, AndroidJavaException). There is no JVM: the host registers C# objects
// that play Java classes (stand-in-only AndroidJavaHost); calls reach the player's member of
// that name by reflection. Calls on an unregistered class or on an object with no player do
// nothing and return default (an empty AndroidJavaObject where one is asked for, so that chains
// of calls do nothing too).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public delegate void AndroidJavaRunnable();

  public class AndroidJavaException : Exception {
    public AndroidJavaException(string message) : base(message) { }
  }

  public class AndroidJavaObject : IDisposable {
    internal readonly string className;
    readonly object _player;

    public AndroidJavaObject(string className, params object[] args) {
      this.className = className;
      _player = AndroidJavaHost.construct(className, args);
    }

    internal AndroidJavaObject(string className, object player, bool wrapped) {
      this.className = className;
      _player = player;
    }

    /// Stand-in only: the C# object that plays this Java object (null when nothing plays it).
    public virtual object player => disposed ? null : _player;

    public void Call(string methodName, params object[] args) => JavaPlayers.call(player, methodName, args);
    public T Call<T>(string methodName, params object[] args) =>
      JavaPlayers.result<T>(player, () => JavaPlayers.call(player, methodName, args));

    public void CallStatic(string methodName, params object[] args) =>
      JavaPlayers.call(AndroidJavaHost.statics(className), methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) {
      var statics = AndroidJavaHost.statics(className);
      return JavaPlayers.result<T>(statics, () => JavaPlayers.call(statics, methodName, args));
    }

    public T Get<T>(string fieldName) => JavaPlayers.result<T>(player, () => JavaPlayers.get(player, fieldName));
    public void Set<T>(string fieldName, T val) => JavaPlayers.set(player, fieldName, val);

    public T GetStatic<T>(string fieldName) {
      var statics = AndroidJavaHost.statics(className);
      return JavaPlayers.result<T>(statics, () => JavaPlayers.get(statics, fieldName));
    }
    public void SetStatic<T>(string fieldName, T val) => JavaPlayers.set(AndroidJavaHost.statics(className), fieldName, val);

    /// Releases the Java reference: later calls on this object do nothing.
    public void Dispose() => disposed = true;
    bool disposed;

    public override string ToString() => player == null ? $"AndroidJavaObject({className})" : player.ToString();
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className, null, true) { }

    /// The class's statics player, looked up at each call so a later registration is seen.
    public override object player => AndroidJavaHost.statics(className);
  }

  public class AndroidJavaProxy {
    public readonly AndroidJavaClass javaInterface;

    public AndroidJavaProxy(string javaInterface) : this(new AndroidJavaClass(javaInterface)) { }
    public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

    /// As Java calls a listener: the C# method of that name and argument count on this object.
    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      args = args ?? new object[0];
      var method = JavaPlayers.findMethod(GetType(), methodName, args);
      if (method == null)
        throw new Exception($"No such proxy method: {GetType()}.{methodName}({args.Length} arguments)");
      var result = JavaPlayers.invoke(method, this, args);
      return method.ReturnType == typeof(void) ? null : JavaPlayers.toJava(result);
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
      player as AndroidJavaObject ?? new AndroidJavaObject(player?.GetType().FullName, player, true);

    public static void reset() {
      classes.Clear();
      constructors.Clear();
    }

    internal static object statics(string className) =>
      className != null && classes.TryGetValue(className, out var statics) ? statics : null;

    internal static object construct(string className, object[] args) =>
      constructors.TryGetValue(className, out var ctor) ? ctor(args ?? new object[0]) : null;
  }

  static class JavaPlayers {
    const BindingFlags ANY =
      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static IEnumerable<Type> hierarchy(Type type) {
      for (var t = type; t != null; t = t.BaseType) yield return t;
    }

    internal static MethodInfo findMethod(Type type, string name, object[] args) {
      var candidates = hierarchy(type)
        .SelectMany(t => t.GetMethods(ANY))
        .Where(m => m.Name == name && m.GetParameters().Length == args.Length)
        .ToList();
      return candidates.FirstOrDefault(m => accepts(m.GetParameters(), args)) ?? candidates.FirstOrDefault();
    }

    static bool accepts(ParameterInfo[] parameters, object[] args) =>
      parameters.Zip(args, (p, a) =>
        a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)
          || p.ParameterType == typeof(AndroidJavaObject)
      ).All(ok => ok);

    /// Java objects reach C# as AndroidJavaObjects; everything else as it is.
    internal static object invoke(MethodInfo method, object target, object[] args) {
      var parameters = method.GetParameters();
      var converted = args.Select((a, i) =>
        parameters[i].ParameterType == typeof(AndroidJavaObject) && a != null && !(a is AndroidJavaObject)
          ? AndroidJavaHost.wrap(a) : a
      ).ToArray();
      try { return method.Invoke(method.IsStatic ? null : target, converted); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    internal static object call(object player, string name, object[] args) {
      if (player == null) return null;
      args = args ?? new object[0];
      var method = findMethod(player.GetType(), name, args);
      if (method != null) return invoke(method, player, args);
      // Every Java object has toString.
      if (name == "toString" && args.Length == 0) return player.ToString();
      throw new AndroidJavaException(
        $"java.lang.NoSuchMethodError: no method with name='{name}' and {args.Length} arguments in {player.GetType()}"
      );
    }

    internal static object get(object player, string name) {
      var member = fieldOrProperty(player, name);
      return member is FieldInfo f ? f.GetValue(player) : ((PropertyInfo) member).GetValue(player);
    }

    internal static void set(object player, string name, object value) {
      if (player == null) return;
      var member = fieldOrProperty(player, name);
      if (member is FieldInfo f) f.SetValue(player, value);
      else ((PropertyInfo) member).SetValue(player, value);
    }

    static MemberInfo fieldOrProperty(object player, string name) {
      var member = hierarchy(player.GetType())
        .SelectMany(t => t.GetMembers(ANY))
        .FirstOrDefault(m => m.Name == name && (m is FieldInfo || m is PropertyInfo));
      if (member == null)
        throw new AndroidJavaException($"java.lang.NoSuchFieldError: no field with name='{name}' in {player.GetType()}");
      return member;
    }

    internal static AndroidJavaObject toJava(object value) => value == null ? null : AndroidJavaHost.wrap(value);

    /// With no player: an empty AndroidJavaObject where one is asked for, else default.
    internal static T result<T>(object player, Func<object> run) {
      if (player == null)
        return typeof(T) == typeof(AndroidJavaObject)
          ? (T) (object) new AndroidJavaObject(null, null, true)
          : default(T);
      var value = convert(run(), typeof(T));
      return value == null ? default(T) : (T) value;
    }

    static object convert(object value, Type type) {
      if (value == null) return null;
      if (type == typeof(AndroidJavaObject)) return toJava(value);
      if (type.IsInstanceOfType(value)) return value;
      if (type.IsArray && value is IEnumerable items) {
        var elements = items.Cast<object>().Select(i => convert(i, type.GetElementType())).ToArray();
        var array = Array.CreateInstance(type.GetElementType(), elements.Length);
        for (var i = 0; i < elements.Length; i++) array.SetValue(elements[i], i);
        return array;
      }
      if (value is AndroidJavaObject ajo && ajo.player != null) return convert(ajo.player, type);
      return Convert.ChangeType(value, type);
    }
  }
}
