/*
 * Lets the player hide under a blanket with the interact key and climb back out with it. Interact
 * checks the cooldown, game-over state and the player's PlayerController, then Enter locks the
 * player's controls, turns off the player's visible renderers, shows the optional bump and plays a
 * scale "pop". While the player is hidden, Update keeps the controls locked, lowers fear each
 * frame and watches for the exit press. Exit undoes all of this and starts a short cooldown. The
 * screen-dimming overlay and exit hint are built in code during Awake, and Update fades them in or
 * out every frame, whether or not the player is hiding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Одеяло лежит на кровати. E - спрятаться под него: экран плавно темнеет,
/// страх снижается и НЕ растёт, герой недоступен. E - выбраться.
/// </summary>
public class BlanketHideSpot : MonoBehaviour, IInteractable
{
    [Header("Подсказки")]
    [SerializeField] private string enterPrompt = "Спрятаться под одеяло";
    [Tooltip("Надпись внизу экрана, пока игрок под одеялом")]
    [SerializeField] private string exitHint = "E — выбраться из-под одеяла";

    [Header("Страх")]
    [Tooltip("На сколько процентов в секунду снижается страх под одеялом")]
    [SerializeField] private float fearReductionPerSecond = 6f;

    [Header("Анимация (простая, масштабом)")]
    [Tooltip("Что \"подпрыгивает\" при входе и выходе. Если пусто - само одеяло")]
    [SerializeField] private Transform animatedTarget;
    [Tooltip("Необязательно: объект (например, \"бугор\" на кровати), который включается, пока игрок спрятан")]
    [SerializeField] private GameObject hiddenBump;
    [Tooltip("Во сколько раз одеяло увеличивается в пике анимации (1 = без анимации)")]
    [SerializeField] private float popScale = 1.15f;
    [Tooltip("Сколько длится анимация, сек")]
    [SerializeField] private float popDuration = 1f;

    [Header("Затемнение экрана")]
    [SerializeField] private bool dimScreen = true;
    /// <summary>
    /// Read only once, when BuildOverlay colours the dim image, so changing this or dimScreen at
    /// runtime has no effect; the fade changes the CanvasGroup alpha instead.
    /// </summary>
    [Range(0f, 1f)] [SerializeField] private float dimAlpha = 0.55f;
    /// <summary>
    /// Time in unscaled seconds for the overlay to fade fully in or out; Update treats values below
    /// 0.01 as 0.01.
    /// </summary>
    [SerializeField] private float fadeDuration = 0.4f;

    [Header("Выход")]
    [Tooltip("Минимум секунд под одеялом, прежде чем можно выбраться (защита от случайного двойного нажатия)")]
    [SerializeField] private float minHideSeconds = 0.6f;

    [Header("События (звуки и т.п.)")]
    public UnityEvent onHidden;
    public UnityEvent onExited;

    public bool IsHiding => isHiding;

    private PlayerController player;
    private FearController fear;
    private GameOverManager gameOver;
    private bool isHiding;
    private float hideStartTime;
    /// <summary>
    /// Frame of entry; Update ignores input on this frame so the same key press that hid the player
    /// cannot also take them out.
    /// </summary>
    private int enterFrame;
    /// <summary>
    /// Unscaled time until which GetPrompt returns null and Interact is ignored; Exit sets it to
    /// now plus 0.5 s.
    /// </summary>
    private float blockInteractUntil;
    private Vector3 baseScale;
    private Coroutine popRoutine;
    private CanvasGroup overlayGroup;
    private Font font;
    /// <summary>
    /// Only the renderers that Enter actually turned off, so ShowPlayerModel leaves renderers that
    /// were already off still off.
    /// </summary>
    private readonly List<Renderer> hiddenRenderers = new List<Renderer>();

    private void Awake()
    {
        if (animatedTarget == null)
        {
            animatedTarget = transform;
        }
        // Captured once, before any pop runs; every pop scales from this value and ends on it.
        baseScale = animatedTarget.localScale;
        if (hiddenBump != null)
        {
            hiddenBump.SetActive(false);
        }
        // Falls back to the OS Arial font when the built-in font cannot be loaded; the result is
        // used only for the exit hint text.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
        {
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);
        }
        BuildOverlay();
    }

    private void Start()
    {
        // Both lookups may fail; a missing GameOverManager just skips the game-over checks, and a
        // missing FearController skips fear reduction.
        fear = FindFirstObjectByType<FearController>();
        gameOver = FindFirstObjectByType<GameOverManager>();

        if (fear == null)
        {
            Debug.LogWarning("BlanketHideSpot: не найден FearController - страх под одеялом снижаться не будет.", this);
        }
    }

    private void OnDisable()
    {
        // Leaving the player hidden while this component is disabled would leave their controls
        // locked and renderers off, so Exit(false) restores both without a pop.
        if (isHiding)
        {
            Exit(false);
        }
        if (popRoutine != null)
        {
            StopCoroutine(popRoutine);
        }
        popRoutine = null;
        if (animatedTarget != null)
        {
            // Undoes an interrupted pop so the blanket is not left stuck at a mid-animation scale.
            animatedTarget.localScale = baseScale;
        }
    }

    public string GetPrompt(PlayerInventory inventory)
    {
        // Returning null hides the prompt both while hiding (exiting is read in Update, not
        // through Interact) and during the post-exit cooldown.
        if (isHiding || Time.unscaledTime < blockInteractUntil)
        {
            return null;
        }
        return enterPrompt;
    }

    public void Interact(PlayerInventory inventory)
    {
        if (isHiding || inventory == null)
        {
            return;
        }
        if (Time.unscaledTime < blockInteractUntil)
        {
            return;
        }
        if (gameOver != null && gameOver.IsGameOver)
        {
            return;
        }

        // The PlayerController is expected on the same GameObject as the inventory that triggered
        // the interaction.
        PlayerController p = inventory.GetComponent<PlayerController>();
        if (p == null)
        {
            Debug.LogError("BlanketHideSpot: у игрока нет PlayerController.", this);
            return;
        }

        Enter(p);
    }

    private void Enter(PlayerController p)
    {
        player = p;
        isHiding = true;
        hideStartTime = Time.unscaledTime;
        enterFrame = Time.frameCount;

        // Control is locked before the renderers are hidden; Update also re-locks it every frame
        // in case other code unlocks it while the player is hidden.
        player.SetControlLocked(true);
        HidePlayerModel();
        if (hiddenBump != null)
        {
            hiddenBump.SetActive(true);
        }

        PlayPop();
        onHidden?.Invoke();
    }

    private void Exit(bool animate)
    {
        if (!isHiding)
        {
            return;
        }
        isHiding = false;
        // Half a second of cooldown, so the exit key press cannot immediately trigger Interact
        // again.
        blockInteractUntil = Time.unscaledTime + 0.5f;

        ShowPlayerModel();
        if (hiddenBump != null)
        {
            hiddenBump.SetActive(false);
        }
        // player can be null here only if Exit runs before any Enter, which the isHiding guard
        // above already rules out.
        if (player != null)
        {
            player.SetControlLocked(false);
        }
        if (animate)
        {
            PlayPop();
        }
        onExited?.Invoke();
    }

    private void Update()
    {
        // затемнение плавно
        float target = isHiding ? 1f : 0f;
        // The overlay always moves toward its target, even when not hiding, so it fades out after
        // Exit. With fadeDuration 0.4, each unscaled second moves alpha by 2.5, so a full fade
        // takes 0.4 s.
        overlayGroup.alpha = Mathf.MoveTowards(overlayGroup.alpha, target, Time.unscaledDeltaTime / Mathf.Max(0.01f, fadeDuration));

        if (!isHiding)
        {
            return;
        }

        // During game over the player stays hidden, but fear is not touched and the exit key is
        // not read.
        if (gameOver != null && gameOver.IsGameOver)
        {
            return;
        }

        if (player != null && !player.IsControlLocked)
        {
            player.SetControlLocked(true);
        }

        if (fear != null)
        {
            fear.ReduceFear(fearReductionPerSecond * Time.deltaTime);
            // 0.2 с защиты на каждый кадр под одеялом — если Update перестанет вызываться,
            // таймер сам истечёт и страх снова начнёт расти (а не «залипнет» навсегда).
            fear.PauseGrowthFor(0.2f);
        }

        if (Time.frameCount == enterFrame) return;

        // Both guards must pass: at least minHideSeconds must have passed since entry, and it must
        // not be the entry frame. The second guard matters only when minHideSeconds is 0 or less.
        if (Time.unscaledTime - hideStartTime >= minHideSeconds && GameInput.InteractPressed)
        {
            Exit(true);
        }
    }

    private void HidePlayerModel()
    {
        hiddenRenderers.Clear();
        // The search includes inactive children; only renderers that are currently enabled are
        // turned off and recorded.
        foreach (Renderer r in player.GetComponentsInChildren<Renderer>())
        {
            if (r.enabled)
            {
                r.enabled = false;
                hiddenRenderers.Add(r);
            }
        }
    }

    private void ShowPlayerModel()
    {
        for (int i = 0; i < hiddenRenderers.Count; i++)
        {
            // Skips renderers that were destroyed while the player was hidden.
            if (hiddenRenderers[i] != null)
            {
                hiddenRenderers[i].enabled = true;
            }
        }
        hiddenRenderers.Clear();
    }

    private void PlayPop()
    {
        // A pop on entry or exit restarts any pop already running.
        if (popDuration <= 0.01f || Mathf.Approximately(popScale, 1f))
        {
            return;
        }
        if (popRoutine != null)
        {
            StopCoroutine(popRoutine);
        }
        // Starting again from baseScale keeps a restarted pop from building on a scale left over
        // from the interrupted one.
        animatedTarget.localScale = baseScale;
        popRoutine = StartCoroutine(PopRoutine());
    }

    private IEnumerator PopRoutine()
    {
        float t = 0f;
        while (t < popDuration)
        {
            // Uses scaled time, so the pop stops while the time scale is 0, even though the fade
            // keeps running.
            t += Time.deltaTime;
            float c = Mathf.Clamp01(t / popDuration);
            // поднялся и опустился (sin 0-π) - простой цикл "всплытия"
            float k = Mathf.Sin(c * Mathf.PI);
            // For popScale 1.15 at c = 0.25, k ≈ 0.707, giving a scale of about 1.106 × base; at c
            // = 0.5 it reaches 1.15 × base, and at c = 1 it is back to base.
            animatedTarget.localScale = baseScale * (1f + (popScale - 1f) * k);
            yield return null;
        }
        // Sets the exact base scale after the loop, since the last frame's sine may not land
        // exactly on zero.
        animatedTarget.localScale = baseScale;
        popRoutine = null;
    }

    private void BuildOverlay()
    {
        GameObject canvasObj = new GameObject("BlanketCanvas", typeof(RectTransform));
        canvasObj.transform.SetParent(transform, false);
        Canvas c = canvasObj.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 70 decides which other overlay canvases this one draws above or below.
        c.sortingOrder = 70;
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // Scales the UI against 1920×1080, weighting width and height equally, so the hint offsets
        // below are in reference pixels.
        scaler.matchWidthOrHeight = 0.5f;
        // The dim image and the hint are both children of this group, so one alpha fades them
        // together. The group never takes clicks.
        overlayGroup = canvasObj.AddComponent<CanvasGroup>();
        overlayGroup.alpha = 0f;
        overlayGroup.interactable = false;
        overlayGroup.blocksRaycasts = false;

        // затемнение всего экрана
        GameObject dim = new GameObject("Dim", typeof(RectTransform));
        RectTransform drt = (RectTransform)dim.transform;
        drt.SetParent(canvasObj.transform, false);
        drt.anchorMin = Vector2.zero;
        drt.anchorMax = Vector2.one;
        drt.offsetMin = drt.offsetMax = Vector2.zero;
        Image im = dim.AddComponent<Image>();
        // Final darkness is dimAlpha times the group alpha, so with 0.55 a fully faded-in overlay
        // is 55% black; with dimScreen off, only the hint shows.
        im.color = new Color(0f, 0f, 0f, dimScreen ? dimAlpha : 0f);
        im.raycastTarget = false;

        // подсказка снизу
        GameObject hintObj = new GameObject("ExitHint", typeof(RectTransform));
        RectTransform hrt = (RectTransform)hintObj.transform;
        hrt.SetParent(canvasObj.transform, false);
        hrt.pivot = new Vector2(0.5f, 0f);
        hrt.anchorMin = hrt.anchorMax = new Vector2(0.5f, 0f);
        hrt.sizeDelta = new Vector2(1000f, 60f);
        // The hint sits 130 reference pixels above the bottom centre of the screen, with its pivot
        // on its bottom edge.
        hrt.anchoredPosition = new Vector2(0f, 130f);
        Text t = hintObj.AddComponent<Text>();
        t.font = font;
        t.text = exitHint;
        t.fontSize = 34;
        t.color = new Color(1f, 1f, 1f, 0.9f);
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        t.raycastTarget = false;
    }
}
