/*
 * Keeps a fear value clamped to 0..100. In Update it grows linearly unless it is paused or at
 * maximum, and AddFear, ReduceFear and SetFear change it directly. Every change path ends in
 * Notify. Notify raises onFearChanged only when the value differs from the last one reported, and
 * raises onFearMaxed once each time fear reaches the top. The maxed event is re-armed when fear
 * drops below that level.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Страх игрока: шкала 0..100, со временем страх медленно растёт
/// сам по себе. Действия игрока могут этот страх убавлять. Сам ничего
/// не показывает - другие системы подписываются на onFearChanged и
/// onFearMaxed, так что можно отдельно делать подсказки, звуки, эффекты.
/// </summary>
public class FearController : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("За сколько минут страх вырастает с 0 до 100%, если ничего не происходит. Меньше - страх растёт быстрее")]
    [SerializeField] private float minutesToFullFear = 8f;
    [Tooltip("Страх в начале игры, %")]
    [Range(0f, 100f)]
    [SerializeField] private float startFear = 0f;
    [Tooltip("Остановить естественный рост страха (например, для проверки)")]
    [SerializeField] private bool growthPaused = false;

    [Header("Текущее значение (меняется во время игры, можно править для проверки)")]
    [Range(0f, 100f)]
    [SerializeField] private float currentFear;

    [Header("События (звуки, эффекты, UI)")]
    [Tooltip("Вызывается при каждом изменении страха, передаёт значение 0..100")]
    public UnityEvent<float> onFearChanged;
    [Tooltip("Вызывается один раз, когда страх достиг 100%")]
    public UnityEvent onFearMaxed;

    /// <summary>
    /// Counts down in scaled time. Growth stays paused while it is above zero or while growthPaused
    /// is set.
    /// </summary>
    private float pauseTimer;
    /// <summary>
    /// Starting at -1 means the first Notify always reports the current value.
    /// </summary>
    private float lastReported = -1f;
    private bool maxedReported = false;

    public float Fear => currentFear;
    public float Fear01 => currentFear / 100f;
    /// <summary>
    /// The 99.999 threshold tolerates float rounding, so a value that ends just below 100 still
    /// counts as maxed.
    /// </summary>
    public bool IsMaxed => currentFear >= 99.999f;
    public bool IsGrowthPaused => growthPaused || pauseTimer > 0f;
    private float GrowthPerSecond => 100f / (Mathf.Max(0.01f, minutesToFullFear) * 60f);

    private void Awake()
    {
        currentFear = Mathf.Clamp(startFear, 0f, 100f);
    }

    private void Update()
    {
        currentFear = Mathf.Clamp(currentFear, 0f, 100f);
        if (pauseTimer > 0f) pauseTimer -= Time.deltaTime;
        if (!IsGrowthPaused && !IsMaxed) currentFear = Mathf.Min(100f, currentFear + GrowthPerSecond * Time.deltaTime);
        Notify();
    }

    public void AddFear(float amount)
    {
        // Zero and negative amounts are ignored. Lowering fear goes through ReduceFear instead.
        if (amount <= 0f) return;
        currentFear = Mathf.Min(100f, currentFear + amount);
        Notify();
    }

    public void ReduceFear(float amount)
    {
        if (amount <= 0f) return;
        currentFear = Mathf.Max(0f, currentFear - amount);
        Notify();
    }

    public void SetFear(float value)
    {
        currentFear = Mathf.Clamp(value, 0f, 100f);
        Notify();
    }

    public void SetGrowthPaused(bool paused)
    {
        growthPaused = paused;
    }

    public void PauseGrowthFor(float seconds)
    {
        // A shorter request never cuts an existing pause: with 5 s left, PauseGrowthFor(2) keeps 5
        // s.
        pauseTimer = Mathf.Max(pauseTimer, seconds);
    }

    private void Notify()
    {
        // Approximately suppresses tiny float differences, so listeners are not called for changes
        // that are practically zero.
        if (!Mathf.Approximately(currentFear, lastReported))
        {
            lastReported = currentFear;
            onFearChanged?.Invoke(currentFear);
        }

        if (IsMaxed)
        {
            if (!maxedReported)
            {
                maxedReported = true;
                onFearMaxed?.Invoke();
            }
        }
        else
        {
            // Dropping below the maxed threshold re-arms onFearMaxed for the next time fear
            // reaches it.
            maxedReported = false;
        }
    }

    [ContextMenu("Тест: добавить 25% страха")]
    private void TestAdd25()
    {
        AddFear(25f);
    }

    [ContextMenu("Тест: поставить страх 95%")]
    private void TestSet95()
    {
        SetFear(95f);
    }

    [ContextMenu("Тест: сбросить страх в 0")]
    private void TestReset()
    {
        SetFear(0f);
    }
}
