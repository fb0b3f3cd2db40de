using System.Collections;
using UnityEngine;

/// <summary>
/// Главный менеджер переходов между комнатами с фиксированными камерами.
/// Добавить на пустой объект в сцене (например GameManager) и указать ссылки.
/// Дальше дверь/шкаф/сейф вызывают TryTransition().
///
/// Каждая комната задаёт камере позицию, поворот и (если включён override) объектив
/// через RoomCameraPoint. Внутри комнаты камера стоит на месте и поворачивается вслед
/// за игроком (RoomCameraPoint.trackPlayer).
/// Направление управления игроком менеджер задаёт через PlayerController.SetMoveReference.
/// </summary>
public class RoomManager : MonoBehaviour
{
    [Header("Ссылки (обязательно)")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private PlayerController player;
    [SerializeField] private ScreenFade screenFade;

    [Header("Настройки перехода")]
    [Tooltip("Пауза на чёрном экране между затемнением и проявлением, сек")]
    [SerializeField] private float blackHoldTime = 0.1f;
    [Tooltip("Пауза после перехода, в течение которой новый переход запустить нельзя, сек")]
    [SerializeField] private float cooldownAfterTransition = 0.4f;

    [Header("Стартовая комната")]
    [SerializeField] private RoomCameraPoint startRoom;

    public PlayerController Player => player;
    public RoomCameraPoint CurrentRoom => currentRoom;
    /// <summary>
    /// Unscaled time lets the cooldown expire while the game is paused.
    /// </summary>
    public bool CanStartTransition => !isTransitioning && Time.unscaledTime >= cooldownUntil;

    private RoomCameraPoint currentRoom;
    private bool isTransitioning;
    private float cooldownUntil;
    private Coroutine transitionRoutine;

    private void Awake()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        if (mainCamera == null)
        {
            Debug.LogError("RoomManager: не назначена Main Camera!", this);
        }

        if (player == null)
        {
            Debug.LogError("RoomManager: не назначен PlayerController!", this);
        }

        if (screenFade == null)
        {
            Debug.LogError("RoomManager: не назначен ScreenFade!", this);
        }

        if (startRoom == null)
        {
            Debug.LogError("RoomManager: не назначена стартовая комната (RoomCameraPoint)!", this);
        }
    }

    private void Start()
    {
        // Игрок получает камеру, относительно которой идёт управление.
        if (player != null && mainCamera != null)
        {
            player.SetCamera(mainCamera);
        }

        if (startRoom != null)
        {
            SetRoom(startRoom);
        }
    }

    private void OnDisable()
    {
        // Если переход прерван выключением объекта - вернуть управление и убрать затемнение.
        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
        }
        transitionRoutine = null;
        // Runs even when no transition was active, which also unlocks control and starts a
        // cooldown.
        ForceFinish();
    }

    /// <summary>Мгновенно поставить камеру в указанную комнату (без затемнения)</summary>
    public void SetRoom(RoomCameraPoint room)
    {
        if (room == null || mainCamera == null)
        {
            return;
        }

        currentRoom = room;
        room.ApplyTo(mainCamera);

        if (player != null)
        {
            player.SetMoveReference(room.transform);
        }

        // Snaps instantly so the camera does not swing over from its old angle after a cut.
        UpdateTracking(true);
    }

    private void LateUpdate()
    {
        // После Update, чтобы камера смотрела на уже сдвинутого игрока.
        UpdateTracking(false);
    }

    // Камера стоит в точке комнаты и поворачивается к игроку, не отклоняясь
    // от базового направления больше, чем на RoomCameraPoint.MaxAngle.
    private void UpdateTracking(bool instant)
    {
        if (currentRoom == null || player == null || mainCamera == null || !currentRoom.TrackPlayer)
        {
            return;
        }

        Transform camTransform = mainCamera.transform;
        Quaternion baseRot = currentRoom.transform.rotation;
        Vector3 toPlayer = (player.transform.position + Vector3.up * currentRoom.TargetHeight) - camTransform.position;
        // Skips when the target is almost at the camera, where LookRotation has no usable
        // direction.
        if (toPlayer.sqrMagnitude < 0.0001f)
        {
            return;
        }

        Quaternion desired = Quaternion.Slerp(
            baseRot,
            Quaternion.LookRotation(toPlayer, Vector3.up),
            currentRoom.TrackWeight);

        // Ограничение, чтобы камера не вертелась слишком сильно.
        float angle = Quaternion.Angle(baseRot, desired);
        // Scales the turn back to exactly MaxAngle. For example, with a 40° turn and a 25° limit,
        // it slerps 25/40 of the way.
        if (angle > currentRoom.MaxAngle && angle > 0.001f)
        {
            desired = Quaternion.Slerp(baseRot, desired, currentRoom.MaxAngle / angle);
        }

        if (instant)
        {
            camTransform.rotation = desired;
            return;
        }

        // Плавный поворот камеры вслед за игроком.
        float blend = 1f - Mathf.Exp(-currentRoom.RotateSpeed * Time.deltaTime);
        camTransform.rotation = Quaternion.Slerp(camTransform.rotation, desired, blend);
    }

    /// <summary>
    /// Запустить переход. Возвращает false, если переход уже идёт или есть ошибка в настройке.
    /// targetRoom - точка взгляда комнаты (позиция/поворот камеры), targetSpawn - где окажется игрок.
    /// </summary>
    public bool TryTransition(RoomCameraPoint targetRoom, SpawnPoint targetSpawn)
    {
        if (!CanStartTransition)
        {
            return false;
        }

        if (targetRoom == null || targetSpawn == null || player == null || mainCamera == null || screenFade == null)
        {
            Debug.LogError("RoomManager: переход невозможен - не хватает ссылок.", this);
            return false;
        }

        // Set before the coroutine starts so a second call in the same frame is refused.
        isTransitioning = true;
        transitionRoutine = StartCoroutine(TransitionRoutine(targetRoom, targetSpawn));
        return true;
    }

    private IEnumerator TransitionRoutine(RoomCameraPoint targetRoom, SpawnPoint targetSpawn)
    {
        // finally also runs when the coroutine is stopped, so control is never left locked.
        try
        {
            player.SetControlLocked(true);

            // 1. Экран чернеет.
            yield return screenFade.FadeOut();

            if (blackHoldTime > 0f)
            {
                yield return new WaitForSecondsRealtime(blackHoldTime);
            }

            // 2. Игрок переносится в точку появления, пока экран полностью чёрный.
            player.Teleport(targetSpawn.Position, targetSpawn.Rotation);

            // В новой комнате камера ставит свою позицию/поворот/объектив.
            SetRoom(targetRoom);

            // Ждём один физ. шаг, чтобы физика успела синхронизироваться с transform.
            yield return new WaitForFixedUpdate();

            // 3. Экран проявляется.
            yield return screenFade.FadeIn();
        }
        finally
        {
            ForceFinish();
            transitionRoutine = null;
        }
    }

    // Защита: если корутина была прервана (выключили объект и т.п.),
    // управление всё равно должно вернуться игроку.
    private void ForceFinish()
    {
        if (player != null)
        {
            player.SetControlLocked(false);
        }

        // Clearing only while a transition is marked active keeps fades started elsewhere from
        // being cancelled.
        if (screenFade != null && isTransitioning)
        {
            screenFade.SetClear();
        }

        isTransitioning = false;
        // The cooldown starts from the end of the transition, not from its start.
        cooldownUntil = Time.unscaledTime + cooldownAfterTransition;
    }
}
