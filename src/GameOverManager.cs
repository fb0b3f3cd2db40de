using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Проигрыш. Срабатывает когда:
///  - шкала страха полностью заполнилась (FearController.IsMaxed)
///  - ночник погас и игрок не успел найти батарейку за отпущенное время.
///
/// Игра замирает, управление блокируется.
/// Кнопку / экран поражения строите сами: подпишитесь на onGameOver и смотрите Reason.
/// Рестарт - кнопка Restart.
/// </summary>
public class GameOverManager : MonoBehaviour
{
    /// <summary>Причина проигрыша: страх дошёл до 100% или ночник погас надолго.</summary>
    public enum GameOverReason { Fear, LightsOut }

    [Header("Ссылки (если пусто - найдутся сами)")]
    [SerializeField] private FearController fear;
    [SerializeField] private PlayerNightLight nightLight;
    [SerializeField] private PlayerController player;

    [Header("Настройки")]
    [Tooltip("Сколько секунд у игрока на поиск батарейки после того, как ночник погас (5-6 сек)")]
    [SerializeField] private float blackoutSeconds = 5.5f;

    [Header("События")]
    public UnityEvent<GameOverReason> onGameOver;

    public bool IsGameOver { get; private set; }
    public GameOverReason Reason { get; private set; }
    public bool IsBlackoutCountdown { get; private set; }
    public float BlackoutTimeLeft { get; private set; }

    /// <summary>
    /// References left empty in the Inspector are looked up once here; a missing FearController or
    /// PlayerNightLight only disables that loss condition.
    /// </summary>
    private void Awake()
    {
        if (fear == null) fear = FindFirstObjectByType<FearController>();
        if (nightLight == null) nightLight = FindFirstObjectByType<PlayerNightLight>();
        if (player == null) player = FindFirstObjectByType<PlayerController>();

        if (fear == null)
            Debug.LogWarning("GameOverManager: не найден FearController - проигрыш от страха не сработает.", this);
        if (nightLight == null)
            Debug.LogWarning("GameOverManager: не найден PlayerNightLight - проигрыш из-за ночника не сработает.", this);
    }

    // Если сцену перезагрузили, когда игра была остановлена - вернуть нормальное время
    private void OnDestroy()
    {
        // Time.timeScale is global and outlives the scene, so a scene destroyed after a loss would
        // otherwise leave the next one frozen.
        if (IsGameOver) Time.timeScale = 1f;
    }

    private void Update()
    {
        // While the game is over, control is forced back to locked every frame, even if some other
        // script unlocks it.
        if (IsGameOver)
        {
            // На случай, если что-то другое сняло блокировку управления
            if (player != null && !player.IsControlLocked)
                player.SetControlLocked(true);
            return;
        }

        // 1) Шкала страха заполнилась
        if (fear != null && fear.IsMaxed)
        {
            // Fear is checked before the blackout timer, so on a frame where both would fire,
            // Reason is Fear.
            TriggerGameOver(GameOverReason.Fear);
            return;
        }

        // 2) Ночник погас и таймер вышел
        if (nightLight != null && nightLight.IsDepleted)
        {
            // The countdown starts only on the first depleted frame; later frames keep
            // decrementing instead of resetting.
            if (!IsBlackoutCountdown)
            {
                IsBlackoutCountdown = true;
                BlackoutTimeLeft = blackoutSeconds;
            }

            // Time.deltaTime is scaled time, so the countdown also stops while timeScale is 0.
            BlackoutTimeLeft -= Time.deltaTime;
            if (BlackoutTimeLeft <= 0f)
            {
                BlackoutTimeLeft = 0f;
                TriggerGameOver(GameOverReason.LightsOut);
            }
        }
        else
        {
            // Once the light is no longer depleted the countdown is cancelled, and the next
            // blackout starts again from the full blackoutSeconds.
            IsBlackoutCountdown = false;
        }
    }

    public void TriggerGameOver(GameOverReason reason)
    {
        // Only the first call takes effect, so Reason and onGameOver never change after a loss.
        if (IsGameOver) return;

        IsGameOver = true;
        Reason = reason;
        IsBlackoutCountdown = false;

        // Закрыть открытую клавиатуру сейфа
        var keypad = FindFirstObjectByType<SafeKeypadUI>();
        if (keypad != null && keypad.IsOpen)
            keypad.Close(false);

        if (player != null)
            player.SetControlLocked(true);

        // Freezing time stops coroutines and animations driven by deltaTime; UI that must keep
        // working needs unscaled time.
        Time.timeScale = 0f;

        // Listeners run after time is already frozen and control locked.
        onGameOver?.Invoke(reason);
    }

    /// <summary>Перезагружает текущую сцену.</summary>
    public void Restart()
    {
        Scene scene = SceneManager.GetActiveScene();

        // A scene missing from the build list has buildIndex -1 and cannot be reloaded by index.
        if (scene.buildIndex < 0)
        {
            Debug.LogError("GameOverManager: сцена не добавлена в Build Profiles (Scene List). " +
                           "Добавьте её через \"Add Open Scenes\".", this);
            return;
        }

        // Time is restored before loading, because timeScale carries over into the reloaded scene.
        Time.timeScale = 1f;
        SceneManager.LoadScene(scene.buildIndex);
    }
}
