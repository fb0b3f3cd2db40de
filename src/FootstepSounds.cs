/*
 * Plays footstep sounds from how far this object's transform actually moves across the ground, not
 * from any speed value. Update adds each frame's horizontal movement to a running distance and
 * calls PlayStep once that distance passes the walk or sprint stride. While the player can't walk
 * or is moving too slowly, the distance is reset instead. PlayStep then gives TryCreak a chance to
 * play a floor creak, gated by a per-step probability and a random cooldown. Awake creates
 * separate sources for steps and creaks, and OnEnable seeds the position and timers that Update
 * relies on.
 */
using UnityEngine;

/// <summary>
/// Звуки персонажа: шаги и иногда скрип пола.
/// Шаги звучат по пройденному по земле расстоянию.
/// </summary>
public class FootstepSounds : MonoBehaviour
{
    [Header("Ссылки (находятся сами на этом же объекте)")]
    [SerializeField] private PlayerController player;
    [SerializeField] private ClimbController climb;

    [Header("Шаги")]
    [Tooltip("Несколько вариантов шага - они выбираются случайно, не повторяясь подряд")]
    [SerializeField] private AudioClip[] stepClips;
    [Range(0f, 1f)]
    [SerializeField] private float stepVolume = 0.6f;
    [Tooltip("Через сколько метров пути звучит шаг при ходьбе")]
    [SerializeField] private float walkStepDistance = 0.9f;
    [Tooltip("То же при беге (шире шаг - шаги не слишком частые)")]
    [SerializeField] private float sprintStepDistance = 1.3f;
    [Tooltip("Во сколько раз громче шаги при беге")]
    [SerializeField] private float sprintVolumeMultiplier = 1.25f;
    [Tooltip("Разброс высоты тона, чтобы шаги не звучали одинаково")]
    [SerializeField] private float pitchMin = 0.92f;
    [SerializeField] private float pitchMax = 1.08f;
    [Tooltip("Медленнее этой скорости (м/с) шаги не звучат")]
    [SerializeField] private float minSpeed = 0.3f;

    [Header("Скрип пола")]
    [SerializeField] private AudioClip[] creakClips;
    [Range(0f, 1f)]
    [SerializeField] private float creakVolume = 0.5f;
    [Tooltip("Шанс скрипа после каждого шага (0.05 = 5%)")]
    [Range(0f, 1f)]
    [SerializeField] private float creakChancePerStep = 0.06f;
    [Tooltip("Минимальная пауза между скрипами (случайная от - до), сек")]
    [SerializeField] private float creakCooldownMin = 10f;
    [SerializeField] private float creakCooldownMax = 30f;
    [SerializeField] private float creakPitchMin = 0.9f;
    [SerializeField] private float creakPitchMax = 1.05f;

    private AudioSource stepSource;
    private AudioSource creakSource;

    /// <summary>
    /// Persists between calls and goes by ref to SoundUtil.PlayRandom together with stepClips; -1
    /// means no clip has been chosen yet.
    /// </summary>
    private int lastStepIndex = -1;
    private int lastCreakIndex = -1;

    private Vector3 lastPosition;
    private float accumulated;     // сколько метров пройдено с последнего шага
    /// <summary>
    /// Absolute Time.time before which TryCreak refuses to play a creak.
    /// </summary>
    private float nextCreakTime;

    // Скачок позиции больше этого за один кадр – перенос (телепорт на мост/столб).
    // Шаги от него не копятся, иначе будет очередь шагов без ходьбы.
    private const float MaxDeltaPerFrame = 1f;

    private void Awake()
    {
        if (player == null)
            player = GetComponent<PlayerController>();
        if (climb == null)
            climb = GetComponent<ClimbController>();

        if (player == null)
            Debug.LogError("FootstepSounds: не найден PlayerController!", this);

        // Both sources are children of this transform, so steps and creaks each have their own
        // AudioSource.
        stepSource = SoundUtil.CreateSource(transform, "FootstepAudio", false, 1f);
        creakSource = SoundUtil.CreateSource(transform, "CreakAudio", false, 1f);
    }

    private void OnEnable()
    {
        // При включении компонента счёт дистанции и паузы скрипа начинаются заново
        lastPosition = transform.position;
        // Preloading 60% of the walk stride makes the first step come early: with 0.9 m, 0.54 m is
        // already counted, so a step plays after only about 0.36 m of movement.
        accumulated = walkStepDistance * 0.6f; // первый шаг почти сразу после сдвига
        // No creak can play during the first 5 seconds after enabling, whatever the chance per
        // step.
        nextCreakTime = Time.time + 5f;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // Time.deltaTime is 0 while the time scale is 0, and skipping that frame avoids dividing
        // by zero when computing the speed below.
        if (player == null || dt <= 0f)
            return;

        // Пройденное расстояние считаем по позиции, а не по скорости.
        Vector3 pos = transform.position;
        Vector3 delta = pos - lastPosition;
        // lastPosition is updated before any early return, so each frame measures only its own
        // movement, even on frames that are rejected.
        lastPosition = pos;
        // Vertical movement is dropped, so jumping or falling adds nothing and only horizontal
        // distance counts toward a step.
        delta.y = 0f;
        float distance = delta.magnitude;

        // At 60 fps, going past 1 m in one frame would need over 60 m/s, so only a jump in
        // position trips this check.
        if (distance > MaxDeltaPerFrame)
        {
            // Позиция перемещена (телепорт/веха) – начинаем считать заново
            accumulated = walkStepDistance * 0.6f;
            return;
        }

        // Когда нельзя ходить – дистанция не копится, разбег не сохраняется
        bool canWalk = player.IsGrounded && !player.IsDead && !player.IsControlLocked
                       && (climb == null || !climb.IsClimbing);

        // Example: 0.004 m in a 1/60 s frame is 0.24 m/s, below the default 0.3, so the stride
        // resets to its preloaded value.
        float speed = distance / dt; // м/с
        if (!canWalk || speed < minSpeed)
        {
            accumulated = walkStepDistance * 0.6f;
            return;
        }

        bool sprint = GameInput.Sprint;
        // The stride is picked every frame, so pressing sprint mid-stride compares the distance
        // already counted against the longer length.
        float stepDistance = sprint ? sprintStepDistance : walkStepDistance;

        accumulated += distance;
        // At most one step plays per frame. Subtracting keeps the leftover: 0.95 m counted against
        // a 0.9 m stride leaves 0.05 m toward the next step.
        if (accumulated >= stepDistance)
        {
            accumulated -= stepDistance;
            PlayStep(sprint);
        }
    }

    private void PlayStep(bool sprint)
    {
        // Example: 0.6 × 1.25 gives 0.75. The Clamp01 below caps loud settings, so 0.9 × 1.25 =
        // 1.125 plays at 1.
        float volume = stepVolume * (sprint ? sprintVolumeMultiplier : 1f);

        SoundUtil.PlayRandom(stepSource, stepClips, ref lastStepIndex,
            Mathf.Clamp01(volume), pitchMin, pitchMax);

        // Creaks are only tried right after a step, so creakChancePerStep is a chance per step,
        // not per second.
        TryCreak();
    }

    private void TryCreak()
    {
        if (creakClips == null || creakClips.Length == 0)
            return;
        if (Time.time < nextCreakTime)
            return;
        // Random.value lies in 0..1, so a chance of 0.06 passes on about 6% of the steps that get
        // past the cooldown, and a chance of 1 passes on every one.
        if (Random.value > creakChancePerStep)
            return;

        // The cooldown is set only when PlayRandom returns true, so when no creak is played the
        // next step may try again.
        if (SoundUtil.PlayRandom(creakSource, creakClips, ref lastCreakIndex,
            creakVolume, creakPitchMin, creakPitchMax))
        {
            nextCreakTime = Time.time + Random.Range(creakCooldownMin, creakCooldownMax);
        }
    }

    // Чтобы быстро проверить звук: правой кнопкой по компоненту -> "Тест: скрип пола сейчас"
    [ContextMenu("Тест: скрип пола сейчас")]
    private void TestCreak()
    {
        // Skips the chance and cooldown checks and leaves nextCreakTime unchanged.
        SoundUtil.PlayRandom(creakSource, creakClips, ref lastCreakIndex,
            creakVolume, creakPitchMin, creakPitchMax);
    }
}
