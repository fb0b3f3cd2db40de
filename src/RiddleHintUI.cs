using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Text;

/// <summary>
/// Записка с загадками. Появляется на экране (поверх мира), когда игрок подбирает
/// первую батарейку. Скрыть / показать можно клавишей I. После открытия сейфа записка скрывается.
/// Номера и текст загадок задаются в инспекторе. Ответы на эти загадки по порядку
/// составляют код сейфа.
///
/// Настройка сцены: на любой объект в сцене добавить этот скрипт и указать PlayerInventory
/// (или оставить пустым - найдётся сам). Больше ничего делать не нужно.
/// </summary>
public class RiddleHintUI : MonoBehaviour
{
    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private PlayerInventory inventory;
    [SerializeField] private Safe safe;

    [Header("Текст записки")]
    [SerializeField] private string title = "Загадки братишки";
    [Tooltip("Номера (1, 2, 3) добавляются автоматически. Ответы по порядку составляют код сейфа")]
    [SerializeField]
    private string[] riddles =
    {
        "Последний месяц года",
        "(124+90+231*231/ 20) * 0",
        "Сколько диванов в доме?"
    };
    [SerializeField] private string footer = "Ответы по порядку — код сейфа";

    [Header("Показ")]
    [Tooltip("Включите, если клавиша I должна работать и до подбора первой батарейки")]
    [SerializeField] private bool availableFromStart;
    [Tooltip("Сколько секунд записка висит на экране после подбора первой батарейки")]
    [SerializeField] private float autoShowSeconds = 15f;
    /// <summary>
    /// Alpha change per real second; 6 means a full fade takes about 0.17 s.
    /// </summary>
    [SerializeField] private float fadeSpeed = 6f;

    /// <summary>
    /// A missing safe counts as never open, so the note stays available once discovered.
    /// </summary>
    public bool IsAvailable => (discovered || availableFromStart) && (safe == null || !safe.IsOpen);

    private static readonly Color PaperColor = new Color(0.94f, 0.88f, 0.70f, 0.96f);
    private static readonly Color InkColor = new Color(0.20f, 0.13f, 0.08f, 1f);
    private static readonly Color SoftInkColor = new Color(0.40f, 0.30f, 0.20f, 1f);

    private CanvasGroup group;
    private Font font;
    /// <summary>
    /// Set once by the first battery and never cleared.
    /// </summary>
    private bool discovered;
    private bool visible;
    /// <summary>
    /// Real time at which to auto-hide; 0 means no timer is running.
    /// </summary>
    private float hideAt;

    private void Awake()
    {
        // Uses the engine's built-in font and falls back to the OS Arial if that is missing.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
        {
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);
        }
        BuildUI();
    }

    private void Start()
    {
        if (inventory == null)
        {
            inventory = FindFirstObjectByType<PlayerInventory>();
        }
        if (safe == null)
        {
            safe = FindFirstObjectByType<Safe>();
        }

        if (inventory == null)
        {
            Debug.LogWarning("RiddleHintUI: не найден PlayerInventory - записка не появится после подбора батарейки.", this);
            // Returns without subscribing, so the note can then only appear through
            // availableFromStart.
            return;
        }

        inventory.onBatteriesChanged.AddListener(OnBatteriesChanged);
    }

    private void OnDestroy()
    {
        if (inventory != null)
        {
            inventory.onBatteriesChanged.RemoveListener(OnBatteriesChanged);
        }
    }

    private void OnBatteriesChanged(int count)
    {
        // Only the first event with at least one battery counts; later changes are ignored.
        if (discovered || count < 1)
        {
            return;
        }

        discovered = true;

        // The note is marked discovered even when the safe is already open, but it is not shown.
        if (safe != null && safe.IsOpen)
        {
            return;
        }

        SetVisible(true, autoShowSeconds);
    }

    private void Update()
    {
        if (!IsAvailable)
        {
            if (visible)
            {
                SetVisible(false, 0f);
            }
        }
        else if (HintKeyPressed())
        {
            // A key toggle passes 0 seconds, which also cancels any pending auto-hide.
            SetVisible(!visible, 0f);
        }

        if (visible && hideAt > 0f && Time.unscaledTime >= hideAt)
        {
            SetVisible(false, 0f);
        }

        float targetAlpha = visible ? 1f : 0f;
        group.alpha = Mathf.MoveTowards(group.alpha, targetAlpha, fadeSpeed * Time.unscaledDeltaTime);
    }

    private void SetVisible(bool value, float autoHideSeconds)
    {
        visible = value;
        // Example: at unscaled time 10 with autoShowSeconds 15, hideAt becomes 25; hiding, or
        // passing 0 seconds, clears it to 0.
        hideAt = value && autoHideSeconds > 0f ? Time.unscaledTime + autoHideSeconds : 0f;
    }

    private void BuildUI()
    {
        GameObject canvasObject = new GameObject("RiddleHintCanvas", typeof(RectTransform));
        canvasObject.transform.SetParent(transform, false);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sort order of 100 draws this overlay above overlay canvases with a lower order.
        canvas.sortingOrder = 100;
        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // Scales the UI from a 1920×1080 design size, weighting width and height equally.
        scaler.matchWidthOrHeight = 0.5f;

        group = canvasObject.AddComponent<CanvasGroup>();
        group.alpha = 0f;
        group.interactable = false;
        // The note never takes clicks or raycasts, so it does not block other UI.
        group.blocksRaycasts = false;

        GameObject noteObject = new GameObject("Note", typeof(RectTransform));
        RectTransform note = (RectTransform)noteObject.transform;
        note.SetParent(canvasObject.transform, false);
        // Anchored and pivoted at the top-right corner, then moved 40 units left and down from it.
        note.anchorMin = note.anchorMax = note.pivot = new Vector2(1f, 1f);
        // Only the 600 width holds; the ContentSizeFitter below replaces the 100 height with the
        // preferred height of the text.
        note.sizeDelta = new Vector2(600f, 100f);
        note.anchoredPosition = new Vector2(-40f, -40f);

        Image paper = noteObject.AddComponent<Image>();
        paper.color = PaperColor;

        VerticalLayoutGroup layout = noteObject.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(28, 28, 22, 22);
        layout.spacing = 14f;
        layout.childAlignment = TextAnchor.UpperLeft;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        ContentSizeFitter fitter = noteObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        MakeText(note, title, 34, InkColor, TextAnchor.MiddleCenter, FontStyle.Bold);

        StringBuilder riddleText = new StringBuilder();
        for (int i = 0; i < riddles.Length; i++)
        {
            if (i > 0)
            {
                riddleText.Append('\n');
            }

            // Numbers start at 1, so the entry at index 0 is shown with the prefix "1) ".
            riddleText.Append(i + 1).Append(") ").Append(riddles[i]);
        }

        Text body = MakeText(note, riddleText.ToString(), 28, InkColor, TextAnchor.UpperLeft, FontStyle.Normal);
        body.lineSpacing = 1.3f;

        MakeText(note, footer + "\n[I] — скрыть / показать", 20, SoftInkColor, TextAnchor.MiddleCenter, FontStyle.Italic);
    }

    private Text MakeText(Transform parent, string content, int size, Color color, TextAnchor align, FontStyle style)
    {
        GameObject textObject = new GameObject("Text", typeof(RectTransform));
        textObject.transform.SetParent(parent, false);

        Text text = textObject.AddComponent<Text>();
        text.font = font;
        text.text = content;
        text.fontSize = size;
        text.fontStyle = style;
        text.color = color;
        text.alignment = align;
        // Wraps long lines horizontally and lets text grow downward, which the layout and fitter
        // then absorb.
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }

    private static bool HintKeyPressed()
    {
        // Keyboard.current is null when no keyboard is connected; the check keeps that case from
        // throwing.
        return Keyboard.current != null && Keyboard.current.iKey.wasPressedThisFrame;
    }
}
