// Stands in for the Unity engine: Object, GameObject, Component and MonoBehaviour, with the
// scene's object model (hierarchy, tags, active state, components by type) and script messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        /// <summary>A component's name is its object's.</summary>
        public string name
        {
            get { return this is Component component ? component.gameObject.name : objectName; }
            set
            {
                if (this is Component component) component.gameObject.name = value;
                else objectName = value;
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Enable();
            return copy;
        }

        /// <summary>The object and its children leave the scene at the end of the frame.</summary>
        public static void Destroy(GameObject obj)
        {
            // Neither OnDisable nor OnDestroy is sent in this stub, unlike Unity, which calls both
            // on the destroyed object's scripts.
            Engine.destroyed.Add(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        private bool activeSelf = true;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when an
        /// undefined tag is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }

        public GameObject()
        {
            name = "New Game Object";
            transform = new Transform { owner = this };
            components.Add(transform);
            inScene = true;
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive) Disable();
            else Enable();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { owner = this };
            components.Add(component);
            if (Live && activeInHierarchy) component.Enable();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return Tree().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        /// <summary>This object and its children, depth first in child order.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            return new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Tree()));
        }

        private bool Live => inScene && !Engine.building;

        /// <summary>Awake (first time only) and OnEnable on every component that is now active.</summary>
        internal void Enable()
        {
            if (!Live) return;
            foreach (GameObject go in Tree().Where(go => go.activeInHierarchy).ToList())
                foreach (Component component in go.components.ToList()) component.Enable();
        }

        /// <summary>Sources on an object that goes inactive stop playing.</summary>
        private void Disable()
        {
            foreach (AudioSource source in Tree().SelectMany(go => go.components.OfType<AudioSource>())) source.isPlaying = false;
        }

        /// <summary>A copy of this object, its children and its components with their field values.</summary>
        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject { name = parent == null ? name + "(Clone)" : name, tag = tag, activeSelf = activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (Component component in components.Skip(1)) copy.components.Add(component.Copy(copy));
            foreach (Transform child in transform.children) child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag => owner.tag;

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        internal virtual void Enable()
        {
            awoken = true;
        }

        internal virtual Component Copy(GameObject to)
        {
            // The copy is shallow: fields that point at objects or components inside the original
            // keep pointing there, unlike Unity's Instantiate, which remaps them to the matching
            // parts of the copy.
            Component copy = (Component)MemberwiseClone();
            copy.owner = to;
            copy.awoken = false;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private bool started;
        /// <summary>A disabled script gets no Start, FixedUpdate or Update.</summary>
        public bool enabled = true;

        public static void print(object message)
        {
            Engine.Log(message == null ? "Null" : message.ToString());
        }

        internal override void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            // OnEnable is sent here even when enabled is false, and setting enabled or calling
            // SetActive(false) sends no OnEnable or OnDisable; Unity sends OnEnable only to
            // enabled scripts and sends OnDisable when they stop being active.
            Send("OnEnable");
        }

        internal override Component Copy(GameObject to)
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy(to);
            copy.started = false;
            return copy;
        }

        /// <summary>Runs a per-frame message, with Start first the first time.</summary>
        internal void Run(string message)
        {
            if (!enabled) return;
            if (!started)
            {
                started = true;
                Send("Start");
            }
            Send(message);
        }

        /// <summary>Calls the script's method of that name, if it has one; an exception is logged.</summary>
        internal void Send(string message, params object[] args)
        {
            if (!gameObject.activeInHierarchy) return;
            Type type = GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(type, message)] = method;
            }
            try
            {
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException;
                Engine.Log(inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
