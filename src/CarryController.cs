/*
 * Handles carrying an item and putting it down. Every frame, Update makes the player's speed
 * multiplier follow the carried item's weight class. The first place press builds a see-through
 * copy of the item's meshes. While that preview exists, EvaluatePlacement works out a pose in
 * front of the player and checks floor, slope, free space, line of sight and corner support. It
 * writes the results into the shared place* fields, which the preview, PlaceItem and the scene
 * gizmo then read. A second place press puts the item down if the check passed, and cancel removes
 * the preview. The current hint is sent out through onHintChanged and also drawn with IMGUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Переноска и размещение предметов. Временная debug-подсказка (G / Q) выводится внизу экрана.
/// </summary>
public class CarryController : MonoBehaviour
{
    [Header("Ссылки (находятся сами на этом же объекте)")]
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerInventory inventory;

    [Header("Замедление (множитель к скорости)")]
    [Range(0.1f, 1f)] [SerializeField] private float lightMultiplier = 0.85f;
    [Range(0.1f, 1f)] [SerializeField] private float heavyMultiplier = 0.65f;

    [Header("Размещение")]
    [Tooltip("Зазор между игроком и предметом, метры")]
    [SerializeField] private float placeGap = 0.15f;
    [Tooltip("На какую высоту выше ног игрока можно ставить предмет (ступенька, пол чуть выше)")]
    [SerializeField] private float maxStepUp = 0.5f;
    [Tooltip("Насколько ниже ног может быть поверхность")]
    [SerializeField] private float maxStepDown = 1f;
    [Tooltip("Максимальный наклон поверхности, градусы")]
    [Range(0f, 60f)] [SerializeField] private float maxSlope = 25f;
    [Tooltip("Насколько могут отличаться по высоте опоры под углами предмета, метры")]
    [SerializeField] private float supportTolerance = 0.12f;
    [Tooltip("Что считать полом и препятствиями (по умолчанию всё)")]
    [SerializeField] private LayerMask placeMask = ~0;

    [Header("Preview")]
    [Tooltip("Необязательно. Прозрачный материал (URP Lit, Surface Type = Transparent). Если пусто - используется простой запасной шейдер")]
    [SerializeField] private Material ghostMaterial;
    [SerializeField] private Color validColor = new Color(0.2f, 1f, 0.3f, 0.45f);
    [SerializeField] private Color invalidColor = new Color(1f, 0.2f, 0.2f, 0.45f);

    [Header("Подсказка")]
    [Tooltip("Временная подсказка внизу экрана. Потом замените своим UI")]
    [SerializeField] private bool showDebugHint = true;

    [Tooltip("Для будущего UI: вызывается при смене подсказки")]
    public UnityEvent<string> onHintChanged;

    public string CurrentHint { get; private set; } = "";
    /// <summary>
    /// True from BuildPreview until DestroyPreview; both clear the field at once, even though
    /// Destroy itself waits until the end of the frame.
    /// </summary>
    public bool IsPreviewing => previewRoot != null;

    /// <summary>
    /// Written by each EvaluatePlacement and read by UpdatePreviewVisual, PlaceItem and
    /// OnDrawGizmos; placeRootPos/placeRot are the item root's pose, and the placeBox fields give
    /// the world-space box.
    /// </summary>
    private Vector3 placeRootPos;
    private Vector3 placeBoxCenter;
    private Quaternion placeRot = Quaternion.identity;
    private Quaternion placeBoxRot = Quaternion.identity;
    private Vector3 placeBoxHalf;
    private bool placeValid;
    private string placeReason = "";

    private GameObject previewRoot;
    private readonly List<MeshRenderer> previewParts = new List<MeshRenderer>();
    private readonly List<int> previewMaterialCounts = new List<int>();
    private Material validMaterial;
    private Material invalidMaterial;
    /// <summary>
    /// -1 means no material has been applied yet, so the next UpdatePreviewVisual assigns one
    /// whether the placement is valid or not.
    /// </summary>
    private int shownState = -1;
    /// <summary>
    /// Fallback radius used to push the item out in front of the player when there is no
    /// CapsuleCollider.
    /// </summary>
    private float playerRadius = 0.3f;

    /// <summary>
    /// The item the speed multiplier was last set for; OnDisable clears it so the multiplier is
    /// applied again after re-enabling.
    /// </summary>
    private CarryableItem lastCarried;
    private readonly Collider[] overlapBuffer = new Collider[8];
    /// <summary>
    /// Shared by RaycastGround and IsBlocked; they never run at the same time, so one buffer is
    /// enough.
    /// </summary>
    private readonly RaycastHit[] rayHits = new RaycastHit[16];
    private GUIStyle hintStyle;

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
        if (player == null)
        {
            Debug.LogError("CarryController: не найден PlayerController!", this);
        }
        if (inventory == null)
        {
            Debug.LogError("CarryController: не найден PlayerInventory!", this);
        }

        CapsuleCollider cap = GetComponent<CapsuleCollider>();
        if (cap != null)
        {
            // Capsule radius scaled by the larger horizontal scale, e.g. radius 0.5 with scale x
            // 0.6 and z 0.4 gives 0.3.
            playerRadius = cap.radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.z);
        }

        // Both materials are built once and reused; each ghost part gets one or the other.
        validMaterial = CreateGhostMaterial(validColor);
        invalidMaterial = CreateGhostMaterial(invalidColor);
    }

    private void OnDisable()
    {
        DestroyPreview();
        if (player != null)
        {
            // Resets the speed, since lastCarried is cleared below and SyncSpeed would otherwise
            // not notice anything had changed.
            player.SetSpeedMultiplier(1f);
        }
        lastCarried = null;
        SetHint("");
    }

    private void OnDestroy()
    {
        if (validMaterial != null)
        {
            Destroy(validMaterial);
        }
        if (invalidMaterial != null)
        {
            Destroy(invalidMaterial);
        }
    }

    private void Update()
    {
        if (player == null || inventory == null)
        {
            return;
        }

        // Runs before the early exit below, so the speed follows the carried item even while
        // controls are locked.
        SyncSpeed();

        // Any of these conditions drops an open preview, for example while BlanketHideSpot holds
        // the control lock.
        if (!inventory.IsCarrying || player.IsControlLocked || player.IsDead)
        {
            DestroyPreview();
            SetHint("");
            return;
        }

        CarryableItem item = inventory.CarriedItem;

        // Cancel is checked first, so pressing both keys in one frame only cancels.
        if (IsPreviewing && GameInput.CancelPressed)
        {
            DestroyPreview();
        }
        else if (GameInput.PlacePressed)
        {
            if (!IsPreviewing)
            {
                BuildPreview(item);
            }
            else
            {
                // Checks again on the confirming frame, so the item is placed only where the
                // current pose is valid.
                EvaluatePlacement(item);
                if (placeValid)
                {
                    PlaceItem(item);
                }
            }
        }

        // Skipped once PlaceItem has destroyed the preview in this frame.
        if (IsPreviewing)
        {
            EvaluatePlacement(item);
            UpdatePreviewVisual();
        }

        UpdateHint();
    }

    private void SyncSpeed()
    {
        CarryableItem item = inventory.CarriedItem;
        // Compares the item reference, so the player's speed is changed only when the carried item
        // changes.
        if (item == lastCarried)
        {
            return;
        }
        lastCarried = item;

        float multiplier = 1f;
        if (item != null)
        {
            multiplier = item.Weight == CarryableItem.WeightClass.Light ? lightMultiplier : heavyMultiplier;
        }
        player.SetSpeedMultiplier(multiplier);
    }

    private void EvaluatePlacement(CarryableItem item)
    {
        placeValid = false;

        // горизонтальная ориентация - по взгляду игрока
        Quaternion flat = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        Quaternion ori = flat * item.BoxLocalRotation;
        Vector3 half = item.BoxHalfExtents;

        // центр - перед игроком на половину габарита + зазор
        Vector3 fwd = flat * Vector3.forward;
        // Puts the box just clear of the player. Example: radius 0.3, gap 0.15 and a box facing
        // forward with half.z 0.25 give reach 0.7 m.
        float reach = playerRadius + placeGap + ExtentAlong(ori, half, fwd);
        Vector3 center = transform.position + fwd * reach;

        // низ ящика должен встать на пол
        Vector3 probe = new Vector3(center.x, transform.position.y + maxStepUp, center.z);
        bool hitGround = RaycastGround(probe, maxStepUp + maxStepDown, out RaycastHit hit);
        // When nothing is hit, the feet height is used only to place the gizmo and preview; the
        // result is still invalid.
        float floorY = hitGround ? hit.point.y : transform.position.y;
        // Sets the box bottom 1 cm above the floor; the vertical extent comes from the rotated
        // box, not just half.y.
        center.y = floorY + 0.01f + ExtentAlong(ori, half, Vector3.up);

        placeRot = flat;
        // BoxLocalCenter is the box centre in the item root's space, which is rotated by placeRot.
        // Subtracting it puts the root where the box centre lands on center.
        placeRootPos = center - flat * item.BoxLocalCenter;

        // результат запоминаем заранее - в Gizmos, чтобы потом его увидеть
        placeBoxCenter = center;
        placeBoxRot = ori;
        placeBoxHalf = half;

        if (!hitGround)
        {
            placeReason = "нет пола";
            return;
        }

        // The surface is too steep when the normal's upward part falls below cos(maxSlope); for
        // 25° that is about 0.906.
        float minNormalY = Mathf.Cos(maxSlope * Mathf.Deg2Rad);
        if (hit.normal.y < minNormalY)
        {
            placeReason = "слишком крутая поверхность";
            return;
        }

        // место занято? (контур чуть меньше, чтобы стоять вплотную можно было; низ поднят на
        // supportTolerance, чтобы пол, неровный или наклонный в пределах допуска, не считался помехой)
        float lift = supportTolerance * 0.5f;
        Vector3 localUp = Quaternion.Inverse(ori) * Vector3.up;
        // Shrinks the box by 3 cm on every axis, and by lift along whichever local axes point up.
        // For an upright box with half.y 0.3 and tolerance 0.12, half.y becomes 0.21, the box is
        // raised 0.06 m, and its bottom ends up 0.15 m higher.
        Vector3 shrink = half - Vector3.one * 0.03f - new Vector3(Mathf.Abs(localUp.x), Mathf.Abs(localUp.y), Mathf.Abs(localUp.z)) * lift;
        // Thin boxes could end up with negative extents; this clamps every extent to at least 1
        // cm.
        shrink = Vector3.Max(shrink, Vector3.one * 0.01f);
        // Only the count matters; any non-trigger collider on placeMask fails the check, and the
        // buffer size only caps how many results are stored.
        int count = Physics.OverlapBoxNonAlloc(center + Vector3.up * lift, shrink, overlapBuffer, ori, placeMask, QueryTriggerInteraction.Ignore);
        if (count > 0)
        {
            placeReason = "место занято";
            return;
        }

        // проход до цели: между игроком и местом не должно быть преграды
        Vector3 eye = transform.position + Vector3.up;
        if (IsBlocked(eye, center))
        {
            placeReason = "мешает преграда";
            return;
        }

        // опора: все четыре угла на той же высоте (иначе ящик повиснет)
        for (int sx = -1; sx <= 1; sx += 2)
        {
            for (int sz = -1; sz <= 1; sz += 2)
            {
                // Corners are taken at 85% of the footprint, so an edge that only just hangs over
                // a drop can still pass.
                Vector3 corner = center + ori * new Vector3(sx * half.x * 0.85f, 0f, sz * half.z * 0.85f);
                Vector3 cornerProbe = new Vector3(corner.x, floorY + 0.3f, corner.z);
                // Each corner ray searches 0.3 m above to 0.3 m below the floor height, and then
                // must land within supportTolerance of it. A corner over a 0.2 m drop fails with
                // the default 0.12.
                bool cornerHit = RaycastGround(cornerProbe, 0.6f, out RaycastHit cornerInfo);
                if (!cornerHit || Mathf.Abs(cornerInfo.point.y - floorY) > supportTolerance)
                {
                    placeReason = "нет опоры";
                    return;
                }
            }
        }

        placeValid = true;
        placeReason = "";
    }

    // Габарит ящика вдоль направления
    private static float ExtentAlong(Quaternion ori, Vector3 half, Vector3 dir)
    {
        // Projects the rotated box onto dir. With half (0.4, 0.3, 0.25) turned 90° in yaw, the
        // extent along forward is 0.4 rather than 0.25.
        return Mathf.Abs(Vector3.Dot(dir, ori * Vector3.right)) * half.x
             + Mathf.Abs(Vector3.Dot(dir, ori * Vector3.up)) * half.y
             + Mathf.Abs(Vector3.Dot(dir, ori * Vector3.forward)) * half.z;
    }

    private bool RaycastGround(Vector3 origin, float length, out RaycastHit best)
    {
        best = default;
        float bestDist = float.MaxValue;
        bool found = false;
        // RaycastNonAlloc returns hits in no set order, so the loop picks the nearest one itself.
        int count = Physics.RaycastNonAlloc(origin, Vector3.down, rayHits, length, placeMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider col = rayHits[i].collider;
            // The player's own colliders and any collider under a CarryableItem are never treated
            // as floor.
            if (col == null || col.transform.IsChildOf(transform) || col.GetComponentInParent<CarryableItem>() != null)
            {
                continue;
            }
            if (rayHits[i].distance < bestDist)
            {
                bestDist = rayHits[i].distance;
                best = rayHits[i];
                found = true;
            }
        }
        return found;
    }

    private bool IsBlocked(Vector3 from, Vector3 to)
    {
        Vector3 dir = to - from;
        float dist = dir.magnitude;
        // Points closer than 5 cm count as clear, which also avoids dividing by a near-zero
        // length.
        if (dist < 0.05f)
        {
            return false;
        }
        int count = Physics.RaycastNonAlloc(from, dir / dist, rayHits, dist, placeMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider col = rayHits[i].collider;
            if (col != null && !col.transform.IsChildOf(transform))
            {
                return true;
            }
        }
        return false;
    }

    private void PlaceItem(CarryableItem item)
    {
        // The item is released before PlaceAt, and SyncSpeed then runs right away, so the speed
        // follows the released state in this same frame.
        inventory.ReleaseCarried();
        DestroyPreview();
        item.PlaceAt(placeRootPos, placeRot);
        SyncSpeed();
        SetHint("");
    }

    // ---------- preview ----------

    private void BuildPreview(CarryableItem item)
    {
        DestroyPreview();

        previewRoot = new GameObject("CarryPreview");
        // Layer 2 is Unity's built-in Ignore Raycast layer. The parts carry no colliders, so the
        // ghost never shows up in the placement queries.
        previewRoot.layer = 2;

        foreach (CarryableItem.PreviewPart part in item.GetPreviewParts())
        {
            // The part's matrix is split into position (column 3), rotation and scale under the
            // preview root, which is later moved to the placement pose.
            Matrix4x4 m = part.localMatrix;
            GameObject go = new GameObject("part");
            go.layer = 2;
            go.transform.SetParent(previewRoot.transform, false);
            go.transform.localPosition = m.GetColumn(3);
            go.transform.localRotation = m.rotation;
            go.transform.localScale = m.lossyScale;
            go.AddComponent<MeshFilter>().sharedMesh = part.mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            previewParts.Add(mr);
            // Kept in step with previewParts, so each renderer later gets one ghost material per
            // material slot of its source.
            previewMaterialCounts.Add(part.materialCount);
        }

        if (previewParts.Count == 0)
        {
            Debug.LogWarning("CarryController: у предмета нет модели (MeshRenderer / SkinnedMeshRenderer) - preview не будет виден (проверка места всё равно работает).", item);
        }

        // Forces UpdatePreviewVisual to assign materials on the next frame, even if validity has
        // not changed.
        shownState = -1;
    }

    private void UpdatePreviewVisual()
    {
        if (previewRoot == null)
        {
            return;
        }
        previewRoot.transform.SetPositionAndRotation(placeRootPos, placeRot);

        int state = placeValid ? 1 : 0;
        // The preview moves every frame, but new material arrays are made only when validity
        // flips.
        if (state == shownState)
        {
            return;
        }
        shownState = state;

        Material mat = placeValid ? validMaterial : invalidMaterial;
        for (int i = 0; i < previewParts.Count; i++)
        {
            Material[] mats = new Material[previewMaterialCounts[i]];
            for (int m = 0; m < mats.Length; m++)
            {
                mats[m] = mat;
            }
            previewParts[i].sharedMaterials = mats;
        }
    }

    private void DestroyPreview()
    {
        if (previewRoot != null)
        {
            // The reference and lists are cleared at once, so later code in this frame already
            // sees no preview.
            Destroy(previewRoot);
        }
        previewRoot = null;
        previewParts.Clear();
        previewMaterialCounts.Clear();
        shownState = -1;
    }

    private Material CreateGhostMaterial(Color color)
    {
        Material m;
        if (ghostMaterial != null)
        {
            // A copy of ghostMaterial, so setting its colour does not change the shared asset;
            // OnDestroy destroys both copies.
            m = new Material(ghostMaterial);
        }
        else
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                shader = Shader.Find("Universal Render Pipeline/Unlit");
            }
            if (shader == null)
            {
                Debug.LogError("CarryController: не найден шейдер для preview. Назначьте Ghost Material.", this);
                return null;
            }
            m = new Material(shader);
        }

        // Both colour properties are set, because URP shaders use _BaseColor and the fallback
        // sprite shader uses _Color.
        if (m.HasProperty("_BaseColor"))
        {
            m.SetColor("_BaseColor", color);
        }
        if (m.HasProperty("_Color"))
        {
            m.SetColor("_Color", color);
        }
        return m;
    }

    // ---------- подсказки ----------

    private void UpdateHint()
    {
        if (!IsPreviewing)
        {
            SetHint("G — Поставить");
            return;
        }
        if (placeValid)
        {
            SetHint("G — Подтвердить     Q — Отмена");
        }
        else
        {
            SetHint("Нельзя поставить: " + placeReason + "     Q — Отмена");
        }
    }

    private void SetHint(string hint)
    {
        // Deduplicates, so onHintChanged fires only when the text actually changes.
        if (hint == CurrentHint)
        {
            return;
        }
        CurrentHint = hint;
        onHintChanged?.Invoke(hint);
    }

    private void OnGUI()
    {
        if (!showDebugHint || string.IsNullOrEmpty(CurrentHint))
        {
            return;
        }
        // The style is built lazily here because GUI.skin can only be read inside OnGUI.
        if (hintStyle == null)
        {
            hintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 24,
                alignment = TextAnchor.MiddleCenter
            };
            hintStyle.normal.textColor = Color.white;
        }
        // The hint is drawn full width, 40 px tall, 90 px above the bottom of the screen.
        GUI.Label(new Rect(0f, Screen.height - 90f, Screen.width, 40f), CurrentHint, hintStyle);
    }

    private void OnDrawGizmos()
    {
        if (!IsPreviewing)
        {
            return;
        }
        Gizmos.color = placeValid ? Color.green : Color.red;
        Matrix4x4 old = Gizmos.matrix;
        // Draws the last evaluated box, including a failed one, in green or red according to
        // placeValid.
        Gizmos.matrix = Matrix4x4.TRS(placeBoxCenter, placeBoxRot, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, placeBoxHalf * 2f);
        Gizmos.matrix = old;
    }
}
