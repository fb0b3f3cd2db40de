using UnityEngine;

/// <summary>
/// Что-то, на что можно быстро забраться одной клавишей (пробел): ящик, кровать и т.п.
///
/// Настройка префаба:
///   - слой объекта = CarryableItem (тот же слой, что у переносимых вещей)
///   - коллайдеры в дочерних объектах подхватываются автоматически
///   - место, куда встанет игрок наверху: Landing Point (если пусто - рассчитывается автоматически)
///   - звуки карабканья - в этом компоненте, у каждого объекта свои
/// </summary>
public class ClimbableSurface : MonoBehaviour
{
    [Tooltip("Можно ли сейчас забираться (можно менять из других скриптов, например, когда путь заблокирован)")]
    [SerializeField] private bool canClimb = true;

    [Tooltip("Необязательно: точное место, где окажется игрок наверху. Если пусто - рассчитывается автоматически")]
    [SerializeField] private Transform landingPoint;

    [Header("Звуки карабканья на этот объект (необязательно)")]
    [SerializeField] private ClimbSoundSet climbSounds = new ClimbSoundSet();

    public ClimbSoundSet ClimbSounds => climbSounds;
    public bool CanClimb => canClimb;
    public bool HasCustomLanding => landingPoint != null;

    /// <summary>Точка наверху, где должен оказаться игрок (без Landing Point - позиция объекта; расчёт в ClimbController).</summary>
    public Vector3 LandingPosition => landingPoint != null ? landingPoint.position : transform.position;

    public void SetCanClimb(bool value)
    {
        // Changes take effect at the next scan; a climb that has already begun is not cancelled.
        canClimb = value;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.2f, 0.8f, 1f, 0.9f);
        Collider[] cols = GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
        {
            // Only solid colliders are drawn, since the climb search ignores triggers.
            if (!cols[i].isTrigger)
            {
                Gizmos.DrawWireCube(cols[i].bounds.center, cols[i].bounds.size);
            }
        }
        if (landingPoint != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(landingPoint.position, 0.2f);
            Gizmos.DrawLine(landingPoint.position, landingPoint.position + Vector3.up * 1.8f);
        }
    }
}
