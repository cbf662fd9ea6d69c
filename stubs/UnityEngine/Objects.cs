// Stand-in for UnityEngine's scene objects: Object, GameObject, Component, Transform,
// MonoBehaviour, and Resources (a blank placeholder for missing art). The message methods
// called (Awake, Update) are found by reflection at any access level, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    internal bool isDestroyed;

    public string name { get; set; }

    public override bool Equals(object other) => other is Object o ? this == o : other == null && isDestroyed;
    public override int GetHashCode() => base.GetHashCode();

    /// A destroyed object compares equal to null, as in Unity.
    public static bool operator ==(Object a, Object b) {
      var aNull = (object) a == null || a.isDestroyed;
      var bNull = (object) b == null || b.isDestroyed;
      if (aNull || bNull) return aNull && bNull;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    internal Object shallowClone() => (Object) MemberwiseClone();

    /// Copies the component's GameObject with its children and components, returning the copied
    /// component; references inside the copy to objects of the original hierarchy point to
    /// their copies.
    public static T Instantiate<T>(T original) where T : Component =>
      (T) Objects.instantiate(original.gameObject)[original];

    /// There are no scene loads here, so every object already lives until the host resets.
    public static void DontDestroyOnLoad(Object target) { }
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) {
      this.name = name;
      activeSelf = true;
      transform = new Transform();
      transform.gameObject = this;
      components.Add(transform);
      Objects.gameObjects.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; }
    public bool activeInHierarchy =>
      !isDestroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public T AddComponent<T>() where T : Component {
      var component = (T) Activator.CreateInstance(typeof(T), true);
      component.gameObject = this;
      components.Add(component);
      if (component is MonoBehaviour b) Objects.behaviours.Add(b);
      if (activeInHierarchy) Objects.awaken(component);
      return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value) {
      activeSelf = value;
      if (activeInHierarchy) Objects.awaken(this);
    }

    /// Calls the method of that name on every MonoBehaviour of this object.
    public void SendMessage(string methodName, object value) {
      foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) {
        var method = Objects.findMethod(behaviour.GetType(), methodName);
        method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
      }
    }

    /// The first active object of that name.
    public static GameObject Find(string name) =>
      Objects.gameObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
  }

  public class Component : Object {
    internal bool awoken;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
  }

  public class Transform : Component {
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; internal set; }

    public void SetParent(Transform newParent) {
      parent?.children.Remove(this);
      parent = newParent;
      newParent?.children.Add(this);
      if (gameObject.activeInHierarchy) Objects.awaken(gameObject);
    }
  }

  public class MonoBehaviour : Component {
    public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.start(routine);
    public void StopCoroutine(Coroutine routine) => Coroutines.stop(routine);
  }

  public static class Resources {
    static readonly Dictionary<string, Component> assets = new Dictionary<string, Component>();

    /// Missing art is a blank placeholder: the component on a new object named `path`, made
    /// once per path.
    public static T Load<T>(string path) where T : Component {
      if (!assets.TryGetValue(path, out var asset))
        assets[path] = asset = new GameObject(path).AddComponent<T>();
      return (T) asset;
    }

    internal static void reset() => assets.Clear();
  }

  /// The live scene and the object life cycle.
  static class Objects {
    internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    /// A method by name through the type hierarchy, looked up once per type and name (misses
    /// too), since Update is asked for on every behaviour each frame.
    internal static MethodInfo findMethod(Type type, string name) {
      if (methods.TryGetValue((type, name), out var found)) return found;
      MethodInfo method = null;
      for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        method = t.GetMethods(ANY | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name);
      return methods[(type, name)] = method;
    }

    internal static void message(Component component, string name) {
      var method = findMethod(component.GetType(), name);
      if (method == null) return;
      try { method.Invoke(component, null); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    /// Awake runs once, when the component is first active.
    internal static void awaken(Component c) {
      if (c.awoken) return;
      c.awoken = true;
      message(c, "Awake");
    }

    internal static void awaken(GameObject go) {
      foreach (var c in go.components.ToArray()) awaken(c);
      foreach (var child in go.transform.children.ToArray())
        if (child.gameObject.activeSelf) awaken(child.gameObject);
    }

    /// Copies `original` and its children; returns the map original -> copy.
    internal static Dictionary<Object, Object> instantiate(GameObject original) {
      var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
      var root = copy(original, null, map, original.name + "(Clone)");
      // Fields pointing into the original hierarchy now point into the copy.
      foreach (var clone in map.Values.OfType<Component>().Where(c => !(c is Transform)))
        for (var t = clone.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
          foreach (var field in t.GetFields(ANY | BindingFlags.DeclaredOnly))
            if (field.GetValue(clone) is Object o && map.TryGetValue(o, out var copyOfO))
              field.SetValue(clone, copyOfO);
      if (root.activeInHierarchy) awaken(root);
      return map;
    }

    static GameObject copy(GameObject original, Transform parent, Dictionary<Object, Object> map, string name) {
      var go = new GameObject(name);
      map[original] = go;
      map[original.transform] = go.transform;
      go.activeSelf = original.activeSelf;
      // Silently, as Awake waits until the copy is complete.
      if (parent != null) {
        go.transform.parent = parent;
        parent.children.Add(go.transform);
      }
      foreach (var c in original.components.Where(c => !(c is Transform))) {
        var clone = (Component) c.shallowClone();
        clone.gameObject = go;
        clone.awoken = false;
        if (clone is MonoBehaviour b) behaviours.Add(b);
        go.components.Add(clone);
        map[c] = clone;
      }
      foreach (var child in original.transform.children.ToArray())
        copy(child.gameObject, go.transform, map, child.gameObject.name);
      return go;
    }

    internal static void reset() {
      foreach (var go in gameObjects) {
        go.isDestroyed = true;
        foreach (var c in go.components) c.isDestroyed = true;
      }
      gameObjects.Clear();
      behaviours.Clear();
    }
  }
}
