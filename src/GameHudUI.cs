/*
 * Builds the entire HUD from code in Awake as two screen-space overlay canvases. The first, at
 * sort order 80, holds the fear panel and the blackout warning; the second, at order 500 with a
 * raycaster, holds a game-over screen that starts hidden. The references kept while building are
 * what Update changes later. Start finds FearController and GameOverManager if they are unassigned
 * and seeds the displayed fear. Each frame runs either the game-over branch (show once, fade in,
 * hide the warning, check the restart keys) or the fear bar and blackout warning updates. All
 * animation uses unscaled time, so it keeps moving while the time scale is 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Весь игровой интерфейс в коде: Canvas создаётся сам, без правок в сцене.
/// Полоска страха справа снизу плавно догоняет реальное значение страха
/// и пульсирует, когда страх высокий.
/// </summary>
public class GameHudUI : MonoBehaviour
{
    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private FearController fear;
    [SerializeField] private GameOverManager gameOver;

    [Header("Полоска страха")]
    [Tooltip("Отступ от правого и нижнего краёв экрана")]
    [SerializeField] private Vector2 barMargin = new Vector2(40f, 40f);
    [SerializeField] private Vector2 barSize = new Vector2(380f, 30f);
    [SerializeField] private Color calmColor = new Color(0.95f, 0.78f, 0.4f);
    [SerializeField] private Color dangerColor = new Color(0.85f, 0.1f, 0.1f);
    [Tooltip("С какого уровня страха (0..1) полоска начинает пульсировать")]
    [Range(0f, 1f)]
    [SerializeField] private float pulseFrom = 0.75f;
    [Tooltip("Как быстро полоска догоняет реальное значение, % в секунду")]
    [SerializeField] private float barSpeed = 80f;

    [Header("Тексты")]
    [SerializeField] private string fearLabel = "СТРАХ";
    [SerializeField] private string blackoutText = "Ночник погас! Найди батарейку: ";
    [SerializeField] private string gameOverTitle = "ИГРА ОКОНЧЕНА";
    [SerializeField] private string fearGameOverText = "Страх поглотил тебя";
    [SerializeField] private string lightsOutGameOverText = "Без света тьма добралась до тебя";
    [SerializeField] private string restartText = "Заново";
    [SerializeField] private string restartHint = "R или Enter — начать заново";

    private Font font;

    private RectTransform fillRt;
    private Image fillImage;
    private Text percentText;

    /// <summary>
    /// Eased fear value on the same 0..100 scale as fear.Fear; both the bar and the percent text
    /// show this value, not the live one.
    /// </summary>
    private float displayedFear;

    private Text warningText;

    private GameObject gameOverRoot;
    private CanvasGroup gameOverGroup;
    private Text reasonText;
    /// <summary>
    /// Set in ShowGameOver, so the reason text, alpha reset and cursor unlock happen only on the
    /// first game-over frame.
    /// </summary>
    private bool gameOverShown;

    private void Awake()
    {
        // If the built-in legacy font is missing, an OS Arial at size 16 is used instead.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);

        // The font must be loaded before the build methods run, because MakeText assigns the font
        // field to every Text.
        EnsureEventSystem();
        BuildHud();
        BuildGameOverScreen();
    }

    private void Start()
    {
        if (fear == null)
            fear = FindFirstObjectByType<FearController>();
        if (gameOver == null)
            gameOver = FindFirstObjectByType<GameOverManager>();

        // Starting from the real value stops the bar from sliding up from 0 when the scene opens.
        if (fear != null)
            displayedFear = fear.Fear;
    }

    private void Update()
    {
        // Game over is checked first; while it lasts, the fear bar and the warning are no longer
        // updated.
        if (gameOver != null && gameOver.IsGameOver)
        {
            if (!gameOverShown)
                ShowGameOver();

            // At 1.5 per second, the fade from 0 reaches full alpha in about 0.67 s.
            gameOverGroup.alpha = Mathf.MoveTowards(gameOverGroup.alpha, 1f, Time.unscaledDeltaTime * 1.5f);

            // UpdateWarning no longer runs once the game is over, so a warning still shown is
            // hidden here.
            if (warningText.gameObject.activeSelf)
                warningText.gameObject.SetActive(false);

            // Keyboard restart; the button's click listener also calls Restart.
            if (RestartPressed())
                gameOver.Restart();

            return;
        }

        UpdateFearBar();
        UpdateWarning();
    }

    private void UpdateFearBar()
    {
        // Without a FearController the target is 0, so the bar drains to empty.
        float target = fear != null ? fear.Fear : 0f;

        // barSpeed is in percentage points per second: at 80, going from 20 to 100 takes 1 s.
        displayedFear = Mathf.MoveTowards(displayedFear, target, barSpeed * Time.unscaledDeltaTime);

        // The fill width comes from its right anchor. A fear of 45 gives anchorMax.x 0.45, and
        // since the offsets are zero the fill covers 45% of the bar.
        float fillEnd = Mathf.Clamp01(displayedFear / 100f);
        fillRt.anchorMax = new Vector2(fillEnd, 1f);

        Color color = Color.Lerp(calmColor, dangerColor, fillEnd);
        // pulseFrom is compared with the same 0..1 fraction, so 0.75 means the pulse starts at
        // 75%.
        if (fillEnd >= pulseFrom)
        {
            // The factor swings between 0.5 and 1 with a period of about 1.05 s. Multiplying a
            // Color also scales its alpha, which is why alpha is set back to 1.
            float pulse = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 6f);
            color *= pulse;
            color.a = 1f;
        }
        fillImage.color = color;

        percentText.text = Mathf.RoundToInt(displayedFear).ToString() + "%";
    }

    private void UpdateWarning()
    {
        // Without a GameOverManager the warning always stays hidden.
        bool show = gameOver != null && gameOver.IsBlackoutCountdown;

        // SetActive is called only when the state actually changes.
        if (warningText.gameObject.activeSelf != show)
            warningText.gameObject.SetActive(show);

        if (!show)
            return;

        // F1 shows one decimal, so 12.34 seconds left reads as 12.3.
        warningText.text = blackoutText + gameOver.BlackoutTimeLeft.ToString("F1");

        Color color = warningText.color;
        // Alpha moves between 0.4 and 1.0, about 1.6 times per second.
        color.a = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 10f);
        warningText.color = color;
    }

    private void ShowGameOver()
    {
        gameOverShown = true;

        // Any reason other than Fear shows the lights-out text.
        reasonText.text = gameOver.Reason == GameOverManager.GameOverReason.Fear
            ? fearGameOverText
            : lightsOutGameOverText;

        // Alpha is set to 0 before the root is activated, so the fade in Update starts from
        // invisible.
        gameOverGroup.alpha = 0f;
        gameOverRoot.SetActive(true);

        // The cursor is freed so the mouse can reach the restart button.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Игровой интерфейс: в правом нижнем углу — надпись и проценты страха
    /// над полоской, в центре сверху — предупреждение про потухший ночник.
    /// </summary>
    private void BuildHud()
    {
        // No raycaster here, and every Text and Image on this canvas has raycastTarget off, so the
        // HUD never takes pointer input.
        Transform canvasTransform = CreateCanvas("GameHudCanvas", 80, false);

        RectTransform panel = MakeRect("FearPanel", canvasTransform);
        // Anchor and pivot sit in the bottom-right corner, so the negative x and positive y
        // offsets move the panel inward by the margin.
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(1f, 0f);
        // The extra 36 units of height hold the 32-unit label row above the bar.
        panel.sizeDelta = new Vector2(barSize.x, barSize.y + 36f);
        panel.anchoredPosition = new Vector2(-barMargin.x, barMargin.y);

        // The label and the percent text share the same top strip and differ only in alignment,
        // left versus right.
        SetTopStrip(MakeText(panel, "Label", fearLabel, 26, Color.white,
            TextAnchor.MiddleLeft, FontStyle.Bold).rectTransform, 32f);

        percentText = MakeText(panel, "Percent", "0%", 26, Color.white,
            TextAnchor.MiddleRight, FontStyle.Bold);
        SetTopStrip(percentText.rectTransform, 32f);

        RectTransform bar = MakeRect("Bar", panel);
        bar.anchorMin = new Vector2(0f, 0f);
        bar.anchorMax = new Vector2(1f, 0f);
        bar.pivot = new Vector2(0.5f, 0f);
        // A sizeDelta.x of 0 with anchors at both sides makes the bar as wide as the panel, pinned
        // to its bottom edge and barSize.y tall.
        bar.sizeDelta = new Vector2(0f, barSize.y);
        bar.anchoredPosition = Vector2.zero;
        Image barImage = bar.gameObject.AddComponent<Image>();
        barImage.color = new Color(0f, 0f, 0f, 0.6f);
        barImage.raycastTarget = false;

        fillRt = MakeRect("Fill", bar);
        fillRt.anchorMin = Vector2.zero;
        // The fill starts at zero width; UpdateFearBar changes only anchorMax.x.
        fillRt.anchorMax = new Vector2(0f, 1f);
        fillRt.offsetMin = fillRt.offsetMax = Vector2.zero;
        fillImage = fillRt.gameObject.AddComponent<Image>();
        fillImage.color = calmColor;
        fillImage.raycastTarget = false;

        warningText = MakeText(canvasTransform, "BlackoutWarning", blackoutText, 40,
            new Color(1f, 0.2f, 0.2f), TextAnchor.MiddleCenter, FontStyle.Bold);
        RectTransform warningRect = warningText.rectTransform;
        // Anchored at the top centre and placed 190 reference units below the top edge of the
        // screen.
        warningRect.anchorMin = warningRect.anchorMax = warningRect.pivot = new Vector2(0.5f, 1f);
        warningRect.sizeDelta = new Vector2(1100f, 60f);
        warningRect.anchoredPosition = new Vector2(0f, -190f);
        warningText.gameObject.SetActive(false);
    }

    private void BuildGameOverScreen()
    {
        // Order 500 draws this canvas above the HUD canvas at 80; the raycaster lets the restart
        // button receive clicks.
        Transform canvasTransform = CreateCanvas("GameOverCanvas", 500, true);

        RectTransform root = MakeRect("GameOver", canvasTransform);
        Stretch(root);

        Image dim = root.gameObject.AddComponent<Image>();
        dim.color = new Color(0f, 0f, 0f, 0.88f);

        // The CanvasGroup alpha fades the dim background, texts and button together.
        gameOverGroup = root.gameObject.AddComponent<CanvasGroup>();
        gameOverRoot = root.gameObject;

        PlaceCentered(MakeText(root, "Title", gameOverTitle, 90,
            new Color(0.9f, 0.15f, 0.15f), TextAnchor.MiddleCenter,
            FontStyle.Bold).rectTransform, new Vector2(1400f, 130f), new Vector2(0f, 150f));

        reasonText = MakeText(root, "Reason", "", 42, Color.white,
            TextAnchor.MiddleCenter, FontStyle.Normal);
        PlaceCentered(reasonText.rectTransform, new Vector2(1400f, 80f), new Vector2(0f, 30f));

        RectTransform buttonRect = MakeRect("RestartButton", root);
        PlaceCentered(buttonRect, new Vector2(360f, 90f), new Vector2(0f, -110f));

        Image buttonImage = buttonRect.gameObject.AddComponent<Image>();
        buttonImage.color = new Color(0.45f, 0.15f, 0.15f, 1f);

        Button button = buttonRect.gameObject.AddComponent<Button>();
        button.targetGraphic = buttonImage;
        // With navigation off, directional input never moves selection onto the button.
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        ColorBlock colors = button.colors;
        // Button tints multiply the image colour, so values above 1 brighten it on hover and 0.7
        // darkens it on press.
        colors.highlightedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
        colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        button.colors = colors;
        // The lambda reads the gameOver field at click time, so it also works with a reference
        // first found in Start.
        button.onClick.AddListener(() =>
        {
            if (gameOver != null) gameOver.Restart();
        });

        Stretch(MakeText(buttonRect, "Label", restartText, 40, Color.white,
            TextAnchor.MiddleCenter, FontStyle.Bold).rectTransform);

        PlaceCentered(MakeText(root, "Hint", restartHint, 24,
            new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter,
            FontStyle.Normal).rectTransform, new Vector2(800f, 40f), new Vector2(0f, -190f));

        // Built inactive; ShowGameOver is the only place that activates it.
        gameOverRoot.SetActive(false);
    }

    private Transform CreateCanvas(string name, int sortingOrder, bool needsRaycaster)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);

        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;

        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        // With a 1920×1080 reference and a match of 0.5, every size and offset in the build
        // methods is in reference units, scaled by a blend of screen width and height.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        if (needsRaycaster)
            go.AddComponent<GraphicRaycaster>();

        return go.transform;
    }

    private RectTransform MakeRect(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        return rt;
    }

    private Text MakeText(Transform parent, string name, string content, int size,
        Color color, TextAnchor align, FontStyle style)
    {
        Text text = MakeRect(name, parent).gameObject.AddComponent<Text>();
        text.font = font;
        text.text = content;
        text.fontSize = size;
        text.fontStyle = style;
        text.color = color;
        text.alignment = align;
        // Overflow on both axes lets text that is larger than its rect spill past it instead of
        // being clipped.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Растянуть элемент полосой по ширине родителя у его верхнего края.
    /// </summary>
    private static void SetTopStrip(RectTransform rt, float height)
    {
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(0f, height);
        rt.anchoredPosition = Vector2.zero;
    }

    private static void PlaceCentered(RectTransform rt, Vector2 size, Vector2 position)
    {
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = size;
        rt.anchoredPosition = position;
    }

    /// <summary>
    /// Интерфейсу нужен EventSystem. Если в сцене его нет, создаём сами —
    /// иначе кнопка перезапуска не будет нажиматься.
    /// </summary>
    private void EnsureEventSystem()
    {
        // Both are checked, because an EventSystem may exist in the scene while
        // EventSystem.current is still null.
        if (EventSystem.current != null || FindFirstObjectByType<EventSystem>() != null)
            return;

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        // This input module works with the new Input System package, and AssignDefaultActions
        // gives it the standard pointer and submit actions.
        eventSystemObject.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
    }

    private static bool RestartPressed()
    {
        Keyboard keyboard = Keyboard.current;
        // Only the keyboard is read here, and wasPressedThisFrame is true only on the frame a key
        // goes down, so holding R restarts just once.
        return keyboard != null && (keyboard.rKey.wasPressedThisFrame
            || keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame);
    }
}
