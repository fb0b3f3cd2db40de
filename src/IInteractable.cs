/// <summary>
/// То, с чем игрок взаимодействует клавишей E: InteractionController ищет ближайший
/// IInteractable, показывает подсказку GetPrompt и вызывает Interact.
/// </summary>
public interface IInteractable
{
    /// <summary>Текст подсказки "E — …" для этого игрока.</summary>
    string GetPrompt(PlayerInventory inventory);

    /// <summary>Действие по нажатию E.</summary>
    void Interact(PlayerInventory inventory);
}
