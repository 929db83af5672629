using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pathfinder sits on the spawner and is shared by every enemy it spawns. There is no baked
/// grid: cells are probed with physics queries on demand, so moving or newly placed obstacles are
/// seen on the next search and no level needs a bake step.
/// </summary>
public class EnemyPathfinder2D : MonoBehaviour
{
    private const float DiagonalCost = 1.41421356f;
    /// <summary>
    /// Keeps the sampling step above zero when both the body radius and the cell size are zero.
    /// </summary>
    private const float MinSampleStep = 0.05f;

    private static readonly Vector2Int[] NeighbourOffsets =
    {
        new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1),
        new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1)
    };

    [SerializeField] private LayerMask obstacleMask;
    /// <summary>
    /// Radius used by IsWalkable, where no body radius is known (for example a spawn point).
    /// </summary>
    [SerializeField] private float probeRadius = 0.4f;
    [SerializeField] private float cellSize = 0.5f;
    /// <summary>
    /// Caps the expanded nodes per search, so an unreachable player costs a bounded amount of work
    /// instead of flooding the whole open map.
    /// </summary>
    [SerializeField] private int maxSearchNodes = 4000;
    [SerializeField] private float steeringAngleStep = 30f;
    [SerializeField] private int steeringSteps = 4;

    // Search buffers live on the component and are only cleared per search, since every enemy
    // repaths about once a second. Nodes are indexed in creation order; the lists below hold
    // their fields.
    private readonly Dictionary<Vector2Int, int> nodeIndices = new Dictionary<Vector2Int, int>();
    private readonly Dictionary<Vector2Int, bool> openCells = new Dictionary<Vector2Int, bool>();
    private readonly List<Vector2Int> nodeCells = new List<Vector2Int>();
    private readonly List<float> nodeCosts = new List<float>();
    private readonly List<int> nodeParents = new List<int>();
    private readonly List<bool> nodeClosed = new List<bool>();
    /// <summary>
    /// Ordered by estimated total cost, then node index, which is unique, so no two entries tie.
    /// A node whose cost improves is queued again, and its stale entry is skipped once closed.
    /// </summary>
    private readonly SortedSet<(float estimate, int node)> openQueue =
        new SortedSet<(float estimate, int node)>();
    private readonly List<Vector2> reversedPath = new List<Vector2>();

    private Vector2 searchOrigin;
    private float searchRadius;
    private Vector2Int searchGoalCell;

    /// <summary>
    /// With an empty mask nothing could ever block, so callers skip pathfinding altogether.
    /// </summary>
    public bool HasObstacleMask => obstacleMask.value != 0;

    public bool IsWalkable(Vector2 position)
    {
        return !IsBlocked(position, probeRadius);
    }

    /// <summary>
    /// Samples the segment at steps no longer than the body radius or a cell, whichever is
    /// smaller, so a wall thinner than the body cannot slip between two samples.
    /// </summary>
    public bool HasLineOfSight(Vector2 start, Vector2 goal, float radius)
    {
        Vector2 delta = goal - start;
        float step = radius > 0f ? Mathf.Min(radius, cellSize) : cellSize;
        int sampleCount = Mathf.CeilToInt(delta.magnitude / Mathf.Max(step, MinSampleStep));

        for (int i = 0; i <= sampleCount; i++)
        {
            float t = sampleCount > 0 ? i / (float)sampleCount : 0f;
            if (IsBlocked(start + delta * t, radius))
                return false;
        }

        return true;
    }

    /// <summary>
    /// A* over a grid aligned on the start, so the first cell is exactly where the body stands.
    /// The path holds the cells after the start and ends with the exact goal rather than its cell
    /// centre. The list is cleared first, and left empty when no path is found.
    /// </summary>
    public bool TryFindPath(Vector2 start, Vector2 goal, float radius, List<Vector2> path)
    {
        path.Clear();

        // A zero cell would put every point in the same cell and divide by zero.
        if (cellSize <= 0f)
            return false;

        BeginSearch(start, goal, radius);

        int startNode = AddNode(Vector2Int.zero, 0f, -1);
        openQueue.Add((Heuristic(Vector2Int.zero), startNode));
        int expandedCount = 0;

        while (openQueue.Count > 0)
        {
            int node = openQueue.Min.node;
            openQueue.Remove(openQueue.Min);

            if (nodeClosed[node])
                continue;

            Vector2Int cell = nodeCells[node];
            if (cell == searchGoalCell)
            {
                BuildPath(node, goal, path);
                return true;
            }

            if (++expandedCount > maxSearchNodes)
                return false;

            nodeClosed[node] = true;
            ExpandNode(node, cell);
        }

        return false;
    }

    /// <summary>
    /// Tries the bearing to the target first, then turns away from it in alternating steps
    /// (+step, -step, +2 steps...), so the chosen direction strays from the target as little as
    /// possible. A direction is free when the body fits one cell beyond its own edge that way.
    /// </summary>
    public bool TryGetSteeringDirection(Vector2 position, Vector2 target, float radius,
        out Vector2 direction)
    {
        direction = Vector2.zero;
        Vector2 toTarget = target - position;
        if (toTarget.sqrMagnitude < 0.000001f)
            return false;

        float baseAngle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
        float lookAhead = radius + cellSize;

        for (int i = 0; i <= steeringSteps * 2; i++)
        {
            // i = 0, 1, 2, 3, 4 gives offsets 0, +1, -1, +2, -2 steps.
            int turn = (i + 1) / 2 * (i % 2 == 1 ? 1 : -1);
            float angle = (baseAngle + turn * steeringAngleStep) * Mathf.Deg2Rad;
            Vector2 candidate = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

            if (IsBlocked(position + candidate * lookAhead, radius))
                continue;

            direction = candidate;
            return true;
        }

        return false;
    }

    private void BeginSearch(Vector2 start, Vector2 goal, float radius)
    {
        nodeIndices.Clear();
        openCells.Clear();
        nodeCells.Clear();
        nodeCosts.Clear();
        nodeParents.Clear();
        nodeClosed.Clear();
        openQueue.Clear();

        searchOrigin = start;
        searchRadius = radius;
        searchGoalCell = WorldToCell(goal);
    }

    private void ExpandNode(int node, Vector2Int cell)
    {
        for (int i = 0; i < NeighbourOffsets.Length; i++)
        {
            Vector2Int offset = NeighbourOffsets[i];
            Vector2Int next = cell + offset;
            bool isDiagonal = offset.x != 0 && offset.y != 0;

            if (!IsCellOpen(next))
                continue;

            // A diagonal step needs both side cells open too, or the body would clip the corner
            // of an obstacle between them.
            if (isDiagonal && (!IsCellOpen(new Vector2Int(next.x, cell.y)) ||
                               !IsCellOpen(new Vector2Int(cell.x, next.y))))
                continue;

            float cost = nodeCosts[node] + (isDiagonal ? DiagonalCost : 1f);

            if (!nodeIndices.TryGetValue(next, out int nextNode))
            {
                nextNode = AddNode(next, cost, node);
            }
            else
            {
                // Octile distance is consistent, so a closed node already has its best cost.
                if (nodeClosed[nextNode] || cost >= nodeCosts[nextNode])
                    continue;

                nodeCosts[nextNode] = cost;
                nodeParents[nextNode] = node;
            }

            openQueue.Add((cost + Heuristic(next), nextNode));
        }
    }

    private int AddNode(Vector2Int cell, float cost, int parent)
    {
        int node = nodeCells.Count;
        nodeIndices[cell] = node;
        nodeCells.Add(cell);
        nodeCosts.Add(cost);
        nodeParents.Add(parent);
        nodeClosed.Add(false);
        return node;
    }

    private void BuildPath(int goalNode, Vector2 goal, List<Vector2> path)
    {
        reversedPath.Clear();
        reversedPath.Add(goal);

        // The start node is left out (the body is already there), and so is the goal cell, whose
        // centre the exact goal replaces.
        for (int node = nodeParents[goalNode]; node > 0; node = nodeParents[node])
            reversedPath.Add(CellToWorld(nodeCells[node]));

        for (int i = reversedPath.Count - 1; i >= 0; i--)
            path.Add(reversedPath[i]);
    }

    /// <summary>
    /// The start and goal cells always count as open: the enemy and the player already stand
    /// there, and a wall grazing either cell would otherwise fail every search.
    /// </summary>
    private bool IsCellOpen(Vector2Int cell)
    {
        if (cell == Vector2Int.zero || cell == searchGoalCell)
            return true;

        // Each cell is probed once per search, however many neighbours ask about it.
        if (!openCells.TryGetValue(cell, out bool isOpen))
        {
            isOpen = !IsBlocked(CellToWorld(cell), searchRadius);
            openCells[cell] = isOpen;
        }

        return isOpen;
    }

    /// <summary>
    /// Octile distance in cell units: the exact cost on an empty grid with diagonal steps.
    /// </summary>
    private float Heuristic(Vector2Int cell)
    {
        int dx = Mathf.Abs(searchGoalCell.x - cell.x);
        int dy = Mathf.Abs(searchGoalCell.y - cell.y);
        return Mathf.Max(dx, dy) + (DiagonalCost - 1f) * Mathf.Min(dx, dy);
    }

    private Vector2Int WorldToCell(Vector2 position)
    {
        Vector2 local = (position - searchOrigin) / cellSize;
        return new Vector2Int(Mathf.RoundToInt(local.x), Mathf.RoundToInt(local.y));
    }

    private Vector2 CellToWorld(Vector2Int cell)
    {
        return searchOrigin + new Vector2(cell.x, cell.y) * cellSize;
    }

    private bool IsBlocked(Vector2 point, float radius)
    {
        return Physics2D.OverlapCircle(point, radius, obstacleMask) != null;
    }
}
