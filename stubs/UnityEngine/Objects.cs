// Stand-in for UnityEngine's scene objects: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, and Resources (a registered asset, or a blank placeholder for missing art).
// Message methods (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) are found by reflection
// at any access level, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    static int lastInstanceId;
    int instanceId = ++lastInstanceId;
    internal bool isDestroyed;

    public virtual string name { get; set; }

    public int GetInstanceID() => instanceId;

    public override string ToString() => $"{name} ({GetType().FullName})";

    public override bool Equals(object other) => other is Object o ? this == o : other == null && isDestroyed;
    public override int GetHashCode() => instanceId;

    /// A destroyed object compares equal to null, as in Unity.
    public static bool operator ==(Object a, Object b) {
      var aNull = (object) a == null || a.isDestroyed;
      var bNull = (object) b == null || b.isDestroyed;
      if (aNull || bNull) return aNull && bNull;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;

    internal Object shallowClone() {
      var clone = (Object) MemberwiseClone();
      clone.instanceId = ++lastInstanceId;
      return clone;
    }

    /// Copies a GameObject with its children and components (or the GameObject of a component,
    /// returning the copied component); references inside the copy to objects of the original
    /// hierarchy point to their copies.
    public static T Instantiate<T>(T original) where T : Object {
      switch (original) {
        case GameObject go: return (T) (Object) Objects.instantiate(go).Item1;
        case Component c:
          var (_, map) = Objects.instantiate(c.gameObject);
          return (T) map[c];
        default: return (T) original.shallowClone();
      }
    }

    public static void Destroy(Object obj) {
      switch (obj) {
        case null: return;
        case GameObject go: Objects.destroy(go); break;
        case Transform t: Debug.LogError("Destroying the transform component is not permitted. Cannot destroy " + t.name); break;
        case Component c: Objects.destroy(c); break;
        default: obj.isDestroyed = true; break;
      }
    }

    /// There are no scene loads here, so every object already lives until destroyed; the flag is
    /// kept as Unity keeps it.
    public static void DontDestroyOnLoad(Object target) {
      switch (target) {
        case GameObject go: go.dontDestroyOnLoad = true; break;
        case Component c: c.gameObject.dontDestroyOnLoad = true; break;
      }
    }
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool dontDestroyOnLoad;
    string _name;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) {
      _name = name;
      activeSelf = true;
      transform = new Transform();
      transform.gameObject = this;
      components.Add(transform);
      Objects.gameObjects.Add(this);
    }

    public override string name { get => _name; set => _name = value; }
    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    public bool activeSelf { get; private set; }
    public bool activeInHierarchy =>
      !isDestroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

    public Component AddComponent(Type type) {
      var component = (Component) Activator.CreateInstance(type, true);
      component.gameObject = this;
      components.Add(component);
      if (component is Behaviour b) Objects.behaviours.Add(b);
      if (activeInHierarchy) Objects.activate(component);
      return component;
    }

    public T GetComponent<T>() => (T) (object) GetComponent(typeof(T));
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

    public void SetActive(bool value) {
      if (value == activeSelf) return;
      var wasActive = activeInHierarchy;
      activeSelf = value;
      if (activeInHierarchy != wasActive) Objects.activeChanged(this, activeInHierarchy);
    }

    internal void activeSelfSilently(bool value) => activeSelf = value;

    /// Calls the method of that name on every MonoBehaviour of this object.
    public void SendMessage(string methodName, object value) {
      var received = false;
      foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) {
        var method = Objects.findMethod(behaviour.GetType(), methodName, value == null ? -1 : 1);
        if (method == null) continue;
        var parameters = method.GetParameters();
        method.Invoke(behaviour, parameters.Length == 0 ? new object[0] : new[] { value });
        received = true;
      }
      if (!received) Debug.LogError($"SendMessage {methodName} has no receiver!");
    }

    /// The first active object of that name.
    public static GameObject Find(string name) =>
      Objects.gameObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
  }

  public class Component : Object {
    internal bool awoken;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
  }

  public class Transform : Component {
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent {
      get => _parent;
      set => SetParent(value);
    }
    Transform _parent;

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent) => SetParent(newParent, true);

    internal void parentSilently(Transform newParent) {
      _parent = newParent;
      newParent.children.Add(this);
    }

    public void SetParent(Transform newParent, bool worldPositionStays) {
      var wasActive = gameObject.activeInHierarchy;
      _parent?.children.Remove(this);
      _parent = newParent;
      newParent?.children.Add(this);
      if (gameObject.activeInHierarchy != wasActive) Objects.activeChanged(gameObject, !wasActive);
    }
  }

  public class Behaviour : Component {
    bool _enabled = true;
    internal bool started;

    public bool enabled {
      get => _enabled;
      set {
        if (value == _enabled) return;
        _enabled = value;
        if (gameObject.activeInHierarchy && awoken) Objects.message(this, value ? "OnEnable" : "OnDisable");
      }
    }

    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;

    internal void runUpdate() {
      if (isDestroyed || !isActiveAndEnabled) return;
      if (!started) {
        started = true;
        Objects.message(this, "Start");
        if (isDestroyed || !isActiveAndEnabled) return;
      }
      Objects.message(this, "Update");
    }
  }

  public class MonoBehaviour : Behaviour {
    public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.start(this, routine);
    public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.stop(routine); }
    public void StopAllCoroutines() => Coroutines.stopAll(this);
  }

  public static class Resources {
    static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    /// A registered asset as it is; missing art is a blank placeholder (a component on a new
    /// object named `path`, or a bare GameObject), made once per path.
    public static T Load<T>(string path) where T : Object {
      if (!assets.TryGetValue(path, out var asset)) {
        if (typeof(Component).IsAssignableFrom(typeof(T))) asset = new GameObject(path).AddComponent(typeof(T));
        else if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object)) asset = new GameObject(path);
        else return null;
        assets[path] = asset;
      }
      if (asset is T t) return t;
      if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
      if (asset is Component c && typeof(T) == typeof(GameObject)) return (T) (Object) c.gameObject;
      return null;
    }

    /// Stand-in only: the host provides an asset at `path`.
    public static void register(string path, Object asset) => assets[path] = asset;

    internal static void reset() => assets.Clear();
  }

  /// The live scene and the object life cycle.
  static class Objects {
    internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    internal static readonly List<Behaviour> behaviours = new List<Behaviour>();

    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// A method by name through the type hierarchy; argCount -1 takes zero or one parameter.
    internal static MethodInfo findMethod(Type type, string name, int argCount) {
      for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
        var method = t.GetMethods(ANY | BindingFlags.DeclaredOnly).FirstOrDefault(m =>
          m.Name == name && (argCount == -1 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argCount)
        );
        if (method != null) return method;
        if (argCount == 1) {
          method = t.GetMethods(ANY | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
          if (method != null) return method;
        }
      }
      return null;
    }

    internal static void message(Component component, string name) {
      if (!(component is MonoBehaviour)) return;
      var method = findMethod(component.GetType(), name, 0);
      if (method == null) return;
      try { method.Invoke(component, new object[0]); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    /// First activation runs Awake; each activation of an enabled behaviour runs OnEnable.
    internal static void activate(Component c) {
      if (!c.awoken) {
        c.awoken = true;
        message(c, "Awake");
      }
      if (!c.isDestroyed && c is Behaviour b && b.enabled) message(c, "OnEnable");
    }

    internal static void activeChanged(GameObject go, bool active) {
      foreach (var c in go.components.ToArray()) {
        if (c.isDestroyed) continue;
        if (active) activate(c);
        else {
          if (c is Behaviour b && b.enabled && c.awoken) message(c, "OnDisable");
          if (c is MonoBehaviour mb) Coroutines.stopAll(mb);
        }
      }
      foreach (var child in go.transform.children.ToArray())
        if (child.gameObject.activeSelf) activeChanged(child.gameObject, active);
    }

    internal static void destroy(GameObject go) {
      if (go.isDestroyed) return;
      foreach (var child in go.transform.children.ToArray()) destroy(child.gameObject);
      var wasActive = go.activeInHierarchy;
      foreach (var c in go.components.ToArray()) destroyComponent(c, wasActive);
      go.transform.parent?.children.Remove(go.transform);
      go.isDestroyed = true;
      gameObjects.Remove(go);
    }

    internal static void destroy(Component c) {
      if (c.isDestroyed) return;
      destroyComponent(c, c.gameObject.activeInHierarchy);
      c.gameObject.components.Remove(c);
    }

    static void destroyComponent(Component c, bool active) {
      if (c is Behaviour b) {
        if (active && b.enabled && c.awoken) message(c, "OnDisable");
        if (c.awoken) message(c, "OnDestroy");
        if (c is MonoBehaviour mb) Coroutines.stopAll(mb);
        behaviours.Remove(b);
      }
      c.isDestroyed = true;
    }

    /// Copies `original` and its children; returns the copy and the map original -> copy.
    internal static (GameObject, Dictionary<Object, Object>) instantiate(GameObject original) {
      var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
      var root = copy(original, null, map, original.name + "(Clone)");
      // Fields pointing into the original hierarchy now point into the copy.
      foreach (var clone in map.Values.OfType<Component>().Where(c => !(c is Transform)))
        for (var t = clone.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
          foreach (var field in t.GetFields(ANY | BindingFlags.DeclaredOnly))
            if (field.GetValue(clone) is Object o && map.TryGetValue(o, out var copyOfO))
              field.SetValue(clone, copyOfO);
      if (root.activeInHierarchy) activeChanged(root, true);
      return (root, map);
    }

    static GameObject copy(GameObject original, Transform parent, Dictionary<Object, Object> map, string name) {
      var go = new GameObject(name);
      map[original] = go;
      map[original.transform] = go.transform;
      go.activeSelfSilently(original.activeSelf);
      if (parent != null) {
        go.transform.parentSilently(parent);
      }
      foreach (var c in original.components.Where(c => !(c is Transform))) {
        var clone = (Component) c.shallowClone();
        clone.gameObject = go;
        clone.awoken = false;
        if (clone is Behaviour b) {
          b.started = false;
          behaviours.Add(b);
        }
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
