using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Предмет, который игрок может взять в руки, перенести, положить и карабкаться по нему.
/// Добавляется к любому предмету (положить его, например, на кучу ящиков).
///
/// Настройка префаба:
///   - модель и коллайдеры дочерними объектами (можно любая сложная форма)
///   - BoxCollider ровно по размеру предмета - по нему проверяется место для размещения.
///     Удобно: в префабе заранее собрать пару предметов в один, а BoxCollider растянуть
///     по итоговому размеру - тогда куча будет "занимать" свободное место как одно целое.
///   - Rigidbody на самом предмете (даже если персонаж скрипт перемещения заменит -
///     на уроне Rigidbody предмет будет падать физически).
///   - Слой предмета = CarryableItem.
/// На предмет, за который можно карабкаться (например, постель за коробку), добавить
/// компонент ClimbableSurface.
/// </summary>
public class CarryableItem : MonoBehaviour, IInteractable
{
    public enum WeightClass { Light, Heavy }

    /// <summary>Часть для полупрозрачного превью при размещении: сетка + её матрица относительно предмета.</summary>
    public struct PreviewPart
    {
        public Mesh mesh;
        public Matrix4x4 localMatrix;
        public int materialCount;
    }

    [Header("Вес (множители скорости настраиваются в CarryController)")]
    [SerializeField] private WeightClass weight = WeightClass.Heavy;

    [Header("Подсказка")]
    [SerializeField] private string promptText = "Взять";

    [Header("Проверка места при размещении")]
    [Tooltip("BoxCollider, по размеру которого проверяется свободное место. " +
             "Если пусто - берётся первый BoxCollider предмета")]
    [SerializeField] private BoxCollider placementBox;

    [Header("Звуки карабканья на этот предмет (необязательно)")]
    [SerializeField] private ClimbSoundSet climbSounds = new ClimbSoundSet();

    [Header("События (звуки и т.п.)")]
    public UnityEvent onPickedUp;
    public UnityEvent onPlaced;

    private Rigidbody body;
    private List<PreviewPart> previewParts;
    private readonly List<Mesh> bakedMeshes = new List<Mesh>();
    private Vector3 boxLocalCenter;
    private Quaternion boxLocalRotation = Quaternion.identity;
    private Vector3 boxHalfExtents = new Vector3(0.25f, 0.25f, 0.25f);

    public WeightClass Weight => weight;
    public ClimbSoundSet ClimbSounds => climbSounds;
    public Vector3 BoxLocalCenter => boxLocalCenter;
    public Quaternion BoxLocalRotation => boxLocalRotation;
    public Vector3 BoxHalfExtents => boxHalfExtents;

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        if (body == null)
        {
            Debug.LogWarning("CarryableItem: нет Rigidbody - предмет не будет падать " +
                             "и участвовать в физике.", this);
        }
        CacheBox();
    }

    /// <summary>Локальные размеры и положение бокса размещения (в системе предмета).</summary>
    private void CacheBox()
    {
        // The item's own scale is left out, so cached extents stay in world units while the center
        // and rotation are relative to the item's position and rotation.
        Matrix4x4 itemWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Matrix4x4 toLocal = itemWorld.inverse;

        if (placementBox == null)
        {
            placementBox = GetComponentInChildren<BoxCollider>();
        }

        if (placementBox != null)
        {
            // Центр и размеры бокса посчитаны по мировому lossyScale - местоположение считается здесь.
            Transform t = placementBox.transform;
            Vector3 s = t.lossyScale;
            // Abs keeps the half extents positive when a parent is mirrored with a negative scale;
            // for example a size of 1 at a scale of -2 gives a half extent of 1.
            boxHalfExtents = new Vector3(
                Mathf.Abs(placementBox.size.x * s.x),
                Mathf.Abs(placementBox.size.y * s.y),
                Mathf.Abs(placementBox.size.z * s.z)) * 0.5f;
            boxLocalCenter = toLocal.MultiplyPoint3x4(t.TransformPoint(placementBox.center));
            // The rotation is stored relative to the item, so placement checks still follow the
            // box after the item is turned.
            boxLocalRotation = Quaternion.Inverse(transform.rotation) * t.rotation;
            return;
        }

        // Запасной вариант: считаем по рендерерам.
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        if (rends.Length == 0)
        {
            Debug.LogError("CarryableItem: нет ни BoxCollider, ни Renderer - " +
                           "не удастся проверить место для размещения.", this);
            return;
        }
        Debug.LogWarning("CarryableItem: BoxCollider не найден, размер взят по модели. " +
                         "Лучше добавить BoxCollider.", this);
        // This is only a fallback, and the result is axis-aligned in world space, so the box grows
        // when the item is rotated at Awake.
        Bounds b = rends[0].bounds;
        for (int i = 1; i < rends.Length; i++)
        {
            b.Encapsulate(rends[i].bounds);
        }
        boxHalfExtents = b.extents;
        boxLocalCenter = toLocal.MultiplyPoint3x4(b.center); // мир -> локальные грани
        // The world axes are expressed in the item's frame, which matches the axis-aligned
        // renderer bounds used above.
        boxLocalRotation = Quaternion.Inverse(transform.rotation);
    }

    private void OnDestroy()
    {
        // Only the meshes baked for the preview are destroyed here; shared meshes belong to their
        // assets and are left alone.
        for (int i = 0; i < bakedMeshes.Count; i++)
        {
            if (bakedMeshes[i] != null)
            {
                Destroy(bakedMeshes[i]);
            }
        }
    }

    /// <summary>
    /// Сетки предмета и их локальные матрицы - для полупрозрачного превью при размещении.
    /// Собираются один раз при первом вызове и затем берутся из кэша.
    /// </summary>
    public List<PreviewPart> GetPreviewParts()
    {
        // The preview is built once from the pose at the first call, so later changes to the child
        // layout are not picked up.
        if (previewParts == null)
        {
            BuildPreviewParts();
        }
        return previewParts;
    }

    private void BuildPreviewParts()
    {
        previewParts = new List<PreviewPart>();
        Matrix4x4 itemWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Matrix4x4 toLocal = itemWorld.inverse;

        // Passing true also collects inactive children, so parts that are hidden now still appear
        // in the preview.
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            MeshRenderer mr = meshRenderers[i];
            MeshFilter mf = mr.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                previewParts.Add(new PreviewPart
                {
                    mesh = mf.sharedMesh,
                    localMatrix = toLocal * mr.transform.localToWorldMatrix,
                    materialCount = Mathf.Max(1, mr.sharedMaterials.Length)
                });
            }
        }

        SkinnedMeshRenderer[] skinned = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for (int i = 0; i < skinned.Length; i++)
        {
            SkinnedMeshRenderer sr = skinned[i];
            if (sr.sharedMesh != null)
            {
                // A skinned renderer has no static mesh in its current pose, so a copy is baked
                // and released in OnDestroy.
                Mesh baked = new Mesh();
                sr.BakeMesh(baked);
                bakedMeshes.Add(baked);
                previewParts.Add(new PreviewPart
                {
                    mesh = baked,
                    localMatrix = toLocal * sr.transform.localToWorldMatrix,
                    materialCount = Mathf.Max(1, sr.sharedMaterials.Length)
                });
            }
        }
    }

    public string GetPrompt(PlayerInventory inventory)
    {
        // Returning null hides the prompt while the player already carries something.
        if (inventory == null || inventory.IsCarrying)
        {
            return null;
        }
        return promptText;
    }

    public void Interact(PlayerInventory inventory)
    {
        if (inventory == null)
        {
            return;
        }
        // The item stays in the scene if the inventory refuses it.
        if (!inventory.TryPickUp(this))
        {
            return;
        }
        // Кэшируем превью ДО скрытия предмета.
        GetPreviewParts();
        onPickedUp?.Invoke();
        // The item is deactivated rather than destroyed, so PlaceAt can later reactivate the same
        // object.
        gameObject.SetActive(false);
    }

    /// <summary>Поставить предмет в найденное место.</summary>
    public void PlaceAt(Vector3 position, Quaternion rotation)
    {
        // The item is moved while still inactive, so it never shows for a frame at its old place.
        transform.SetPositionAndRotation(position, rotation);
        if (body != null)
        {
            // Leftover speed from before the pickup is cleared, so the placed item does not fly
            // off.
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        gameObject.SetActive(true);
        onPlaced?.Invoke();
    }
}
