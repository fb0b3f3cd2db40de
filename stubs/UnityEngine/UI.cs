// A stand-in for the Unity engine (uGUI: canvases, rect transforms, graphics, buttons, layout
// components, the event system), written for this project. Plain: components keep their values,
// no layout is computed and nothing is drawn. RectTransform works out its rectangle on the screen;
// the EventSystem sends a left click to the top-most raycast target under the pointer.
//
// Host API:
//   UIScreen.VisibleTexts()          the texts the screen shows, bottom-most first
//   rectTransform.GetScreenRect()    a rect transform's rectangle in screen pixels (origin bottom-left)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
    }

    public static class Resources
    {
        /// <summary>A built-in asset: a new object of type T named after the file (without its extension).</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            int dot = path.LastIndexOf('.');
            asset.name = dot > 0 ? path.Substring(0, dot) : path;
            return asset;
        }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;

        /// <summary>The lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Mul(change, Vector2.one - pivot);
            }
        }

        /// <summary>The upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Mul(change, pivot);
            }
        }

        /// <summary>
        /// This rectangle in screen pixels (origin bottom-left). A root canvas covers the screen; below
        /// it, sizes and offsets are in canvas units, multiplied by the root canvas's scale factor.
        /// Outside any canvas the parent is taken to be the screen at scale 1.
        /// </summary>
        public Rect GetScreenRect()
        {
            Canvas root = Canvas.RootOf(this);
            return ScreenRect(root != null ? root.scaleFactor : 1f);
        }

        private Rect ScreenRect(float scale)
        {
            Canvas own = GetComponent<Canvas>();
            if (own != null && own.isRootCanvas) return FullScreen;

            Rect p = parent is RectTransform prt ? prt.ScreenRect(scale) : FullScreen;
            Vector2 parentMin = new Vector2(p.x, p.y);
            Vector2 parentSize = new Vector2(p.width, p.height);

            Vector2 anchorLow = parentMin + Mul(anchorMin, parentSize);
            Vector2 anchorHigh = parentMin + Mul(anchorMax, parentSize);
            Vector2 min = anchorLow + offsetMin * scale;
            Vector2 max = anchorHigh + offsetMax * scale;
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        private static Rect FullScreen => new Rect(0f, 0f, Screen.width, Screen.height);
        private static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }

        /// <summary>On a root canvas with an enabled CanvasScaler, the scaler's scale; otherwise 1.</summary>
        public float scaleFactor
        {
            get
            {
                CanvasScaler scaler = GetComponent<CanvasScaler>();
                return scaler != null && scaler.enabled && isRootCanvas ? scaler.ComputeScale() : 1f;
            }
        }

        /// <summary>True when no object above this one has a Canvas.</summary>
        public bool isRootCanvas => NearestOf(transform.parent) == null;

        /// <summary>The top-most Canvas on t or above it, or null.</summary>
        internal static Canvas RootOf(Transform t)
        {
            Canvas found = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) found = c;
            }
            return found;
        }

        /// <summary>The nearest Canvas on t or above it, or null.</summary>
        internal static Canvas NearestOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>The enabled CanvasGroups on t and above it, nearest first.</summary>
        internal static IEnumerable<CanvasGroup> EnabledAtOrAbove(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled) yield return g;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The most recently enabled event system; else the first active, enabled one.</summary>
        public static EventSystem current
        {
            get
            {
                for (int i = enabledSystems.Count - 1; i >= 0; i--)
                    if (enabledSystems[i] != null && enabledSystems[i].isActiveAndEnabled) return enabledSystems[i];
                return FindObjectsByType<EventSystem>(FindObjectsSortMode.None).FirstOrDefault(e => e.isActiveAndEnabled);
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        internal static void ResetState() { enabledSystems.Clear(); }

        private void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        private void OnDisable() { enabledSystems.Remove(this); }

        // Only the current event system works, and only with an enabled input module on its object.
        // A left press sends the click to the top-most raycast target under the pointer; the nearest
        // enabled Button at or above it takes the click if it is interactable.
        private void Update()
        {
            if (current != this) return;
            var module = GetComponent<InputSystem.UI.InputSystemUIInputModule>();
            if (module == null || !module.enabled) return;
            InputSystem.Mouse mouse = InputSystem.Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame) return;

            Graphic target = UIScreen.RaycastTop(mouse.position.ReadValue());
            if (target == null) return;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                Button button = t.GetComponents<Button>().FirstOrDefault(b => b.isActiveAndEnabled);
                if (button == null) continue;
                if (button.IsInteractable()) button.onClick.Invoke();
                return;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // ScaleWithScreenSize: width and height ratios blended in log space by matchWidthOrHeight
        // (0 = width, 1 = height). The other modes keep the scale at 1.
        internal float ComputeScale()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1f;
            float w = Screen.width / referenceResolution.x;
            float h = Screen.height / referenceResolution.y;
            double log = Math.Log2(w) + (Math.Log2(h) - Math.Log2(w)) * matchWidthOrHeight;
            return (float)Math.Pow(2.0, log);
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        private string textValue = "";

        public string text { get => textValue; set => textValue = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable, and no enabled CanvasGroup at or above it has interactable off.</summary>
        public bool IsInteractable()
        {
            return interactable && !CanvasGroup.EnabledAtOrAbove(transform).Any(g => !g.interactable);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        private ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => onClickValue; set => onClickValue = value; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }

    /// <summary>Host: what the uGUI canvases show, and the raycast the EventSystem uses.</summary>
    public static class UIScreen
    {
        /// <summary>
        /// The text of every active, enabled Text on an active, enabled canvas whose effective alpha
        /// (its colour's alpha times the CanvasGroup alphas at and above it) is above 0, in drawing
        /// order: canvas sortingOrder, then hierarchy order (parents before children, earlier siblings
        /// first). With rich text on, tags are removed and text inside a colour tag with alpha 00 is
        /// left out; texts that are then empty are skipped, and so are texts under an opaque full-screen image.
        /// </summary>
        public static List<string> VisibleTexts()
        {
            var result = new List<string>();
            foreach (Graphic g in DrawOrder())
            {
                // An opaque image over the whole screen hides everything drawn before it.
                if (g is Image && EffectiveAlpha(g) >= 0.99f && g.rectTransform != null && CoversScreen(g.rectTransform.GetScreenRect())) result.Clear();
                if (!(g is Text text) || EffectiveAlpha(g) <= 0f) continue;
                string shown = text.supportRichText ? StripRichText(text.text) : text.text;
                if (shown.Trim().Length > 0) result.Add(shown);
            }
            return result;
        }

        private static bool CoversScreen(Rect r) => r.x <= 0f && r.y <= 0f && r.x + r.width >= Screen.width && r.y + r.height >= Screen.height;

        /// <summary>The top-most raycast target whose screen rectangle holds the point, or null.</summary>
        internal static Graphic RaycastTop(Vector2 screenPoint)
        {
            List<Graphic> order = DrawOrder();
            for (int i = order.Count - 1; i >= 0; i--)
            {
                Graphic g = order[i];
                if (!g.raycastTarget) continue;
                Canvas canvas = Canvas.NearestOf(g.transform);
                if (!canvas.GetComponents<GraphicRaycaster>().Any(r => r.enabled)) continue;
                RectTransform rt = g.rectTransform;
                if (rt == null) continue;
                Rect r = rt.GetScreenRect();
                bool inside = screenPoint.x >= r.x && screenPoint.x < r.x + r.width
                              && screenPoint.y >= r.y && screenPoint.y < r.y + r.height;
                if (!inside || CanvasGroup.EnabledAtOrAbove(g.transform).Any(c => !c.blocksRaycasts)) continue;
                return g;
            }
            return null;
        }

        // Active, enabled graphics under active, enabled root canvases, bottom-most first.
        private static List<Graphic> DrawOrder()
        {
            var list = new List<Graphic>();
            IEnumerable<Canvas> roots = Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(c => c.isActiveAndEnabled && c.isRootCanvas)
                .OrderBy(c => c.sortingOrder);
            foreach (Canvas root in roots) Collect(root.transform, list);
            return list;
        }

        // Skips inactive objects and disabled nested canvases (a root canvas here is enabled).
        private static void Collect(Transform t, List<Graphic> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            foreach (Graphic g in t.GetComponents<Graphic>())
                if (g.enabled) list.Add(g);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list);
        }

        private static float EffectiveAlpha(Graphic g)
        {
            float alpha = g.color.a;
            foreach (CanvasGroup group in CanvasGroup.EnabledAtOrAbove(g.transform)) alpha *= group.alpha;
            return alpha;
        }

        // Removes <b>, <i>, <size=..>, <color=..> and their closing tags; text inside a colour whose
        // alpha is 00 (#RRGGBB00) is dropped. Anything else in angle brackets stays as written.
        private static string StripRichText(string s)
        {
            var sb = new StringBuilder();
            var hidden = new Stack<bool>();
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == '<')
                {
                    int end = s.IndexOf('>', i + 1);
                    if (end > i)
                    {
                        string tag = s.Substring(i + 1, end - i - 1);
                        string lower = tag.ToLowerInvariant();
                        if (lower.StartsWith("color="))
                        {
                            string v = tag.Substring(6).Trim('"', '\'');
                            hidden.Push(v.Length == 9 && v[0] == '#' && v.EndsWith("00"));
                            i = end + 1;
                            continue;
                        }
                        if (lower == "/color")
                        {
                            if (hidden.Count > 0) hidden.Pop();
                            i = end + 1;
                            continue;
                        }
                        if (lower == "b" || lower == "/b" || lower == "i" || lower == "/i"
                            || lower.StartsWith("size=") || lower == "/size")
                        {
                            i = end + 1;
                            continue;
                        }
                    }
                }
                if (!hidden.Contains(true)) sb.Append(s[i]);
                i++;
            }
            return sb.ToString();
        }
    }
}
