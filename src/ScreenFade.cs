/*
 * Fades a full-screen CanvasGroup between clear and opaque using unscaled time, so fades still run
 * when the time scale is zero. Awake sets the starting alpha from fadeInOnStart, and Start then
 * runs the fade-in if that flag is set. FadeOut and FadeIn hand back the FadeTo enumerator without
 * starting it, so the caller must run them, for example with StartCoroutine or yield return.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Фейд чёрного полноэкранного Canvas (CanvasGroup.alpha) - не зависит от Time.timeScale.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ScreenFade : MonoBehaviour
{
    [Header("Длительность, сек")]
    [SerializeField] private float fadeOutDuration = 0.4f;
    [SerializeField] private float fadeInDuration  = 0.4f;

    [Header("Старт")]
    [Tooltip("Начать игру с чёрного экрана и плавно проявить его")]
    [SerializeField] private bool fadeInOnStart = false;

    private CanvasGroup group;

    public float FadeOutDuration => fadeOutDuration;
    public float FadeInDuration  => fadeInDuration;

    private void Awake()
    {
        group = GetComponent<CanvasGroup>();
        group.interactable   = false;
        group.blocksRaycasts = false;
        // Starting opaque when fading in on start means the first frame is already black when
        // Start begins the fade.
        group.alpha = fadeInOnStart ? 1f : 0f;
    }

    private void Start()
    {
        if (fadeInOnStart) StartCoroutine(FadeIn());
    }

    /// <summary>В чёрное.</summary>
    public IEnumerator FadeOut()
    {
        return FadeTo(1f, fadeOutDuration);
    }

    /// <summary>Из чёрного.</summary>
    public IEnumerator FadeIn()
    {
        return FadeTo(0f, fadeInDuration);
    }

    /// <summary>Мгновенно прозрачный (без анимации).</summary>
    public void SetClear()
    {
        if (group == null) group = GetComponent<CanvasGroup>();
        group.alpha          = 0f;
        group.blocksRaycasts = false;
    }

    private IEnumerator FadeTo(float target, float duration)
    {
        if (group == null) group = GetComponent<CanvasGroup>();
        // The fade starts from the current alpha, so it can pick up part-way. For example, FadeIn
        // from 0.6 over 0.4 s reaches 0.3 at t = 0.2.
        float start = group.alpha;

        // Durations of 0.001 s or less snap straight to the target, which also avoids dividing by
        // zero.
        if (duration <= 0.001f)
        {
            group.alpha = target;
        }
        else
        {
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                group.alpha = Mathf.Lerp(start, target, Mathf.Clamp01(t / duration));
                yield return null;
            }
            group.alpha = target;
        }

        // Raycast blocking is set only when the fade ends. It is on after a fade to black and off
        // after a fade to clear.
        group.blocksRaycasts = target > 0.5f;
    }
}
