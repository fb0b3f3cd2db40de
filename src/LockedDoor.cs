/*
 * This door opens by swinging a hinge object and can require a key from the player's inventory.
 * Awake caches the closed and open rotations, collects the door's non-trigger colliders as
 * blockers, and then either opens the door at once or switches the doorway triggers off. Interact
 * either reports a locked attempt or starts OpenRoutine. OpenRoutine drops the blockers, animates
 * the leaf, and hands over to FinishOpen, which fixes the final pose and enables the doorway
 * triggers. While isOpen or isOpening is set, the door gives no prompt and ignores Interact.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Дверь в проёме - дверь-лист, поворачивается на петле.
/// needsKey - требует ключ из инвентаря игрока.
///
/// Как сделать дверь:
///  1. На корне prefab-а - этот скрипт и коллайдер-блокер на самой двери.
///  2. doorLeaf - пустой объект на оси петель, модель двери - его дочерним объектом.
///     Открытие - поворот вокруг оси Y на openAngle.
///
/// Переход между комнатами: укажите RoomTransition-триггеры в проёме в doorwayTriggers - дверь их включает, когда открылась.
/// Триггеры должны быть отдельными объектами: не самой дверью и не её родителем.
/// </summary>
public class LockedDoor : MonoBehaviour, IInteractable
{
    /// <summary>
    /// This key is checked only while needsKey is on, and only with HasKey; opening the door does
    /// not remove it from the inventory.
    /// </summary>
    [SerializeField] private KeyId requiredKey;

    [Header("Замок")]
    [Tooltip("Выключите, если это обычная дверь без ключа")]
    [SerializeField] private bool needsKey = true;

    /// <summary>
    /// The turn is applied in local space after the closed rotation, so 90 and -90 swing the door
    /// to opposite sides.
    /// </summary>
    [Tooltip("Угол открывания вокруг оси Y, градусы. Отрицательный - в другую сторону")]
    [SerializeField] private float openAngle = 90f;
    /// <summary>
    /// At zero or less, OpenRoutine skips its loop and finishes in the same frame.
    /// </summary>
    [SerializeField] private float openDuration = 0.7f;

    [Tooltip("Дверь с самого начала открыта")]
    [SerializeField] private bool startOpen;

    [Header("Открывание")]
    [Tooltip("Что поворачивается (пустой объект на оси петель). Если пусто - поворачивается сам этот объект")]
    [SerializeField] private Transform doorLeaf;

    [Header("Переход между комнатами (необязательно)")]
    [Tooltip("Объекты с RoomTransition (триггеры в проёме). Они выключены, пока дверь закрыта, " +
             "и включаются после открытия. Это должны быть ДРУГИЕ объекты, не сама дверь")]
    [SerializeField] private GameObject[] doorwayTriggers;

    [Header("Подсказки")]
    [SerializeField] private string openPrompt = "Открыть";
    [SerializeField] private string lockedPrompt = "Заперто (нужен ключ)";

    [Tooltip("Сообщение внизу экрана при попытке открыть без ключа")]
    [SerializeField] private string lockedMessage = "Заперто. Нужно найти ключ";

    [Tooltip("Писать в консоль, когда игрок пробует открыть запертую дверь")]
    [SerializeField] private bool logLockedAttempt = true;

    [Header("Звуки")]
    [Tooltip("Звук открывания двери (несколько вариантов выбираются случайно)")]
    [SerializeField] private AudioClip[] openClips;

    [Tooltip("Звук запертой двери: когда игрок пробует открыть без ключа (дребезжание ручки)")]
    [SerializeField] private AudioClip[] lockedClips;

    [Range(0f, 1f)]
    [SerializeField] private float openVolume = 0.8f;

    [Header("События (звуки и т.п.)")]
    public UnityEvent onOpened;
    public UnityEvent onLockedTry;

    private Collider[] blockingColliders;
    private Quaternion closedRotation;
    private Quaternion openRotation;
    private bool isOpen;
    private bool isOpening;
    private Coroutine openRoutine;
    /// <summary>
    /// An index of -1 means no clip has been played yet. These are kept between calls and passed by
    /// ref to SoundUtil.PlayRandom.
    /// </summary>
    private int lastOpenIndex = -1;
    private int lastLockedIndex = -1;
    private AudioSource audioSource;
    /// <summary>
    /// This is an unscaled time; before it, the locked sound is skipped.
    /// </summary>
    private float nextLockedSoundTime;

    public bool IsOpen => isOpen;

    private void Awake()
    {
        if (doorLeaf == null)
            doorLeaf = transform;

        audioSource = SoundUtil.CreateSource(transform, "DoorAudio", false, 1f);

        // The closed pose is whatever rotation the leaf has in Awake, so the door must be placed
        // closed even when startOpen is set.
        closedRotation = doorLeaf.localRotation;
        openRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);

        // Блокеры двери - это её обычные коллайдеры (на любых дочерних объектах).
        // Триггеры не считаются, чтобы не мешать переходу между комнатами.
        System.Collections.Generic.List<Collider> list = new System.Collections.Generic.List<Collider>();
        // This also collects the root's own colliders. Colliders on inactive children are not
        // included, because includeInactive defaults to false.
        foreach (Collider col in GetComponentsInChildren<Collider>())
        {
            if (!col.isTrigger)
                list.Add(col);
        }
        blockingColliders = list.ToArray();

        if (blockingColliders.Length == 0)
            Debug.LogWarning("LockedDoor: у двери нет обычного Collider - игрок не сможет " +
                             "с ней взаимодействовать и пройдёт сквозь неё.", this);

        if (doorwayTriggers != null)
        {
            for (int i = 0; i < doorwayTriggers.Length; i++)
            {
                // IsChildOf is also true for the door itself and its ancestors. Switching such an
                // object off would deactivate the door.
                if (doorwayTriggers[i] != null && transform.IsChildOf(doorwayTriggers[i].transform))
                {
                    Debug.LogError("LockedDoor: триггер перехода не может быть самой дверью или её родителем. " +
                                   "Сделайте для него отдельный объект.", this);
                    doorwayTriggers[i] = null; // Дальше этот объект не трогаем
                }
            }
        }

        // startOpen skips the animation, the open sound and onOpened.
        if (startOpen)
            SetOpenInstantly();
        else
            SetDoorwayTriggers(false);
    }

    // Если дверь выключили до того, как анимация закончилась
    private void OnDisable()
    {
        // Calling FinishOpen here snaps the door to fully open, so a door disabled mid-swing does
        // not stay with isOpening set and its triggers off when re-enabled.
        if (isOpening)
        {
            if (openRoutine != null)
                StopCoroutine(openRoutine);
            openRoutine = null;
            FinishOpen();
        }
    }

    public string GetPrompt(PlayerInventory inventory)
    {
        // A null prompt makes InteractionController skip this door while it opens or stays open.
        if (isOpen || isOpening)
            return null;

        if (!needsKey || (inventory != null && inventory.HasKey(requiredKey)))
            return openPrompt;

        return lockedPrompt;
    }

    public void Interact(PlayerInventory inventory)
    {
        if (isOpen || isOpening)
            return;

        // Without an inventory, a door that needs a key is treated as locked.
        if (needsKey && (inventory == null || !inventory.HasKey(requiredKey)))
        {
            if (logLockedAttempt)
                Debug.Log("Дверь заперта. Нужен ключ: " + requiredKey, this);

            // Объяснить игроку, почему дверь не открывается
            // The message is only shown when the inventory object also has an
            // InteractionController.
            if (inventory != null && inventory.TryGetComponent(out InteractionController interactionController))
                interactionController.ShowMessage(lockedMessage);

            // Звук даём не чаще, чем раз в 0.5 сек
            const float lockedSoundDuration = 0.5f;
            // Example: tries at 1.0 s and 1.3 s play one sound, and another at 1.6 s plays again.
            // Unscaled time keeps the throttle running while the game is paused.
            if (Time.unscaledTime >= nextLockedSoundTime)
            {
                nextLockedSoundTime = Time.unscaledTime + lockedSoundDuration;
                SoundUtil.PlayRandom(audioSource, lockedClips, ref lastLockedIndex, openVolume, 0.95f, 1.05f);
            }

            onLockedTry?.Invoke();
            return;
        }

        // The handle is stored so OnDisable can stop this coroutine.
        openRoutine = StartCoroutine(OpenRoutine());
    }

    private IEnumerator OpenRoutine()
    {
        isOpening = true;
        // Blockers go off before the swing starts, so the player can pass during the animation.
        // onOpened also fires at the start, not at the end.
        SetBlockers(false);

        onOpened?.Invoke();
        SoundUtil.PlayRandom(audioSource, openClips, ref lastOpenIndex, openVolume, 0.95f, 1.05f);

        float time = 0f;
        while (time < openDuration)
        {
            // Scaled deltaTime freezes the swing while Time.timeScale is 0. Example: with
            // openDuration 0.7, time 0.35 gives ratio 0.5, and SmoothStep keeps t at 0.5 for a
            // half-open leaf.
            time += Time.deltaTime;
            // Clamp01 caps the ratio at 1 when the last frame overshoots, so the final slerp lands
            // exactly on openRotation.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(time / openDuration));
            doorLeaf.localRotation = Quaternion.Slerp(closedRotation, openRotation, t);
            yield return null;
        }

        openRoutine = null;
        FinishOpen();
    }

    /// <summary>
    /// Both the normal end of the animation and OnDisable use this method. The explicit rotation
    /// matters on the OnDisable path, where the leaf stopped mid-swing.
    /// </summary>
    private void FinishOpen()
    {
        doorLeaf.localRotation = openRotation;
        SetBlockers(false);
        isOpening = false;
        isOpen = true;
        SetDoorwayTriggers(true);
    }

    /// <summary>
    /// This is used only from Awake. It sets the same end state as FinishOpen without touching
    /// isOpening.
    /// </summary>
    private void SetOpenInstantly()
    {
        doorLeaf.localRotation = openRotation;
        SetBlockers(false);
        isOpen = true;
        SetDoorwayTriggers(true);
    }

    private void SetBlockers(bool blocking)
    {
        for (int i = 0; i < blockingColliders.Length; i++)
        {
            // Entries destroyed since Awake are skipped.
            if (blockingColliders[i] != null)
                blockingColliders[i].enabled = blocking;
        }
    }

    private void SetDoorwayTriggers(bool active)
    {
        if (doorwayTriggers == null)
            return;

        for (int i = 0; i < doorwayTriggers.Length; i++)
        {
            if (doorwayTriggers[i] != null)
                doorwayTriggers[i].SetActive(active);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (doorwayTriggers == null)
            return;

        Gizmos.color = new Color(1f, 0.6f, 0.1f, 0.9f);
        // Each line links the door to one doorway trigger it will switch on, to make the wiring
        // visible in the editor.
        foreach (GameObject t in doorwayTriggers)
        {
            if (t != null)
                Gizmos.DrawLine(transform.position, t.transform.position);
        }
    }
}
