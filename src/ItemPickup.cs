using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Предмет на сцене: ключ или батарейка.
/// Подбирается взаимодействием; после подбора объект отключается.
///
/// Вешайте на корень prefab-а предмета (там же должен быть коллайдер,
/// ItemHighlight, если хотите подсветку). Модель предмета - дочерним объектом.
///
/// Ключ кладётся в инвентарь игрока.
/// </summary>
public class ItemPickup : MonoBehaviour, IInteractable
{
    public enum PickupType { Key, Battery }

    [SerializeField] private PickupType type;

    [Header("Если это ключ")]
    [SerializeField] private KeyId keyId;

    [Header("Если это батарейка")]
    [SerializeField] private int amount = 1;

    [Header("Подсказка")]
    [SerializeField] private string promptText = "Подобрать";

    [Header("События (звук подбора и т.п.)")]
    public UnityEvent onPickedUp;

    /// <summary>
    /// Also protects against a second Interact in the same frame, before the object has been
    /// switched off.
    /// </summary>
    private bool pickedUp;

    public bool IsBattery => type == PickupType.Battery;
    public int BatteryAmount => amount;

    public string GetPrompt(PlayerInventory inventory)
    {
        if (pickedUp)
            return null;

        // Ключ, который уже у игрока, больше не подбирается.
        if (type == PickupType.Key && inventory != null && inventory.HasKey(keyId))
            return null;

        return promptText;
    }

    public void Interact(PlayerInventory inventory)
    {
        // Защита от повторного подбора
        if (pickedUp)
            return;

        if (inventory == null)
        {
            Debug.LogError("ItemPickup: нет PlayerInventory.", this);
            return;
        }

        if (type == PickupType.Key)
        {
            // AddKey returns false for a key that is already held; the item then stays in the
            // scene and is not marked as picked up.
            if (!inventory.AddKey(keyId))
            {
                Debug.LogWarning("ItemPickup: ключ " + keyId + " уже есть у игрока. " +
                                 "Не стоит ставить два одинаковых ключа в сцену.", this);
                return;
            }
        }
        else
            inventory.AddBatteries(amount);

        // The flag is set before onPickedUp and SetActive(false), so listeners see a pickup that
        // is already done.
        pickedUp = true;
        onPickedUp?.Invoke();

        gameObject.SetActive(false);
    }
}
