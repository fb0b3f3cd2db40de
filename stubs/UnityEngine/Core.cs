// A stand-in for the Unity engine, written for this project: objects, components, the transform
// hierarchy, the messages and the attributes the scripts use. Plain; it renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { types = new[] { requiredComponent, requiredComponent2, requiredComponent3 }; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int nextId;
        private readonly int instanceId = ++nextId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        private static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a)) return !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) { if (Alive(obj)) Engine.pendingDestroy.Add(obj); }

        public static T FindFirstObjectByType<T>() where T : Object => Find<T>(false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Find<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Find<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        private static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
                return Engine.gameObjects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).Cast<T>().ToList();
            return Engine.components.Where(c => !c.destroyed && !c.gameObject.destroyed && (includeInactive || c.gameObject.activeInHierarchy))
                .OfType<T>().ToList();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        internal Transform transformValue;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.gameObjects.Add(this);
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformValue = rect ? new RectTransform() : new Transform();
            Attach(transformValue);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        private void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            Engine.components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transformValue)) return transformValue;
                // A RectTransform replaces the plain Transform, keeping its place in the hierarchy.
                var replacement = (Transform)Activator.CreateInstance(type);
                replacement.TakeOver(transformValue);
                components[components.IndexOf(transformValue)] = replacement;
                Engine.components[Engine.components.IndexOf(transformValue)] = replacement;
                replacement.owner = this;
                transformValue.destroyed = true;
                transformValue = replacement;
                return replacement;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in req.types)
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(type, true);
            Engine.ApplySerializationDefaults(component);
            Attach(component);
            if (!Engine.building && activeInHierarchy) Engine.Wake(component);
            return component;
        }

        internal IEnumerable<Component> Components => components.Where(c => !c.destroyed);
        internal void Remove(Component c) { components.Remove(c); }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transformValue, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.Components.OfType<T>());
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.Components.OfType<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            Engine.ActiveChanged(this, wasActive);
        }

        /// <summary>Calls a message by name, private too, on every behaviour of this object (the stand-in's physics sends OnTriggerEnter).</summary>
        internal void Message(string methodName, object arg)
        {
            foreach (Component c in Components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed) Engine.Call(mb, methodName, arg);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.tag == t;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        internal bool awoken;
        internal bool enabledNow;
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (owner == null || Engine.building || !owner.activeInHierarchy) return;
                if (value) Engine.Wake(this); else Engine.Sleep(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && owner != null && owner.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }
}
