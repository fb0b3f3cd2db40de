/*
 * Marks one room's camera pose: ApplyTo moves a camera to this transform's position and rotation
 * and, when overrideLens is on, sets the lens value that matches the camera's projection. The
 * tracking settings are only exposed through read-only properties; RoomManager reads them to turn
 * the camera toward the player. In the editor a gizmo frustum shows where the view points.
 */
using UnityEngine;

/// <summary>
/// Точка взгляда одной комнаты: камера занимает позицию и поворот этой точки,
/// а при включённом override - и объектив (FOV / размер ортокамеры).
/// Здесь же задаются настройки слежения камеры взглядом за игроком.
/// </summary>
public class RoomCameraPoint : MonoBehaviour
{
    [Header("Название (для удобства и логов)")]
    [SerializeField] private string roomName = "Комната";

    [Header("Слежение взглядом (камера стоит на месте, но поворачивается к игроку)")]
    [SerializeField] private bool trackPlayer = true;
    [Tooltip("0 = камера смотрит строго как задано, 1 = всегда точно на игрока")]
    [Range(0f, 1f)]
    [SerializeField] private float trackWeight = 0.7f;
    [Tooltip("Максимальный отклон от базового направления, градусы")]
    [Range(0f, 60f)]
    [SerializeField] private float maxAngle = 25f;
    [Tooltip("Скорость поворота (больше - резче)")]
    [SerializeField] private float rotateSpeed = 4f;
    [Tooltip("На какой высоте над ногами игрока держать взгляд")]
    [SerializeField] private float targetHeight = 1f;

    [Header("Объектив (необязательно)")]
    [Tooltip("Включите, если в этой комнате нужен другой FOV / размер ортокамеры")]
    [SerializeField] private bool overrideLens;
    [Range(10f, 100f)]
    [SerializeField] private float fieldOfView = 40f;
    [SerializeField] private float orthographicSize = 5f;

    public bool TrackPlayer => trackPlayer;
    public float TrackWeight => trackWeight;
    public float MaxAngle => maxAngle;
    public float RotateSpeed => rotateSpeed;
    public float TargetHeight => targetHeight;
    /// <summary>
    /// Falls back to the GameObject's name when roomName is null or empty.
    /// </summary>
    public string RoomName => string.IsNullOrEmpty(roomName) ? name : roomName;

    public void ApplyTo(Camera cam)
    {
        if (cam == null)
        {
            return;
        }

        cam.transform.SetPositionAndRotation(transform.position, transform.rotation);

        // Only the value for the camera's current projection is written; with overrideLens off,
        // the camera keeps whatever lens it already had.
        if (overrideLens)
        {
            if (cam.orthographic)
            {
                cam.orthographicSize = orthographicSize;
            }
            else
            {
                cam.fieldOfView = fieldOfView;
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.2f, 0.9f, 1f, 0.9f);
        Matrix4x4 oldMatrix = Gizmos.matrix;
        // Draws in this point's local space, then restores the previous matrix so other gizmos are
        // unaffected.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        // Without an override the preview assumes a 40° FOV; it spans 0.3 to 6 units at a 16:9
        // aspect and does not read the real camera.
        Gizmos.DrawFrustum(Vector3.zero, overrideLens ? fieldOfView : 40f, 6f, 0.3f, 16f / 9f);
        Gizmos.matrix = oldMatrix;
    }
}
