using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI; // InputSystemUIInputModule (Input System)

/// <summary>
/// Стартовое меню с двумя фазами:
/// 1) Главный экран: название игры и одна кнопка "Начать" по центру.
/// 2) По кнопке чёрный экран плавно сменяется предысторией игры, которая
///    печатается по буквам; дальше — плавное появление игры.
/// Элементы интерфейса создаются в коде — никаких дополнительных префабов не нужно.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// PlayerController is looked up by type in Awake when this reference is left empty; without
    /// one, control locking is skipped.
    /// </summary>
    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private PlayerController player;

    [Header("Главное меню")]
    [Tooltip("Название игры над кнопкой. Если пусто - название не показывается")]
    [SerializeField] private string gameTitle = "";
    [SerializeField] private string startButtonText = "Начать";

    [Header("Вступление")]
    [TextArea(5, 12)]
    [SerializeField] private string introText =
        "Вы — шестилетний ребёнок, оставшийся один в этот жуткий дождливый день. " +
        "Родители ушли в ресторан, а братишка отправился на ночёвку к друзьям. " +
        "На улице гремит гром, а в доме густая темнота: электричество отключили. " +
        "Мало ли что таится в тёмных уголках дома, поэтому вы решили не спать, пока не вернутся родители.";

    [Tooltip("Печатать текст по буквам")]
    [SerializeField] private bool typewriter = true;
    [Tooltip("Скорость печати, символов в секунду")]
    [SerializeField] private float charsPerSecond = 35f;
    [Tooltip("Сколько секунд текст остаётся на экране, прежде чем можно продолжить")]
    [SerializeField] private float minReadSeconds = 3f;
    [SerializeField] private string continueHint = "Нажмите, чтобы продолжить";

    [Header("После перезапуска")]
    [Tooltip("Показывать меню и вступление снова после кнопки \"Заново\"")]
    [SerializeField] private bool showMenuAfterRestart = false;

    [Header("Плавность")]
    [Tooltip("Длительность появления и исчезновения, сек")]
    [SerializeField] private float fadeDuration = 0.6f;

    [Header("Оформление")]
    [SerializeField] private int titleFontSize = 80;
    [SerializeField] private int buttonFontSize = 44;
    [SerializeField] private int introFontSize = 38;
    [SerializeField] private Color textColor = new Color(0.92f, 0.92f, 0.92f);

    // Было ли меню уже пройдено за этот запуск программы: статическое поле
    // переживает перезагрузку сцены.
    private static bool startedBefore;

    private Font font;
    private GameObject canvasRoot;
    private CanvasGroup rootGroup;   // общий для всего интерфейса - последний "занавес уходит"
    private CanvasGroup menuGroup;   // стартовый экран
    private CanvasGroup introGroup;  // тексты вступления
    private CanvasGroup hintGroup;   // "Нажмите, чтобы продолжить"
    private Text introLabel;
    private Button startButton;
    private bool active;             // меню ещё идёт
    private bool paused;
    private bool startClicked;

    /// <summary>Сброс статических полей: иначе после перезагрузки повторного открытия меню не будет.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        startedBefore = false;
    }

    /// <summary>Сбросить флаг перед перезапуском, чтобы меню появилось снова.</summary>
    public static void ShowMenuOnNextLoad()
    {
        startedBefore = false;
    }

    public bool IsShowing => active;

    private void Awake()
    {
        // После перезагрузки меню по умолчанию уже не нужно
        if (startedBefore && !showMenuAfterRestart)
        {
            return;
        }

        active = true;

        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }

        // The built-in font is tried first; the OS font is only a fallback so text still renders
        // when the built-in one is unavailable.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
        {
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);
        }

        BuildUI();
        EnsureEventSystem();

        // Игра стоит на паузе + управление недоступно до конца меню
        paused = true;
        Time.timeScale = 0f;

        if (player != null)
        {
            player.SetControlLocked(true);
        }
    }

    private void Start()
    {
        if (!active)
        {
            return;
        }

        // Runs from Start rather than Awake, so other objects' Awake calls have finished before
        // the sequence begins.
        StartCoroutine(Sequence());
    }

    private void Update()
    {
        // Пока игра на паузе, управление держим заблокированным каждый кадр,
        // даже если кто-то другой его разблокировал.
        if (paused && player != null && !player.IsControlLocked)
        {
            player.SetControlLocked(true);
        }
    }

    private void OnDestroy()
    {
        // Если вдруг выгружаем меню сразу, то вернём время
        if (paused)
        {
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// All timing here uses unscaled time because timeScale is zero for the whole menu; scaled time
    /// would never advance.
    /// </summary>
    private System.Collections.IEnumerator Sequence()
    {
        // --- Главный экран: ждем, нажимают кнопку "Начать" ---
        float menuStart = Time.unscaledTime;
        while (!startClicked)
        {
            // Небольшая задержка от случайных нажатий при загрузке
            if (Time.unscaledTime - menuStart > 0.2f && ConfirmPressed(false))
            {
                startClicked = true;
            }

            yield return null;
        }

        // Disabled so a second click during the fade cannot fire again; disabledColor matches
        // normalColor, so the look does not change.
        startButton.interactable = false;

        // --- Уход главного экрана, появление вступления ---
        yield return Fade(menuGroup, 1f, 0f, fadeDuration);
        menuGroup.gameObject.SetActive(false);

        // Taken before the fade, so the 0.35 second guard below also counts the fade time.
        float introStart = Time.unscaledTime;
        yield return Fade(introGroup, 0f, 1f, fadeDuration);

        // --- Печать текста ---
        if (typewriter)
        {
            float shown = 0f;
            int total = introText.Length;
            // Сначала скрыть текст (чтобы начать с пустого)
            SetShownChars(0);

            while (shown < total)
            {
                // At least one character per second, so a zero or negative speed cannot stall the
                // loop. At 35 chars/s and 60 fps, about 0.58 characters are added per frame.
                shown += Mathf.Max(1f, charsPerSecond) * Time.unscaledDeltaTime;

                // Не подхватывать пробел/Enter от кнопки "Начать" - выжидаем минимум 0.35 секунд
                if (Time.unscaledTime - introStart > 0.35f && ConfirmPressed(true))
                {
                    // Skipping only fills in the text; the minReadSeconds wait below still
                    // applies.
                    shown = total; // Показать весь текст сразу
                }

                SetShownChars(Mathf.Min(total, (int)shown));
                yield return null;
            }
        }

        // Also covers typewriter being off and the last fractional step of the loop.
        SetShownChars(introText.Length);

        // --- Даём время прочитать текст ---
        float readStart = Time.unscaledTime;
        while (Time.unscaledTime - readStart < minReadSeconds)
        {
            yield return null;
        }

        yield return Fade(hintGroup, 0f, 1f, 0.5f);

        // --- Ждем запуска игры ---
        while (!ConfirmPressed(true))
        {
            // Подсказка плавно пульсирует
            hintGroup.alpha = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 3f);
            yield return null;
        }

        // --- Запуск игры: сначала гаснет текст, затем уходит чёрный занавес ---
        yield return Fade(introGroup, introGroup.alpha, 0f, fadeDuration);

        // Time resumes before the black curtain lifts, so the scene can settle behind it. Player
        // control is only released after the curtain has gone.
        startedBefore = true;
        paused = false;
        Time.timeScale = 1f;

        // Управление разрешается после ухода чёрного экрана, чтобы никто не увидел 
        // персонажа двигающимся 
        yield return Fade(rootGroup, 1f, 0f, fadeDuration * 1.3f);

        if (player != null)
        {
            player.SetControlLocked(false);
        }

        active = false;
        // Destroys only the generated canvas; this component stays. Its paused flag is already
        // false, so OnDestroy will not touch timeScale later.
        Destroy(canvasRoot);
    }

    /// <summary>Плавное изменение прозрачности группы.</summary>
    private System.Collections.IEnumerator Fade(CanvasGroup group, float from, float to, float duration)
    {
        // Игра на паузе, поэтому обычное время не двигается
        if (duration <= 0.001f)
        {
            group.alpha = to;
            yield break;
        }

        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            yield return null;
        }

        // The loop can end short of t == duration, so the exact target is set here.
        group.alpha = to;
    }

    // Текст выводится целиком, но видно только его начало: так печатная машинка 
    // выводит буквы, а переносы строк остаются фиксированными
    private void SetShownChars(int n)
    {
        n = Mathf.Clamp(n, 0, introText.Length);
        introLabel.text = introText.Substring(0, n) + "<color=#00000000>" + introText.Substring(n) + "</color>";
    }

    // --- Построение интерфейса в коде ---

    private void OnStartClicked()
    {
        startClicked = true;
    }

    private void BuildUI()
    {
        canvasRoot = new GameObject("MainMenuCanvas", typeof(RectTransform));
        canvasRoot.transform.SetParent(transform, false);

        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order keeps the overlay above other screen-space canvases during the
        // menu.
        canvas.sortingOrder = 1000; // Выше всех в режиме показа

        CanvasScaler scaler = canvasRoot.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // 0.5 blends width and height matching, so the 1920x1080 layout scales evenly on other
        // aspect ratios.
        scaler.matchWidthOrHeight = 0.5f;

        canvasRoot.AddComponent<GraphicRaycaster>();
        // The root group fades everything at the end, including the black background.
        rootGroup = canvasRoot.AddComponent<CanvasGroup>();

        // --- Черный фон на весь экран (общий для обоих стадии) ---
        RectTransform background = MakeRect("Background", canvasRoot.transform);
        Stretch(background);
        background.gameObject.AddComponent<Image>().color = Color.black;

        // --- Стартовый экран: название и кнопка ---
        RectTransform menu = MakeRect("Menu", canvasRoot.transform);
        Stretch(menu);
        menuGroup = menu.gameObject.AddComponent<CanvasGroup>();

        if (!string.IsNullOrEmpty(gameTitle))
        {
            Text title = MakeText("Title", menu, gameTitle, titleFontSize, new Vector2(1500f, 160f),
                new Vector2(0f, 190f));
            title.fontStyle = FontStyle.Bold;
        }

        BuildStartButton(menu);

        // --- Занавес вступления ---
        RectTransform intro = MakeRect("Intro", canvasRoot.transform);
        Stretch(intro);
        introGroup = intro.gameObject.AddComponent<CanvasGroup>();
        introGroup.alpha = 0f;
        // Stops the invisible intro layer from catching clicks meant for the start button
        // underneath it.
        introGroup.blocksRaycasts = false;

        introLabel = MakeText("IntroText", intro, introText, introFontSize, new Vector2(1300f, 600f),
            new Vector2(0f, 40f));
        // Required by SetShownChars, which hides characters with a color tag.
        introLabel.supportRichText = true;
        introLabel.lineSpacing = 1.25f;
        introLabel.verticalOverflow = VerticalWrapMode.Overflow;
        introLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
        SetShownChars(typewriter ? 0 : introText.Length);

        Text hint = MakeText("ContinueHint", intro, continueHint, 28, new Vector2(1000f, 50f),
            new Vector2(0f, -400f));
        hint.color = new Color(textColor.r, textColor.g, textColor.b, 0.8f);
        hintGroup = hint.gameObject.AddComponent<CanvasGroup>();
        hintGroup.alpha = 0f;
    }

    private void BuildStartButton(RectTransform parent)
    {
        RectTransform rect = MakeRect("StartButton", parent);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(440f, 110f);
        // The button moves down only when a title is shown; otherwise it sits in the exact center.
        rect.anchoredPosition = new Vector2(0f, string.IsNullOrEmpty(gameTitle) ? 0f : -40f);

        Image image = rect.gameObject.AddComponent<Image>();
        image.color = Color.white; // Белый фон
        // Итоговый цвет задаёт ColorBlock кнопки ниже

        startButton = rect.gameObject.AddComponent<Button>();
        startButton.targetGraphic = image;
        // Без навигации кнопка не подсвечивается из-за фокуса
        startButton.navigation = new Navigation { mode = Navigation.Mode.None };
        startButton.colors = new ColorBlock
        {
            normalColor = new Color(0.10f, 0.10f, 0.10f, 1f),
            highlightedColor = new Color(0.26f, 0.26f, 0.26f, 1f),
            pressedColor = new Color(0.40f, 0.40f, 0.40f, 1f),
            selectedColor = new Color(0.10f, 0.10f, 0.10f, 1f),
            disabledColor = new Color(0.10f, 0.10f, 0.10f, 1f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
        startButton.onClick.AddListener(OnStartClicked);

        Text label = MakeText("Label", rect, startButtonText, buttonFontSize, rect.sizeDelta, Vector2.zero);
        // The label must not intercept clicks meant for the button image.
        label.raycastTarget = false;
    }

    private RectTransform MakeRect(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        return rect;
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    private Text MakeText(string name, Transform parent, string content, int size, Vector2 sizeDelta,
        Vector2 position)
    {
        RectTransform rect = MakeRect(name, parent);
        rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = sizeDelta;
        rect.anchoredPosition = position;

        Text t = rect.gameObject.AddComponent<Text>();
        t.font = font;
        t.text = content;
        t.fontSize = size;
        t.color = textColor;
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        t.raycastTarget = false;
        return t;
    }

    /// <summary>
    /// EventSystem нужен, чтобы работали клики мыши по кнопке. Проект использует новую Input System, поэтому ставим InputSystemUIInputModule.
    /// </summary>
    private void EnsureEventSystem()
    {
        // Does nothing if an EventSystem already exists, because two would conflict.
        if (EventSystem.current != null || FindFirstObjectByType<EventSystem>() != null)
        {
            return;
        }

        GameObject go = new GameObject("EventSystem");
        go.AddComponent<EventSystem>();
        go.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
    }

    /// <summary>
    /// Нажатие "дальше": Пробел или Enter на клавиатуре и нижняя кнопка (A) на контроллере. Клик мыши учитывается,
    /// только если includeMouse: на главном экране мышь нажимает саму кнопку
    /// </summary>
    private static bool ConfirmPressed(bool includeMouse)
    {
        UnityEngine.InputSystem.Keyboard keyboard = UnityEngine.InputSystem.Keyboard.current;
        if (keyboard != null && (keyboard.spaceKey.wasPressedThisFrame
                             || keyboard.enterKey.wasPressedThisFrame
                             || keyboard.numpadEnterKey.wasPressedThisFrame))
        {
            return true;
        }

        UnityEngine.InputSystem.Gamepad gamepad = UnityEngine.InputSystem.Gamepad.current;
        if (gamepad != null && gamepad.buttonSouth.wasPressedThisFrame)
        {
            return true;
        }

        // Mouse clicks count only when includeMouse is true; there is no check for the pointer
        // being over any UI.
        return includeMouse
            && UnityEngine.InputSystem.Mouse.current != null
            && UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame;
    }
}
