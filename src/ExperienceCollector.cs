using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pulls nearby orbs toward the player and collects them on arrival. Orbs are found through the
/// orbs' own grids instead of physics, and each one leaves its grid once pulled so it is picked up
/// only once.
/// </summary>
public class ExperienceCollector : MonoBehaviour
{
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerExperience playerExperience;
    [SerializeField] private PlayerPerks playerPerks;
    [SerializeField] private float basePickupRadius = 3f;
    [SerializeField] private float magnetSpeed = 12f;
    [SerializeField] private float collectDistance = 0.3f;

    /// <summary>
    /// Static so the orbs' ClearAll can empty them without a reference to the player.
    /// </summary>
    private static readonly List<ExperienceOrb> magnetizedOrbs = new List<ExperienceOrb>();
    private static readonly List<HealthOrb> magnetizedHealthOrbs = new List<HealthOrb>();

    /// <summary>
    /// Reused query buffers, so the per-frame search allocates nothing.
    /// </summary>
    private readonly List<ExperienceOrb> nearbyOrbs = new List<ExperienceOrb>();
    private readonly List<HealthOrb> nearbyHealthOrbs = new List<HealthOrb>();

    public static void ResetMagnetizedOrbs()
    {
        magnetizedOrbs.Clear();
    }

    public static void ResetMagnetizedHealthOrbs()
    {
        magnetizedHealthOrbs.Clear();
    }

    private void Awake()
    {
        if (player == null)
        {
            TryGetComponent(out player);
        }

        if (playerExperience == null)
        {
            TryGetComponent(out playerExperience);
        }

        if (playerPerks == null)
        {
            TryGetComponent(out playerPerks);
        }
    }

    private void Update()
    {
        // Pulled orbs hold still while the player is dead or a perk choice pauses the game.
        if (player == null || player.IsDead || GameplayPause.IsActive)
        {
            return;
        }

        Vector2 center = transform.position;
        float radius = playerPerks != null
            ? playerPerks.ApplyStat(PerkStatType.PickupRadius, basePickupRadius)
            : basePickupRadius;

        MagnetizeNearbyOrbs(center, radius);
        MoveOrbs(magnetizedOrbs, center, orb => orb.Collect(playerExperience));
        MoveOrbs(magnetizedHealthOrbs, center, orb => orb.Collect(player));
    }

    private void MagnetizeNearbyOrbs(Vector2 center, float radius)
    {
        ExperienceOrb.CollectOrbsNear(center, radius, nearbyOrbs);
        for (int i = 0; i < nearbyOrbs.Count; i++)
        {
            nearbyOrbs[i].RemoveFromPickupGrid();
            magnetizedOrbs.Add(nearbyOrbs[i]);
        }

        HealthOrb.CollectOrbsNear(center, radius, nearbyHealthOrbs);
        for (int i = 0; i < nearbyHealthOrbs.Count; i++)
        {
            nearbyHealthOrbs[i].RemoveFromPickupGrid();
            magnetizedHealthOrbs.Add(nearbyHealthOrbs[i]);
        }
    }

    /// <summary>
    /// Both kinds of orb are pulled the same way; only what collects them differs.
    /// </summary>
    private void MoveOrbs<T>(List<T> orbs, Vector2 target, Action<T> collect) where T : MonoBehaviour
    {
        // Backwards so RemoveAt does not skip entries.
        for (int i = orbs.Count - 1; i >= 0; i--)
        {
            T orb = orbs[i];
            // An orb released to the pool or destroyed by something else meanwhile is dropped.
            if (orb == null || !orb.gameObject.activeInHierarchy)
            {
                orbs.RemoveAt(i);
                continue;
            }

            if (!MoveTowardTarget(orb.transform, target))
            {
                continue;
            }

            // Removed before collecting, since collecting releases the orb to the pool.
            orbs.RemoveAt(i);
            collect(orb);
        }
    }

    /// <summary>
    /// Steps the orb at most magnetSpeed * deltaTime toward the target and reports whether it is
    /// now within collectDistance.
    /// </summary>
    private bool MoveTowardTarget(Transform orbTransform, Vector2 target)
    {
        Vector2 position = orbTransform.position;
        Vector2 step = Vector2.ClampMagnitude(target - position, magnetSpeed * Time.deltaTime);
        position += step;
        orbTransform.position = position;

        return (target - position).sqrMagnitude <= collectDistance * collectDistance;
    }
}
