// A stand-in for the Unity engine, written for this project: the screen, the cursor, immediate-mode
// GUI labels (kept for the host to read), gizmos (which draw nothing) and UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, where width and height report the
        /// current screen or window resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        /// <summary>The labels of the current frame's OnGUI, for the host to read.</summary>
        public static readonly List<(Rect rect, string text)> labels = new List<(Rect, string)>();

        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text) => labels.Add((position, text));
        /// <summary>
        /// The style argument is ignored in this stub, so the label is recorded just as the
        /// two-argument overload records it, whereas Unity draws it with the given style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add((position, text));
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}
