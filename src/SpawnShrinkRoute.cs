using System;
using UnityEngine;

/// <summary>
/// Связка точки спавна и выбранных границ для сужения на фазу CLOSING.
/// </summary>
[Serializable]
public class SpawnShrinkRoute
{
    /// <summary>
    /// Used to link this route to one of the spawn points.
    /// </summary>
    [Tooltip("Точка спавна из PlayerSpawnPoints.")]
    public Transform spawnPoint;

    /// <summary>
    /// Index i is the target for phase i + 1.
    /// </summary>
    [Tooltip("Цели сужения по порядку фаз: элемент 0 — фаза 1, элемент 1 — фаза 2 и т.д.")]
    public ZoneShrinkTarget[] phaseTargets;
}
