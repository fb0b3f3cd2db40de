/*
 * Drives a Rigidbody character by writing its velocity directly each physics step rather than
 * using forces or built-in gravity. Update reads input into fields, turns it into a
 * camera-relative direction and feeds the Animator. FixedUpdate then runs a fixed order: ground
 * probe, then jump and gravity, then horizontal speed, then writing the velocity, then turning,
 * then the fall-death check. The fields carry state between those steps and between frames. Public
 * methods let other code lock control, start and finish a climb, teleport, set the checkpoint and
 * swap the camera or movement reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Контроллер игрока: перемещение через скорость Rigidbody (без трения),
/// собственная гравитация с усиленным падением, поворот к курсору по клавише
/// прицеливания или к направлению движения.
/// Клавиатура и мышь читаются через GameInput.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider))]
public class PlayerController : MonoBehaviour
{
    // Параметры аниматора.
    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int MoveXHash = Animator.StringToHash("MoveX");
    static readonly int MoveZHash = Animator.StringToHash("MoveZ");
    static readonly int GroundedHash = Animator.StringToHash("Grounded");
    static readonly int VerticalSpeedHash = Animator.StringToHash("VerticalSpeed");
    static readonly int AimingHash = Animator.StringToHash("Aiming");
    static readonly int JumpHash = Animator.StringToHash("Jump");
    static readonly int JumpProgressHash = Animator.StringToHash("JumpProgress");
    static readonly int ClimbingHash = Animator.StringToHash("Climbing");

    [Header("Ссылки")]
    [SerializeField] Animator animator;
    [Tooltip("Смотреть на курсор всегда (иначе только при зажатом ПКМ)")]
    [SerializeField] bool alwaysLookAtMouse;

    [Header("Движение")]
    [SerializeField] float walkSpeed = 4f;
    [SerializeField] float sprintSpeed = 6.5f;
    [Tooltip("Разгон, м/с^2")]
    [SerializeField] float acceleration = 45f;
    [Tooltip("Торможение, м/с^2")]
    [SerializeField] float deceleration = 55f;
    [Tooltip("Доля управляемости в воздухе")]
    [Range(0f, 1f)]
    [SerializeField] float airControl = 0.35f;

    [Header("Поворот")]
    [Tooltip("Чем меньше - тем резче поворот")]
    [SerializeField] float turnSmoothTime = 0.07f;
    [Tooltip("Высота плоскости, на которую проецируется курсор")]
    [SerializeField] float aimHeight = 1f;

    [Header("Прыжок и гравитация")]
    [SerializeField] float jumpHeight = 1.3f;
    [SerializeField] float gravityScale = 2.2f;
    [Tooltip("Множитель гравитации при падении (прыжок 'тяжелее' на спуске)")]
    [SerializeField] float fallMultiplier = 1.4f;
    [Tooltip("Множитель, если отпустить Space на подъёме (регулируемая высота)")]
    [SerializeField] float lowJumpMultiplier = 2.2f;
    [SerializeField] float maxFallSpeed = 35f;
    [Tooltip("Время после схода с края, когда прыжок ещё разрешён")]
    [SerializeField] float coyoteTime = 0.12f;
    [Tooltip("Нажатие прыжка запоминается перед приземлением")]
    [SerializeField] float jumpBufferTime = 0.12f;

    [Header("Земля")]
    [SerializeField] LayerMask groundMask = ~0;
    [SerializeField] float groundCheckDistance = 0.12f;
    [SerializeField] float maxSlopeAngle = 50f;

    [Header("Анимация")]
    [Tooltip("Сглаживание параметров Animator, сек")]
    [SerializeField] float animDamp = 0.1f;

    [Header("Отладка")]
    [Tooltip("Показывать в углу экрана состояние земли и прыжка (выключить, когда всё заработает)")]
    [SerializeField] bool showDebug = true;

    [Header("Падение в пропасть")]
    [SerializeField] float killY = -15f;
    [SerializeField] float respawnDelay = 1.2f;

    // Кэш найденных параметров аниматора, чтобы не спамить ошибками,
    // если какого-то параметра в контроллере нет.
    readonly HashSet<int> animParams = new HashSet<int>();

    /// <summary>
    /// Reused buffer for the ground sphere cast; if more than eight colliders are hit, the rest are
    /// not seen.
    /// </summary>
    readonly RaycastHit[] groundHits = new RaycastHit[8];

    // События наружу.
    public UnityEvent onFell;
    public UnityEvent onRespawn;
    public UnityEvent onJump;
    public UnityEvent<float> onLanded;

    public bool IsDead => dead;
    public bool IsGrounded => grounded;
    public bool IsControlLocked => controlLocked;
    public float SpeedMultiplier => speedMultiplier;

    // Скорость отрыва для высоты прыжка jumpHeight: v = sqrt(2gh).
    float JumpVelocity => Mathf.Sqrt(Mathf.Max(0f, -2f * Physics.gravity.y * gravityScale * jumpHeight));

    Rigidbody rb;
    CapsuleCollider col;
    Camera cam;

    Vector2 moveInput;
    Vector3 desiredDir;
    bool jumpHeld;
    bool sprintHeld;
    bool aimHeld;

    float jumpBufferTimer;
    float coyoteTimer;

    Vector3 horizontalVel;
    float verticalVel;
    float airVerticalVel; // последняя скорость в воздухе, чтобы посчитать силу удара при приземлении
    bool grounded;
    /// <summary>
    /// Grounded state from the previous physics step, copied before CheckGround so HandleVertical
    /// can detect the landing frame.
    /// </summary>
    bool wasGrounded;

    /// <summary>
    /// Current smoothed facing angle in degrees; yawVel is the SmoothDampAngle velocity that must
    /// persist between calls.
    /// </summary>
    float yaw;
    float yawVel;

    Vector3 spawnPos;
    Quaternion spawnRot;
    bool dead;
    float deadTimer;
    bool controlLocked;
    bool isClimbing;
    Vector3 groundNormal = Vector3.up;
    float speedMultiplier = 1f;

    Vector3 Velocity
    {
        // All movement goes through this, so each FixedUpdate replaces the whole velocity rather
        // than adding to it.
        get => rb.linearVelocity;
        set => rb.linearVelocity = value;
    }

    /// <summary>
    /// Editor reset defaults: a 1.8 m capsule centred at 0.9 puts its bottom exactly at the
    /// object's pivot.
    /// </summary>
    void Reset()
    {
        var c = GetComponent<CapsuleCollider>();
        c.height = 1.8f;
        c.radius = 0.3f;
        c.center = new Vector3(0f, 0.9f, 0f);
    }

    void OnGUI()
    {
        if (!showDebug) return;

        GUI.Label(new Rect(10f, 10f, 600f, 140f),
            $"Grounded: {grounded}\nVerticalVel: {verticalVel:F2}\nCoyote: {coyoteTimer:F2}   JumpBuffer: {jumpBufferTimer:F2}\n" +
            $"JumpVelocity: {JumpVelocity:F2}   Space held: {GameInput.JumpHeld}");
    }

    void OnDrawGizmosSelected()
    {
        // Направление взгляда в редакторе - чтобы сразу видеть, куда смотрит модель.
        Gizmos.color = Color.blue;
        Vector3 eyes = transform.position + Vector3.up;
        Gizmos.DrawRay(eyes, transform.forward * 1.5f);
        Gizmos.DrawSphere(eyes + transform.forward * 1.5f, 0.08f);
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<CapsuleCollider>();

        // Gravity is applied by hand in HandleVertical; leaving Unity's gravity on as well would
        // pull the body down twice.
        rb.useGravity = false;
        rb.freezeRotation = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // Без трения - чтобы не цепляться за стены.
        var pm = new PhysicsMaterial("PlayerNoFriction")
        {
            dynamicFriction = 0f,
            staticFriction = 0f,
            frictionCombine = PhysicsMaterialCombine.Minimum
        };
        col.material = pm;

        // Parameter hashes are cached once here; Has() checks this set, so an Animator assigned
        // later never receives any parameters.
        if (animator == null) animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.applyRootMotion = false;
            if (animator.runtimeAnimatorController != null)
                foreach (var p in animator.parameters) animParams.Add(p.nameHash);
        }

        if (cam == null) cam = Camera.main;
        if (cam != null) cameraTransform = cam.transform;

        // Facing starts from the current rotation so the first SmoothDampAngle does not spin the
        // body from zero.
        yaw = transform.eulerAngles.y;
        spawnPos = transform.position;
        spawnRot = transform.rotation;
    }

    Transform cameraTransform;
    Transform moveReference;

    void Update()
    {
        // Пока мёртв или управление заблокировано - игнорируем ввод игрока.
        if (!dead && !controlLocked)
        {
            moveInput = GameInput.Move;
            jumpHeld = GameInput.JumpHeld;
            sprintHeld = GameInput.Sprint;
            aimHeld = GameInput.Aim || alwaysLookAtMouse;
            // Only the press arms the buffer; HandleVertical counts it down, so a press up to
            // jumpBufferTime before landing still jumps.
            if (GameInput.JumpPressed) jumpBufferTimer = jumpBufferTime;
        }
        else
        {
            // Clearing the buffer here stops a press made just before death or locking from firing
            // once control returns.
            moveInput = Vector2.zero;
            jumpHeld = sprintHeld = aimHeld = false;
            jumpBufferTimer = 0f;
        }

        // Direction is rebuilt every frame even with zero input, so a locked or dead player ends
        // with desiredDir at zero.
        UpdateDesiredDirection();
        UpdateAnimator(Time.deltaTime);
    }

    void UpdateDesiredDirection()
    {
        Vector3 forwardDir = Vector3.forward;
        // An explicit reference set through SetMoveReference wins over the camera; with neither,
        // world forward is used.
        Transform referenceTransform = moveReference != null ? moveReference : cameraTransform;
        if (referenceTransform != null)
        {
            forwardDir = referenceTransform.forward;
            forwardDir.y = 0f;
            // A camera looking straight down has a flat forward near zero, so its up vector gives
            // the screen-forward direction instead.
            if (forwardDir.sqrMagnitude < 0.0001f)
            {
                forwardDir = referenceTransform.up;
                forwardDir.y = 0f;
            }
            forwardDir.Normalize();
        }

        // Up × forward yields screen right: for forward (0,0,1) the result is (1,0,0).
        Vector3 rightDir = Vector3.Cross(Vector3.up, forwardDir);
        // Clamping keeps diagonals from being faster: input (1,1) has length about 1.41 and is cut
        // to 1.
        desiredDir = Vector3.ClampMagnitude(forwardDir * moveInput.y + rightDir * moveInput.x, 1f);
    }

    void UpdateAnimator(float dt)
    {
        if (animator == null) return;

        Vector3 v = Velocity;
        Vector3 planar = new Vector3(v.x, 0f, v.z);
        Vector3 local = transform.InverseTransformDirection(planar);

        SetFloat(SpeedHash, planar.magnitude, animDamp, dt);
        // Local axes are divided by sprint speed, so full sprint maps to about 1 and walking at 4
        // of 6.5 maps to about 0.62.
        SetFloat(MoveXHash, local.x / sprintSpeed, animDamp, dt);
        SetFloat(MoveZHash, local.z / sprintSpeed, animDamp, dt);
        SetFloat(VerticalSpeedHash, v.y, 0.05f, dt);
        SetBool(GroundedHash, grounded);
        SetBool(AimingHash, aimHeld);
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        // While dead, only the respawn countdown runs; the falling body moves under Unity gravity,
        // which CheckFall turned on.
        if (dead)
        {
            deadTimer -= dt;
            if (deadTimer <= 0f) Respawn();
            return;
        }

        // During a climb the body is kinematic and all movement code is skipped until FinishClimb.
        if (isClimbing)
        {
            return;
        }

        Vector3 v = Velocity;
        horizontalVel = new Vector3(v.x, 0f, v.z);
        // Vertical speed is read from the body only when airborne; on ground it starts from zero
        // so contact jitter cannot block grounding.
        verticalVel = grounded ? 0f : v.y;
        wasGrounded = grounded;

        // Order matters: the probe uses verticalVel from above, HandleVertical may clear grounded
        // on a jump, and ApplyVelocity branches on that result.
        CheckGround();
        HandleVertical(dt);
        HandleHorizontal(dt);
        ApplyVelocity();
        HandleRotation();
        CheckFall();
    }

    void CheckGround()
    {
        Bounds b = col.bounds;
        float scale = Mathf.Max(transform.lossyScale.x, transform.lossyScale.z);
        // The probe radius is 90% of the scaled capsule radius, so the sphere does not touch side
        // walls.
        float r = col.radius * scale * 0.9f;

        // The sphere bottom starts 0.05 above the collider bottom and travels 0.05 +
        // groundCheckDistance, reaching 0.12 below the feet with defaults.
        Vector3 origin = new Vector3(b.center.x, b.min.y + r + 0.05f, b.center.z);
        float dist = 0.05f + groundCheckDistance;

        int hits = Physics.SphereCastNonAlloc(origin, r, Vector3.down, groundHits, dist,
            groundMask, QueryTriggerInteraction.Ignore);

        bool found = false;
        float bestDist = float.MaxValue;
        RaycastHit bestHit = new RaycastHit();

        for (int i = 0; i < hits; i++)
        {
            var hit = groundHits[i];
            // Hits on this object's own colliders or its children are ignored; the closest
            // remaining hit wins.
            if (hit.collider == null || hit.collider.transform.IsChildOf(transform)) continue;
            if (hit.distance < bestDist)
            {
                bestDist = hit.distance;
                bestHit = hit;
                found = true;
            }
        }

        if (found)
        {
            groundNormal = bestHit.normal;
            // The normal is kept even for a too-steep hit, but such a slope does not count as
            // ground.
            found = Vector3.Angle(bestHit.normal, Vector3.up) <= maxSlopeAngle;
        }

        // Ground found while still rising faster than 0.01 m/s does not count, so a jump is not
        // cancelled on its first frames.
        grounded = found && verticalVel <= 0.01f;
        if (!grounded) groundNormal = Vector3.up;
    }

    void HandleVertical(float dt)
    {
        // Landing fires once, on the step where grounded turns true, reporting the last airborne
        // vertical speed as impact strength.
        if (grounded && !wasGrounded)
        {
            onLanded?.Invoke(Mathf.Abs(airVerticalVel));
            ResetTrigger(JumpHash);
            airVerticalVel = 0f;
        }

        if (grounded)
        {
            // Standing refills coyote time; after leaving an edge it counts down, so a jump is
            // still allowed for coyoteTime seconds.
            coyoteTimer = coyoteTime;
            verticalVel = 0f;
        }
        else
        {
            coyoteTimer -= dt;
        }

        // Jumping needs both timers positive: a recent press and recent ground contact. Zeroing
        // both after the jump prevents a double jump.
        jumpBufferTimer -= dt;

        // Нажатие из буфера, пока не вышло время койота, - отрыв.
        if (jumpBufferTimer > 0f && coyoteTimer > 0f)
        {
            verticalVel = JumpVelocity;
            jumpBufferTimer = 0f;
            coyoteTimer = 0f;
            // Clearing grounded here makes ApplyVelocity take the airborne branch this same step,
            // so the take-off speed is actually applied.
            grounded = false;
            SetTrigger(JumpHash);
            onJump?.Invoke();
        }

        if (!grounded)
        {
            // With gravity y of -9.81 and scale 2.2, g is about -21.6; falling uses ×1.4, rising
            // with the button released uses ×2.2, and rising with it held uses ×1.
            float g = Physics.gravity.y * gravityScale;
            // The heavier multiplier applies on the way down; on the way up with Space let go,
            // lowJumpMultiplier makes the jump lower.
            float mult = verticalVel < 0f ? fallMultiplier : (jumpHeld ? 1f : lowJumpMultiplier);
            // The fall speed is capped at -maxFallSpeed, -35 m/s by default.
            verticalVel = Mathf.Max(verticalVel + g * mult * dt, -maxFallSpeed);
            airVerticalVel = verticalVel;
        }
    }

    void HandleHorizontal(float dt)
    {
        // With speedMultiplier clamped to 0.1–2, a sprint of 6.5 ranges from 0.65 to 13 m/s.
        float speed = (sprintHeld ? sprintSpeed : walkSpeed) * speedMultiplier;
        Vector3 target = desiredDir * speed;

        // Any non-zero target uses acceleration, so turning toward a new direction also uses the
        // faster-gaining rate rather than braking.
        float rate = target.sqrMagnitude > 0.001f ? acceleration : deceleration;
        if (!grounded) rate *= airControl;

        // At a 0.02 s step and 45 m/s², speed changes by at most 0.9 m/s per step; in the air,
        // ×0.35 gives 0.315.
        horizontalVel = Vector3.MoveTowards(horizontalVel, target, rate * dt);
    }

    void ApplyVelocity()
    {
        // On ground the vertical component is discarded and the flat speed is tilted along the
        // surface at the same magnitude, keeping slope speed equal to flat speed.
        Vector3 vel;
        if (grounded)
        {
            // Проецируем на поверхность, чтобы по наклонной земле бежать без 'прыжков'.
            vel = Vector3.ProjectOnPlane(horizontalVel, groundNormal).normalized * horizontalVel.magnitude;
        }
        else
        {
            vel = horizontalVel;
            vel.y = verticalVel;
        }

        Velocity = vel;
    }

    void HandleRotation()
    {
        Vector3 want = Vector3.zero;
        bool has = false;

        // Aiming faces the cursor's hit point on a horizontal plane; without aim, or if the ray
        // misses, the body faces the movement direction.
        if (aimHeld && TryGetMousePoint(out Vector3 point))
        {
            want = point - rb.position;
            want.y = 0f;
            // Points within about 0.22 m of the body are ignored, which avoids jittery turning
            // when the cursor is over the character.
            has = want.sqrMagnitude > 0.05f;
        }
        else if (desiredDir.sqrMagnitude > 0.01f)
        {
            want = desiredDir;
            has = true;
        }

        if (!has) return;

        // Atan2(x, z) measures yaw from +Z: a target of (1,0,0) gives 90°.
        float targetYaw = Mathf.Atan2(want.x, want.z) * Mathf.Rad2Deg;
        yaw = Mathf.SmoothDampAngle(yaw, targetYaw, ref yawVel, turnSmoothTime);
        rb.MoveRotation(Quaternion.Euler(0f, yaw, 0f));
    }

    bool TryGetMousePoint(out Vector3 point)
    {
        point = Vector3.zero;
        if (cam == null) cam = Camera.main;
        if (cam == null) return false;

        Ray ray = cam.ScreenPointToRay(GameInput.MousePosition);
        // The plane sits aimHeight above the body's current height, not the ground, so aiming
        // follows the player up and down.
        var plane = new Plane(Vector3.up, new Vector3(0f, rb.position.y + aimHeight, 0f));
        if (!plane.Raycast(ray, out float dist)) return false;

        point = ray.GetPoint(dist);
        return true;
    }

    void CheckFall()
    {
        // Falling below killY switches to the dead state; Update then ignores input and
        // FixedUpdate counts respawnDelay down.
        if (rb.position.y >= killY) return;

        dead = true;
        deadTimer = respawnDelay;
        // Включаем физическую гравитацию - тело само летит вниз.
        rb.useGravity = true;
        onFell?.Invoke();
    }

    void Respawn()
    {
        // Gravity goes back off and all motion state is cleared, so the player restarts standing
        // still at the checkpoint.
        dead = false;
        rb.useGravity = false;
        Velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        transform.SetPositionAndRotation(spawnPos, spawnRot);
        // Both transform and body are set so the move takes effect at once rather than being
        // interpolated.
        rb.position = spawnPos;
        rb.rotation = spawnRot;

        yaw = spawnRot.eulerAngles.y;
        yawVel = 0f;

        horizontalVel = Vector3.zero;
        verticalVel = 0f;
        airVerticalVel = 0f;
        // Ungrounded after respawn, so the next step's probe decides, and an on-ground start
        // raises onLanded once.
        grounded = false;
        jumpBufferTimer = 0f;

        onRespawn?.Invoke();
    }

    public bool BeginClimb()
    {
        // A climb can only start from ground with free control; a true result means the caller
        // must later call FinishClimb.
        if (dead || controlLocked || isClimbing || !grounded)
        {
            return false;
        }

        isClimbing = true;
        controlLocked = true;
        moveInput = Vector2.zero;
        desiredDir = Vector3.zero;
        Velocity = Vector3.zero;
        horizontalVel = Vector3.zero;
        verticalVel = 0f;
        // Kinematic makes the body ignore physics, letting other code move it freely during the
        // climb.
        rb.isKinematic = true;
        return true;
    }

    public void FinishClimb(Vector3 targetPosition)
    {
        if (!isClimbing)
        {
            return;
        }

        transform.position = targetPosition;
        rb.position = targetPosition;
        // SyncTransforms pushes the new position to physics so following queries, such as the next
        // ground probe, see it.
        Physics.SyncTransforms();

        rb.isKinematic = false;
        Velocity = Vector3.zero;
        horizontalVel = Vector3.zero;
        verticalVel = 0f;
        airVerticalVel = 0f;
        // Marking both grounded flags true places the player on the ledge without a landing event
        // or a fall frame.
        grounded = true;
        wasGrounded = true;
        isClimbing = false;
        controlLocked = false;
    }

    // Блокирует ввод игрока.
    public void SetControlLocked(bool locked)
    {
        controlLocked = locked;
        if (locked)
        {
            moveInput = Vector2.zero;
            desiredDir = Vector3.zero;
            jumpHeld = sprintHeld = aimHeld = false;
            jumpBufferTimer = 0f;
        }
    }

    public void SetSpeedMultiplier(float multiplier)
    {
        // Values outside the range are clamped: 5 becomes 2, and 0 becomes 0.1.
        speedMultiplier = Mathf.Clamp(multiplier, 0.1f, 2f);
    }

    public void SetCamera(Camera newCamera)
    {
        // Null is ignored, leaving the previous camera in place.
        if (newCamera == null) return;
        cam = newCamera;
        cameraTransform = newCamera.transform;
    }

    public void SetMoveReference(Transform reference)
    {
        // Passing null returns movement to camera-relative directions.
        moveReference = reference;
    }

    // Переносит игрока в точку и обнуляет скорость - как сброс после смерти,
    // только без события onRespawn.
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        // Facing and motion are reset like in Respawn, but the grounded flags keep their values
        // until the next probe.
        Velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        transform.SetPositionAndRotation(position, rotation);
        rb.position = position;
        rb.rotation = rotation;
        Physics.SyncTransforms();

        yaw = rotation.eulerAngles.y;
        yawVel = 0f;
        horizontalVel = Vector3.zero;
        verticalVel = 0f;
        airVerticalVel = 0f;
        jumpBufferTimer = 0f;

        // После смерти игрок возрождается в последней точке телепорта.
        spawnPos = position;
        spawnRot = rotation;
    }

    // Точка возрождения после смерти.
    public void SetCheckpoint(Vector3 position, Quaternion rotation)
    {
        // Only the respawn point changes; the player is not moved.
        spawnPos = position;
        spawnRot = rotation;
    }

    /// <summary>
    /// Parameters absent from the controller are skipped silently instead of making the Animator
    /// log errors.
    /// </summary>
    bool Has(int hash) => animator != null && animParams.Contains(hash);

    void SetFloat(int h, float v, float damp, float dt) { if (Has(h)) animator.SetFloat(h, v, damp, dt); }
    void SetBool(int h, bool v) { if (Has(h)) animator.SetBool(h, v); }
    void SetTrigger(int h) { if (Has(h)) animator.SetTrigger(h); }
    void ResetTrigger(int h) { if (Has(h)) animator.ResetTrigger(h); }
}
