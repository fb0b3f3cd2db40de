/*
 * Plays a background storm: an optional looping rain track that fades in, and repeated strikes
 * made of thunder plus optional lightning in window lights and glowing glass materials. Awake
 * creates the audio sources, switches the window lights off and collects the per-instance glass
 * materials that have an emission colour, recording each one's original colour and keyword.
 * OnEnable starts the rain fade and StormLoop, which waits a random first delay and then
 * alternates StrikeRoutine with random pauses. A strike may run FlashRoutine alongside it, which
 * drives SetFlash. OnDisable stops all coroutines and resets the flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Гроза на фоне сцены. Повесьте на любой объект сцены и заполните
/// поля. Всё настраивается от безопасных дефолтов и ничего не требует:
///
///   - Дождь: необязательный зацикленный звук (если поле пустое - дождь пропускается
///     с предупреждением в консоли).
///   - Гром: случайный клип из массива через одноразовый источник звука.
///   - Свет за окнами: включает/выключает предустановленные Light-компоненты (молния в
///     окнах) и увеличивает emission выбранных материалов (светящиеся стёкла - нужен URP Lit).
/// </summary>
public class StormAmbience : MonoBehaviour
{
    [Header("Дождь")]
    [SerializeField] private bool playRain = true;
    [Tooltip("Зацикленный звук дождя (клип без стыка, хорошо зацикливающийся)")]
    [SerializeField] private AudioClip rainLoop;
    [Range(0f, 1f)] [SerializeField] private float rainVolume = 0.45f;
    [Tooltip("За сколько секунд дождь плавно становится слышным при старте игры")]
    [SerializeField] private float rainFadeInTime = 3f;

    [Header("Гром")]
    [SerializeField] private AudioClip[] thunderClips;
    [Range(0f, 1f)] [SerializeField] private float thunderVolume = 0.85f;
    [Tooltip("Пауза между ударами грозы (случайная от - до), сек")]
    [SerializeField] private float minTimeBetweenStrikes = 25f;
    [SerializeField] private float maxTimeBetweenStrikes = 70f;
    [Tooltip("Когда будет первый удар после старта (от - до), сек")]
    [SerializeField] private float firstStrikeMin = 10f;
    [SerializeField] private float firstStrikeMax = 25f;
    /// <summary>
    /// The delay is measured from the moment the flash starts, because FlashRoutine is launched
    /// just before this wait.
    /// </summary>
    [Tooltip("Сколько проходит от вспышки до грома (от - до), сек. Больше - гроза дальше")]
    [SerializeField] private float thunderDelayMin = 0.3f;
    [SerializeField] private float thunderDelayMax = 2.5f;

    [Header("Молния в окнах")]
    [Tooltip("Шанс, что удар сопровождается вспышкой. Без вспышки - далёкий, более тихий гром")]
    [Range(0f, 1f)] [SerializeField] private float flashChance = 0.8f;
    [Tooltip("Громкость далёкого грома (без вспышки) относительно обычного")]
    [Range(0f, 1f)] [SerializeField] private float distantThunderMultiplier = 0.5f;
    [Tooltip("Сколько раз подряд вспыхивает (от - до)")]
    [SerializeField] private int minPulses = 2;
    [SerializeField] private int maxPulses = 3;
    [Tooltip("Время нарастания и затухания одной вспышки, сек")]
    [SerializeField] private float pulseRise = 0.04f;
    [SerializeField] private float pulseFall = 0.18f;
    [Tooltip("Пауза между вспышками (от - до), сек")]
    [SerializeField] private float pulseGapMin = 0.08f;
    [SerializeField] private float pulseGapMax = 0.3f;
    [Tooltip("Яркость света в пике вспышки")]
    [SerializeField] private float lightPeakIntensity = 25f;
    [SerializeField] private Color glowColor = new Color(0.75f, 0.85f, 1f);
    [Tooltip("Яркость свечения стёкол в пике вспышки")]
    [SerializeField] private float glowPeakIntensity = 2.5f;

    [Header("Свет за окнами")]
    [Tooltip("Источники света у окон. Сами выключены, вспыхивают только при ударе")]
    [SerializeField] private Light[] windowLights;

    [Header("Свечение стёкол (необязательно)")]
    [Tooltip("Объекты-стёкла окон с материалом, у которого есть Emission (URP Lit)")]
    [SerializeField] private Renderer[] glowRenderers;

    private AudioSource rainSource;
    private AudioSource thunderSource;
    /// <summary>
    /// A value of -1 means no clip has played yet, so the first strike may pick any thunder clip.
    /// </summary>
    private int lastThunderIndex = -1;

    // Все материалы стёкол (с экземпляра) - переключаем прямо в них, отдельного контроллера нет.
    private readonly List<Material> allMaterials = new List<Material>();
    /// <summary>
    /// glowMaterials, glowOriginalColors and glowOriginalKeywords are parallel lists. Index i in
    /// each refers to the same material, and SetFlash relies on this to restore it.
    /// </summary>
    private readonly List<Material> glowMaterials = new List<Material>();
    private readonly List<Color> glowOriginalColors = new List<Color>();
    private readonly List<bool> glowOriginalKeywords = new List<bool>();
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
    private const string EmissionKeyword = "_EMISSION";

    private void Awake()
    {
        // The thunder source is created even without clips. PlayRandom simply returns false on an
        // empty array.
        thunderSource = SoundUtil.CreateSource(transform, "ThunderAudio");
        if (playRain && rainLoop != null)
        {
            // The rain source loops and starts silent. RainFadeIn raises its volume after Play in
            // OnEnable.
            rainSource = SoundUtil.CreateSource(transform, "RainAudio", true, 0f);
            rainSource.clip = rainLoop;
        }
        else if (playRain)
        {
            Debug.LogWarning("StormAmbience: не назначен звук дождя (Rain Loop).", this);
        }

        // Lights start off at zero intensity, so only SetFlash ever turns them on.
        foreach (var light in windowLights)
        {
            if (light == null) continue;
            light.intensity = 0f;
            light.enabled = false;
        }

        foreach (var renderer in glowRenderers)
        {
            if (renderer == null) continue;
            // renderer.materials (с экземпляра) - правим только это, настройки Lit-префаба не трогаем.
            foreach (var material in renderer.materials)
            {
                // Every material copy is kept, whether it has emission or not, so OnDestroy can
                // destroy all the instances that renderer.materials created.
                allMaterials.Add(material);
                if (!material.HasProperty(EmissionColorId)) continue;
                glowMaterials.Add(material);
                glowOriginalColors.Add(material.GetColor(EmissionColorId));
                glowOriginalKeywords.Add(material.IsKeywordEnabled(EmissionKeyword));
            }
        }

        // The warning appears only when glass renderers are assigned but none of their materials
        // has an emission colour.
        if (glowRenderers.Length > 0 && glowMaterials.Count == 0)
        {
            Debug.LogWarning("StormAmbience: у материалов стёкол нет Emission (нужен URP Lit). Стёкла светиться не будут.", this);
        }
    }

    // Запуск при каждом включении: выключение останавливает корутины, после него гроза идёт снова.
    private void OnEnable()
    {
        if (rainSource != null)
        {
            rainSource.Play();
            StartCoroutine(RainFadeIn());
        }

        // The check uses the renderer array, not glowMaterials. When all three arrays are empty,
        // the storm loop is skipped but the rain still plays.
        if (thunderClips.Length == 0 && windowLights.Length == 0 && glowRenderers.Length == 0)
        {
            Debug.LogWarning("StormAmbience: нет ни звуков грома, ни света - гроза ничего не делает.", this);
            return;
        }

        StartCoroutine(StormLoop());
    }

    // Выключение/уничтожение посреди вспышки - не оставлять
    // включённый свет/эмиссию.
    private void OnDisable()
    {
        // Resetting on disable restores the original emission colour and keyword if a flash was
        // cut off; the storm stops with it, as disabling alone does not stop coroutines.
        StopAllCoroutines();
        // SetFlash(0) turns the lights off and restores each material's original emission colour
        // and keyword.
        SetFlash(0f);
    }

    private void OnDestroy()
    {
        // These are the instance copies made in Awake. Null entries are skipped.
        for (int i = 0; i < allMaterials.Count; i++)
            if (allMaterials[i] != null) Destroy(allMaterials[i]);
    }

    private IEnumerator RainFadeIn()
    {
        float t = 0f;
        // This uses unscaled time, so the rain fades in even while paused. For example, with
        // volume 0.45 over 3 s, the volume is 0.225 at 1.5 s. A fade time of zero or less skips
        // the loop and sets full volume at once.
        while (t < rainFadeInTime)
        {
            t += Time.unscaledDeltaTime;
            rainSource.volume = rainVolume * Mathf.Clamp01(t / rainFadeInTime);
            yield return null;
        }
        rainSource.volume = rainVolume;
    }

    private IEnumerator StormLoop()
    {
        float wait = Random.Range(firstStrikeMin, firstStrikeMax);
        // WaitForSeconds uses scaled time, so the strike schedule stops while the time scale is
        // zero, unlike the rain fade.
        yield return new WaitForSeconds(wait);

        while (true)
        {
            // Waiting for StrikeRoutine makes each pause count from the thunder sound. The flash
            // runs on its own and is not waited for.
            yield return StartCoroutine(StrikeRoutine());
            wait = Random.Range(minTimeBetweenStrikes, maxTimeBetweenStrikes);
            yield return new WaitForSeconds(wait);
        }
    }

    private IEnumerator StrikeRoutine()
    {
        // This checks glowMaterials rather than glowRenderers, so renderers without emission do
        // not count as flash targets.
        bool hasFlashTargets = windowLights.Length > 0 || glowMaterials.Count > 0;
        bool flash = hasFlashTargets && Random.value < flashChance;
        if (flash)
            StartCoroutine(FlashRoutine());

        float delay = Random.Range(thunderDelayMin, thunderDelayMax);
        yield return new WaitForSeconds(delay);

        // A strike without a flash plays as distant thunder. For example, 0.85 × 0.5 gives 0.425.
        // The clamp keeps the volume at or below 1.
        float volume = thunderVolume * (flash ? 1f : distantThunderMultiplier);
        // The pitch varies between 0.95 and 1.05, and PlayRandom avoids repeating the previous
        // clip when more than one is assigned.
        SoundUtil.PlayRandom(thunderSource, thunderClips, ref lastThunderIndex, Mathf.Clamp01(volume), 0.95f, 1.05f);
    }

    private IEnumerator FlashRoutine()
    {
        // Integer Random.Range excludes its upper bound, hence the +1. Values of 2 and 3 give 2 or
        // 3 pulses, and a max below min gives exactly min pulses.
        int pulses = Random.Range(minPulses, Mathf.Max(minPulses, maxPulses) + 1);

        for (int p = 0; p < pulses; p++)
        {
            // У каждой вспышки свой пик яркости - серия из пары ударов подряд не выглядит копией.
            float peak = Random.Range(0.6f, 1f);
            float t = 0f;

            while (t < pulseRise)
            {
                // For example, with peak 0.8 and a rise of 0.04 s, t = 0.02 gives 0.4. The Max
                // guard keeps the division finite for tiny rise times.
                SetFlash(peak * Mathf.Clamp01(t / Mathf.Max(0.001f, pulseRise)));
                yield return null;
                // Time is added after the yield, so the first frame of each ramp uses t = 0. This
                // uses scaled time, so flashes stall while paused.
                t += Time.deltaTime;
            }

            t = 0f;
            while (t < pulseFall)
            {
                // For example, with peak 0.8 and a fall of 0.18 s, t = 0.09 gives 0.4.
                SetFlash(peak * (1f - Mathf.Clamp01(t / Mathf.Max(0.001f, pulseFall))));
                yield return null;
                t += Time.deltaTime;
            }

            // The ramp loop ends before reaching exactly zero, so this line forces the lights
            // fully dark between pulses.
            SetFlash(0f);

            // There is no gap after the last pulse, so the routine ends as soon as the light goes
            // dark.
            if (p < pulses - 1)
                yield return new WaitForSeconds(Random.Range(pulseGapMin, pulseGapMax));
        }
    }

    // k в [0..1] - доля яркости вспышки относительно пика.
    private void SetFlash(float k)
    {
        for (int i = 0; i < windowLights.Length; i++)
        {
            var light = windowLights[i];
            if (light == null) continue;
            light.intensity = lightPeakIntensity * k;
            // The same 0.001 threshold as the materials below keeps the lights and the glass
            // switching together.
            light.enabled = k > 0.001f;
        }

        for (int i = 0; i < glowMaterials.Count; i++)
        {
            var material = glowMaterials[i];
            if (material == null) continue;

            if (k > 0.001f)
            {
                material.EnableKeyword(EmissionKeyword);
                // For example, with k = 0.5 and a peak of 2.5, the glow colour is scaled by 1.25.
                // Alpha is then forced to 1.
                Color glow = glowColor * (glowPeakIntensity * k);
                glow.a = 1f;
                material.SetColor(EmissionColorId, glow);
            }
            else
            {
                // Restoring by index works only because the colour and keyword lists were filled
                // in the same order as glowMaterials.
                material.SetColor(EmissionColorId, glowOriginalColors[i]);
                // Исходный материал не светился сам - вернём как было, чтобы не оставлять
                // включённый EMISSION после грозы.
                if (!glowOriginalKeywords[i])
                    material.DisableKeyword(EmissionKeyword);
            }
        }
    }

    /// <summary>
    /// This is an editor context-menu action, and it acts only in play mode. It runs an extra
    /// strike outside the schedule, which can overlap a strike started by StormLoop.
    /// </summary>
    [ContextMenu("Тест: ударить молнией сейчас")]
    private void TestStrike()
    {
        if (Application.isPlaying)
            StartCoroutine(StrikeRoutine());
    }
}
