// Stand-in for the engine's UnityEngine assembly, not the engine: only the members that the plugin,
// the host example and the tests call, doing their work on plain objects in memory. It keeps the
// real assembly's name, so the built plugin binds to the real engine inside the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        // Copies the original's whole GameObject under parent, named like the engine names clones;
        // for a component, the copy's matching component comes back.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = source.Copy(parent, source.name + "(Clone)");
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        // The engine takes a destroyed object out of the scene at the end of the frame; here it
        // leaves its parent at once.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.transform.parent = null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object") : this(name, true) => Attach(new Transform());

        GameObject(string name, bool active) { this.name = name; activeSelf = active; }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!activeSelf && !includeInactive) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            // As in the engine, the new component's Awake runs at once.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        // A RectTransform takes the place of the plain Transform, keeping its parent and children.
        void Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform added)
            {
                if (transform != null)
                {
                    added.parent = transform.parent;
                    foreach (var child in transform.children.ToArray()) child.parent = added;
                    transform.parent = null;
                    components.Remove(transform);
                }
                transform = added;
            }
            components.Add(component);
        }

        internal GameObject Copy(Transform parent, string copyName)
        {
            var copy = new GameObject(copyName, activeSelf);
            foreach (var component in components) copy.Attach(component.Copy());
            copy.transform.parent = parent;
            foreach (var child in transform.children) child.gameObject.Copy(copy.transform, child.gameObject.name);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // Each copy keeps its own values, as when the engine instantiates a component; the copy's
        // GameObject attaches it.
        protected internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // A direct child's name or a slash-separated path; null when absent.
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
                if ((current = current.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return current;
        }

        protected internal override Component Copy()
        {
            var copy = (Transform)base.Copy();
            copy.parentTransform = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public class Sprite : Object { }

    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message) : base(message) { }
    }

    public static class Application
    {
        // The engine reads the version from the game's build; the host sets it here.
        public static string version { get; set; }
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}
