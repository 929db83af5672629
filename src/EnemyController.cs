/*
 * Drives a pooled 2D enemy that chases the player by setting its rigidbody velocity each physics
 * step, following waypoints from a shared pathfinder when there is no line of sight and otherwise
 * heading straight at the player. Every enabled instance shares a static list of active enemies,
 * which feeds collision ignoring, a static spatial grid, explosion damage and DestroyAllActive.
 * The grid is rebuilt at most once per frame before physics and once before sorting, and it backs
 * both soft separation between enemies and sprite sort order. Initialize must run after the enemy
 * is taken from the pool, because FixedUpdate does nothing until the player references are set.
 * Damage flows through TakeDamage into either an animated death, an instant death or an explosion,
 * and all three end in CompleteDeath, which drops orbs, raises Died and returns the object to the
 * pool or destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(AudioSource))]
public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// Fallback radius that GetColliderRadius returns when the collider or transform is null.
    /// </summary>
    private const float DefaultRadius = 0.5f;
    /// <summary>
    /// A waypoint counts as reached within 0.35 units; GetMoveTarget compares squared distances
    /// against 0.1225.
    /// </summary>
    private const float WaypointReachDistance = 0.35f;
    /// <summary>
    /// Path refreshes wait a random time between these bounds, so enemies spawned together spread
    /// their path queries over several steps.
    /// </summary>
    private const float MinRepathInterval = 0.55f;
    private const float MaxRepathInterval = 0.9f;
    /// <summary>
    /// The summed overlap is multiplied by this; both the separation speed and the final velocity
    /// are capped at MoveSpeed times 1.25.
    /// </summary>
    private const float SeparationStrength = 2f;
    private const float MaxSeparationSpeedMultiplier = 1.25f;
    private const float EnemyOverlapFraction = 0.4f;
    /// <summary>
    /// Detached sound objects are destroyed after the shorter of the clip length and one second.
    /// </summary>
    private const float MaxDetachedSfxDuration = 1f;
    private const int EnemyBaseSortOrder = 0;
    /// <summary>
    /// Each blink is 0.06 s tinted and then 0.06 s restored, so two blinks last about 0.24 s.
    /// </summary>
    private const int HitFlashBlinkCount = 2;
    private const float HitFlashBlinkInterval = 0.06f;
    /// <summary>
    /// World units per grid cell; every neighbour query scans whole cells and then filters by exact
    /// distance.
    /// </summary>
    private const float SpatialCellSize = 2.5f;
    private static readonly Color HitFlashColor = new Color(1f, 0.35f, 0.35f, 1f);

    /// <summary>
    /// Holds every enabled enemy: OnEnable adds it and OnDisable removes it.
    /// </summary>
    private static readonly List<EnemyController> activeEnemies = new List<EnemyController>();
    /// <summary>
    /// Buckets are cleared and reused rather than removed, so the dictionary keeps every cell that
    /// has ever held an enemy.
    /// </summary>
    private static readonly Dictionary<Vector2Int, List<EnemyController>>
        spatialCells = new Dictionary<Vector2Int, List<EnemyController>>();
    /// <summary>
    /// Shared scratch list that every CollectNearbyEnemies call overwrites, so callers must finish
    /// reading it before the next query.
    /// </summary>
    private static readonly List<EnemyController> neighborBuffer =
        new List<EnemyController>();
    /// <summary>
    /// Frame stamps that limit grid rebuilds to one per frame for physics and one for LateUpdate;
    /// extra fixed steps within the same frame reuse the first rebuild.
    /// </summary>
    private static int spatialGridFixedFrame = -1;
    private static int spatialGridLateFrame = -1;
    /// <summary>
    /// Zero-friction material that the first Awake creates and that every enemy collider then
    /// shares.
    /// </summary>
    private static PhysicsMaterial2D noFrictionMaterial;

    /// <summary>
    /// May be set in the inspector; Initialize replaces it with the spawner's data.
    /// </summary>
    [SerializeField] private EnemyData enemyData;

    private Rigidbody2D rb;
    private Transform playerTransform;
    private PlayerController playerController;
    private Collider2D playerCollider;
    private CircleCollider2D enemyCircleCollider;
    private EnemyPathfinder2D pathfinder;
    private EnemyMovementAnimator movementAnimator;
    private BombEnemyAnimator bombAnimator;
    private AudioSource sfxSource;
    private SpriteRenderer spriteRenderer;
    private Color originalSpriteColor = Color.white;
    private float currentHealth;
    private float enemyRadius;
    private float playerRadius;
    private float lastContactDamageTime;
    private float nextPathRefreshTime;
    /// <summary>
    /// Square of the summed enemy and player radii, compared with the squared distance to the
    /// player.
    /// </summary>
    private float contactDistanceSqr;
    private int currentWaypointIndex;
    private bool isDying;
    /// <summary>
    /// Prefab used as the pool key; when it is null, despawning destroys the object instead of
    /// releasing it.
    /// </summary>
    private GameObject poolPrefab;
    private Coroutine deathRoutine;
    private Coroutine hitFlashRoutine;
    /// <summary>
    /// Filled by the pathfinder; currentWaypointIndex points at the next waypoint not yet reached.
    /// </summary>
    private readonly List<Vector2> currentPath = new List<Vector2>();

    /// <summary>
    /// Raised only by CompleteDeath, so ForceDespawn removes an enemy without notifying listeners.
    /// </summary>
    public event Action<EnemyController> Died;

    public GameObject BulletHitParticlePrefab =>
        enemyData != null ? enemyData.BulletHitParticlePrefab : null;

    /// <summary>
    /// Sets the body to zero gravity, no rotation and no damping, so the velocity written in each
    /// FixedUpdate is the velocity the body actually moves at.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.gravityScale = 0f;
        rb.freezeRotation = true;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        rb.interpolation = RigidbodyInterpolation2D.None;
        rb.linearDamping = 0f;
        rb.angularDamping = 0f;

        enemyCircleCollider = GetComponent<CircleCollider2D>();
        enemyCircleCollider.isTrigger = false;

        if (noFrictionMaterial == null)
        {
            noFrictionMaterial = new PhysicsMaterial2D("EnemyNoFriction")
            {
                friction = 0f,
                bounciness = 0f
            };
        }

        enemyCircleCollider.sharedMaterial = noFrictionMaterial;

        // Computed here for early use; RefreshCollisionRadii recomputes it once the player is
        // known.
        enemyRadius = GetColliderRadius(enemyCircleCollider, transform);

        if (enemyData != null)
            currentHealth = enemyData.MaxHealth;

        // These components are optional, and each later use checks them for null.
        TryGetComponent(out movementAnimator);
        TryGetComponent(out bombAnimator);
        TryGetComponent(out sfxSource);
        TryGetComponent(out spriteRenderer);

        if (spriteRenderer != null)
            originalSpriteColor = spriteRenderer.color;

        if (sfxSource != null)
        {
            sfxSource.playOnAwake = false;
            sfxSource.loop = false;
        }
    }

    /// <summary>
    /// Collisions are ignored with every enemy that is already active before this one joins the
    /// list, so each pair is handled once, by whichever enemy is enabled later; overlaps are then
    /// resolved only by GetSeparationVelocity.
    /// </summary>
    private void OnEnable()
    {
        foreach (EnemyController other in activeEnemies)
            IgnoreCollisionWith(other);

        activeEnemies.Add(this);
    }

    private void OnDisable()
    {
        activeEnemies.Remove(this);
    }

    /// <summary>
    /// Both data and player must be non-null, since their members are read directly. The first path
    /// refresh is delayed by a random 0 to 0.9 s.
    /// </summary>
    public void Initialize(EnemyData data, Transform player, GameObject sourcePrefab,
        EnemyPathfinder2D sharedPathfinder = null)
    {
        poolPrefab = sourcePrefab;
        enemyData = data;
        pathfinder = sharedPathfinder;
        ResetForReuse();
        CachePlayerReferences(player);
        currentHealth = enemyData.MaxHealth;
        currentPath.Clear();
        currentWaypointIndex = 0;
        nextPathRefreshTime = Time.time + UnityEngine.Random.Range(0f, MaxRepathInterval);
    }

    /// <summary>
    /// Clears state left from an earlier life: stops a pending death coroutine, re-enables the
    /// collider that death disabled, shows the sprite that CompleteDeath hid, resets the animators
    /// and audio, and restores the sprite colour.
    /// </summary>
    private void ResetForReuse()
    {
        if (deathRoutine != null)
        {
            StopCoroutine(deathRoutine);
            deathRoutine = null;
        }

        isDying = false;
        rb.linearVelocity = Vector2.zero;
        enemyCircleCollider.enabled = true;
        SetVisualsVisible(true);
        movementAnimator?.ResetForSpawn();
        bombAnimator?.ResetForSpawn();

        if (sfxSource != null)
            sfxSource.Stop();

        StopHitFlash();
    }

    /// <summary>
    /// Handling both Enter and Stay lets an explosive enemy already touching the player detonate on
    /// a later contact step, once the checks in TryExplodeOnPlayerCollision pass.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        TryExplodeOnPlayerCollision(collision.collider);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        TryExplodeOnPlayerCollision(collision.collider);
    }

    private void TryExplodeOnPlayerCollision(Collider2D other)
    {
        if (isDying || enemyData == null || !enemyData.IsExplosive ||
            playerController == null || playerController.IsDead)
            return;

        if (!IsPlayerCollider(other))
            return;

        BeginExplosion();
    }

    /// <summary>
    /// Matches the cached collider first, then the player transform or any of its descendants, so
    /// colliders on child objects also count as the player.
    /// </summary>
    private bool IsPlayerCollider(Collider2D other)
    {
        if (other == null || playerTransform == null)
            return false;

        if (playerCollider != null && other == playerCollider)
            return true;

        Transform otherTransform = other.transform;
        return otherTransform == playerTransform || otherTransform.IsChildOf(playerTransform);
    }

    private void CachePlayerReferences(Transform player)
    {
        playerTransform = player;
        // Looks on the player object first and then on its children; if neither has a collider,
        // the player radius falls back to DefaultRadius.
        playerCollider = player.GetComponent<Collider2D>();

        if (playerCollider == null)
            playerCollider = player.GetComponentInChildren<Collider2D>();

        playerController = player.GetComponent<PlayerController>();
        RefreshCollisionRadii();
    }

    /// <summary>
    /// Example: an enemy radius of 0.5 and a player radius of 0.4 give a contact distance of 0.9,
    /// stored as 0.81.
    /// </summary>
    private void RefreshCollisionRadii()
    {
        enemyRadius = GetColliderRadius(enemyCircleCollider, transform);
        playerRadius = GetColliderRadius(playerCollider, playerTransform);
        contactDistanceSqr = enemyRadius + playerRadius;
        contactDistanceSqr *= contactDistanceSqr;
    }

    private void IgnoreCollisionWith(EnemyController other)
    {
        if (other == null || other == this || enemyCircleCollider == null ||
            other.enemyCircleCollider == null)
            return;

        Physics2D.IgnoreCollision(enemyCircleCollider, other.enemyCircleCollider);
    }

    /// <summary>Returns alive enemies to the pool without granting rewards.</summary>
    public static void DestroyAllActive()
    {
        // Walks backwards so that an enemy dropped from the list by its own OnDisable during
        // despawn does not shift the enemies still to be visited.
        for (int i = activeEnemies.Count - 1; i >= 0; i--)
        {
            EnemyController enemy = activeEnemies[i];
            if (enemy != null)
                enemy.ForceDespawn();
        }
    }

    /// <summary>
    /// Unlike CompleteDeath, this spawns no orbs and does not raise Died.
    /// </summary>
    private void ForceDespawn()
    {
        if (deathRoutine != null)
        {
            StopCoroutine(deathRoutine);
            deathRoutine = null;
        }

        isDying = false;
        SetVisualsVisible(true);

        if (poolPrefab != null)
            ObjectPool.Release(poolPrefab, gameObject);
        else
            Destroy(gameObject);
    }

    private void FixedUpdate()
    {
        if (isDying || enemyData == null || playerTransform == null ||
            playerController == null)
            return;

        // The first enemy to reach this in a frame rebuilds the grid for all enemies, before any
        // pause or player-death early return.
        EnsureSpatialGridForFixed();

        if (GameplayPause.IsActive)
        {
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // While the player is dead, enemies stand still and drop their paths and facing.
        if (playerController.IsDead)
        {
            rb.linearVelocity = Vector2.zero;
            currentPath.Clear();
            currentWaypointIndex = 0;
            movementAnimator?.SetFocusDirection(Vector2.zero);
            bombAnimator?.SetFocusDirection(Vector2.zero);
            return;
        }

        Vector2 currentPosition = rb.position;
        Vector2 playerPosition = playerTransform.position;
        Vector2 toPlayer = playerPosition - currentPosition;
        float distanceToPlayerSqr = toPlayer.sqrMagnitude;

        // Within contact range, pathing stops and only separation moves the enemy, while it keeps
        // facing the player and tries to deal contact damage.
        if (distanceToPlayerSqr <= contactDistanceSqr)
        {
            currentPath.Clear();
            currentWaypointIndex = 0;
            rb.linearVelocity = GetSeparationVelocity(currentPosition);

            // Skips facing and damage when the two centres coincide and the direction would be
            // undefined.
            if (toPlayer.sqrMagnitude > 0.0001f)
            {
                movementAnimator?.SetFocusDirection(toPlayer);
                bombAnimator?.SetFocusDirection(toPlayer);
                TryContactDamage(playerController, toPlayer);
            }

            return;
        }

        UpdatePathIfNeeded();

        Vector2 moveTarget = GetMoveTarget(playerPosition);
        Vector2 moveDirection = GetMoveDirection(
            currentPosition, moveTarget, playerPosition, enemyRadius, distanceToPlayerSqr);

        // Example: with MoveSpeed 3, chase and separation are added together and the result is
        // clamped to 3.75.
        Vector2 desiredVelocity = moveDirection * enemyData.MoveSpeed;
        desiredVelocity += GetSeparationVelocity(currentPosition);
        rb.linearVelocity = Vector2.ClampMagnitude(
            desiredVelocity, enemyData.MoveSpeed * MaxSeparationSpeedMultiplier);

        // The animators are told whether the enemy is following a path or chasing directly.
        movementAnimator?.SetChaseFacing(
            rb.linearVelocity, toPlayer, currentPath.Count > 0);
        bombAnimator?.SetChaseFacing(
            rb.linearVelocity, toPlayer, currentPath.Count > 0);
    }

    private void LateUpdate()
    {
        // Rebuilt again because bodies have moved since the physics step.
        EnsureSpatialGridForLate();
        UpdateSpriteSortOrder();
    }

    private static void EnsureSpatialGridForFixed()
    {
        if (spatialGridFixedFrame == Time.frameCount)
            return;

        spatialGridFixedFrame = Time.frameCount;
        RebuildSpatialGrid();
    }

    private static void EnsureSpatialGridForLate()
    {
        if (spatialGridLateFrame == Time.frameCount)
            return;

        spatialGridLateFrame = Time.frameCount;
        RebuildSpatialGrid();
    }

    /// <summary>
    /// Dying enemies are left out of the grid, so others neither separate from them nor sort
    /// against them.
    /// </summary>
    private static void RebuildSpatialGrid()
    {
        foreach (List<EnemyController> cell in spatialCells.Values)
            cell.Clear();

        for (int i = 0; i < activeEnemies.Count; i++)
        {
            EnemyController enemy = activeEnemies[i];
            if (enemy == null || enemy.isDying)
                continue;

            Vector2Int cell = WorldToSpatialCell(enemy.rb.position);
            if (!spatialCells.TryGetValue(cell, out List<EnemyController> bucket))
            {
                bucket = new List<EnemyController>();
                spatialCells[cell] = bucket;
            }

            bucket.Add(enemy);
        }
    }

    /// <summary>
    /// Scans a square block of cells around the position, then keeps only enemies within the exact
    /// radius. Example: a radius of 1.5 gives cellRadius 1, so 3x3 cells are scanned. The results
    /// can include the caller, which every caller skips.
    /// </summary>
    private static void CollectNearbyEnemies(
        Vector2 position, float radius, List<EnemyController> results)
    {
        results.Clear();

        // A zero or negative radius returns an empty list.
        if (radius <= 0f)
            return;

        int cellRadius = Mathf.CeilToInt(radius / SpatialCellSize);
        Vector2Int center = WorldToSpatialCell(position);
        float radiusSqr = radius * radius;

        for (int dy = -cellRadius; dy <= cellRadius; dy++)
        {
            for (int dx = -cellRadius; dx <= cellRadius; dx++)
            {
                Vector2Int cell = center + new Vector2Int(dx, dy);
                if (!spatialCells.TryGetValue(cell, out List<EnemyController> bucket))
                    continue;

                for (int i = 0; i < bucket.Count; i++)
                {
                    EnemyController other = bucket[i];
                    // Checked again here because the grid may have been built earlier in the
                    // frame, before this enemy died or was disabled.
                    if (other == null || !other.isActiveAndEnabled || other.isDying)
                        continue;

                    if ((other.rb.position - position).sqrMagnitude > radiusSqr)
                        continue;

                    results.Add(other);
                }
            }
        }
    }

    /// <summary>
    /// Flooring keeps cells uniform across the origin: an x of -0.1 maps to cell -1 rather than 0.
    /// </summary>
    private static Vector2Int WorldToSpatialCell(Vector2 world)
    {
        return new Vector2Int(
            Mathf.FloorToInt(world.x / SpatialCellSize),
            Mathf.FloorToInt(world.y / SpatialCellSize));
    }

    /// <summary>
    /// Raises the sort order by one for each overlapping neighbour whose centre is higher on
    /// screen, so lower enemies draw on top. Example: two overlapping neighbours above give an
    /// order of 2.
    /// </summary>
    private void UpdateSpriteSortOrder()
    {
        if (spriteRenderer == null)
            return;

        int order = EnemyBaseSortOrder;
        Vector2 position = rb.position;
        float neighborRadius = enemyRadius * 2f;

        CollectNearbyEnemies(position, neighborRadius, neighborBuffer);

        for (int i = 0; i < neighborBuffer.Count; i++)
        {
            EnemyController other = neighborBuffer[i];
            if (other == this)
                continue;

            Vector2 toOther = position - other.rb.position;
            float minDistance = enemyRadius + other.enemyRadius;

            if (toOther.sqrMagnitude > minDistance * minDistance)
                continue;

            if (other.rb.position.y > position.y)
                order++;
        }

        spriteRenderer.sortingOrder = order;
    }

    /// <summary>
    /// Pushes away from each neighbour closer than 60% of the summed radii, weighted by depth of
    /// overlap. Example: two enemies of radius 0.5 at distance 0.4 have a limit of 0.6 and an
    /// overlap of 0.2, which gives a speed of 0.2 times 2, or 0.4, unless the cap is lower.
    /// </summary>
    private Vector2 GetSeparationVelocity(Vector2 position)
    {
        Vector2 push = Vector2.zero;
        float neighborRadius = enemyRadius * 3f;

        CollectNearbyEnemies(position, neighborRadius, neighborBuffer);

        for (int i = 0; i < neighborBuffer.Count; i++)
        {
            EnemyController other = neighborBuffer[i];
            if (other == this)
                continue;

            Vector2 offset = position - other.rb.position;
            float minDistance = (enemyRadius + other.enemyRadius) * 0.6f;
            float minDistanceSqr = minDistance * minDistance;
            float distanceSqr = offset.sqrMagnitude;

            // An exactly coincident neighbour is skipped because it has no direction to push
            // along.
            if (distanceSqr >= minDistanceSqr || distanceSqr <= 0.000001f)
                continue;

            float distance = Mathf.Sqrt(distanceSqr);
            float overlap = minDistance - distance;
            push += (offset / distance) * overlap;
        }

        // A negligible total push is ignored, which also avoids normalising a near-zero vector.
        if (push.sqrMagnitude <= 0.0001f)
            return Vector2.zero;

        return push.normalized
               * Mathf.Min(push.magnitude * SeparationStrength,
                   enemyData.MoveSpeed * MaxSeparationSpeedMultiplier);
    }

    /// <summary>
    /// The timer advances before any query, so a failed search also waits for the next interval.
    /// With line of sight the path is cleared and the enemy chases directly.
    /// </summary>
    private void UpdatePathIfNeeded()
    {
        if (pathfinder == null || !pathfinder.HasObstacleMask ||
            Time.time < nextPathRefreshTime)
            return;

        nextPathRefreshTime = Time.time
                              + UnityEngine.Random.Range(MinRepathInterval, MaxRepathInterval);

        Vector2 start = rb.position;
        Vector2 goal = playerTransform.position;

        if (pathfinder.HasLineOfSight(start, goal, enemyRadius))
        {
            currentPath.Clear();
            currentWaypointIndex = 0;
            return;
        }

        // TryFindPath writes waypoints straight into currentPath; on failure the list is cleared,
        // so the enemy falls back to chasing directly.
        if (!pathfinder.TryFindPath(start, goal, enemyRadius, currentPath))
        {
            currentPath.Clear();
            currentWaypointIndex = 0;
            return;
        }

        currentWaypointIndex = 0;
    }

    /// <summary>
    /// Skips every waypoint already within reach, possibly several in one step. When all are
    /// consumed, the path is cleared and the target becomes the player.
    /// </summary>
    private Vector2 GetMoveTarget(Vector2 playerPosition)
    {
        if (currentPath.Count == 0)
            return playerPosition;

        Vector2 currentPosition = rb.position;

        while (currentWaypointIndex < currentPath.Count)
        {
            if ((currentPath[currentWaypointIndex] - currentPosition).sqrMagnitude
                > WaypointReachDistance * WaypointReachDistance)
                break;

            currentWaypointIndex++;
        }

        if (currentWaypointIndex >= currentPath.Count)
        {
            currentPath.Clear();
            return playerPosition;
        }

        return currentPath[currentWaypointIndex];
    }

    /// <summary>
    /// Tries, in order, the direction to the target, the pathfinder's steering when the target is
    /// within 0.01 units, a straight line to the player, and finally zero.
    /// </summary>
    private Vector2 GetMoveDirection(
        Vector2 currentPosition,
        Vector2 moveTarget,
        Vector2 playerPosition,
        float radius,
        float distanceToPlayerSqr)
    {
        Vector2 toTarget = moveTarget - currentPosition;
        if (toTarget.sqrMagnitude > 0.0001f)
            return toTarget.normalized;

        if (pathfinder != null && pathfinder.HasObstacleMask &&
            pathfinder.TryGetSteeringDirection(
                currentPosition, playerPosition, radius, out Vector2 steeringDirection))
        {
            return steeringDirection;
        }

        if (distanceToPlayerSqr > 0.000001f)
            return (playerPosition - currentPosition).normalized;

        return Vector2.zero;
    }

    /// <summary>
    /// Deals damage only when ContactDamage is positive and the cooldown since the last hit has
    /// passed; the attack animation plays only on those hits.
    /// </summary>
    private void TryContactDamage(PlayerController player, Vector2 towardPlayer)
    {
        if (enemyData.ContactDamage <= 0f)
            return;

        if (Time.time < lastContactDamageTime + enemyData.ContactDamageCooldown)
            return;

        movementAnimator?.PlayAttack(towardPlayer);
        player.TakeDamage(enemyData.ContactDamage);
        lastContactDamageTime = Time.time;
    }

    public void TakeDamage(float damage)
    {
        TakeDamage(damage, 1f);
    }

    /// <summary>
    /// Health is clamped at zero. Zero damage never flashes, and negative damage raises health
    /// without a flash.
    /// </summary>
    public void TakeDamage(float damage, float deathAnimationSpeedMultiplier)
    {
        if (isDying)
            return;

        currentHealth -= damage;
        currentHealth = Mathf.Max(0, currentHealth);

        if (currentHealth <= 0f)
        {
            Die(deathAnimationSpeedMultiplier);
            return;
        }

        if (damage > 0f)
            PlayHitFlash();
    }

    private void Die()
    {
        Die(1f);
    }

    /// <summary>
    /// Explosive enemies always explode and ignore the speed multiplier. Otherwise, if the animator
    /// starts a death, the enemy freezes, loses its collider and finishes after the animation;
    /// without one, it completes at once.
    /// </summary>
    private void Die(float deathAnimationSpeedMultiplier)
    {
        if (isDying)
            return;

        if (enemyData.IsExplosive)
        {
            BeginExplosion();
            return;
        }

        if (movementAnimator != null && movementAnimator.BeginDeath(
                out float deathDuration, deathAnimationSpeedMultiplier))
        {
            isDying = true;
            rb.linearVelocity = Vector2.zero;
            enemyCircleCollider.enabled = false;
            PlayDeathSound();
            deathRoutine = StartCoroutine(
                FinishDeathSequence(deathDuration));
            return;
        }

        PlayDeathSound();
        CompleteDeath();
    }

    /// <summary>
    /// isDying is set before damage is applied, so a chain explosion that reaches back to this
    /// enemy finds it dying and returns, and chains always end.
    /// </summary>
    private void BeginExplosion()
    {
        if (isDying)
            return;

        isDying = true;
        rb.linearVelocity = Vector2.zero;
        currentPath.Clear();
        currentWaypointIndex = 0;
        enemyCircleCollider.enabled = false;

        ApplyExplosionDamage();
        PlayExplosionSound();

        // Uses the configured duration unless the bomb animator reports its own.
        float explosionDuration = enemyData.ExplosionDuration;

        if (bombAnimator != null &&
            bombAnimator.BeginExplosion(out float animDuration))
            explosionDuration = animDuration;

        deathRoutine = StartCoroutine(FinishDeathSequence(explosionDuration));
    }

    /// <summary>
    /// The player is tested against its collider shape, while other enemies are tested only by
    /// their centre distance from the blast.
    /// </summary>
    private void ApplyExplosionDamage()
    {
        float radius = enemyData.ExplosionRadius;
        float radiusSqr = radius * radius;
        Vector2 center = rb.position;
        float victimSpeed = enemyData.ExplosionVictimDeathAnimationSpeed;

        if (playerController != null && !playerController.IsDead &&
            IsPlayerInExplosionRadius(center, radius))
            playerController.TakeDamage(enemyData.ExplosionDamage);

        // A copy is walked: a victim released to the pool leaves activeEnemies at once, which
        // would shift the next enemy past the loop. Released victims are then skipped as inactive.
        EnemyController[] targets = activeEnemies.ToArray();
        for (int i = 0; i < targets.Length; i++)
        {
            EnemyController other = targets[i];
            if (other == null || other == this || other.isDying || !other.isActiveAndEnabled)
                continue;

            if ((other.rb.position - center).sqrMagnitude > radiusSqr)
                continue;

            other.TakeDamage(enemyData.ExplosionDamage, victimSpeed);
        }
    }

    /// <summary>
    /// With a collider, the test uses the collider point closest to the blast centre within the
    /// radius plus playerRadius. Example: a radius of 2 and a playerRadius of 0.4 allow 2.4; a
    /// centre inside the collider gives distance zero. Without a collider, it uses the player's
    /// centre.
    /// </summary>
    private bool IsPlayerInExplosionRadius(Vector2 center, float radius)
    {
        if (playerCollider != null)
        {
            Vector2 closestPlayerPoint = playerCollider.ClosestPoint(center);
            float maxDistance = radius + playerRadius;
            return (closestPlayerPoint - center).sqrMagnitude <= maxDistance * maxDistance;
        }

        if (playerTransform == null)
            return false;

        Vector2 toPlayer = (Vector2)playerTransform.position - center;
        return toPlayer.sqrMagnitude <= radius * radius;
    }

    /// <summary>
    /// Falls back to the death clip and volume when no explosion clip is set.
    /// </summary>
    private void PlayExplosionSound()
    {
        AudioClip clip = enemyData.ExplosionClip != null
            ? enemyData.ExplosionClip
            : enemyData.DeathClip;
        float volume = enemyData.ExplosionClip != null
            ? enemyData.ExplosionVolume
            : enemyData.DeathVolume;

        PlayDetachedSfx(clip, volume);
    }

    private void PlayDeathSound()
    {
        PlayDetachedSfx(enemyData?.DeathClip, enemyData != null ? enemyData.DeathVolume : 1f);
    }

    /// <summary>
    /// Plays on a separate object, so the sound continues after this enemy is hidden or pooled. It
    /// is 2D and shares this enemy's mixer group, and clips longer than one second are cut off when
    /// the object is destroyed.
    /// </summary>
    private void PlayDetachedSfx(AudioClip clip, float volume)
    {
        if (clip == null)
            return;

        GameObject sfxObject = new GameObject("EnemySfx")
        {
            transform = { position = transform.position }
        };

        AudioSource source = sfxObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        source.spatialBlend = 0f;

        if (sfxSource != null)
            source.outputAudioMixerGroup = sfxSource.outputAudioMixerGroup;

        source.PlayOneShot(clip, volume);
        Destroy(sfxObject, Mathf.Min(clip.length, MaxDetachedSfxDuration));
    }

    /// <summary>
    /// A zero or negative duration completes the death without waiting.
    /// </summary>
    private IEnumerator FinishDeathSequence(float animationDuration)
    {
        if (animationDuration > 0f)
            yield return new WaitForSeconds(animationDuration);

        deathRoutine = null;
        CompleteDeath();
    }

    private void SetVisualsVisible(bool visible)
    {
        if (spriteRenderer != null)
            spriteRenderer.enabled = visible;
    }

    /// <summary>
    /// Restarts the flash, so each new hit begins a full blink sequence.
    /// </summary>
    private void PlayHitFlash()
    {
        if (spriteRenderer == null)
            return;

        if (hitFlashRoutine != null)
            StopCoroutine(hitFlashRoutine);

        hitFlashRoutine = StartCoroutine(HitFlashRoutine());
    }

    /// <summary>
    /// Each blink ends on the original colour, so the sprite is never left tinted.
    /// </summary>
    private IEnumerator HitFlashRoutine()
    {
        for (int i = 0; i < HitFlashBlinkCount; i++)
        {
            spriteRenderer.color = HitFlashColor;
            yield return new WaitForSeconds(HitFlashBlinkInterval);

            RestoreSpriteColor();
            yield return new WaitForSeconds(HitFlashBlinkInterval);
        }

        hitFlashRoutine = null;
    }

    private void RestoreSpriteColor()
    {
        if (spriteRenderer != null)
            spriteRenderer.color = originalSpriteColor;
    }

    private void StopHitFlash()
    {
        if (hitFlashRoutine != null)
        {
            StopCoroutine(hitFlashRoutine);
            hitFlashRoutine = null;
        }

        RestoreSpriteColor();
    }

    /// <summary>
    /// Hides the sprite, then drops orbs at the current position and notifies listeners before the
    /// object is released or destroyed.
    /// </summary>
    private void CompleteDeath()
    {
        SetVisualsVisible(false);
        SpawnExperienceOrbs();
        SpawnHealthOrb();
        Died?.Invoke(this);

        if (poolPrefab != null)
            ObjectPool.Release(poolPrefab, gameObject);
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Uses the circle radius times the larger lossy scale axis; for example, a radius of 0.5 at a
    /// scale of (2, 1.5) gives 1.0. For other shapes, it uses the larger half-extent of the world
    /// bounds.
    /// </summary>
    private static float GetColliderRadius(Collider2D collider, Transform targetTransform)
    {
        if (collider == null || targetTransform == null)
            return DefaultRadius;

        if (collider is CircleCollider2D circleCollider)
        {
            float scale = Mathf.Max(targetTransform.lossyScale.x,
                targetTransform.lossyScale.y);
            return circleCollider.radius * scale;
        }

        Bounds bounds = collider.bounds;
        return Mathf.Max(bounds.extents.x, bounds.extents.y);
    }

    private void SpawnExperienceOrbs()
    {
        if (enemyData == null || enemyData.ExperienceOrbPrefab == null)
            return;

        // The integer Random.Range excludes its upper bound, so the +1 makes the maximum
        // inclusive; a minimum of 1 and a maximum of 3 give 1 to 3 orbs.
        int orbCount = UnityEngine.Random.Range(
            enemyData.MinExperienceOrbs,
            enemyData.MaxExperienceOrbs + 1);

        if (orbCount <= 0)
            return;

        // At most one orb is large, chosen uniformly when the roll beats LargeExperienceOrbChance.
        int largeOrbIndex = UnityEngine.Random.value
                            < enemyData.LargeExperienceOrbChance
            ? UnityEngine.Random.Range(0, orbCount)
            : -1;

        for (int i = 0; i < orbCount; i++)
        {
            Vector2 offset = UnityEngine.Random.insideUnitCircle
                             * enemyData.ExperienceOrbScatterRadius;

            Vector3 orbPosition = transform.position + (Vector3)offset;

            GameObject orb = ObjectPool.Get(
                enemyData.ExperienceOrbPrefab,
                orbPosition,
                Quaternion.identity);

            if (orb.TryGetComponent(out ExperienceOrb experienceOrb))
                experienceOrb.Initialize(
                    enemyData.ExperienceOrbPrefab,
                    i == largeOrbIndex);
        }
    }

    private void SpawnHealthOrb()
    {
        if (enemyData == null || enemyData.HealthOrbPrefab == null)
            return;

        // Drops when Random.value falls below the chance; for example, 0.25 drops roughly one time
        // in four. The scatter reuses the experience orb radius.
        if (UnityEngine.Random.value >= enemyData.HealthOrbDropChance)
            return;

        Vector2 offset = UnityEngine.Random.insideUnitCircle
                         * enemyData.ExperienceOrbScatterRadius;
        Vector3 orbPosition = transform.position + (Vector3)offset;

        GameObject healthOrb = ObjectPool.Get(
            enemyData.HealthOrbPrefab,
            orbPosition,
            Quaternion.identity);

        if (healthOrb.TryGetComponent(out HealthOrb healthOrbComponent))
            healthOrbComponent.Initialize(enemyData.HealthOrbPrefab);
    }

    /// <summary>
    /// Draws the explosion radius in the editor when an explosive enemy is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (enemyData == null || !enemyData.IsExplosive)
            return;

        Vector3 center = transform.position;
        center.z = 0f;
        Gizmos.color = new Color(1f, 0.3f, 0.15f, 0.95f);
        DrawGizmoCircle(center, enemyData.ExplosionRadius);
    }

    /// <summary>
    /// Draws a closed polyline: at the last segment the angle is 2π, which lands back on the
    /// starting point.
    /// </summary>
    private static void DrawGizmoCircle(Vector3 center, float radius, int segments = 48)
    {
        Vector3 prev = center + new Vector3(radius, 0f, 0f);

        for (int i = 1; i <= segments; i++)
        {
            float angle = i / (float)segments * Mathf.PI * 2f;
            Vector3 next = center + new Vector3(
                Mathf.Cos(angle) * radius,
                Mathf.Sin(angle) * radius,
                0f);
            Gizmos.DrawLine(prev, next);
            prev = next;
        }
    }
}
