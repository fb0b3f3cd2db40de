/// <summary>
/// Ключи, которые игрок может найти. Ключ от гаража лежит в сейфе.
/// </summary>
public enum KeyId
{
    Garage
}
