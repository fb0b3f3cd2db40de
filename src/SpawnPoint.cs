using UnityEngine;

/// <summary>
/// Точка возрождения. Разместите несколько таких объектов на сцене.
///
/// Ставьте около пола, лицом к направлению взгляда.
/// Позиция приподнимается над точкой на liftOffset.
///
/// Визуальный гизмо: зелёная капсула - куда встанет средний игрок, синяя стрелка - куда смотрит.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    [Tooltip("Небольшой подъём над полом, чтобы капсула не застряла в коллайдере пола")]
    [SerializeField] private float liftOffset = 0.05f;

    /// <summary>
    /// Spawning the capsule slightly above the floor keeps it from starting inside the floor
    /// collider.
    /// </summary>
    public Vector3 Position => transform.position + Vector3.up * liftOffset;
    /// <summary>
    /// Only yaw is kept, so a tilted marker still yields an upright player.
    /// </summary>
    public Quaternion Rotation => Quaternion.Euler(0f, transform.eulerAngles.y, 0f);

    void OnDrawGizmos()
    {
        // Капсула игрока (CharacterController высотой 1.8).
        Gizmos.color = new Color(0.2f, 1f, 0.3f, 0.9f);
        Vector3 pos = Position;
        // Sphere centres at 0.3 and 1.5 with radius 0.3 give a capsule from the floor up to 1.8.
        Gizmos.DrawWireSphere(pos + Vector3.up * 0.3f, 0.3f);
        Gizmos.DrawWireSphere(pos + Vector3.up * 1.5f, 0.3f);
        Gizmos.DrawLine(pos + new Vector3(0.3f, 0.3f, 0f), pos + new Vector3(0.3f, 1.5f, 0f));
        Gizmos.DrawLine(pos + new Vector3(-0.3f, 0.3f, 0f), pos + new Vector3(-0.3f, 1.5f, 0f));

        // Направление взгляда.
        Gizmos.color = Color.blue;
        Vector3 forward = Rotation * Vector3.forward;
        // The gaze arrow starts 1 unit up, roughly eye height, and is 1 unit long.
        Gizmos.DrawRay(pos + Vector3.up, forward * 1f);
        Gizmos.DrawSphere(pos + Vector3.up + forward * 1f, 0.07f);
    }
}
