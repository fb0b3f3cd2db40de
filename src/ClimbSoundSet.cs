using System;
using UnityEngine;

/// <summary>
/// Набор звуков карабканья на конкретный предмет.
/// Общие звуки - на ClimbController, звуки "для текущего объекта" - в компоненте ClimbableSurface
/// или на том предмете, за который забираемся.
/// </summary>
[Serializable]
public class ClimbSoundSet
{
    [Tooltip("Звук, когда игрок начинает забираться (скрип дерева, шорох). " +
             "Несколько вариантов выбираются случайно")]
    public AudioClip[] start;

    [Tooltip("Звук, когда игрок забрался наверх (приземление на табурет, скрип под весом)")]
    public AudioClip[] finish;

    /// <summary>
    /// A null array and an empty array both count as having no sounds, so the controller's shared
    /// clips are used instead.
    /// </summary>
    public bool HasStart => start != null && start.Length > 0;
    public bool HasFinish => finish != null && finish.Length > 0;
}
