/*
 * Experience pickups that are tracked in a static list of enabled orbs and in a coarse 2D grid, so
 * pickup queries only scan nearby cells. Enabling adds an orb to the list. Initialize sets its
 * value and scale, then files it under the cell of its current position. Disabling removes it from
 * both. CollectOrbsNear gathers orbs within a radius from the grid, and Collect credits the player
 * before returning the orb to its pool. ClearAll empties everything between runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExperienceOrb : MonoBehaviour
{
    /// <summary>
    /// World units per grid cell side; with 2, a position of (3.9, -0.1) falls in cell (1, -1).
    /// </summary>
    private const float SpatialCellSize = 2f;

    [SerializeField] private float smallScale = 0.35f;
    [SerializeField] private float largeScale = 0.55f;

    public const int SmallXpValue = 10;
    public const int LargeXpValue = 25;

    /// <summary>
    /// Holds every enabled orb: OnEnable adds it and OnDisable removes it, and ActiveCount reports
    /// its size.
    /// </summary>
    private static readonly List<ExperienceOrb> activeOrbs = new List<ExperienceOrb>();
    /// <summary>
    /// Maps a cell to the orbs registered in it; a bucket is removed once it empties, so only
    /// occupied cells stay as keys.
    /// </summary>
    private static readonly Dictionary<Vector2Int, List<ExperienceOrb>> spatialCells =
        new Dictionary<Vector2Int, List<ExperienceOrb>>();

    private GameObject sourcePrefab;
    private int xpValue;
    /// <summary>
    /// The cell used at registration, kept so unregistering finds the same bucket even if the orb
    /// has since moved.
    /// </summary>
    private Vector2Int spatialCell;
    private bool isRegisteredInGrid;

    public static int ActiveCount
    {
        get
        {
            return activeOrbs.Count;
        }
    }

    /// <summary>
    /// With every 2D collider off and the rigidbody not simulated, the orb takes no part in physics
    /// and is found only through CollectOrbsNear.
    /// </summary>
    private void Awake()
    {
        DisablePhysicsComponents();
    }

    private void OnEnable()
    {
        activeOrbs.Add(this);
    }

    private void OnDisable()
    {
        UnregisterFromGrid();
        activeOrbs.Remove(this);
    }

    /// <summary>
    /// Call after the orb is placed, because the grid cell comes from the transform position at
    /// this moment and is not recomputed if the orb moves later.
    /// </summary>
    public void Initialize(GameObject prefab, bool isLarge)
    {
        sourcePrefab = prefab;
        xpValue = isLarge ? LargeXpValue : SmallXpValue;

        float scale = isLarge ? largeScale : smallScale;
        transform.localScale = Vector3.one * scale;
        RegisterInGrid();
    }

    public void Collect(PlayerExperience playerExperience)
    {
        // A null player leaves the orb in place, neither credited nor released.
        if (playerExperience == null)
        {
            return;
        }

        playerExperience.AddExperience(xpValue);
        ReleaseToPool();
    }

    public void ReleaseToPool()
    {
        // An orb with no source prefab was never handed out by the pool, so it is destroyed
        // instead. Destroy waits for the frame's end, so the orb is disabled first and leaves the
        // active list at once, as a pool release does.
        if (sourcePrefab == null)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        ObjectPool.Release(sourcePrefab, gameObject);
    }

    /// <summary>
    /// Hides the orb from CollectOrbsNear while it stays enabled and counted in ActiveCount.
    /// </summary>
    public void RemoveFromPickupGrid()
    {
        UnregisterFromGrid();
    }

    public static void CollectOrbsNear(Vector2 center, float radius, List<ExperienceOrb> results)
    {
        // Results are cleared first, so a zero or negative radius returns an empty list.
        results.Clear();

        if (radius <= 0f)
        {
            return;
        }

        // Scans a square of cells around the centre. A radius of 3 gives ceil(3 / 2) = 2, so a 5
        // by 5 block; the squared-distance test below trims the square to a circle.
        int cellRadius = Mathf.CeilToInt(radius / SpatialCellSize);
        Vector2Int centerCell = WorldToCell(center);
        float radiusSqr = radius * radius;

        for (int x = -cellRadius; x <= cellRadius; x++)
        {
            for (int y = -cellRadius; y <= cellRadius; y++)
            {
                if (!spatialCells.TryGetValue(centerCell + new Vector2Int(x, y), out List<ExperienceOrb> bucket))
                {
                    continue;
                }

                for (int i = 0; i < bucket.Count; i++)
                {
                    ExperienceOrb orb = bucket[i];

                    // The Unity null check skips destroyed orbs still left in a bucket, and orbs
                    // that are disabled are skipped as well.
                    if (orb == null || !orb.isActiveAndEnabled)
                    {
                        continue;
                    }

                    if (((Vector2)orb.transform.position - center).sqrMagnitude > radiusSqr)
                    {
                        continue;
                    }

                    results.Add(orb);
                }
            }
        }
    }

    /// <summary>
    /// Each release removes an orb from activeOrbs through OnDisable, which shrinks the loop. A
    /// destroyed entry is removed directly, since it would otherwise stay at index 0 and the loop
    /// would never end.
    /// </summary>
    public static void ClearAll()
    {
        ExperienceCollector.ResetMagnetizedOrbs();

        while (activeOrbs.Count > 0)
        {
            ExperienceOrb orb = activeOrbs[0];

            if (orb != null)
            {
                orb.ReleaseToPool();
            }
            else
            {
                activeOrbs.RemoveAt(0);
            }
        }

        spatialCells.Clear();
    }

    private void RegisterInGrid()
    {
        // Unregistering first keeps a repeated Initialize from leaving the orb in two buckets.
        UnregisterFromGrid();

        spatialCell = WorldToCell(transform.position);

        if (!spatialCells.TryGetValue(spatialCell, out List<ExperienceOrb> bucket))
        {
            bucket = new List<ExperienceOrb>();
            spatialCells[spatialCell] = bucket;
        }

        bucket.Add(this);
        isRegisteredInGrid = true;
    }

    private void UnregisterFromGrid()
    {
        if (!isRegisteredInGrid)
        {
            return;
        }

        if (spatialCells.TryGetValue(spatialCell, out List<ExperienceOrb> bucket))
        {
            bucket.Remove(this);

            if (bucket.Count == 0)
            {
                spatialCells.Remove(spatialCell);
            }
        }

        isRegisteredInGrid = false;
    }

    /// <summary>
    /// FloorToInt sends negative coordinates to the lower cell, so x = -0.5 maps to cell -1 rather
    /// than 0.
    /// </summary>
    private static Vector2Int WorldToCell(Vector2 world)
    {
        return new Vector2Int(
            Mathf.FloorToInt(world.x / SpatialCellSize),
            Mathf.FloorToInt(world.y / SpatialCellSize));
    }

    private void DisablePhysicsComponents()
    {
        Collider2D[] allColliders = GetComponents<Collider2D>();
        for (int i = 0; i < allColliders.Length; i++)
        {
            allColliders[i].enabled = false;
        }


        if (TryGetComponent(out Rigidbody2D rb))
        {
            rb.simulated = false;
        }
    }
}
