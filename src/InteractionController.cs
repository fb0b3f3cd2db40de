/*
 * Each frame this picks the best interactable in front of the character and calls its Interact
 * when GameInput.InteractPressed is set. Update first checks the inventory and whether the player
 * is locked or dead. FindTarget then gathers colliders in a sphere and filters them by prompt,
 * distance, horizontal view angle and line of sight, keeping the lowest score. SetTarget stores
 * the winner but raises onPromptChanged only when the prompt text changes. ShowMessage sets a
 * timed message that OnGUI draws, together with the prompt, as an overlay while showDebugPrompt is
 * on.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Ищет перед игроком IInteractable: конус обзора + OverlapSphere + линия видимости.
/// Показывает подсказку и реагирует на нажатие взаимодействия (GameInput).
///
/// Вешайте на того же персонажа, что и PlayerController (нужен PlayerInventory).
/// </summary>
[RequireComponent(typeof(PlayerInventory))]
public class InteractionController : MonoBehaviour
{
    [Header("Ссылки (находятся сами на этом же объекте)")]
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerInventory inventory;

    [Header("Область взаимодействия")]
    [Tooltip("Высота точки, из которой смотрит игрок (примерно грудь)")]
    [SerializeField] private float originHeight = 1.0f;
    [Tooltip("Максимальная дистанция от центра персонажа, метры")]
    [SerializeField] private float interactDistance = 1.6f;
    [Tooltip("Половина угла обзора перед персонажем, градусы")]
    [Range(10f, 180f)]
    [SerializeField] private float viewAngle = 60f;
    [Tooltip("Какие слои искать как интерактивные (по умолчанию все)")]
    [SerializeField] private LayerMask interactMask = ~0;
    [Tooltip("Какие слои считаются преградой (стены и т.п.)")]
    [SerializeField] private LayerMask obstacleMask = ~0;

    [Header("Подсказка")]
    [SerializeField] private string keyLabel = "E";

    [Tooltip("Временная подсказка внизу экрана. Потом замените своим UI и выключите это")]
    [SerializeField] private bool showDebugPrompt = true;

    [Header("Сообщения (например, \"Нужно найти ключ\")")]
    [SerializeField] private float messageDuration = 2.5f;

    [Tooltip("Для будущего UI: вызывается при смене подсказки (пустая строка = подсказки нет)")]
    public UnityEvent<string> onPromptChanged;

    [Tooltip("Для будущего UI: вызывается, когда нужно показать сообщение")]
    public UnityEvent<string> onMessage;

    public IInteractable CurrentTarget { get; private set; }
    public string CurrentPrompt { get; private set; } = "";

    private string message = "";
    private float messageUntil = 0f;
    /// <summary>
    /// OverlapSphereNonAlloc writes at most 32 colliders here, so any colliders in range beyond
    /// that are not considered in that frame.
    /// </summary>
    private readonly Collider[] overlapBuffer = new Collider[32];
    /// <summary>
    /// RaycastNonAlloc stores at most 16 hits per line-of-sight test.
    /// </summary>
    private readonly RaycastHit[] losBuffer = new RaycastHit[16];

    private void Awake()
    {
        if (player == null)
            player = GetComponent<PlayerController>();

        if (inventory == null)
            inventory = GetComponent<PlayerInventory>();

        if (inventory == null)
            Debug.LogError("InteractionController: не найден PlayerInventory!", this);

        if (player == null)
            Debug.LogWarning("InteractionController: не найден PlayerController " +
                             "(блокировка на время перехода работать не будет).", this);
    }

    // При выключении - сбросить цель и подсказку
    private void OnDisable()
    {
        // Clearing here stops a stale prompt from staying on screen, and listeners receive an
        // empty string.
        SetTarget(null, "");
    }

    private void Update()
    {
        if (inventory == null)
            return;

        if (player != null)
        {
            // While control is locked or the player is dead, no search runs and the prompt stays
            // empty.
            if (player.IsControlLocked || player.IsDead)
            {
                SetTarget(null, "");
                return;
            }
        }

        FindTarget();

        if (CurrentTarget != null && GameInput.InteractPressed)
        {
            // Сбрасываем цель до взаимодействия
            IInteractable target = CurrentTarget;
            // The prompt goes to "" before Interact runs. Next frame FindTarget re-evaluates from
            // scratch, so a door now opening, or a pickup that deactivated itself, returns no
            // prompt and drops out.
            SetTarget(null, "");
            target.Interact(inventory);
        }
    }

    // ------------------------------------------------------------------ поиск

    private void FindTarget()
    {
        // The search origin is originHeight above the pivot, so distances and angles are measured
        // from about chest height.
        Vector3 origin = transform.position + Vector3.up * originHeight;
        Vector3 forward = transform.forward;
        // Pitch is removed, so only yaw decides the view cone and looking up or down does not
        // change which objects qualify.
        forward.y = 0f;
        forward.Normalize();

        // Collide includes trigger colliders, so interactables that only have a trigger can still
        // be found.
        int count = Physics.OverlapSphereNonAlloc(
            origin, interactDistance, overlapBuffer,
            interactMask, QueryTriggerInteraction.Collide);

        IInteractable best = null;
        string bestPrompt = "";
        // Lower scores win, so the search starts from the largest float.
        float bestScore = float.MaxValue;

        for (int i = 0; i < count; i++)
        {
            Collider col = overlapBuffer[i];
            if (col == null)
                continue;

            // Игнорируем свой собственный коллайдер
            if (col.transform.IsChildOf(transform))
                continue;

            // Searching parents lets a collider on a child model resolve to the IInteractable on
            // the prefab root.
            IInteractable interactable = col.GetComponentInParent<IInteractable>();
            if (interactable == null)
                continue;

            string prompt = interactable.GetPrompt(inventory);
            if (string.IsNullOrEmpty(prompt))
                continue; // уже подобрано / открыто

            // The point lies on the collider's axis-aligned bounds, not on its mesh, so a large
            // object can be reached from the nearest corner of its box.
            Vector3 point = col.bounds.ClosestPoint(origin);
            Vector3 toPoint = point - origin;

            // В горизонтальной плоскости
            Vector3 direction = toPoint;
            direction.y = 0f;

            // ClosestPoint почти под/над точкой обзора -> направление нулевое, угол считаем нулевым
            float angle = direction.magnitude < 0.05f ? 0f : Vector3.Angle(forward, direction);

            // The angle is tested on each side of forward, so the default of 60 gives a 120 degree
            // cone.
            if (toPoint.magnitude > interactDistance || angle > viewAngle)
                continue;

            // Предпочитаем то, что ближе к центру взгляда и ближе по дистанции
            float score = angle / viewAngle + toPoint.magnitude / interactDistance;
            // Example with defaults: 30° off-centre at 0.8 m gives 30/60 + 0.8/1.6 = 1.0, while a
            // target straight ahead at 1.2 m gives 0 + 0.75 = 0.75 and wins. On a tie the earlier
            // candidate stays. The raycast is skipped for candidates that could not win.
            if (score >= bestScore)
                continue;

            // Нельзя лезть сквозь стены
            Component behaviour = interactable as Component;
            // Hits on anything under this root count as the target itself and do not block it. If
            // the interactable is not a Component, the collider's own transform is used.
            Transform targetRoot = behaviour != null ? behaviour.transform : col.transform;
            if (!HasLineOfSight(origin, point, targetRoot))
                continue;

            best = interactable;
            bestPrompt = prompt;
            bestScore = score;
        }

        if (best == null)
        {
            SetTarget(null, "");
            return;
        }

        // The shown text has the form "E — Подобрать" with the default keyLabel.
        SetTarget(best, keyLabel + " — " + bestPrompt);
    }

    private bool HasLineOfSight(Vector3 origin, Vector3 point, Transform targetRoot)
    {
        Vector3 offset = point - origin;
        float distance = offset.magnitude;
        // A point within 5 cm counts as visible. This also avoids dividing by a near-zero distance
        // below.
        if (distance < 0.05f)
            return true;

        // Triggers are ignored, so doorway trigger volumes never block sight; only obstacleMask
        // layers can.
        int hitCount = Physics.RaycastNonAlloc(
            origin, offset / distance, losBuffer,
            distance, obstacleMask, QueryTriggerInteraction.Ignore);

        // RaycastNonAlloc does not sort hits by distance, so every hit is checked rather than only
        // the first.
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = losBuffer[i];
            if (hit.collider == null)
                continue;

            // Свой собственный коллайдер
            if (hit.collider.transform.IsChildOf(transform))
                continue;

            // Сам объект взаимодействия
            if (hit.collider.transform.IsChildOf(targetRoot))
                continue;

            // Попадание у самой конечной точки луча
            if (hit.distance >= distance - 0.05f)
                continue;

            return false; // между глазами и объектом
        }

        return true;
    }

    // ------------------------------------------------------------------ публично

    /// <summary>Временное сообщение (например, "Заперто. Нужно найти ключ"). См. LockedDoor.</summary>
    public void ShowMessage(string text, float duration = -1f)
    {
        message = text;
        // Any duration of zero or less falls back to messageDuration. Unscaled time is used, so
        // the message still expires while Time.timeScale is 0.
        messageUntil = Time.unscaledTime + (duration > 0 ? duration : messageDuration);
        onMessage?.Invoke(text);
    }

    private void SetTarget(IInteractable target, string prompt)
    {
        CurrentTarget = target;

        // CurrentTarget is always refreshed, but listeners get one call per prompt change rather
        // than one per frame.
        if (prompt == CurrentPrompt)
            return;

        CurrentPrompt = prompt;
        onPromptChanged?.Invoke(prompt);
    }

    private GUIStyle promptStyle;

    private void OnGUI()
    {
        if (!showDebugPrompt)
            return;

        // The style is built lazily inside OnGUI because GUI.skin can only be read during OnGUI.
        if (promptStyle == null)
        {
            promptStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 24,
                alignment = TextAnchor.MiddleCenter
            };
            promptStyle.normal.textColor = Color.white;
        }

        // The prompt sits 130 px above the bottom edge; the message is drawn 60 px higher.
        if (!string.IsNullOrEmpty(CurrentPrompt))
            GUI.Label(new Rect(0, Screen.height - 130, Screen.width, 40), CurrentPrompt, promptStyle);

        if (Time.unscaledTime < messageUntil && !string.IsNullOrEmpty(message))
        {
            // The shared style's colour is swapped to a warm tint for the message and then
            // restored, so the prompt stays white on the next call.
            Color previousColor = promptStyle.normal.textColor;
            promptStyle.normal.textColor = new Color(1f, 0.85f, 0.5f);
            GUI.Label(new Rect(0, Screen.height - 190, Screen.width, 40), message, promptStyle);

            promptStyle.normal.textColor = previousColor;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 origin = transform.position + Vector3.up * originHeight;

        Gizmos.color = new Color(1f, 0.9f, 0.2f, 0.7f);
        Gizmos.DrawWireSphere(origin, interactDistance);

        // The gizmo turns the unflattened forward by ±viewAngle to show the edges of the cone the
        // search uses.
        Vector3 leftEdge = Quaternion.Euler(0, -viewAngle, 0) * transform.forward;
        Vector3 rightEdge = Quaternion.Euler(0, viewAngle, 0) * transform.forward;

        Gizmos.DrawRay(origin, leftEdge * interactDistance);
        Gizmos.DrawRay(origin, rightEdge * interactDistance);
    }
}
