/*
 * Runs a round timer for a rectangular play zone whose edges are the inner faces of four wall
 * objects, shrinks that zone over time, and damages and tints the player while outside it. Awake
 * measures the starting rectangle from the walls and caches their base transforms. Start builds a
 * per-session plan of shrink targets from a spawn-specific route or at random from the phases.
 * Each unpaused Update advances the clock, computes the current rectangle, moves the walls to
 * match, then applies damage and the post-process blend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Назначь границы в Inspector вручную:
// 4 объекта Transform (север, юг, запад, восток) — те же, что видишь в редакторе.
// Таймер 180 сек, сужение с 120 сек (или по фазам Shrink Phases).
public class ZoneBoundaryController : MonoBehaviour
{
    /// <summary>
    /// Axis-aligned world rectangle kept as four edge coordinates; conversions to Bounds place it
    /// at Z = 0 with zero depth.
    /// </summary>
    private struct WorldRect
    {
        public float MinX;
        public float MinY;
        public float MaxX;
        public float MaxY;

        public float Width => MaxX - MinX;
        public float Height => MaxY - MinY;
        public Vector2 Center => new(
            (MinX + MaxX) * 0.5f,
            (MinY + MaxY) * 0.5f);

        public static WorldRect FromBounds(Bounds bounds)
        {
            return new WorldRect
            {
                MinX = bounds.min.x,
                MinY = bounds.min.y,
                MaxX = bounds.max.x,
                MaxY = bounds.max.y
            };
        }

        public Bounds ToBounds()
        {
            Vector2 center = Center;
            return new Bounds(
                new Vector3(center.x, center.y, 0f),
                new Vector3(Width, Height, 0f));
        }

        /// <summary>
        /// Compares each edge within epsilon. ApplyWorldRect uses it to skip moving walls when no
        /// edge has changed by a thousandth of a unit.
        /// </summary>
        public bool ApproximatelyEquals(WorldRect other, float epsilon = 0.001f)
        {
            return
                Mathf.Abs(MinX - other.MinX) < epsilon &&
                Mathf.Abs(MinY - other.MinY) < epsilon &&
                Mathf.Abs(MaxX - other.MaxX) < epsilon &&
                Mathf.Abs(MaxY - other.MaxY) < epsilon;
        }

        /// <summary>
        /// Shrinks about the centre by a fraction of each half-extent: a 20 x 10 rect with fraction
        /// 0.3 becomes 14 x 7 around the same centre.
        /// </summary>
        public WorldRect ShrinkUniform(float fraction)
        {
            float cx = Center.x;
            float cy = Center.y;
            float halfW = (Width * 0.5f) * (1f - fraction);
            float halfH = (Height * 0.5f) * (1f - fraction);

            return new WorldRect
            {
                MinX = cx - halfW,
                MinY = cy - halfH,
                MaxX = cx + halfW,
                MaxY = cy + halfH
            };
        }
    }

    /// <summary>
    /// Timing copied from a ZoneShrinkPhase at plan build; entry i always pairs with sessionPlan[i]
    /// because both lists are filled together.
    /// </summary>
    private struct ResolvedShrinkPhase
    {
        public float StartTime;
        public float TransitionDuration;
    }

    /// <summary>
    /// BaseLocalPosition and BaseLocalScale are recorded in Awake. RestoreWall returns to them, and
    /// ApplyWallToEdge scales from the base scale, so ratios never compound. IsHorizontal marks
    /// north and south walls, whose X scale follows zone width; the others follow height.
    /// </summary>
    private struct WallState
    {
        public Transform Transform;
        public Vector3 BaseLocalPosition;
        public Vector3 BaseLocalScale;
        public bool IsHorizontal;
    }

    private enum ZoneEdge
    {
        North,
        South,
        West,
        East
    }

    [Header("Timer")]
    [SerializeField] private float countdownDuration = 180f;

    [Header("Legacy Uniform Shrink")]
    [Tooltip("Используется только если First Shrink Options пуст.")]
    [SerializeField] private float shrinkDelay = 120f;
    /// <summary>
    /// Fraction of each half-extent removed by timer end in legacy mode; 0.3 leaves 70% of the
    /// original width and height.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float maxShrink = 0.3f;

    [Header("Zone Walls")]
    [Tooltip("Четыре границы зоны. Расставь в редакторе — они же отображаются и двигаются при сужении.")]
    [SerializeField] private Transform wallTop;
    [SerializeField] private Transform wallBottom;
    [SerializeField] private Transform wallLeft;
    [SerializeField] private Transform wallRight;

    [Header("References")]
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerSpawnPoints playerSpawnPoints;

    [Header("Spawn Routes")]
    [Tooltip("Для каждой точки спавна задай цели сужения по фазам. Если маршрут не найден — случайный выбор из Shrink Phases.")]
    [SerializeField] private SpawnShrinkRoute[] spawnShrinkRoutes;

    [Header("Shrink Phases")]
    [Tooltip("Список фаз сужения. Для каждой фазы задай время старта и длительность перехода.")]
    [SerializeField] private ZoneShrinkPhase[] shrinkPhases;

    [Header("Damage Outside Zone")]
    [SerializeField] private float damagePerSecond = 10f;
    [SerializeField] private float damageTickInterval = 0.5f;

    [Header("Outside Zone Post Process")]
    [SerializeField] private Volume outsideZoneVolume;
    [SerializeField] private float outsidePostProcessBlendSpeed = 3f;

    [Header("Gizmos")]
    [SerializeField] private bool showMinSizeGizmo = true;
    [SerializeField] private Color minSizeGizmoColor = new Color(1f, 0.25f, 0.25f, 0.9f);
    [SerializeField] private Color sessionPlanGizmoColor = new Color(0.2f, 1f, 0.45f, 0.9f);

    /// <summary>
    /// One picked target per successful phase, in phase order.
    /// </summary>
    private readonly List<ZoneShrinkTarget> sessionPlan = new();
    private readonly List<ResolvedShrinkPhase> resolvedPhases = new();

    /// <summary>
    /// Makes BuildSessionPlan run once per component; ResetBoundary does not clear it, so a reset
    /// replays the same targets.
    /// </summary>
    private bool sessionPlanBuilt;
    /// <summary>
    /// False when a wall is unassigned or the walls enclose no positive area. Then every point
    /// counts as inside, and nothing shrinks, damages or tints, though the timer still runs.
    /// </summary>
    private bool hasInitialRect;
    private WorldRect initialRect;
    private WorldRect currentRect;
    private WallState northWall;
    private WallState southWall;
    private WallState westWall;
    private WallState eastWall;
    private float elapsedTime;
    private float damageTickTimer;
    private bool timerFinished;
    private bool usesTargetPhases;
    private SpawnShrinkRoute activeSpawnRoute;
    private float outsidePostProcessWeight;

    public float RemainingTime => Mathf.Max(0f, countdownDuration - elapsedTime);
    public float ElapsedTime => elapsedTime;
    public float CountdownDuration => countdownDuration;
    public bool IsShrinking => IsCurrentlyTransitioning();
    public bool IsTimerFinished => timerFinished;
    public IReadOnlyList<ZoneShrinkTarget> SessionPlan => sessionPlan;

    public event Action TimerFinished;

    private void Awake()
    {
        // Measured before any wall moves, so it reflects the editor layout; wall caching only
        // happens when the rectangle is valid.
        if (!TryGetRectFromWalls(out initialRect))
        {
            Debug.LogWarning("ZoneBoundaryController: назначь все 4 границы (Top/Bottom/Left/Right).", this);
            return;
        }

        CacheWallLayouts();
        hasInitialRect = true;
        currentRect = initialRect;
    }

    private void Start()
    {
        // Done in Start so the plan is picked after all objects' Awake calls have run.
        BuildSessionPlan();
        ResetOutsideZonePostProcess();
    }

    public bool IsInsideCurrentZone(Vector2 point)
    {
        if (!hasInitialRect)
        {
            return true;
        }

        // Edges are inclusive: a point exactly on MaxX still counts as inside.
        return point.x >= currentRect.MinX && point.x <= currentRect.MaxX &&
               point.y >= currentRect.MinY && point.y <= currentRect.MaxY;
    }

    public bool IsInsideInitialBoundary(Vector2 point)
    {
        if (!hasInitialRect)
        {
            return true;
        }

        return point.x >= initialRect.MinX && point.x <= initialRect.MaxX &&
               point.y >= initialRect.MinY && point.y <= initialRect.MaxY;
    }

    private void Update()
    {
        if (GameplayPause.IsActive)
        {
            return;
        }

        UpdateTimerAndShrink();
        ApplyZoneDamage();
        UpdateOutsideZonePostProcess();
    }

    private void UpdateTimerAndShrink()
    {
        if (timerFinished)
        {
            return;
        }

        if (elapsedTime >= countdownDuration)
        {
            return;
        }

        elapsedTime += Time.deltaTime;
        // The clamp lets RemainingTime land exactly on zero. FinishTimer fires on the frame the
        // duration is reached, and that frame skips the shrink step.
        elapsedTime = Mathf.Min(elapsedTime, countdownDuration);

        if (elapsedTime >= countdownDuration)
        {
            FinishTimer();
            return;
        }

        if (!hasInitialRect)
        {
            return;
        }

        if (usesTargetPhases)
        {
            ApplyWorldRect(GetTargetRectForElapsedTime(elapsedTime));
        }
        else
        {
            UpdateLegacyUniformShrink();
        }
    }

    /// <summary>
    /// Walks phases in order. Before the first start it returns the initial rect. Within a phase
    /// window it interpolates from the previous target (or the initial rect) to this one. In a gap
    /// between phases, the next iteration's early return yields the previous target. After all
    /// phases it holds the last one. Example: phase 0 starts at 60 s and lasts 25 s; at 72.5 s
    /// progress is 0.5, halfway to the first target.
    /// </summary>
    private WorldRect GetTargetRectForElapsedTime(float time)
    {
        if (!usesTargetPhases || sessionPlan.Count == 0)
        {
            return initialRect;
        }

        for (int i = 0; i < sessionPlan.Count; i++)
        {
            ResolvedShrinkPhase phase = resolvedPhases[i];
            float phaseStart = phase.StartTime;

            if (time < phaseStart)
            {
                if (i == 0)
                {
                    return initialRect;
                }

                return WorldRect.FromBounds(sessionPlan[i - 1].GetWorldBounds());
            }

            Bounds fromBounds = i == 0
                ? initialRect.ToBounds()
                : sessionPlan[i - 1].GetWorldBounds();
            Bounds toBounds = sessionPlan[i].GetWorldBounds();
            float phaseEnd = phaseStart + phase.TransitionDuration;

            if (time < phaseEnd)
            {
                // The 0.01 floor prevents division by zero; OnValidate already keeps durations at
                // least 0.1.
                float progress = (time - phaseStart) / Mathf.Max(0.01f, phase.TransitionDuration);
                return WorldRect.FromBounds(LerpBounds(fromBounds, toBounds, progress));
            }
        }

        return WorldRect.FromBounds(sessionPlan[^1].GetWorldBounds());
    }

    /// <summary>
    /// Linear shrink from shrinkDelay to timer end. With 180 s, a 120 s delay and maxShrink 0.3, at
    /// 150 s progress is 0.5 and fraction 0.15, so a 20-unit-wide zone becomes 17 wide.
    /// </summary>
    private void UpdateLegacyUniformShrink()
    {
        if (elapsedTime < shrinkDelay)
        {
            return;
        }

        float shrinkDuration = countdownDuration - shrinkDelay;
        if (shrinkDuration <= 0f)
        {
            return;
        }

        float progress = (elapsedTime - shrinkDelay) / shrinkDuration;
        float fraction = maxShrink * Mathf.Clamp01(progress);
        ApplyWorldRect(initialRect.ShrinkUniform(fraction));
    }

    private bool IsCurrentlyTransitioning()
    {
        if (!usesTargetPhases || sessionPlan.Count == 0)
        {
            // With no phases configured this is the legacy window from shrinkDelay to timer end;
            // if phases exist but none produced a target, it is false.
            return !usesTargetPhases && elapsedTime >= shrinkDelay && elapsedTime < countdownDuration;
        }

        for (int i = 0; i < sessionPlan.Count; i++)
        {
            ResolvedShrinkPhase phase = resolvedPhases[i];
            float start = phase.StartTime;
            float end = start + phase.TransitionDuration;
            if (elapsedTime >= start && elapsedTime < end)
            {
                return true;
            }
        }

        return false;
    }

    private void BuildSessionPlan()
    {
        if (sessionPlanBuilt)
        {
            return;
        }

        sessionPlanBuilt = true;
        sessionPlan.Clear();
        resolvedPhases.Clear();

        // Any non-empty phase array puts the session in target mode even if no target gets picked;
        // the zone then stays at its initial size.
        usesTargetPhases = shrinkPhases != null && shrinkPhases.Length > 0;

        if (!usesTargetPhases)
        {
            return;
        }

        ZoneShrinkTarget previousTarget = null;
        activeSpawnRoute = FindSpawnRoute();

        for (int i = 0; i < shrinkPhases.Length; i++)
        {
            ZoneShrinkPhase phase = shrinkPhases[i];
            if (phase == null)
            {
                continue;
            }

            // A failed pick ends the plan, because later phases may branch from a previous pick.
            // Route lookup uses the phase index, so a null phase still uses up its route slot.
            if (!TryPickTarget(phase, previousTarget, i, out ZoneShrinkTarget picked))
            {
                break;
            }

            sessionPlan.Add(picked);
            resolvedPhases.Add(new ResolvedShrinkPhase
            {
                StartTime = phase.startTime,
                TransitionDuration = phase.transitionDuration
            });
            previousTarget = picked;
        }
    }

    /// <summary>
    /// Matches the session spawn point by Transform reference; the first matching route wins.
    /// Returns null when routes, the spawn-point component or its point are missing.
    /// </summary>
    private SpawnShrinkRoute FindSpawnRoute()
    {
        if (spawnShrinkRoutes == null ||
            spawnShrinkRoutes.Length == 0 ||
            playerSpawnPoints == null)
        {
            return null;
        }

        Transform spawnPoint = playerSpawnPoints.SessionSpawnPoint;
        if (spawnPoint == null)
        {
            return null;
        }

        for (int i = 0; i < spawnShrinkRoutes.Length; i++)
        {
            SpawnShrinkRoute route = spawnShrinkRoutes[i];
            if (route != null && route.spawnPoint == spawnPoint)
            {
                return route;
            }
        }

        return null;
    }

    /// <summary>
    /// A non-null route target for this phase index wins. Otherwise, with followPreviousBranches
    /// and a previous pick, candidates are that target's NextTargets; on the first phase, or with
    /// branching off, they are the phase's own targets. The integer Random.Range excludes its upper
    /// bound, so any index can be drawn. A null entry makes the pick fail.
    /// </summary>
    private bool TryPickTarget(
        ZoneShrinkPhase phase,
        ZoneShrinkTarget previousTarget,
        int phaseIndex,
        out ZoneShrinkTarget picked)
    {
        picked = null;

        if (activeSpawnRoute != null &&
            activeSpawnRoute.phaseTargets != null &&
            phaseIndex < activeSpawnRoute.phaseTargets.Length)
        {
            ZoneShrinkTarget routeTarget = activeSpawnRoute.phaseTargets[phaseIndex];
            if (routeTarget != null)
            {
                picked = routeTarget;
                return true;
            }
        }

        ZoneShrinkTarget[] candidates;
        if (phase.followPreviousBranches && previousTarget != null)
        {
            candidates = previousTarget.NextTargets;
        }
        else
        {
            candidates = phase.targets;
        }

        if (candidates == null || candidates.Length == 0)
        {
            return false;
        }

        picked = candidates[UnityEngine.Random.Range(0, candidates.Length)];
        return picked != null;
    }

    /// <summary>
    /// Raises TimerFinished at most once until ResetBoundary clears the flag.
    /// </summary>
    private void FinishTimer()
    {
        if (timerFinished)
        {
            return;
        }

        timerFinished = true;
        TimerFinished?.Invoke();
    }

    private void CacheWallLayouts()
    {
        if (!TryResolveWalls(out Transform north, out Transform south, out Transform west, out Transform east))
        {
            return;
        }

        northWall = CacheWallState(north, true);
        southWall = CacheWallState(south, true);
        westWall = CacheWallState(west, false);
        eastWall = CacheWallState(east, false);
    }

    private static WallState CacheWallState(Transform wall, bool isHorizontal)
    {
        if (wall == null)
        {
            return default;
        }

        return new WallState
        {
            Transform = wall,
            BaseLocalPosition = wall.localPosition,
            BaseLocalScale = wall.localScale,
            IsHorizontal = isHorizontal
        };
    }

    /// <summary>
    /// Reorders walls by world position so a "top" wall placed below the "bottom" one still becomes
    /// north; likewise for west and east.
    /// </summary>
    private bool TryResolveWalls(out Transform north, out Transform south, out Transform west, out Transform east)
    {
        north = wallTop;
        south = wallBottom;
        west = wallLeft;
        east = wallRight;

        if (north == null || south == null || west == null || east == null)
        {
            return false;
        }

        if (south.position.y > north.position.y)
        {
            Transform temp = south;
            south = north;
            north = temp;
        }

        if (west.position.x > east.position.x)
        {
            Transform temp = east;
            east = west;
            west = temp;
        }

        return true;
    }

    /// <summary>
    /// Sprite bounds take priority over a collider. With neither, a zero-size box at the wall's
    /// position is used, so the zone edge falls on the wall's pivot.
    /// </summary>
    private static Bounds GetWallBounds(Transform wall)
    {
        if (wall.TryGetComponent(out SpriteRenderer spriteRenderer))
        {
            return spriteRenderer.bounds;
        }

        if (wall.TryGetComponent(out Collider2D collider))
        {
            return collider.bounds;
        }

        return new Bounds(wall.position, Vector3.zero);
    }

    /// <summary>
    /// The zone is the gap between the walls' inner faces. Example: a left wall spanning X -11..-10
    /// and a right wall spanning 10..11 give MinX -10, MaxX 10 and width 20. Walls are paired by
    /// bounds centre, so swapped assignments still work. A non-positive width or height fails.
    /// </summary>
    private bool TryGetRectFromWalls(out WorldRect rect)
    {
        rect = default;

        if (wallTop == null || wallBottom == null || wallLeft == null || wallRight == null)
        {
            return false;
        }

        Bounds boundsTop = GetWallBounds(wallTop);
        Bounds boundsBottom = GetWallBounds(wallBottom);
        Bounds boundsLeft = GetWallBounds(wallLeft);
        Bounds boundsRight = GetWallBounds(wallRight);

        Bounds north = boundsBottom.center.y > boundsTop.center.y ? boundsBottom : boundsTop;
        Bounds south = boundsBottom.center.y > boundsTop.center.y ? boundsTop : boundsBottom;
        Bounds west = boundsLeft.center.x <= boundsRight.center.x ? boundsLeft : boundsRight;
        Bounds east = boundsLeft.center.x <= boundsRight.center.x ? boundsRight : boundsLeft;

        rect = new WorldRect
        {
            MinX = west.max.x,
            MaxX = east.min.x,
            MinY = south.max.y,
            MaxY = north.min.y
        };

        return rect.Width > 0f && rect.Height > 0f;
    }

    private void ApplyWorldRect(WorldRect targetRect, bool force = false)
    {
        if (!hasInitialRect)
        {
            return;
        }

        if (!force && currentRect.ApproximatelyEquals(targetRect))
        {
            return;
        }

        currentRect = targetRect;
        UpdateWallTransforms();
    }

    /// <summary>
    /// Sizes follow the ratio to the initial rect, not the last frame, so error does not
    /// accumulate. A 20-wide zone shrunk to 17 sets the north and south walls to 0.85 of their base
    /// X scale.
    /// </summary>
    private void UpdateWallTransforms()
    {
        if (initialRect.Width <= 0f || initialRect.Height <= 0f)
        {
            return;
        }

        float widthRatio = currentRect.Width / initialRect.Width;
        float heightRatio = currentRect.Height / initialRect.Height;

        ApplyWallToEdge(northWall, ZoneEdge.North, widthRatio, heightRatio);
        ApplyWallToEdge(southWall, ZoneEdge.South, widthRatio, heightRatio);
        ApplyWallToEdge(westWall, ZoneEdge.West, widthRatio, heightRatio);
        ApplyWallToEdge(eastWall, ZoneEdge.East, widthRatio, heightRatio);
    }

    /// <summary>
    /// Scales first, then reads the bounds at the new size. It shifts the wall so its inner face
    /// sits on the matching rect edge and its middle aligns with the rect centre on the other axis.
    /// The position changes by a delta, so any pivot offset is kept.
    /// </summary>
    private void ApplyWallToEdge(WallState wall, ZoneEdge edge, float widthRatio, float heightRatio)
    {
        if (wall.Transform == null)
        {
            return;
        }

        Vector3 scale = wall.BaseLocalScale;
        if (wall.IsHorizontal)
        {
            scale.x *= widthRatio;
        }
        else
        {
            scale.y *= heightRatio;
        }

        wall.Transform.localScale = scale;

        Bounds bounds = GetWallBounds(wall.Transform);
        Vector3 position = wall.Transform.position;
        Vector2 targetCenter = currentRect.Center;

        switch (edge)
        {
            case ZoneEdge.North:
                position.y += currentRect.MaxY - bounds.min.y;
                position.x += targetCenter.x - bounds.center.x;
                break;
            case ZoneEdge.South:
                position.y += currentRect.MinY - bounds.max.y;
                position.x += targetCenter.x - bounds.center.x;
                break;
            case ZoneEdge.West:
                position.x += currentRect.MinX - bounds.max.x;
                position.y += targetCenter.y - bounds.center.y;
                break;
            case ZoneEdge.East:
                position.x += currentRect.MaxX - bounds.min.x;
                position.y += targetCenter.y - bounds.center.y;
                break;
        }

        wall.Transform.position = position;
    }

    /// <summary>
    /// Restores the cached local transforms. currentRect must be reset too, as ResetBoundary does,
    /// or walls and zone checks disagree until the next shrink update.
    /// </summary>
    private void RestoreWalls()
    {
        RestoreWall(northWall);
        RestoreWall(southWall);
        RestoreWall(westWall);
        RestoreWall(eastWall);
    }

    private static void RestoreWall(WallState wall)
    {
        if (wall.Transform == null)
        {
            return;
        }

        wall.Transform.localPosition = wall.BaseLocalPosition;
        wall.Transform.localScale = wall.BaseLocalScale;
    }

    /// <summary>
    /// Interpolates centre and size, which moves each edge linearly; progress is clamped to 0..1.
    /// </summary>
    private static Bounds LerpBounds(Bounds from, Bounds to, float progress)
    {
        progress = Mathf.Clamp01(progress);
        return new Bounds(
            Vector3.Lerp(from.center, to.center, progress),
            Vector3.Lerp(from.size, to.size, progress));
    }

    /// <summary>
    /// The tick timer starts at zero and counts down only while the player is outside. Stepping out
    /// deals damage that frame, then every damageTickInterval: 10 per second with a 0.5 s interval
    /// is 5 per tick. Time back inside leaves the leftover countdown unchanged.
    /// </summary>
    private void ApplyZoneDamage()
    {
        if (timerFinished || player == null || player.IsDead || !hasInitialRect)
        {
            return;
        }

        if (IsInsideCurrentZone(player.transform.position))
        {
            return;
        }

        damageTickTimer -= Time.deltaTime;
        if (damageTickTimer > 0f)
        {
            return;
        }

        damageTickTimer = damageTickInterval;
        player.TakeDamage(damagePerSecond * damageTickInterval);
    }

    private void UpdateOutsideZonePostProcess()
    {
        if (outsideZoneVolume == null || player == null || !hasInitialRect)
        {
            return;
        }

        // Fades rather than snaps: at blend speed 3 the weight goes from 0 to 1 in about a third
        // of a second.
        float targetWeight = IsInsideCurrentZone(player.transform.position) ? 0f : 1f;
        outsidePostProcessWeight = Mathf.MoveTowards(
            outsidePostProcessWeight,
            targetWeight,
            outsidePostProcessBlendSpeed * Time.deltaTime);
        outsideZoneVolume.weight = outsidePostProcessWeight;
    }

    private void ResetOutsideZonePostProcess()
    {
        outsidePostProcessWeight = 0f;
        if (outsideZoneVolume != null)
        {
            outsideZoneVolume.weight = 0f;
        }
    }

    /// <summary>
    /// Rewinds the clock and damage tick and restores walls and tint. The plan, route and phase
    /// mode from the first Start are kept.
    /// </summary>
    public void ResetBoundary()
    {
        elapsedTime = 0f;
        damageTickTimer = 0f;
        timerFinished = false;
        currentRect = initialRect;
        RestoreWalls();
        ResetOutsideZonePostProcess();
    }

    /// <summary>
    /// Editor-time clamping keeps the legacy delay inside the timer, each duration at least 0.1 s,
    /// and start times non-negative. A start time may not come before the previous phase's: phases
    /// at 60 then 40 become 60 then 60. GetTargetRectForElapsedTime relies on this ascending order.
    /// </summary>
    private void OnValidate()
    {
        shrinkDelay = Mathf.Clamp(shrinkDelay, 0f, countdownDuration);

        if (shrinkPhases == null)
        {
            return;
        }

        for (int i = 0; i < shrinkPhases.Length; i++)
        {
            ZoneShrinkPhase phase = shrinkPhases[i];
            if (phase == null)
            {
                continue;
            }

            phase.transitionDuration = Mathf.Max(0.1f, phase.transitionDuration);
            phase.startTime = Mathf.Max(0f, phase.startTime);

            if (i > 0 && shrinkPhases[i - 1] != null &&
                phase.startTime < shrinkPhases[i - 1].startTime)
            {
                phase.startTime = shrinkPhases[i - 1].startTime;
            }
        }
    }

    /// <summary>
    /// Draws the live rect in play mode, or the wall-measured rect in the editor. Then it draws
    /// either every planned target or, in legacy mode once the initial rect exists, the smallest
    /// rect the uniform shrink reaches.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!showMinSizeGizmo)
        {
            return;
        }

        if (Application.isPlaying && hasInitialRect)
        {
            Gizmos.color = new Color(0.2f, 1f, 0.45f, 0.9f);
            DrawRectGizmo(currentRect);
        }
        else if (TryGetRectFromWalls(out WorldRect editorRect))
        {
            Gizmos.color = new Color(0.2f, 1f, 0.45f, 0.55f);
            DrawRectGizmo(editorRect);
        }

        if (usesTargetPhases && sessionPlan.Count > 0)
        {
            Gizmos.color = sessionPlanGizmoColor;
            for (int i = 0; i < sessionPlan.Count; i++)
            {
                ZoneShrinkTarget target = sessionPlan[i];
                if (target == null)
                {
                    continue;
                }

                DrawRectGizmo(WorldRect.FromBounds(target.GetWorldBounds()));
            }

            return;
        }

        if (maxShrink <= 0f || !hasInitialRect)
        {
            return;
        }

        Gizmos.color = minSizeGizmoColor;
        WorldRect minRect = initialRect.ShrinkUniform(maxShrink);
        DrawRectGizmo(minRect);
    }

    private static void DrawRectGizmo(WorldRect rect)
    {
        Vector3 bl = new(rect.MinX, rect.MinY, 0f);
        Vector3 br = new(rect.MaxX, rect.MinY, 0f);
        Vector3 tr = new(rect.MaxX, rect.MaxY, 0f);
        Vector3 tl = new(rect.MinX, rect.MaxY, 0f);

        Gizmos.DrawLine(bl, br);
        Gizmos.DrawLine(br, tr);
        Gizmos.DrawLine(tr, tl);
        Gizmos.DrawLine(tl, bl);
    }
}
