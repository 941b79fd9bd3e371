// Stand-in for the Unity engine's object model, which no package registry serves: GameObjects,
// components and scenes live in plain lists, and EngineHost plays the player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    /// <summary>Base of every engine object. A destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.DestroyTree();
                return;
            }
            (obj as MonoBehaviour)?.Call("OnDestroy");
            (obj as Component)?.gameObject.attached.Remove((Component)obj);
            obj.destroyed = true;
        }

        /// <summary>Moves the object's root into the scene that no scene load destroys.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.ownScene = SceneManager.kept;
        }

        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.destroyed;
            var bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject not yet destroyed, in the order they were made.</summary>
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> attached = new List<Component>();
        internal Scene ownScene = SceneManager.active;
        private bool active = true;

        public GameObject(string name) : this(name, new Type[0]) { }

        /// <summary>Asked for a RectTransform, the object gets one in place of a plain Transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            live.Add(this);
            attached.Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            attached[0].gameObject = this;
            foreach (var type in components.Where(type => !typeof(Transform).IsAssignableFrom(type))) AddComponent(type);
        }

        public Transform transform => (Transform)attached[0];
        public Scene scene => transform.root.gameObject.ownScene;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Awake runs as the component is added, as Unity does on an active object.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            attached.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        /// <summary>Components of this object and its children, skipping inactive objects as Unity does by default.</summary>
        public T[] GetComponentsInChildren<T>() =>
            Tree().Where(go => go.activeInHierarchy).SelectMany(go => go.attached.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Tree()));

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var behaviour in attached.OfType<MonoBehaviour>()) behaviour.Call("OnDestroy");
            foreach (var component in attached) component.destroyed = true;
            destroyed = true;
            live.Remove(this);
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary>The first T on this object or one of its parents.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (var at = transform; at != null; at = at.parent)
            {
                var found = at.gameObject.attached.OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Calls a message method such as Update, private ones too, as Unity does.</summary>
        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>Plain transforms stay at the origin, so local points are world points.</summary>
        public virtual Vector3 TransformPoint(Vector3 position) => position;
    }

    public static class Resources
    {
        /// <summary>Every live object of type T, on inactive GameObjects too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.live.SelectMany(go => go.attached.Prepend<Object>(go)).OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    /// <summary>The host's part of the player loop, which Unity itself plays in a game.</summary>
    public static class EngineHost
    {
        /// <summary>Runs one frame: time advances, then Update is called on every live behaviour of an active object.</summary>
        public static void RunFrame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            var behaviours = GameObject.live.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.attached.OfType<MonoBehaviour>()).ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour != null) behaviour.Call("Update");
            }
        }

        /// <summary>A clean world: every object destroyed, kept ones too, and time back at zero.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.live.ToArray()) go.DestroyTree();
            RenderSettings.sun = null;
            Time.unscaledTime = Time.unscaledDeltaTime = 0f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private static int count;
        internal readonly int handle;

        internal Scene(string name)
        {
            this.name = name;
            handle = ++count;
        }

        public string name { get; }

        public GameObject[] GetRootGameObjects()
        {
            var own = handle;
            return GameObject.live.Where(go => go.transform.parent == null && go.scene.handle == own).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly Scene kept = new Scene("DontDestroyOnLoad");
        internal static Scene active = new Scene("Untitled");

        /// <summary>Destroys every root object but those kept by DontDestroyOnLoad, and starts the named scene.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in GameObject.live.ToArray())
            {
                if (go.transform.parent == null && go.scene.handle != kept.handle) go.DestroyTree();
            }
            active = new Scene(sceneName);
        }
    }
}
