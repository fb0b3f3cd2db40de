/*
 * Finds something the player can climb onto, shows a hint, and runs a timed climb when jump is
 * pressed. Update rescans the surroundings every scanInterval; FindClimbable passes each nearby
 * collider through TryGetTarget, TryComputeLanding/SurfaceAt, HasLineOfSight and HasSpaceAt, and
 * keeps the cheapest candidate in hasTarget, landingPosition, targetDirection and targetSounds.
 * StartClimbing copies that state into the climb (timer, animator flag, activeSounds), and
 * FinishClimbing hands landingPosition to PlayerController.FinishClimb once climbDuration has
 * passed or the component is disabled. No scans run while climbing, so the landing chosen before
 * the climb stays fixed until it ends.
 */
using UnityEngine;

/// <summary>
/// Карабканье на предметы, проверка поиском вокруг игрока (без физических триггеров): каждые scanInterval
/// капсула поиска вокруг игрока собирает поверхности (ClimbableSurface / CarryableItem), среди них
/// выбирается ближайшая, к которой есть прямая видимость и куда можно встать наверху.
/// </summary>
public class ClimbController : MonoBehaviour
{
    [Header("Ссылки")]
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerInventory inventory;
    [SerializeField] private Animator animator;
    [SerializeField] private CapsuleCollider playerCollider;

    [Header("На что можно забираться")]
    [Tooltip("Можно забираться на переносимые предметы (CarryableItem). " +
             "Остальное - через компонент ClimbableSurface")]
    [SerializeField] private bool climbOnCarryables = true;

    [Header("Поиск вокруг игрока")]
    [Tooltip("Как далеко от игрока (по горизонтали) ищем, метры. Поиск идёт во все стороны")]
    [SerializeField] private float detectionDistance = 1.2f;
    [Tooltip("Высота над ногами, с которой проверяется, нет ли стены между игроком и предметом")]
    [SerializeField] private float detectionHeight = 0.65f;
    [Tooltip("Минимальная высота верха предмета над ногами игрока")]
    [SerializeField] private float minClimbHeight = 0.2f;
    [Tooltip("Максимальная высота верха предмета над ногами игрока")]
    [SerializeField] private float maxClimbHeight = 1.5f;
    [Tooltip("Половина угла поиска вокруг направления взгляда. 180 = искать со всех сторон")]
    [Range(10f, 180f)]
    [SerializeField] private float viewHalfAngle = 180f;
    /// <summary>
    /// With facing in -1..1, only targets in front gain anything: cost = distance - frontPreference
    /// * max(0, facing).
    /// </summary>
    [Tooltip("Преимущество предметов впереди, метры. 0 = всегда самый близкий, " +
             "больше = охотнее выбирается тот, на который смотрит игрок")]
    [SerializeField] private float frontPreference = 0.5f;

    [Tooltip("Как часто искать, сек (меньше нагрузка на процессор)")]
    [SerializeField] private float scanInterval = 0.05f;

    [Header("Место наверху")]
    [Tooltip("Насколько вглубь поверхности от края ставим игрока, метры")]
    [SerializeField] private float landingInset = 0.35f;
    [Tooltip("Насколько ровной должна быть поверхность (1 = только горизонтальная)")]
    [Range(0.3f, 1f)]
    [SerializeField] private float minSurfaceNormalY = 0.7f;
    [Tooltip("Проверять, что наверху хватает места для игрока " +
             "(нет потолка, стены, другого предмета)")]
    [SerializeField] private bool checkLandingSpace = true;
    /// <summary>
    /// Height added above the surface hit point so the landing position sits just above the top
    /// rather than exactly on it.
    /// </summary>
    [SerializeField] private float landingOffset = 0.03f;

    [Header("Карабканье")]
    [SerializeField] private float climbDuration = 1f;

    [Header("Звуки (общие)")]
    [Tooltip("Звук начала карабканья (шорох одежды, скрип дерева). " +
             "Несколько вариантов выбираются случайно")]
    [SerializeField] private AudioClip[] climbStartClips;
    [Tooltip("Звук, когда игрок забрался наверх (приземление, выдох)")]
    [SerializeField] private AudioClip[] climbFinishClips;
    [Range(0f, 1f)]
    [SerializeField] private float climbVolume = 0.7f;

    [Header("Подсказка")]
    [SerializeField] private bool showHint = true;
    [SerializeField] private string hintText = "SPACE — забраться";
    [Tooltip("Отступ подсказки от нижнего края экрана, пиксели")]
    [SerializeField] private float hintBottomOffset = 80f;

    /// <summary>
    /// Reused query buffers keep the physics calls allocation-free; any results beyond their
    /// capacity (128, 16, 32) are silently left out.
    /// </summary>
    private readonly Collider[] overlapBuffer = new Collider[128];
    private readonly Collider[] spaceBuffer = new Collider[16];
    private readonly RaycastHit[] rayBuffer = new RaycastHit[32];

    private static readonly int ClimbingHash = Animator.StringToHash("Climbing");

    /// <summary>
    /// Written only by FindClimbable, OnDisable and FinishClimbing; it stays true between scans
    /// even if the player moves, which is why a jump press rescans first.
    /// </summary>
    private bool hasTarget;
    private Vector3 landingPosition;
    private Vector3 targetDirection = Vector3.forward;
    private ClimbSoundSet targetSounds;   // звуки выбранной цели
    private ClimbSoundSet activeSounds;   // звуки текущего карабканья
    private AudioSource climbSource;
    /// <summary>
    /// Kept between calls and passed by ref into SoundUtil.PlayRandom; -1 means no clip has been
    /// played yet.
    /// </summary>
    private int lastStartIndex = -1;
    private int lastFinishIndex = -1;
    private float climbTimer;
    private bool isClimbing;
    /// <summary>
    /// Starts at 0, so the first eligible Update scans immediately.
    /// </summary>
    private float nextScanTime;
    private GUIStyle hintStyle;

    public bool IsClimbing => isClimbing;
    /// <summary>Есть подходящая цель, и игрок сейчас не карабкается.</summary>
    public bool HasTarget => hasTarget && !isClimbing;
    public Vector3 LandingPosition => landingPosition;
    /// <summary>Куда смотрит выбранный объект (направление к точке приземления).</summary>
    public Vector3 TargetDirection => targetDirection;

    /// <summary>
    /// Missing inspector references are looked up on this object (the Animator also in children);
    /// any that stay null make Update skip everything except an already running climb.
    /// </summary>
    private void Awake()
    {
        if (player == null)
        {
            player = GetComponent<PlayerController>();
        }
        if (inventory == null)
        {
            inventory = GetComponent<PlayerInventory>();
        }
        if (playerCollider == null)
        {
            playerCollider = GetComponent<CapsuleCollider>();
        }
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        climbSource = SoundUtil.CreateSource(transform, "ClimbAudio", false, 1f);
    }

    private void OnDisable()
    {
        if (isClimbing)
        {
            // Without the sound, this still moves the player to the chosen landing and clears the
            // animator flag, so the player is never left in the climbing state.
            FinishClimbing(false); // компонент выключили - ждать конца нельзя
        }
        hasTarget = false;
    }

    private void Update()
    {
        // A running climb is advanced before the reference and state checks, so it always finishes
        // once started.
        if (isClimbing)
        {
            UpdateClimbing();
            return;
        }

        if (player == null || inventory == null || animator == null || playerCollider == null)
        {
            return; // скрипт выключен или не настроен - не мешаем остальным скриптам
        }

        if (player.IsDead || player.IsControlLocked || inventory.IsCarrying)
        {
            // Clearing here also hides the hint and makes HasTarget false while dead, locked or
            // carrying.
            hasTarget = false;
            return;
        }

        // Поиск далеких предметов - не каждый кадр (Physics в Update нагружает процессор).
        if (Time.time >= nextScanTime)
        {
            nextScanTime = Time.time + scanInterval;
            FindClimbable();
        }

        if (hasTarget && GameInput.JumpPressed)
        {
            // Перед прыжком данные должны быть свежими - между поиском и нажатием
            // клавиши игрок уже мог сдвинуться или предмет перенесли.
            FindClimbable();
            // The rescan can drop the target (moved item, new wall), in which case the press is
            // ignored.
            if (hasTarget)
            {
                StartClimbing();
            }
        }
    }

    /// <summary>
    /// Ищет подходящий объект вокруг игрока: проверка всех вокруг капсулой поиска,
    /// среди кандидатов - ближайший (с учётом направления взгляда и точки приземления).
    /// </summary>
    private void FindClimbable()
    {
        // Reset first, so a scan that finds nothing leaves no stale target.
        hasTarget = false;
        targetSounds = null;

        Vector3 bodyPos = transform.position;
        // Heights are measured from the bottom of the player's capsule bounds, not from the
        // transform position.
        float feetY = playerCollider.bounds.min.y;
        Vector3 forward = transform.forward;
        forward.y = 0f;
        forward.Normalize();

        // Капсула поиска вокруг игрока: диапазон высот включает и ступеньки на земле, и то, что уже залез.
        Vector3 from = new Vector3(bodyPos.x, feetY + 0.1f, bodyPos.z);
        Vector3 to = new Vector3(bodyPos.x, feetY + maxClimbHeight, bodyPos.z);
        int count = Physics.OverlapCapsuleNonAlloc(from, to, detectionDistance,
            overlapBuffer, ~0, QueryTriggerInteraction.Ignore);

        float bestCost = float.MaxValue;
        for (int i = 0; i < count; i++)
        {
            Collider col = overlapBuffer[i];
            // Colliders of the player's own hierarchy are skipped.
            if (col == null || col.transform.IsChildOf(transform))
            {
                continue;
            }
            if (!TryGetTarget(col, out Transform root, out ClimbableSurface surface, out ClimbSoundSet sounds))
            {
                continue;
            }

            // Ближайшая к игроку точка на верхней грани границ предмета.
            Bounds b = col.bounds;
            // Example: player at x = 0 and a box spanning x 0.5..1.5 gives topPoint.x = 0.5, the
            // near edge; inside the footprint the player's own x/z is kept.
            Vector3 topPoint = new Vector3(Mathf.Clamp(bodyPos.x, b.min.x, b.max.x), b.max.y,
                                           Mathf.Clamp(bodyPos.z, b.min.z, b.max.z));

            // Only horizontal distance counts; height is checked later against the landing point.
            Vector3 toTarget = topPoint - bodyPos;
            toTarget.y = 0f;
            float distance = toTarget.magnitude;
            if (distance > detectionDistance)
            {
                continue;
            }

            // Вариант чуть в стороне выбирается только если нет прямо впереди.
            float facing = 1f;
            // Within 5 cm the direction is unreliable, so the angle filter is skipped and facing
            // stays 1.
            if (distance > 0.05f)
            {
                if (viewHalfAngle < 179f && Vector3.Angle(forward, toTarget) > viewHalfAngle)
                {
                    continue;
                }
                // Example with frontPreference 0.5: an item 1.0 m straight ahead gets cost 0.5, an
                // item 0.7 m behind gets 0.7, so the one in front wins.
                facing = Vector3.Dot(forward, toTarget / distance); // -1..1
            }
            // Эффективная дистанция: предметы "впереди" считаются ближе (меньше = лучше).
            float cost = distance - frontPreference * Mathf.Max(0f, facing);
            // The cost test comes before the landing, ray and overlap checks, so losing candidates
            // skip the expensive queries; ties keep the earlier one.
            if (cost >= bestCost)
            {
                continue;
            }

            // Точка приземления: у ClimbableSurface с Landing Point она задана на префабе.
            Vector3 landing;
            // A custom Landing Point is trusted as is: no surface ray, and later no space check.
            bool custom = surface != null && surface.HasCustomLanding;
            if (custom)
            {
                landing = surface.LandingPosition;
            }
            else if (!TryComputeLanding(col, b, topPoint, out landing))
            {
                continue;
            }

            // Example: feet at y = 0 and a landing at 0.83 gives 0.83, inside the default 0.2..1.5
            // range.
            float climbHeight = landing.y - feetY; // на сколько игрок поднимется
            if (climbHeight < minClimbHeight || climbHeight > maxClimbHeight)
            {
                continue; // слишком низко или слишком высоко
            }
            if (!HasLineOfSight(root, b, topPoint, feetY))
            {
                continue;
            }
            if (!custom && checkLandingSpace && !HasSpaceAt(landing, col))
            {
                continue;
            }

            bestCost = cost;
            hasTarget = true;
            landingPosition = landing;
            targetSounds = sounds;
            // The direction is horizontal; if the landing is within 1 cm of the player in x/z it
            // falls back to the current forward.
            Vector3 toLanding = landing - bodyPos;
            toLanding.y = 0f;
            targetDirection = toLanding.sqrMagnitude > 0.0001f ? toLanding.normalized : forward;
        }
    }

    /// <summary>
    /// Предмет подходит, если у него есть активный ClimbableSurface с разрешением.
    /// Переносимые предметы - необязательно: по ним можно забираться, если в настройках включено.
    /// Дочерние коллайдеры подхватываются через GetComponentInParent.
    /// </summary>
    private bool TryGetTarget(Collider col, out Transform root, out ClimbableSurface surface, out ClimbSoundSet sounds)
    {
        root = null;
        sounds = null;

        // ClimbableSurface is checked first: a surface that is switched off rejects the object
        // even if it is also a CarryableItem.
        surface = col.GetComponentInParent<ClimbableSurface>();
        if (surface != null)
        {
            if (!surface.CanClimb || !surface.isActiveAndEnabled)
            {
                return false;
            }
            root = surface.transform;
            sounds = surface.ClimbSounds;
            return true;
        }

        if (climbOnCarryables)
        {
            // Only an active item counts; the hierarchy check covers a carried item whose
            // GameObject is hidden.
            CarryableItem item = col.GetComponentInParent<CarryableItem>();
            if (item != null && item.gameObject.activeInHierarchy)
            {
                root = item.transform;
                sounds = item.ClimbSounds;
                return true;
            }
        }
        return false;
    }

    /// <summary>Точка, куда встанет игрок наверху - около верхнего края, в пределах ровной поверхности.</summary>
    private bool TryComputeLanding(Collider col, Bounds b, Vector3 topPoint, out Vector3 landing)
    {
        // Horizontal vector from the edge point toward the bounds center; zero when the player
        // already stands over the footprint.
        Vector3 outward = new Vector3(b.center.x - topPoint.x, 0f, b.center.z - topPoint.z);
        Vector3 landXZ = topPoint;
        if (outward.sqrMagnitude > 0.000001f)
        {
            // The step never overshoots the center. Example: center 0.2 m away, landingInset 0.35
            // gives a step of 0.2, landing at the center; center 1 m away gives 0.35.
            float step = Mathf.Min(landingInset, outward.magnitude);
            landXZ = topPoint + outward.normalized * step;
        }

        if (SurfaceAt(col, landXZ, out landing))
        {
            return true;
        }
        // Не попали в поверхность - берём её серединку.
        return SurfaceAt(col, new Vector3(b.center.x, topPoint.y, b.center.z), out landing);
    }

    /// <summary>Точка пересечения луча сверху вниз с ровной поверхностью вертикали xz.</summary>
    private bool SurfaceAt(Collider col, Vector3 xz, out Vector3 point)
    {
        Bounds b = col.bounds;
        // Starting 0.5 m above the bounds and casting size.y + 1 covers the whole collider height,
        // and the cast tests only this collider, so other objects cannot give the hit.
        Ray ray = new Ray(new Vector3(xz.x, b.max.y + 0.5f, xz.z), Vector3.down);
        // Example with minSurfaceNormalY 0.7: surfaces tilted up to about 45 degrees are accepted,
        // steeper ones rejected.
        if (col.Raycast(ray, out RaycastHit hit, b.size.y + 1f) && hit.normal.y >= minSurfaceNormalY)
        {
            point = hit.point + Vector3.up * landingOffset;
            return true;
        }
        point = default;
        return false;
    }

    /// <summary>Нет ли стены между игроком и предметом: сам предмет заслоном не считается.</summary>
    private bool HasLineOfSight(Transform targetRoot, Bounds b, Vector3 topPoint, float feetY)
    {
        Vector3 bodyPos = transform.position;
        Vector3 from = new Vector3(bodyPos.x, feetY + detectionHeight, bodyPos.z);
        // The target point is at the player's eye height, clamped into the object's vertical
        // range, above the nearest edge.
        Vector3 to = new Vector3(topPoint.x,
            Mathf.Clamp(from.y, b.min.y, b.max.y), topPoint.z);
        Vector3 dir = to - from;
        float distance = dir.magnitude;
        // Within 5 cm there is nothing to block, so visibility is assumed.
        if (distance < 0.05f)
        {
            return true;
        }

        // RaycastNonAlloc returns hits in no set order, so every hit is examined rather than just
        // the first.
        int hits = Physics.RaycastNonAlloc(from, dir / distance, rayBuffer, distance,
            ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits; i++)
        {
            Collider c = rayBuffer[i].collider;
            if (c == null || c.transform.IsChildOf(transform)
                || c.transform.IsChildOf(targetRoot))
            {
                continue; // сам игрок или сам карабкаемый объект - не заслон
            }
            // A hit in the last 5 cm is treated as reaching the object itself.
            if (rayBuffer[i].distance >= distance - 0.05f)
            {
                continue; // дошли до предмета
            }
            return false; // стена раньше предмета
        }
        return true;
    }

    /// <summary>Помещается ли наверху игрок (проверка объёма капсулой, кроме самого предмета).</summary>
    private bool HasSpaceAt(Vector3 landing, Collider ignore)
    {
        Vector3 scale = transform.lossyScale;
        // Player size follows the transform's scale: the largest horizontal axis for the radius,
        // and the height is kept at least one diameter.
        float radius = playerCollider.radius * Mathf.Max(scale.x, scale.z);
        float height = Mathf.Max(playerCollider.height * scale.y, radius * 2f);

        // Example: radius 0.3, height 1.8, scale 1 gives sphere centers at landing + 0.35 and
        // landing + 1.5, tested with radius 0.285; the 0.05 lift and 0.95 shrink keep the surface
        // itself from touching the test.
        Vector3 bottom = landing + Vector3.up * (radius + 0.05f);
        Vector3 top = landing + Vector3.up * (height - radius);
        if (top.y < bottom.y)
        {
            top = bottom;
        }

        int count = Physics.OverlapCapsuleNonAlloc(bottom, top, radius * 0.95f,
            spaceBuffer, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider c = spaceBuffer[i];
            // Only the one collider passed in is excluded, so other colliders of the same object
            // above the landing still count as blocking.
            if (c == null || c == ignore || c.transform.IsChildOf(transform))
            {
                continue;
            }
            return false;
        }
        return true;
    }

    private void StartClimbing()
    {
        // A failed start leaves hasTarget set, so the next press retries.
        if (!player.IsGrounded)
        {
            return;
        }
        // BeginClimb is asked second so a refused start changes no state here.
        if (!player.BeginClimb())
        {
            return;
        }

        isClimbing = true;
        climbTimer = climbDuration;
        animator.SetBool(ClimbingHash, true);

        // Звуки берём у предмета, с которого начали карабкаться (свои звуки объекта приоритетнее).
        activeSounds = targetSounds;
        AudioClip[] start = (activeSounds != null && activeSounds.HasStart)
            ? activeSounds.start : climbStartClips;
        SoundUtil.PlayRandom(climbSource, start, ref lastStartIndex,
            climbVolume, 0.95f, 1.05f);
    }

    private void UpdateClimbing()
    {
        climbTimer -= Time.deltaTime;
        // With climbDuration 1 the player is placed after about one second of frames; a duration
        // of 0 or less finishes on the next frame.
        if (climbTimer <= 0f)
        {
            FinishClimbing();
        }
    }

    private void FinishClimbing(bool playSound = true)
    {
        if (player != null)
        {
            // Null checks allow this to run from OnDisable even when references were never found.
            player.FinishClimb(landingPosition);
        }
        if (animator != null)
        {
            animator.SetBool(ClimbingHash, false);
        }
        isClimbing = false;
        // Clearing the target forces a fresh scan from the new height before another climb.
        hasTarget = false;

        if (playSound)
        {
            AudioClip[] finish = (activeSounds != null && activeSounds.HasFinish)
                ? activeSounds.finish : climbFinishClips;
            SoundUtil.PlayRandom(climbSource, finish, ref lastFinishIndex,
                climbVolume, 0.95f, 1.05f);
        }
        activeSounds = null;
    }

    private void OnGUI()
    {
        if (!showHint || isClimbing || !hasTarget)
        {
            return;
        }

        // The style is built lazily because GUI.skin can only be read inside OnGUI.
        if (hintStyle == null)
        {
            hintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 20,
                alignment = TextAnchor.MiddleCenter
            };
            hintStyle.normal.textColor = Color.white;
        }

        // A full-width 40-pixel strip whose top edge is hintBottomOffset pixels above the bottom
        // of the screen.
        Rect rect = new Rect(0f, Screen.height - hintBottomOffset, Screen.width, 40f);
        GUI.Label(rect, hintText, hintStyle);
    }

    private void OnDrawGizmosSelected()
    {
        // Капсула поиска вокруг игрока.
        float feetY = playerCollider != null ? playerCollider.bounds.min.y : transform.position.y;
        Vector3 bodyPos = transform.position;
        Vector3 from = new Vector3(bodyPos.x, feetY + 0.1f, bodyPos.z);
        Vector3 to = new Vector3(bodyPos.x, feetY + maxClimbHeight, bodyPos.z);
        // The detection capsule is approximated by its two end spheres and four vertical lines on
        // the world x and z axes.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(from, detectionDistance);
        Gizmos.DrawWireSphere(to, detectionDistance);
        Gizmos.DrawLine(from + Vector3.right * detectionDistance, to + Vector3.right * detectionDistance);
        Gizmos.DrawLine(from - Vector3.right * detectionDistance, to - Vector3.right * detectionDistance);
        Gizmos.DrawLine(from + Vector3.forward * detectionDistance, to + Vector3.forward * detectionDistance);
        Gizmos.DrawLine(from - Vector3.forward * detectionDistance, to - Vector3.forward * detectionDistance);

        // The landing is drawn only in play mode, since it exists only after a scan.
        if (Application.isPlaying && hasTarget)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(landingPosition, 0.2f);
            Gizmos.DrawLine(transform.position + Vector3.up * detectionHeight, landingPosition);
        }
    }
}
