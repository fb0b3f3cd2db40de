using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Подсвечивает предмет эмиссией (свечением), чтобы игрок заметил его на тёмной сцене.
/// Вешается на корень prefab-а предмета над его моделями - цвет применится ко всем материалам моделей.
///
/// Материалы делаются экземплярами, сам prefab не меняется.
/// </summary>
public class ItemHighlight : MonoBehaviour
{
    [Tooltip("Если пусто - берутся все модели предмета автоматически")]
    [SerializeField] private Renderer[] targetRenderers;

    [Header("Вид подсветки")]
    [SerializeField] private Color highlightColor = new Color(1f, 0.85f, 0.55f);
    [Tooltip("Яркость. Небольшие значения (0.2-0.5) - тонкое выделение, в хорроре этого достаточно")]
    [Range(0f, 2f)]
    [SerializeField] private float intensity = 0.35f;

    [Header("Пульсация")]
    [SerializeField] private bool pulse = true;
    [SerializeField] private float pulseSpeed = 1.5f;
    [Tooltip("0 = ровное свечение, 1 = полностью затухает и разгорается")]
    [Range(0f, 1f)]
    [SerializeField] private float pulseDepth = 0.5f;

    [Header("Настройки")]
    [Tooltip("Включить подсветку сразу")]
    [SerializeField] private bool startEnabled = true;

    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    // Все созданные нами материалы - чтобы уничтожить при удалении объекта
    private readonly List<Material> allInstances = new List<Material>();
    // Только с поддержкой эмиссии
    private readonly List<Material> emissiveMaterials = new List<Material>();
    /// <summary>
    /// originalColors and originalKeyword run parallel to emissiveMaterials by index and must be
    /// added to together.
    /// </summary>
    private readonly List<Color> originalColors = new List<Color>();
    private readonly List<bool> originalKeyword = new List<bool>();

    private bool wanted;
    private bool isOn;

    private void Awake()
    {
        wanted = startEnabled;

        if (targetRenderers == null || targetRenderers.Length == 0)
        {
            List<Renderer> list = new List<Renderer>();
            // Inactive children are included too, so a model that is switched off at start is also
            // highlighted once it appears.
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
                    list.Add(renderer);
            }
            targetRenderers = list.ToArray();
        }

        // Сразу делаем копии материалов, чтобы эмиссия не утекала в сохранённые ассеты
        foreach (Renderer renderer in targetRenderers)
        {
            if (renderer == null)
                continue;

            // Reading renderer.materials makes per-renderer instances; they must be destroyed by
            // hand in OnDestroy.
            foreach (Material material in renderer.materials)
            {
                allInstances.Add(material);

                if (material.HasProperty(EmissionColorId))
                {
                    emissiveMaterials.Add(material);
                    originalColors.Add(material.GetColor(EmissionColorId));
                    originalKeyword.Add(material.IsKeywordEnabled("_EMISSION"));
                }
            }
        }

        if (emissiveMaterials.Count == 0)
            Debug.LogWarning("ItemHighlight: у материалов нет поля Emission " +
                             "(нужен URP Lit / Simple Lit). Подсветка не будет видна.", this);
    }

    /// <summary>
    /// OnEnable can run before wanted is set, but Awake always runs first here, and the lists are
    /// already filled.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }

    private void OnDisable()
    {
        // Трогать материалы из OnDisable можно. Иначе предмет в выключенном поддереве
        // сохранил бы подсветку, примененную из OnEnable, на будущее включение.
        TurnOff();
    }

    private void OnDestroy()
    {
        // Уничтожаем копии материалов - иначе они останутся в памяти
        for (int i = 0; i < allInstances.Count; i++)
        {
            if (allInstances[i] != null)
                Destroy(allInstances[i]);
        }
    }

    private void Update()
    {
        // The pulse runs only while the highlight is on; with pulse off, the brightness stays at
        // factor 1.
        if (!isOn || !pulse || emissiveMaterials.Count == 0)
            return;

        // 1 = полная яркость, 1 - pulseDepth = самый тусклый момент
        float wave = 0.5f + 0.5f * Mathf.Sin(Time.time * pulseSpeed);
        Apply(1f - pulseDepth * wave);
    }

    /// <summary>Включить или выключить подсветку (реагирует только на isActiveAndEnabled)</summary>
    public void SetHighlight(bool on)
    {
        wanted = on;
        Refresh();
    }

    /// <summary>Поменять яркость в рантайме (для каждого предмета свой)</summary>
    public void SetIntensity(float value)
    {
        // Negative values are clamped to 0; the new brightness is applied right away only while
        // the highlight is on.
        intensity = Mathf.Max(0f, value);
        if (isOn)
            Apply(1f);
    }

    // ------------------------------------------------------------------ внутреннее

    private void Refresh()
    {
        // Объект выключен - подсвечивать его всё равно нельзя
        if (wanted && isActiveAndEnabled)
            TurnOn();
        else
            TurnOff();
    }

    private void TurnOn()
    {
        isOn = true;
        Apply(1f);
    }

    private void TurnOff()
    {
        isOn = false;

        for (int i = 0; i < emissiveMaterials.Count; i++)
        {
            Material material = emissiveMaterials[i];
            if (material == null)
                continue;

            // The original colour and the _EMISSION keyword are restored; a keyword that was
            // originally on is left as it was.
            material.SetColor(EmissionColorId, originalColors[i]);

            if (!originalKeyword[i])
                material.DisableKeyword("_EMISSION");
        }
    }

    private void Apply(float factor)
    {
        Color color = highlightColor * (intensity * factor);
        // Alpha is forced to 1 because multiplying by intensity would scale it as well.
        color.a = 1f;

        for (int i = 0; i < emissiveMaterials.Count; i++)
        {
            Material material = emissiveMaterials[i];
            if (material == null)
                continue;

            material.EnableKeyword("_EMISSION");
            // RealtimeEmissive keeps the material from relying on baked emission when the colour
            // changes at runtime.
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            material.SetColor(EmissionColorId, color);
        }
    }

    private void OnValidate()
    {
        // Editing values in the Inspector during play is applied at once; with pulse on, Update
        // does it instead.
        if (Application.isPlaying && isOn && !pulse)
            Apply(1f);
    }
}
