/*
 * Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and the
 * frame loop. It is not the real engine: nothing is rendered and there is no input; the host runs
 * each frame by calling Engine.Frame and drives clicks and typing itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        // Every object that is alive, in creation order, and those waiting for the end of the frame.
        internal static readonly List<Object> Live = new List<Object>();
        private static readonly List<Object> Doomed = new List<Object>();

        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            if (Alive(o) && !Doomed.Contains(o)) Doomed.Add(o);
        }

        /// <summary>
        /// Unity sends OnDestroy to behaviours that have been awake before they go, and refuses to
        /// destroy a Transform on its own; this stub sends no message and will remove even a
        /// Transform from its object.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyImmediate(child.gameObject);
                go.transform.Link(null);
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    Live.Remove(c);
                }
            }
            else if (o is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            o.destroyed = true;
            Live.Remove(o);
        }

        // The end of a frame, when Destroy takes effect.
        internal static void DestroyDoomed()
        {
            foreach (Object o in Doomed.ToList()) DestroyImmediate(o);
            Doomed.Clear();
        }

        /// <summary>
        /// The sort argument is ignored and results keep creation order, where Unity with
        /// InstanceID sorts them by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            return Live.OfType<T>().Where(o => inactive == FindObjectsInactive.Include || o switch
            {
                GameObject g => g.activeInHierarchy,
                Component c => c.gameObject.activeInHierarchy,
                _ => true
            }).ToArray();
        }

        /// Copies the whole hierarchy of a GameObject or a component's GameObject under a parent.
        /// Fields are copied but [NonSerialized] ones; a reference into the copied hierarchy points
        /// at its copy, also inside a List; a UnityEvent becomes a new empty event.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is not Component) continue;
                // Unity copies only public fields and those marked SerializeField, of serializable
                // types; this loop copies private fields as well, leaving out only [NonSerialized]
                // ones.
                for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public
                                 | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute)))
                            f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), copies));
            }
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return (T)copies[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name, source.transform.GetType(), source.activeSelf);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
                copies[c] = copy.Attach(c.GetType());
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copies).transform.Link(copy.transform);
            return copy;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object o:
                    return copies.TryGetValue(o, out Object copy) ? copy : o;
                case Events.UnityEventBase e:
                    return Activator.CreateInstance(e.GetType());
                case IList list when value.GetType().IsGenericType
                                     && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList copied = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copied.Add(CopyValue(item, copies));
                    return copied;
                // Arrays and plain class instances come back as the same reference, so clone and
                // original share them, where Unity copies serialized arrays and serializable
                // classes by value.
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool active;

        public GameObject(string name, params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform), true)
        {
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal GameObject(string name, Type transformType, bool active)
        {
            this.name = name;
            this.active = active;
            Attach(transformType);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity also sends OnEnable or OnDisable to the behaviours this switches on or off; this
        /// stub sends only Awake, through Wake, to those not yet awoken.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }

        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            Engine.Wake(this);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (T c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject owner;

        public GameObject gameObject
        {
            get => owner;
            internal set => owner = value;
        }

        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: setting it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
    }

    /// The frame loop, and the messages Unity sends by name.
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// One frame: Start where due, then Update and LateUpdate, then the destroys asked for.
        public static void Frame()
        {
            List<MonoBehaviour> behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => b && b.isActiveAndEnabled && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour b in behaviours.Where(b => b && b.isActiveAndEnabled && b.started))
                    Send(b, message);
            Object.DestroyDoomed();
        }

        // Awake, once, for every behaviour that has become active in the hierarchy.
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken || !b) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
        }

        private static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            try
            {
                // A Start written as a coroutine returns an IEnumerator that is dropped here, so
                // none of its body runs, where Unity runs it as a coroutine.
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception from a message and goes on.
                Console.WriteLine($"[Exception] {type.Name}.{message}: {e.InnerException}");
            }
        }
    }
}
