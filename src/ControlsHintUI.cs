/*
 * Builds a small key-binding panel in the lower-left corner entirely from code, once in Awake, as
 * a screen-space overlay canvas. Each row pairs a light key plate with a description. The last row
 * is built hidden, and Update switches it on and off each frame from the riddle hint's IsAvailable
 * flag. The font must be loaded before BuildUI runs, because MakeText assigns that field to every
 * Text it creates.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Подсказка с основными клавишами в левом нижнем углу. Весь canvas
/// собирается кодом.
/// </summary>
public class ControlsHintUI : MonoBehaviour
{
    /// <summary>
    /// Left empty, this is searched for in Start. If none is found it stays null and the hint row
    /// never shows.
    /// </summary>
    [Header("Ссылки (если пусто - найдётся само)")]
    [SerializeField] private RiddleHintUI riddleHint;

    [Header("Вид")]
    [SerializeField] private int fontSize = 20;
    [Range(0f, 1f)]
    [SerializeField] private float backgroundAlpha = 0.45f;

    /// <summary>
    /// The key plate is near-white with dark bold text, and descriptions are white. The title uses
    /// alpha 0.6, so it reads dimmer than the rows.
    /// </summary>
    private static readonly Color KeyColor = new Color(0.92f, 0.92f, 0.92f, 0.95f);
    private static readonly Color KeyTextColor = new Color(0.12f, 0.12f, 0.12f, 1f);
    private static readonly Color DescColor = new Color(1f, 1f, 1f, 0.9f);
    private static readonly Color TitleColor = new Color(1f, 1f, 1f, 0.6f);

    private Font font;
    /// <summary>
    /// Assigned once in BuildUI from Awake. Update never runs before Awake, so it can use this
    /// field without a null check.
    /// </summary>
    private GameObject hintRow;

    private void Awake()
    {
        // The OS Arial font below is used only if the built-in font comes back null.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
        {
            // На случай, если встроенный шрифт почему-то не отдал.
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);
        }
        BuildUI();
    }

    private void Start()
    {
        // Runs only when nothing was assigned in the Inspector. If no RiddleHintUI exists, the
        // field stays null and Update treats the hint as unavailable.
        if (riddleHint == null) riddleHint = FindFirstObjectByType<RiddleHintUI>();
    }

    private void Update()
    {
        // Строка с подсказкой видна, только пока подсказка доступна.
        bool available = riddleHint != null && riddleHint.IsAvailable;
        // Checking activeSelf first means SetActive is called only when the state actually
        // changes, not every frame.
        if (hintRow.activeSelf != available) hintRow.SetActive(available);
    }

    private void BuildUI()
    {
        var canvasGo = new GameObject("ControlsHintCanvas", typeof(RectTransform));
        // Passing false keeps the new canvas's local transform instead of converting it to world
        // space.
        canvasGo.transform.SetParent(transform, false);

        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // EndingUI draws its canvas at sortingOrder 900, so the ending screen covers this panel.
        canvas.sortingOrder = 90;

        var scaler = canvasGo.AddComponent<CanvasScaler>();
        // Everything is laid out in 1920x1080 reference pixels and scaled from the screen size,
        // weighting width and height equally. At 3840x2160 the panel and its 30-pixel margin
        // double.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        var panelGo = new GameObject("Controls", typeof(RectTransform));
        var panel = (RectTransform)panelGo.transform;
        panel.SetParent(canvasGo.transform, false);
        // Anchors and pivot all sit at the bottom-left, so anchoredPosition (30, 30) is the
        // panel's offset from the screen corner.
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0f, 0f);
        panel.anchoredPosition = new Vector2(30f, 30f);

        var bg = panelGo.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, backgroundAlpha);
        bg.raycastTarget = false;

        var layout = panelGo.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(16, 16, 12, 12);
        layout.spacing = 6f;
        layout.childAlignment = TextAnchor.UpperLeft;
        // Children are sized to their preferred size and never stretched. Together with the
        // ContentSizeFitter, this makes the panel shrink to the widest row plus padding.
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        var fitter = panelGo.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // The title is two points smaller than the rows, so 18 with the default size of 20.
        MakeText(panel, "Управление", fontSize - 2, TitleColor, TextAnchor.MiddleLeft);
        MakeRow(panel, "WASD", "Движение");
        MakeRow(panel, "Shift", "Бег");
        MakeRow(panel, "Space", "Прыжок");
        MakeRow(panel, "ПКМ", "Смотреть на курсор (удерживать)");
        MakeRow(panel, "E", "Взаимодействие");
        MakeRow(panel, "G", "Поставить предмет");
        MakeRow(panel, "Q", "Отмена размещения");
        // Only this row is kept, because Update toggles it. It starts hidden until a riddle hint
        // reports it is available.
        hintRow = MakeRow(panel, "I", "Подсказка к сейфу");
        hintRow.SetActive(false);
    }

    /// <summary>
    /// Builds one horizontal row under parent: a fixed-size key plate followed by a description
    /// text. Returns the row's GameObject so callers can toggle it.
    /// </summary>
    private GameObject MakeRow(Transform parent, string key, string description)
    {
        var rowGo = new GameObject(key + "_Row", typeof(RectTransform));
        rowGo.transform.SetParent(parent, false);

        var row = rowGo.AddComponent<HorizontalLayoutGroup>();
        row.spacing = 12f;
        row.childAlignment = TextAnchor.MiddleLeft;
        row.childControlWidth = true;
        row.childControlHeight = true;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;

        // Сама "клавиша" - светлая плашка с тёмным текстом.
        var keyGo = new GameObject("Key", typeof(RectTransform));
        keyGo.transform.SetParent(rowGo.transform, false);

        var keyBg = keyGo.AddComponent<Image>();
        keyBg.color = KeyColor;
        keyBg.raycastTarget = false;

        var keySize = keyGo.AddComponent<LayoutElement>();
        // Min and preferred values are set equal, so the layout groups keep the plate fixed. That
        // is 96 wide and fontSize + 12 tall, which gives 32 at the default size.
        keySize.minWidth = keySize.preferredWidth = 96f;
        keySize.minHeight = keySize.preferredHeight = fontSize + 12f;

        var keyText = MakeText(keyGo.transform, key, fontSize, KeyTextColor, TextAnchor.MiddleCenter);
        keyText.fontStyle = FontStyle.Bold;
        var keyTextRect = keyText.rectTransform;
        // Stretching the label over the whole plate with zero offsets makes MiddleCenter center
        // the key name on the plate.
        keyTextRect.anchorMin = Vector2.zero;
        keyTextRect.anchorMax = Vector2.one;
        keyTextRect.offsetMin = keyTextRect.offsetMax = Vector2.zero;

        MakeText(rowGo.transform, description, fontSize, DescColor, TextAnchor.MiddleLeft);
        return rowGo;
    }

    /// <summary>
    /// Creates a Text child that uses the shared font field, so it must only be called after Awake
    /// has loaded that font.
    /// </summary>
    private Text MakeText(Transform parent, string content, int size, Color color, TextAnchor align)
    {
        var go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(parent, false);

        var text = go.AddComponent<Text>();
        text.font = font;
        text.text = content;
        text.fontSize = size;
        text.color = color;
        text.alignment = align;
        // Переносов по ширине не надо: строки заведомо короткие.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }
}
