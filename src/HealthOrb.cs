/*
 * Heal pickups are tracked in a static list of enabled orbs and in a static grid of 2-unit cells,
 * so nearby orbs can be found without scanning all of them. Awake turns off the orb's colliders
 * and rigidbody simulation, so physics does not detect contact with it. Enabling adds an orb to
 * the active list, and Initialize then stores its pool prefab, scales it and files it in the grid
 * cell of its current position. Collecting heals the player and hands the orb back to its pool or
 * destroys it, while disabling removes it from both the list and the grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthOrb : MonoBehaviour
{
    /// <summary>
    /// Orbs in the order they were enabled; ClearAll drains this list from the front.
    /// </summary>
    private static readonly List<HealthOrb> activeOrbs = new List<HealthOrb>();
    /// <summary>
    /// A cell's entry is deleted once its list empties, so lookups find only occupied cells.
    /// </summary>
    private static readonly Dictionary<Vector2Int, List<HealthOrb>> spatialCells =
        new Dictionary<Vector2Int, List<HealthOrb>>();

    public const float HealAmount = 10f;

    [SerializeField] private float orbScale = 0.4f;

    private GameObject sourcePrefab;
    private const float SpatialCellSize = 2f;
    /// <summary>
    /// The cell recorded at registration; it is not recomputed if the orb moves, and
    /// UnregisterFromGrid uses it to find the right list.
    /// </summary>
    private Vector2Int spatialCell;
    /// <summary>
    /// Lets UnregisterFromGrid run more than once without touching the grid again.
    /// </summary>
    private bool isRegisteredInGrid;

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

    public void Initialize(GameObject prefab)
    {
        sourcePrefab = prefab;
        transform.localScale = Vector3.one * orbScale;
        RegisterInGrid();
    }

    public void Collect(PlayerController player)
    {
        // A missing or dead player leaves the orb in place and uncollected.
        if (player == null || player.IsDead)
        {
            return;
        }

        player.Heal(HealAmount);
        ReleaseToPool();
    }

    public void ReleaseToPool()
    {
        // Destroy waits for the frame's end, so an orb the pool never handed out is disabled first
        // and leaves the active list at once, as a pool release does.
        if (sourcePrefab == null)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        ObjectPool.Release(sourcePrefab, gameObject);
    }

    /// <summary>
    /// Takes the orb out of spatial queries while it stays enabled and in the active list.
    /// </summary>
    public void RemoveFromPickupGrid()
    {
        UnregisterFromGrid();
    }

    public static void CollectOrbsNear(Vector2 center, float radius, List<HealthOrb> results)
    {
        results.Clear();
        if (radius <= 0f)
        {
            return;
        }

        // Example: radius 3 gives range CeilToInt(1.5) = 2, a 5×5 block of cells; the exact
        // distance test below drops orbs in the block's corners.
        int range = Mathf.CeilToInt(radius / SpatialCellSize);
        Vector2Int centerCell = WorldToCell(center);
        float radiusSq = radius * radius;

        for (int x = -range; x <= range; ++x)
        {
            for (int y = -range; y <= range; ++y)
            {
                Vector2Int key = centerCell + new Vector2Int(x, y);
                if (!spatialCells.TryGetValue(key, out List<HealthOrb> orbsInCell))
                {
                    continue;
                }

                for (int i = 0; i < orbsInCell.Count; ++i)
                {
                    HealthOrb orb = orbsInCell[i];
                    // Entries can be destroyed Unity objects or disabled orbs, so both are
                    // skipped.
                    if (orb == null || !orb.isActiveAndEnabled)
                    {
                        continue;
                    }

                    if (((Vector2)orb.transform.position - center).sqrMagnitude > radiusSq)
                    {
                        continue;
                    }

                    results.Add(orb);
                }
            }
        }
    }

    public static void ClearAll()
    {
        ExperienceCollector.ResetMagnetizedHealthOrbs();

        // The loop relies on each release disabling the orb so that OnDisable removes it from
        // activeOrbs; destroyed entries are removed directly, otherwise index 0 would never
        // change.
        while (activeOrbs.Count > 0)
        {
            HealthOrb orb = activeOrbs[0];
            if (orb != null)
            {
                orb.ReleaseToPool();
            }
            else
            {
                activeOrbs.RemoveAt(0);
            }
        }

        // Drops any cell lists still left after the releases.
        spatialCells.Clear();
    }

    private void RegisterInGrid()
    {
        // Calling Initialize again would otherwise leave the orb listed in two cells.
        UnregisterFromGrid();
        spatialCell = WorldToCell(transform.position);
        if (!spatialCells.TryGetValue(spatialCell, out List<HealthOrb> cellOrbs))
        {
            cellOrbs = new List<HealthOrb>();
            spatialCells[spatialCell] = cellOrbs;
        }

        cellOrbs.Add(this);
        isRegisteredInGrid = true;
    }

    private void UnregisterFromGrid()
    {
        if (!isRegisteredInGrid)
        {
            return;
        }

        if (spatialCells.TryGetValue(spatialCell, out List<HealthOrb> cellOrbs))
        {
            cellOrbs.Remove(this);
            if (cellOrbs.Count == 0)
            {
                spatialCells.Remove(spatialCell);
            }
        }

        isRegisteredInGrid = false;
    }

    private static Vector2Int WorldToCell(Vector2 world)
    {
        // FloorToInt keeps negative coordinates in the right cell: x = -0.5 maps to cell -1, where
        // truncation would give 0.
        return new Vector2Int(
            Mathf.FloorToInt(world.x / SpatialCellSize),
            Mathf.FloorToInt(world.y / SpatialCellSize));
    }

    private void DisablePhysicsComponents()
    {
        Collider2D[] colliders = GetComponents<Collider2D>();
        for (int i = 0; i < colliders.Length; ++i)
        {
            colliders[i].enabled = false;
        }

        if (TryGetComponent<Rigidbody2D>(out Rigidbody2D body))
        {
            body.simulated = false;
        }
    }
}
