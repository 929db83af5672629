using System;
using UnityEngine;

// Одна фаза сужения. Добавляй сколько нужно в массив на ZoneBoundaryController.
// Цель выбирается из Targets или из Next Targets зоны прошлой фазы (если включено).
[Serializable]
public class ZoneShrinkPhase
{
    /// <summary>
    /// Seconds from round start. Phases must be in ascending order; the controller clamps each to
    /// at least the previous one.
    /// </summary>
    [Tooltip("Секунда от старта раунда, когда начинается это сужение.")]
    [Min(0f)]
    public float startTime = 60f;

    [Tooltip("Сколько секунд длится плавный переход к цели.")]
    [Min(0.1f)]
    public float transitionDuration = 25f;

    /// <summary>
    /// Branching replaces targets; if the previous phase picked nothing, targets is used instead.
    /// </summary>
    [Tooltip("Если включено — цель берётся из Next Targets зоны, выбранной на прошлой фазе.")]
    public bool followPreviousBranches;

    [Tooltip("Случайная цель из списка. Игнорируется, если включены ветки от предыдущей фазы.")]
    public ZoneShrinkTarget[] targets;
}
