using UnityEngine;

/// <summary>
/// Переход между комнатами: игрок входит в триггер двери - RoomManager переключает комнату (камеру),
/// а игрок переносится в выбранную точку появления.
///
/// Дверь может быть заперта: тогда проход срабатывает только при наличии нужного ключа в PlayerInventory.
/// Без ключа показывается сообщение (не чаще, чем раз в messageCooldown) и звучит звук запертой двери.
///
/// НАСТРОЙКА В ИНСПЕКТОРЕ каждой двери:
///  1. "Куда ведёт" - какую комнату открыть и куда поставить игрока.
///  2. Замок: включите requiresKey и выберите, какой именно ключ нужен.
///  3. (необязательно) lockedBlocker - обычный Collider (не Trigger), который физически не пускает в проём,
///     пока нет ключа. Как только ключ получен, он выключается.
///  4. (необязательно) Звуки двери: "Звук двери" - когда игрок проходит; "Звук отпирания" - один раз,
///     при первом проходе с ключом; "Звук запертой двери" - когда игрок входит без нужного ключа.
///
/// На сцене дверь видна оранжевой рамкой триггера и линией к точке появления. Запертые двери - красной.
/// </summary>
[RequireComponent(typeof(Collider))]
public class RoomTransition : MonoBehaviour
{
    [Header("Ссылки (обязательно)")]
    [SerializeField] private RoomManager roomManager;

    [Header("Куда ведёт эта дверь")]
    [Tooltip("Камера комнаты, в которую попадёт игрок")]
    [SerializeField] private RoomCameraPoint targetRoom;
    [Tooltip("Точка появления игрока в той комнате")]
    [SerializeField] private SpawnPoint targetSpawn;

    [Header("Замок (необязательно)")]
    [Tooltip("Включите, если для этого прохода нужен ключ")]
    [SerializeField] private bool requiresKey;
    [SerializeField] private KeyId requiredKey;
    [Tooltip("Необязательно: невидимая стена (обычный Collider, НЕ Trigger), которая не пускает в проём, пока нет ключа")]
    [SerializeField] private Collider lockedBlocker;
    [SerializeField] private string lockedMessage = "Заперто. Нужно найти ключ";

    [Tooltip("Как часто можно показывать сообщение, сек")]
    [SerializeField] private float messageCooldown = 1.5f;

    [Header("Звуки двери (необязательно)")]
    [Tooltip("Звук двери, когда игрок проходит в другую комнату (открывание, шаг через порог)")]
    [SerializeField] private AudioClip[] passClips;
    [Tooltip("Звук отпирания: звучит один раз, когда игрок впервые проходит с нужным ключом (щелчок замка)")]
    [SerializeField] private AudioClip[] unlockClips;
    [Tooltip("Звук запертой двери: когда игрок входит в проход без нужного ключа (дребезжание ручки, глухой стук)")]
    [SerializeField] private AudioClip[] lockedClips;
    [Range(0f, 1f)]
    [SerializeField] private float soundVolume = 0.8f;
    /// <summary>
    /// Index of the last clip played from passClips, handed to SoundUtil.PlayRandom by ref; -1
    /// means nothing has played yet.
    /// </summary>
    private int lastPassIndex = -1;
    private int lastUnlockIndex = -1;
    private int lastLockedIndex = -1;
    private AudioSource audioSource;
    /// <summary>
    /// Set after the first successful locked pass, so the unlock sound never plays again, even if
    /// the key check passes later.
    /// </summary>
    private bool unlockPlayed;

    private PlayerInventory playerInventory;

    private InteractionController playerMessages;
    private float nextMessageTime;

    private void Reset()
    {
        // Runs only when the component is added or reset in the editor; Awake repeats the check at
        // runtime.
        GetComponent<Collider>().isTrigger = true;
    }

    private void Awake()
    {
        audioSource = SoundUtil.CreateSource(transform, "DoorAudio");

        Collider col = GetComponent<Collider>();
        if (!col.isTrigger)
        {
            Debug.LogWarning("RoomTransition: Collider не был триггером - включаю Is Trigger.", this);
            col.isTrigger = true;
        }

        if (roomManager == null)
            Debug.LogError("RoomTransition: не назначен RoomManager!", this);
        if (targetRoom == null)
            Debug.LogError("RoomTransition: не назначена целевая комната!", this);
        if (targetSpawn == null)
            Debug.LogError("RoomTransition: не назначена точка появления!", this);
    }

    private void Start()
    {
        // Unlocked doors never subscribe to the inventory, so their blocker is left in whatever
        // state the scene sets.
        if (!requiresKey) return;

        if (roomManager != null && roomManager.Player != null)
        {
            playerInventory = roomManager.Player.GetComponent<PlayerInventory>();
            playerMessages = roomManager.Player.GetComponent<InteractionController>();
        }

        if (playerInventory == null)
        {
            Debug.LogError("RoomTransition: у игрока нет PlayerInventory - замок не сможет проверить ключ.", this);
            return;
        }

        // The blocker tracks key pickups live, so the doorway opens as soon as the key is taken,
        // not on the next walk-in.
        playerInventory.onKeyAdded.AddListener(OnKeyAdded);
        UpdateBlocker();
    }

    private void OnDestroy()
    {
        if (playerInventory != null)
            playerInventory.onKeyAdded.RemoveListener(OnKeyAdded);
    }

    private void OnKeyAdded(KeyId id)
    {
        UpdateBlocker();
    }

    private void UpdateBlocker()
    {
        if (lockedBlocker != null)
            lockedBlocker.enabled = !HasRequiredKey();
    }

    private bool HasRequiredKey()
    {
        if (!requiresKey)
            return true;

        // Without an inventory a locked door stays locked for good: HasKey is never reached.
        return playerInventory != null && playerInventory.HasKey(requiredKey);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (roomManager == null || roomManager.Player == null)
            return;

        PlayerController player = other.GetComponentInParent<PlayerController>();
        // Only the player the RoomManager knows about may trigger a transition; other bodies and
        // nested colliders of other objects are ignored.
        if (player == null || player != roomManager.Player)
            return;

        if (requiresKey && !HasRequiredKey())
        {
            // Unscaled time keeps the cooldown running while the game is paused or slowed. With
            // messageCooldown = 1.5, repeated entries at 0.0 and 1.0 give one message; an entry at
            // 1.6 gives another.
            if (Time.unscaledTime >= nextMessageTime)
            {
                nextMessageTime = Time.unscaledTime + messageCooldown;
                SoundUtil.PlayRandom(audioSource, lockedClips, ref lastLockedIndex, soundVolume, 0.95f, 1.05f);
                if (playerMessages != null)
                    playerMessages.ShowMessage(lockedMessage);
                else
                    Debug.Log(lockedMessage, this);
            }

            return;
        }

        // If the manager refuses the transition, no sound plays and unlockPlayed stays false, so
        // the unlock click is kept for the first pass that actually happens.
        if (!roomManager.TryTransition(targetRoom, targetSpawn))
            return;

        // Отпирание воспроизводится один раз - при первом успешном проходе с ключом.
        bool unlock = requiresKey && !unlockPlayed;
        // Set before the coroutine starts, so a second trigger in the same frame cannot play the
        // unlock sound twice.
        unlockPlayed = true;
        StartCoroutine(PlayDoorSounds(unlock));
    }

    // Сначала - звук отпирания (коротко), затем - звук прохода.
    private System.Collections.IEnumerator PlayDoorSounds(bool unlock)
    {
        // The 0.4 s pause happens only if an unlock clip was really played; with no unlockClips
        // the pass sound follows at once.
        if (unlock && SoundUtil.PlayRandom(audioSource, unlockClips, ref lastUnlockIndex, soundVolume, 1f, 1f))
            yield return new WaitForSeconds(0.4f);

        SoundUtil.PlayRandom(audioSource, passClips, ref lastPassIndex, soundVolume, 0.95f, 1.05f);
    }

    private void OnDrawGizmos()
    {
        Collider c = GetComponent<Collider>();
        if (c == null)
            return;

        // Red for locked doors, orange for free ones; the fill uses the same colour at 35% alpha.
        Color lineColor = requiresKey ? new Color(1f, 0.2f, 0.2f) : new Color(1f, 0.6f, 0.1f);
        Gizmos.color = new Color(lineColor.r, lineColor.g, lineColor.b, 0.35f);
        Bounds b = c.bounds;
        Gizmos.DrawCube(b.center, b.size);
        Gizmos.color = lineColor;
        Gizmos.DrawWireCube(b.center, b.size);

        if (targetSpawn != null)
            Gizmos.DrawLine(b.center, targetSpawn.transform.position);
    }
}
