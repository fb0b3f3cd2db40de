/*
 * Ends the game once the player's battery count reaches a threshold, fixed once in Start from the
 * Inspector or by counting battery pickups in the scene. The inventory's onBatteriesChanged event
 * drives the check, and TriggerEnding can also be called directly. TriggerEnding disables the
 * game-over manager, locks the player and starts EndingSequence. That coroutine builds the canvas
 * only then, fades to black, sets timeScale to 0, types the text, and can then wait for a confirm
 * key and reload the active scene. Every wait after the fade uses unscaled time, since scaled time
 * stops. The ending flag makes the trigger one-shot and makes Update keep re-locking the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Концовка игры: когда в инвентаре собраны все батарейки (их число берётся
/// из самих ItemPickup в сцене), экран плавно темнеет, на чёрном всплывает
/// текст.
/// </summary>
public class EndingUI : MonoBehaviour
{
    [Header("Текст концовки")]
    [TextArea(3, 10)]
    [SerializeField] private string endingText = "Несмотря на страх, вы сумели преодолеть его и дожили до возвращения родителей.";
    [Tooltip("Печатать текст по буквам")]
    [SerializeField] private bool typewriter = true;
    /// <summary>
    /// Values below 1 are treated as 1 by the typewriter loop, so printing never stalls.
    /// </summary>
    [SerializeField] private float charsPerSecond = 30f;

    [Header("Тайминги, сек")]
    [Tooltip("Пауза после подбора последней батарейки, прежде чем экран начнёт темнеть")]
    [SerializeField] private float delayBeforeFade = 1f;
    [Tooltip("За сколько экран становится чёрным")]
    [SerializeField] private float fadeToBlackDuration = 2.5f;

    [Header("После концовки")]
    [Tooltip("Показать подсказку и дать начать заново")]
    [SerializeField] private bool allowReplay = true;
    [SerializeField] private string replayHint = "Нажмите Enter, чтобы сыграть снова";
    [Tooltip("Через сколько секунд после текста появляется подсказка")]
    [SerializeField] private float hintDelay = 5f;
    [Tooltip("При повторной игре снова показать главное меню")]
    [SerializeField] private bool showMenuOnReplay = true;

    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private PlayerInventory inventory;
    [SerializeField] private PlayerController player;
    [SerializeField] private GameOverManager gameOver;

    [Header("Оформление")]
    [SerializeField] private int fontSize = 42;
    [SerializeField] private Color textColor = new Color(0.92f, 0.92f, 0.92f);

    [Header("Условие концовки")]
    [Tooltip("0 = автоматически: концовка, когда подобраны ВСЕ батарейки в сцене. Число больше 0 - концовка при таком количестве")]
    [SerializeField] private int requiredBatteriesOverride = 0;

    private Font font;
    private GameObject canvasRoot;
    /// <summary>
    /// Fades the whole ending canvas. hintGroup fades only the replay hint, and its alpha
    /// multiplies with this one.
    /// </summary>
    private CanvasGroup rootGroup;     
    private CanvasGroup hintGroup;     
    private Text endingLabel;
    /// <summary>
    /// Set in Start. Zero or less turns off the automatic ending, but TriggerEnding still works
    /// when called directly.
    /// </summary>
    private int requiredBatteries;
    private bool ending;

    public bool IsEnding => ending;

    private void Awake()
    {
        if (inventory == null) inventory = FindFirstObjectByType<PlayerInventory>();
        if (player == null) player = FindFirstObjectByType<PlayerController>();
        if (gameOver == null) gameOver = FindFirstObjectByType<GameOverManager>();
        // Only a missing inventory is reported. player and gameOver may stay null, and every use
        // of them is null-checked.
        if (inventory == null) Debug.LogError("EndingUI: не найден PlayerInventory!", this);
    }

    private void Start()
    {
        // For example, with the override at 0 and pickups worth 2, 1 and 1 batteries, the
        // threshold is 4.
        requiredBatteries = requiredBatteriesOverride > 0 ? requiredBatteriesOverride : CountBatteriesInScene();
        if (requiredBatteries <= 0)
            Debug.LogWarning("EndingUI: в сцене нет батареек (ItemPickup типа Battery) - концовка не наступит.", this);

        // Subscribing only after the threshold is set means no event is handled against an unset
        // requiredBatteries. OnDestroy removes the listener.
        if (inventory != null) inventory.onBatteriesChanged.AddListener(OnBatteriesChanged);
    }

    private void OnDestroy()
    {
        if (inventory != null) inventory.onBatteriesChanged.RemoveListener(OnBatteriesChanged);
    }

    // Пока идёт концовка, управление остаётся заблокированным,
    // даже если его где-то разблокировали.
    private void Update()
    {
        if (ending && player != null && !player.IsControlLocked)
            player.SetControlLocked(true);
    }

    private int CountBatteriesInScene()
    {
        int total = 0;
        // Inactive pickups are included. Negative BatteryAmount values count as 0 instead of
        // lowering the total.
        foreach (ItemPickup p in FindObjectsByType<ItemPickup>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (p.IsBattery) total += Mathf.Max(0, p.BatteryAmount);
        return total;
    }

    private void OnBatteriesChanged(int count)
    {
        // The zero guard matters: without it, any count of 0 or more would satisfy count >=
        // requiredBatteries and end the game at once.
        if (ending || requiredBatteries <= 0) return;
        // The check is >= rather than ==, so picking up more than needed in one step still
        // triggers the ending.
        if (count >= requiredBatteries) TriggerEnding();
    }

    public void TriggerEnding()
    {
        // Repeated calls, from the event or the context menu, do nothing once the ending has
        // started.
        if (ending) return;
        ending = true;

        if (gameOver != null) gameOver.enabled = false;
        if (player != null) player.SetControlLocked(true);
        // Подсказка о батарейках больше не нужна и мешала бы тексту.
        if (inventory != null) inventory.ShowDebugInfo = false;

        StartCoroutine(EndingSequence());
    }

    private IEnumerator EndingSequence()
    {
        // Realtime waits ignore timeScale, so they still count time after the game is frozen
        // below.
        yield return new WaitForSecondsRealtime(delayBeforeFade);
        // The canvas exists only from here on. endingLabel, rootGroup and hintGroup stay null
        // until then, and nothing uses them earlier.
        BuildUI();
        // The canvas has a GraphicRaycaster, so the black screen now takes pointer input instead
        // of letting it reach UI underneath.
        rootGroup.blocksRaycasts = true;

        yield return Fade(rootGroup, 0f, 1f, fadeToBlackDuration);
        // Замораживаем игру - текст ниже печатается через unscaledDeltaTime.
        Time.timeScale = 0f;
        yield return new WaitForSecondsRealtime(0.8f);

        if (typewriter)
        {
            float shown = 0f;
            int total = endingText.Length;
            // At 30 characters per second and a 0.016 s frame, shown grows by 0.48 per frame. The
            // int cast floors it, so a new letter appears roughly every two to three frames.
            while (shown < total)
            {
                // Накопленное дробное число букв; Mathf.Max не даёт печати
                // остановиться при нулевой скорости.
                shown += Mathf.Max(1f, charsPerSecond) * Time.unscaledDeltaTime;
                SetShownChars(Mathf.Min(total, (int)shown));
                yield return null;
            }
        }
        // Shows the full text when the typewriter is off. It also guarantees the full text when
        // the loop finishes.
        SetShownChars(endingText.Length);

        // Without replay, the coroutine ends here and the frozen black screen with the text stays
        // up.
        if (!allowReplay) yield break;

        yield return new WaitForSecondsRealtime(hintDelay);
        yield return Fade(hintGroup, 0f, 1f, 0.8f);

        while (!ConfirmPressed()) yield return null;
        Replay();
    }

    private IEnumerator Fade(CanvasGroup group, float from, float to, float duration)
    {
        // A near-zero duration jumps straight to the target, which also avoids dividing by zero
        // below.
        if (duration <= 0.001f)
        {
            group.alpha = to;
            yield break;
        }
        // The first frame shows from, and the assignment after the loop lands exactly on to,
        // because t usually stops short of duration.
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            yield return null;
        }
        group.alpha = to;
    }

    private void Replay()
    {
        Scene scene = SceneManager.GetActiveScene();
        // buildIndex is -1 for a scene that is not in the build list, so it cannot be reloaded by
        // index.
        if (scene.buildIndex < 0)
        {
            Debug.LogError("EndingUI: сцена не добавлена в Build Profiles (Scene List). Добавьте её через \"Add Open Scenes\".", this);
            return;
        }
        if (showMenuOnReplay) MainMenuUI.ShowMenuOnNextLoad();
        // timeScale is not reset by loading a scene, so without this line the reloaded game would
        // start frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene(scene.buildIndex);
    }

    // Ещё не напечатанная часть текста уже стоит на месте, только прозрачная:
    // так раскладка текста не меняется по ходу печати.
    private void SetShownChars(int n)
    {
        n = Mathf.Clamp(n, 0, endingText.Length);
        // For example, with the text "Hello" and n = 2, the label becomes "He" followed by "llo"
        // wrapped in a fully transparent color tag.
        endingLabel.text = endingText.Substring(0, n) + "<color=#00000000>" + endingText.Substring(n) + "</color>";
    }

    private void BuildUI()
    {
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // Falls back to the OS Arial font if the built-in font is null. MakeText below reads this
        // field.
        if (font == null) font = Font.CreateDynamicFontFromOSFont("Arial", 16);

        canvasRoot = new GameObject("EndingCanvas", typeof(RectTransform));
        canvasRoot.transform.SetParent(transform, false);

        var canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 900; // выше подсказки клавиш

        var scaler = canvasRoot.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        canvasRoot.AddComponent<GraphicRaycaster>();
        rootGroup = canvasRoot.AddComponent<CanvasGroup>();
        // The canvas starts invisible and lets clicks pass through. EndingSequence enables
        // blocking and fades the alpha to 1.
        rootGroup.alpha = 0f;
        rootGroup.blocksRaycasts = false;

        RectTransform background = MakeRect("Background", canvasRoot.transform);
        background.anchorMin = Vector2.zero;
        background.anchorMax = Vector2.one;
        background.offsetMin = background.offsetMax = Vector2.zero;
        // A full-screen black image stretched to every edge. Fading rootGroup is what darkens the
        // screen.
        background.gameObject.AddComponent<Image>().color = Color.black;

        endingLabel = MakeText("EndingText", canvasRoot.transform, endingText, fontSize,
                               new Vector2(1300, 500), new Vector2(0, 20));
        endingLabel.supportRichText = true;
        endingLabel.lineSpacing = 1.25f;
        // Длинный текст концовки переносится по словам.
        endingLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
        // With the typewriter on, the label starts with every character transparent.
        SetShownChars(typewriter ? 0 : endingText.Length);

        Text hint = MakeText("ReplayHint", canvasRoot.transform, replayHint, 28,
                             new Vector2(1000, 50), new Vector2(0, -400));
        hint.color = new Color(textColor.r, textColor.g, textColor.b, 0.8f);
        // The hint's own group starts at 0, so it stays hidden after the root fade until it is
        // faded in separately.
        hintGroup = hint.gameObject.AddComponent<CanvasGroup>();
        hintGroup.alpha = 0f;
    }

    // --- мелочи построения UI в коде ---
    private RectTransform MakeRect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        return rect;
    }

    private Text MakeText(string name, Transform parent, string content, int size, Vector2 sizeDelta, Vector2 position)
    {
        RectTransform rect = MakeRect(name, parent);
        // Centered anchors and pivot make position an offset from the screen center, and sizeDelta
        // the box's actual size.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = sizeDelta;
        rect.anchoredPosition = position;

        var text = rect.gameObject.AddComponent<Text>();
        text.font = font;
        text.text = content;
        text.fontSize = size;
        text.color = textColor;
        text.alignment = TextAnchor.MiddleCenter;
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// Accepts Enter, numpad Enter, Space or the gamepad's south button. Keyboard.current and
    /// Gamepad.current are null when no such device is connected.
    /// </summary>
    private static bool ConfirmPressed()
    {
        Keyboard kb = Keyboard.current;
        if (kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame
                           || kb.spaceKey.wasPressedThisFrame))
            return true;
        return Gamepad.current != null && Gamepad.current.buttonSouth.wasPressedThisFrame;
    }

    [ContextMenu("Тест: запустить концовку сейчас")]
    private void TestEnding()
    {
        // Does nothing in edit mode, where the coroutine and scene reload cannot run.
        if (Application.isPlaying) TriggerEnding();
    }
}
