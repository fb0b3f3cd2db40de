/*
 * Drives a lamp model's point light and swaps one material slot between lit and unlit materials.
 * Awake finds the renderer, records the unlit material, creates a point light if none is assigned,
 * and applies the starting state. Start then finds the player's transform for the distance check.
 * In normal mode, pressing F near the lamp toggles isOn, and the intensity eases toward full or
 * zero. After SetExternalBrightness is called, the lamp follows that brightness directly and F is
 * ignored, since nothing in this class clears externalControl.
 */
using UnityEngine;

/// <summary>
/// Ночник: включается и выключается клавишей F, когда игрок рядом.
/// Повесьте скрипт на модель лампы; точечный свет создастся автоматически, если не задан.
/// </summary>
public class NightLamp : MonoBehaviour
{
    [Header("Материалы")]
    [SerializeField] private Renderer targetRenderer;
    [Tooltip("Если какой-то материал в модели один, то индекс 0")]
    [SerializeField] private int materialIndex = 0;
    [Tooltip("Материал во включённом состоянии (с Emission)")]
    [SerializeField] private Material onMaterial;
    [Tooltip("Если пусто, берётся текущий материал объекта")]
    [SerializeField] private Material offMaterial;

    [Header("Свет")]
    [SerializeField] private Light lampLight;
    [SerializeField] private Color lightColor = new Color(1f, 0.69f, 0.38f);
    [SerializeField] private float intensity = 1.5f;
    [SerializeField] private float range = 4f;
    [SerializeField] private float fadeSpeed = 6f;
    [SerializeField] private bool softShadows = true;

    [Header("Управление")]
    [SerializeField] private bool startOn = false;
    [Tooltip("Включать только когда игрок рядом")]
    [SerializeField] private bool requirePlayerNearby = true;
    [SerializeField] private float interactDistance = 2.5f;

    private bool isOn;
    private float currentIntensity;
    private Transform player;
    private bool externalControl;       // Пока сцена управляет лампой, свой ввод и ближность не работают
    private float externalBrightness = 1f;

    private void Awake()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponentInChildren<Renderer>();
        }

        if (offMaterial == null && targetRenderer != null)
        {
            Material[] mats = targetRenderer.sharedMaterials;
            // If materialIndex is past the end of the array, offMaterial stays null, and switching
            // off then leaves the slot's material as it is.
            if (materialIndex < mats.Length)
            {
                offMaterial = mats[materialIndex];
            }
        }

        if (lampLight == null)
        {
            GameObject go = new GameObject("LampLight");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.up * 0.3f;
            lampLight = go.AddComponent<Light>();
            lampLight.type = LightType.Point;
        }

        lampLight.color = lightColor;
        lampLight.range = range;
        lampLight.shadows = softShadows ? LightShadows.Soft : LightShadows.None;

        isOn = startOn;
        // Starting at full or zero means there is no fade on the first frame.
        currentIntensity = isOn ? intensity : 0f;
        lampLight.intensity = currentIntensity;
        lampLight.enabled = isOn;

        ApplyMaterial();
    }

    private void Start()
    {
        PlayerController p = FindFirstObjectByType<PlayerController>();
        if (p != null)
        {
            player = p.transform;
        }
    }

    private void Update()
    {
        if (externalControl)
        {
            // External brightness takes effect at once, with no MoveTowards fade. The material
            // switches when brightness crosses 0.001.
            currentIntensity = intensity * externalBrightness;
            bool on = externalBrightness > 0.001f;
            if (on != isOn)
            {
                isOn = on;
                ApplyMaterial();
            }
        }
        else
        {
            if (FPressed() && CanInteract())
            {
                Toggle();
            }

            float target = isOn ? intensity : 0f;
            // The step is fadeSpeed times intensity per second, so a full fade always takes
            // 1/fadeSpeed seconds. With 6 and 1.5, that is 9 units per second, about 0.17 s.
            currentIntensity = Mathf.MoveTowards(currentIntensity, target, fadeSpeed * intensity * Time.deltaTime);
        }

        lampLight.intensity = currentIntensity;
        // The light stays enabled while it fades out and only turns off once intensity is near
        // zero.
        lampLight.enabled = currentIntensity > 0.001f;
    }

    /// <summary>Сцена управляет яркостью лампы напрямую (0..1); после этого ввод игрока не учитывается.</summary>
    public void SetExternalBrightness(float brightness)
    {
        externalControl = true;
        externalBrightness = Mathf.Clamp01(brightness);
    }

    public void Toggle()
    {
        isOn = !isOn;
        ApplyMaterial();
    }

    private void ApplyMaterial()
    {
        if (targetRenderer == null)
        {
            return;
        }

        Material target = isOn ? onMaterial : offMaterial;
        if (target == null)
        {
            return;
        }

        // The sharedMaterials getter returns a copy of the array, so the edited array must be
        // assigned back. This changes the renderer's shared material rather than creating a
        // per-object instance.
        Material[] mats = targetRenderer.sharedMaterials;
        if (materialIndex >= mats.Length)
        {
            return;
        }

        mats[materialIndex] = target;
        targetRenderer.sharedMaterials = mats;
    }

    private bool CanInteract()
    {
        // If no player was found, F works from any distance.
        if (!requirePlayerNearby || player == null)
        {
            return true;
        }

        // Squared lengths avoid a square root. A distance of 2.5 compares against 6.25.
        return (player.position - transform.position).sqrMagnitude
            <= interactDistance * interactDistance;
    }

    private bool FPressed()
    {
        // Uses the legacy Input class, which is true only on the frame the key goes down.
        return Input.GetKeyDown(KeyCode.F);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.7f, 0.3f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, interactDistance);
    }
}
