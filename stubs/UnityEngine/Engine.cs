// A stand-in for the Unity engine, written for this project: the frame loop, the messages, the
// serialization defaults, coroutines, time, logging and scene loading. The host (example/, tests/)
// registers its scene builders with SceneManager and runs frames with Engine.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool building;
        internal static bool inFrame;
        private static bool staticsReset;

        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Forgets every object and all engine state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            building = false;
            inFrame = false;
            gameObjects.Clear();
            components.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            Time.Reset();
            Shader.ResetState();
            Random.ResetSeed();
            GUI.labels.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Physics.ResetState();
            InputSystem.InputSystem.ResetState();
            EventSystems.EventSystem.ResetState();
            SceneManagement.SceneManager.ResetState();
            staticsReset = false;
        }

        /// <summary>Runs [RuntimeInitializeOnLoadMethod] methods once before the first scene loads.</summary>
        internal static void RunStartupMethods()
        {
            if (staticsReset) return;
            staticsReset = true;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0)
                            m.Invoke(null, null);
            }
        }

        internal static void Call(Component c, string methodName, params object[] args)
        {
            Type type = c.GetType();
            if (!methodCache.TryGetValue((type, methodName), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == methodName);
                methodCache[(type, methodName)] = m;
            }
            if (m == null) return;
            object[] callArgs = m.GetParameters().Length == 0 ? null : args;
            try
            {
                object result = m.Invoke(c, callArgs);
                // A Start or other message written as IEnumerator runs as a coroutine, as in Unity.
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Awake (once) and OnEnable, when the component's object is active.</summary>
        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Call(c, "Awake");
            }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (c is Behaviour b && b.enabled && !c.enabledNow)
            {
                c.enabledNow = true;
                if (c is MonoBehaviour) Call(c, "OnEnable");
            }
        }

        /// <summary>OnDisable; a deactivated object's coroutines stop too.</summary>
        internal static void Sleep(Component c)
        {
            if (c.enabledNow)
            {
                c.enabledNow = false;
                if (c is MonoBehaviour) Call(c, "OnDisable");
            }
            if (!c.gameObject.activeInHierarchy || c.destroyed) StopCoroutines(c);
        }

        internal static void StopCoroutines(Component c)
        {
            foreach (Coroutine co in coroutines.Where(x => x.owner == c).ToList()) co.Stop();
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (building || wasActive == go.activeInHierarchy) return;
            foreach (Component c in InHierarchyOrder(go.transform))
                if (go.activeInHierarchy) Wake(c); else Sleep(c);
        }

        internal static List<Component> InHierarchyOrder(Transform root)
        {
            var list = new List<Component>();
            void Add(Transform t)
            {
                list.AddRange(t.gameObject.Components);
                for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i));
            }
            Add(root);
            return list;
        }

        /// <summary>Unity's serialization defaults: serialized fields left null become empty or new.</summary>
        internal static void ApplySerializationDefaults(object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    Type ft = f.FieldType;
                    object current = f.GetValue(target);
                    if (current != null)
                    {
                        if (IsSerializableClass(ft)) ApplySerializationDefaults(current);
                        continue;
                    }
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (typeof(UnityEventBase).IsAssignableFrom(ft)) value = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft))
                    {
                        value = Activator.CreateInstance(ft);
                        ApplySerializationDefaults(value);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static bool IsSerializableClass(Type t) =>
            t.IsClass && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && !typeof(UnityEventBase).IsAssignableFrom(t)
            && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>Runs the scene builder with the messages held back, then Awake and OnEnable in creation order.</summary>
        internal static void Build(Action builder)
        {
            RunStartupMethods();
            int first = components.Count;
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (Component c in components.Skip(first).ToList()) Wake(c);
        }

        /// <summary>Destroys every object now (a scene load).</summary>
        internal static void DestroyAll()
        {
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.destroyed).ToList()) DestroyNow(go);
            pendingDestroy.Clear();
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<Component> all = InHierarchyOrder(go.transform);
                foreach (Component c in all) if (c.enabledNow) Sleep(c);
                foreach (Component c in all)
                {
                    if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
                    c.destroyed = true;
                    StopCoroutines(c);
                }
                go.transform.Detach();
                foreach (Component c in all) c.gameObject.destroyed = true;
                gameObjects.RemoveAll(g => g.destroyed);
                components.RemoveAll(c => c.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c.enabledNow) Sleep(c);
                if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
                c.destroyed = true;
                StopCoroutines(c);
                c.gameObject.Remove(c);
                components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static List<T> Live<T>() where T : Component => components.OfType<T>().ToList();

        private static void Each(List<MonoBehaviour> list, string message)
        {
            foreach (MonoBehaviour mb in list)
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
            {
                if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Call(mb, "Start");
            }
        }

        private static void ResumeCoroutines(Func<object, bool> ready)
        {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.Ready(ready)) co.Step();
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>One frame of deltaTime unscaled seconds, in Unity's order.</summary>
        public static void RunFrame(float deltaTime)
        {
            inFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                RunStarts();
                Time.fixedAccumulator += deltaTime * Time.timeScale;
                while (Time.timeScale > 0f && Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    Time.fixedAccumulator -= Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    Physics.ShowInterpolated(1f);
                    Each(Live<MonoBehaviour>(), "FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    ResumeCoroutines(y => y is WaitForFixedUpdate);
                    Time.inFixedStep = false;
                }
                Physics.ShowInterpolated(Time.fixedAccumulator / Time.fixedDeltaTime);
                InputSystem.InputSystem.Update();
                RunStarts();
                Each(Live<MonoBehaviour>(), "Update");
                ResumeCoroutines(y => !(y is WaitForFixedUpdate));
                Each(Live<MonoBehaviour>(), "LateUpdate");
                GUI.labels.Clear();
                Each(Live<MonoBehaviour>(), "OnGUI");
                while (pendingDestroy.Count > 0)
                {
                    Object obj = pendingDestroy[0];
                    pendingDestroy.RemoveAt(0);
                    DestroyNow(obj);
                }
            }
            finally { inFrame = false; }
            SceneManagement.SceneManager.LoadPending();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitingFor;
        private float waitUntil;
        private int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(Func<object, bool> phase)
        {
            if (lastFrame == Time.frameCount && !(waitingFor is WaitForFixedUpdate)) return false;
            if (!phase(waitingFor)) return false;
            switch (waitingFor)
            {
                case WaitForSeconds w: return Time.time >= waitUntil;
                case WaitForSecondsRealtime w: return Time.unscaledTime >= waitUntil;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal void Step()
        {
            lastFrame = Time.frameCount;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = y;
                if (y is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) waitUntil = Time.unscaledTime + wr.seconds;
                return;
            }
            done = true;
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            while (stack.Count > 0)
                if (stack.Pop() is IDisposable d) d.Dispose();
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }

    public static class Time
    {
        private static float deltaTimeValue, unscaledDeltaTimeValue;
        internal static float fixedAccumulator;
        internal static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaTimeValue;
        public static float unscaledDeltaTime => unscaledDeltaTimeValue;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTimeValue = dt;
            deltaTimeValue = dt * timeScale;
            unscaledTime += dt;
            time += deltaTimeValue;
        }

        internal static void Reset()
        {
            time = unscaledTime = 0f;
            deltaTimeValue = unscaledDeltaTimeValue = fixedAccumulator = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            inFixedStep = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        private static int active = -1;
        private static int pending = -1;

        /// <summary>The host's part: the builder that makes the scene of a build index, as a scene file would.</summary>
        public static void RegisterScene(int buildIndex, Action builder) { builders[buildIndex] = builder; }

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        /// <summary>Loads at once outside a frame; inside one, at the end of that frame, as Unity does.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!builders.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " is not registered");
                return;
            }
            pending = sceneBuildIndex;
            if (!Engine.inFrame) LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            Engine.DestroyAll();
            active = index;
            Engine.Build(builders[index]);
        }

        internal static void ResetState()
        {
            builders.Clear();
            active = pending = -1;
        }
    }
}
