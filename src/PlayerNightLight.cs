/*
 * Simulates a battery-powered lamp that the player carries. Each frame the charge drains linearly,
 * a curve turns it into a target brightness, and the lit brightness eases toward that target. The
 * result is multiplied by a random flicker factor and pushed to NightLamp.SetExternalBrightness.
 * Awake resolves references and sets the starting charge. Start subscribes to the inventory's
 * battery event, so any rise in the battery count triggers a full recharge. onDepleted fires once
 * for each drop to empty, and flickers are not scheduled while the lamp is empty.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Ночник у Player: заряжается от батареек, разряжается со временем,
/// яркость зависит от заряда, время от времени случайно мерцает.
/// Пишет яркость в NightLamp (фасад SetExternalBrightness):
/// итоговая яркость = яркость по заряду * flickerMultiplier.
///
/// Настройка сцены:
/// 1. NightLamp должен лежать ВНУТРИ объекта Player (так он ходит за игроком).
/// 2. На Player добавьте этот скрипт: он найдёт NightLamp и PlayerInventory сам,
///    или назначьте ссылки в инспекторе.
///
/// Сопрягается с:
/// - PlayerInventory : новая батарейка --> полная перезарядка.
/// </summary>
public class PlayerNightLight : MonoBehaviour
{
    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private NightLamp lamp;
    [SerializeField] private PlayerInventory inventory;

    [Header("Расход заряда")]
    [Tooltip("За сколько минут ночник полностью разряжается со 100% до 0%. 5 = быстро, 10 = средне, 15 = медленно")]
    [SerializeField] private float minutesToFullDrain = 4f;
    [Tooltip("Заряд в начале игры, %")]
    [Range(0f, 100f)]
    [SerializeField] private float startCharge = 100f;
    [Tooltip("Выключите, чтобы для проверки остановить расход заряда")]
    [SerializeField] private bool drainEnabled = true;

    [Header("Яркость")]
    [Tooltip("По горизонтали - заряд (0 = пусто, 1 = полный), по вертикали - яркость (0 = темно, 1 = нормальная)")]
    [SerializeField] private AnimationCurve brightnessByCharge = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [Tooltip("Как быстро яркость догоняет нужное значение (чем больше, тем резче). 2 = около полсекунды")]
    [SerializeField] private float brightnessChangeSpeed = 2f;

    [Header("Случайное мерцание")]
    [SerializeField] private bool flickerEnabled = true;
    [Tooltip("Пауза между мерцаниями (случайная от - до), сек")]
    [SerializeField] private float minTimeBetweenFlickers = 6f;
    [SerializeField] private float maxTimeBetweenFlickers = 20f;
    [Tooltip("Сколько длится одно мерцание (случайное от - до), сек")]
    [SerializeField] private float minFlickerDuration = 0.3f;
    [SerializeField] private float maxFlickerDuration = 1.2f;
    [Tooltip("Как часто свет щёлкает внутри мерцания (случайное от - до), сек. Меньше - быстрее")]
    [SerializeField] private float minFlickerStep = 0.04f;
    [SerializeField] private float maxFlickerStep = 0.14f;
    [Tooltip("Шанс, что в момент мерцания свет полностью гаснет (иначе он просто тускнеет)")]
    [Range(0f, 1f)]
    [SerializeField] private float flickerOffChance = 0.4f;
    [Tooltip("Насколько тускнеет свет при мерцании (множитель яркости, случайный от - до)")]
    [Range(0f, 1f)]
    [SerializeField] private float flickerDimMin = 0.05f;
    [Range(0f, 1f)]
    [SerializeField] private float flickerDimMax = 0.6f;

    /// <summary>Текущий заряд, % (0..100)</summary>
    public float Charge => charge;

    /// <summary>Текущий заряд, доля (0..1)</summary>
    public float Charge01 => charge / 100f;

    /// <summary>Ночник полностью разряжен</summary>
    public bool IsDepleted => charge <= 0.0001f;

    [Header("Текущее состояние (меняется во время игры, можно править для проверки)")]
    [Range(0f, 100f)]
    [SerializeField] private float charge;

    [Header("События (звуки и т.п.)")]
    [Tooltip("Ночник полностью разрядился")]
    public UnityEvent onDepleted;
    [Tooltip("Ночник заряжен от батарейки")]
    public UnityEvent onRecharged;

    /// <summary>
    /// Compared with each new count so that only increases recharge the lamp; decreases just update
    /// the snapshot.
    /// </summary>
    private int lastBatteryCount;
    /// <summary>
    /// Remembers last frame's depleted state so onDepleted fires on the edge and not every frame.
    /// </summary>
    private bool wasDepleted;

    // Яркость ночника по заряду + случайное мерцание, пишутся в светильник.
    private float baseBrightness;
    /// <summary>
    /// Countdown to the next flicker; it only ticks while no flicker is running.
    /// </summary>
    private float nextFlickerIn;
    /// <summary>
    /// Above zero means a flicker is in progress.
    /// </summary>
    private float flickerTimeLeft;
    private float flickerStepTimer;
    private float flickerMultiplier = 1f;
    /// <summary>
    /// Alternates each step, so a flicker switches between dark and normal brightness.
    /// </summary>
    private bool flickerLow;

    private void Awake()
    {
        charge = Mathf.Clamp(startCharge, 0f, 100f);
        // Seeding this from the starting charge stops a game that starts at 0% from firing
        // onDepleted on the first frame.
        wasDepleted = IsDepleted;

        if (lamp == null)
        {
            // The true argument includes inactive children, so a lamp that starts disabled is
            // still found.
            lamp = GetComponentInChildren<NightLamp>(true);
        }

        if (lamp == null)
        {
            lamp = FindFirstObjectByType<NightLamp>();
        }

        if (inventory == null)
        {
            inventory = GetComponent<PlayerInventory>();
        }

        if (inventory == null)
        {
            inventory = FindFirstObjectByType<PlayerInventory>();
        }

        if (lamp == null)
        {
            Debug.LogError("PlayerNightLight: не найден NightLamp. Положите ночник (объект с NightLamp) внутрь Player.", this);
        }
        else
        {
            // Only a warning: the lamp still works, it just stays where it is in the scene.
            if (!lamp.transform.IsChildOf(transform))
            {
                Debug.LogWarning("PlayerNightLight: NightLamp не лежит внутри Player, поэтому ночник не будет ходить за игроком.", this);
            }
        }
    }

    private void Start()
    {
        if (inventory != null)
        {
            // Snapshot of the count at startup, so batteries already held do not count as new
            // ones.
            lastBatteryCount = inventory.BatteryCount;
            inventory.onBatteriesChanged.AddListener(OnBatteriesChanged);
        }
        else
        {
            Debug.LogWarning("PlayerNightLight: не найден PlayerInventory - батарейки не будут заряжать ночник.", this);
        }

        // Sets brightness straight to the target and applies it, so the first frame does not fade
        // in from 0.
        ScheduleNextFlicker();
        baseBrightness = TargetBrightness();
        ApplyToLamp();
    }

    private void OnDestroy()
    {
        if (inventory != null)
        {
            inventory.onBatteriesChanged.RemoveListener(OnBatteriesChanged);
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        charge = Mathf.Clamp(charge, 0f, 100f);

        if (drainEnabled && charge > 0f)
        {
            // Example: minutesToFullDrain = 4 gives ≈0.417 %/s; at 60 fps that is about 0.0069%
            // per frame, so 100% lasts 240 s.
            float ratePerSecond = 100f / (Mathf.Max(0.01f, minutesToFullDrain) * 60f);
            charge = Mathf.Max(0f, charge - (ratePerSecond * dt));
        }

        bool depleted = IsDepleted;
        // Fires only on the frame the charge crosses into empty.
        if (depleted && !wasDepleted)
        {
            onDepleted?.Invoke();
        }
        wasDepleted = depleted;

        UpdateFlicker(dt);

        // Eases toward the target, so recharging from empty brightens over 1 /
        // brightnessChangeSpeed seconds instead of snapping.
        baseBrightness = Mathf.MoveTowards(baseBrightness, TargetBrightness(), brightnessChangeSpeed * dt);
        ApplyToLamp();
    }

    private void OnBatteriesChanged(int count)
    {
        // Example: a count going from 2 to 3 recharges; going from 3 to 2 only updates the
        // snapshot.
        if (count > lastBatteryCount)
        {
            RechargeFull();
        }
        lastBatteryCount = count;
    }

    /// <summary>Полная перезарядка</summary>
    public void RechargeFull()
    {
        charge = 100f;
        // Clearing the flag lets the next drain to empty fire onDepleted again.
        wasDepleted = false;
        onRecharged?.Invoke();
    }

    /// <summary>Для отладки: задать заряд напрямую (0..100)</summary>
    public void SetCharge(float value)
    {
        // Does not touch wasDepleted, so setting 0 fires onDepleted on the next Update if the lamp
        // was lit.
        charge = Mathf.Clamp(value, 0f, 100f);
    }

    // Цель яркости по текущему заряду; разряженный ночник не светит.
    private float TargetBrightness()
    {
        if (IsDepleted)
        {
            return 0f;
        }

        // The curve's input is the charge fraction: 50% evaluates the curve at 0.5.
        return Mathf.Clamp01(brightnessByCharge.Evaluate(charge / 100f));
    }

    private void ApplyToLamp()
    {
        if (lamp == null)
        {
            return;
        }

        // Final brightness is the product, e.g. 0.8 base × 0.3 dim gives 0.24, and a blackout step
        // gives 0.
        lamp.SetExternalBrightness(baseBrightness * flickerMultiplier);
    }

    /// <summary>
    /// Works in two phases: while a flicker runs it steps the multiplier on a random timer;
    /// otherwise it counts down to the next flicker.
    /// </summary>
    private void UpdateFlicker(float dt)
    {
        if (flickerTimeLeft > 0f)
        {
            flickerTimeLeft -= dt;

            // When the flicker ends the multiplier returns to 1 and the next pause is picked.
            if (flickerTimeLeft <= 0f)
            {
                flickerMultiplier = 1f;
                ScheduleNextFlicker();
                return;
            }

            flickerStepTimer -= dt;
            if (flickerStepTimer <= 0f)
            {
                flickerStepTimer = Random.Range(minFlickerStep, maxFlickerStep);
                // StartFlicker sets flickerLow true and the step timer to 0, so the first step on
                // the next frame goes dark and the one after restores full brightness.
                if (!flickerLow)
                {
                    flickerMultiplier = 1f;
                }
                else
                {
                    flickerMultiplier = Random.value < flickerOffChance
                        ? 0f
                        : Random.Range(flickerDimMin, flickerDimMax);
                }
                flickerLow = !flickerLow;
            }
            return;
        }

        // Resets the multiplier while idle, so a flicker that was cut short cannot leave the lamp
        // dimmed.
        flickerMultiplier = 1f;

        // While disabled or empty the countdown pauses instead of restarting.
        if (!flickerEnabled || IsDepleted)
        {
            return;
        }

        nextFlickerIn -= dt;
        if (nextFlickerIn <= 0f)
        {
            // The next pause is scheduled only when this flicker ends, not here.
            StartFlicker();
        }
    }

    private void StartFlicker()
    {
        flickerTimeLeft = Random.Range(minFlickerDuration, maxFlickerDuration);
        flickerStepTimer = 0f;
        flickerLow = true;
    }

    private void ScheduleNextFlicker()
    {
        nextFlickerIn = Random.Range(minTimeBetweenFlickers, maxTimeBetweenFlickers);
    }

    /// <summary>Принудительно вызвать одно мерцание (для теста)</summary>
    public void TriggerFlicker()
    {
        // Ignores flickerEnabled and restarts any flicker already running; only an empty lamp
        // blocks it.
        if (!IsDepleted)
        {
            StartFlicker();
        }
    }

    /// <summary>
    /// ContextMenu methods run from the component's inspector menu.
    /// </summary>
    [ContextMenu("Тест: разрядить до 15%")]
    private void TestLow()
    {
        SetCharge(15f);
    }

    [ContextMenu("Тест: разрядить до 0%")]
    private void TestEmpty()
    {
        SetCharge(0f);
    }

    [ContextMenu("Тест: зарядить до 100%")]
    private void TestFull()
    {
        RechargeFull();
    }

    [ContextMenu("Тест: мерцание сейчас")]
    private void TestFlicker()
    {
        TriggerFlicker();
    }
}
