/*
 * Keeps a set of collected keys, a battery count and at most one carried item for a player. Each
 * change raises a UnityEvent and rebuilds a status string, which OnGUI draws at the top centre
 * when enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Инвентарь: ключи, батарейки и один CarryableItem в руках.
/// На экране временная строка состояния: ключи, батарейки и текущий предмет.
/// </summary>
public class PlayerInventory : MonoBehaviour
{
    [Header("Отладка")]
    [Tooltip("Показывать содержимое инвентаря по центру сверху (потом отключите)")]
    [SerializeField] bool showDebugInfo = true;

    [Header("События (для будущего интерфейса и звуков)")]
    public UnityEvent<KeyId> onKeyAdded;
    public UnityEvent<int> onBatteriesChanged;
    public UnityEvent<CarryableItem> onCarriedChanged;

    /// <summary>
    /// A set, so each key is counted once.
    /// </summary>
    readonly HashSet<KeyId> keys = new HashSet<KeyId>();
    int batteryCount;
    string debugText = "";
    GUIStyle debugStyle;

    public int BatteryCount => batteryCount;
    public bool ShowDebugInfo { get => showDebugInfo; set => showDebugInfo = value; }
    public CarryableItem CarriedItem { get; private set; }
    public bool IsCarrying => CarriedItem != null;

    void Awake()
    {
        RefreshDebugText();
    }

    public bool HasKey(KeyId id) => keys.Contains(id);

    public bool AddKey(KeyId id)
    {
        // A key already held returns false with no event.
        if (!keys.Add(id)) return false;
        onKeyAdded?.Invoke(id);
        RefreshDebugText();
        return true;
    }

    public void AddBatteries(int amount)
    {
        // Zero or negative amounts are ignored, so the count can only grow here.
        if (amount <= 0) return;
        batteryCount += amount;
        onBatteriesChanged?.Invoke(batteryCount);
        RefreshDebugText();
    }

    /// <summary>Пытается взять предмет в руки. Возвращает false, если руки заняты.</summary>
    public bool TryPickUp(CarryableItem item)
    {
        // Hands hold one item; picking up while carrying fails and leaves the current item in
        // place.
        if (item == null || CarriedItem != null) return false;
        CarriedItem = item;
        onCarriedChanged?.Invoke(item);
        RefreshDebugText();
        return true;
    }

    /// <summary>Бросает предмет, возвращает его, чтобы владелец мог поставить объект физически.</summary>
    public CarryableItem ReleaseCarried()
    {
        // The item is returned so the caller can place it in the world; empty hands return null
        // with no event.
        var item = CarriedItem;
        if (item == null) return null;
        CarriedItem = null;
        onCarriedChanged?.Invoke(null);
        RefreshDebugText();
        return item;
    }

    void RefreshDebugText()
    {
        // The text is rebuilt only on change, so OnGUI just draws the cached string.
        string keysText = keys.Count == 0 ? "-" : string.Join(", ", keys);
        string carriedText = CarriedItem != null ? CarriedItem.name : "-";
        debugText = "Ключи: " + keysText + "\nБатарейки: " + batteryCount + "\nНесёт: " + carriedText;
    }

    void OnGUI()
    {
        if (!showDebugInfo) return;

        // The style is built lazily inside OnGUI, because GUI.skin can only be read during GUI
        // calls.
        if (debugStyle == null)
        {
            debugStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, alignment = TextAnchor.UpperCenter, wordWrap = true };
            debugStyle.normal.textColor = Color.white;
        }

        // The label is at most 500 px wide, with a 20 px margin on each side on narrow screens,
        // and centred horizontally.
        float width = Mathf.Min(500f, Screen.width - 40f);
        GUI.Label(new Rect((Screen.width - width) * 0.5f, 40f, width, 90f), debugText, debugStyle);
    }
}
