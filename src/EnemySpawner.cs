/*
 * Spawns pooled enemies around the player on a coroutine timer, picking each enemy type by a
 * weighted random roll and each position by random sampling in a ring around the player. The delay
 * between spawns comes from a per-minute profile chosen by elapsed time, taken from the zone
 * boundary if one is set and otherwise from Time.time. Each profile speeds spawning up for a wave
 * at the end of its minute. A live-enemy count caps how many enemies exist at once: each spawn
 * raises it and each Died event lowers it. A timer reset by NotifyPlayerRespawned holds entries
 * back until their unlock delay has passed.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    /// <summary>
    /// One spawnable enemy type. Its data and prefab are passed to the spawned controller, its
    /// weight is its relative share of the random pick, and its delay is the number of seconds
    /// after a respawn before it can be picked.
    /// </summary>
    [Serializable]
    public class EnemySpawnEntry
    {
        [SerializeField] private EnemyData enemyData;
        [SerializeField] private GameObject enemyPrefab;
        [SerializeField] private float spawnWeight = 1f;
        /// <summary>
        /// Compared with timeSinceRespawn in IsEntryAvailable; 0 makes the entry available at once.
        /// </summary>
        [SerializeField] private float unlockDelayAfterRespawn;

        public EnemyData EnemyData => enemyData;
        public GameObject EnemyPrefab => enemyPrefab;
        public float SpawnWeight => spawnWeight;
        public float UnlockDelayAfterRespawn => unlockDelayAfterRespawn;
    }

    /// <summary>
    /// Настройка спавна на одну минуту (60 секунд) выживания.
    /// </summary>
    [Serializable]
    public class SpawnMinuteProfile
    {
        [Tooltip("Интервал между спавнами в спокойной части минуты.")]
        [SerializeField] private float calmInterval = 2.5f;

        [Tooltip("Интервал между спавнами во время волны.")]
        [SerializeField] private float waveInterval = 0.35f;

        [Tooltip("Длительность волны в конце минуты (сек). 0 = без волны.")]
        [SerializeField] private float waveDuration = 20f;

        public float GetSpawnInterval(float secondInMinute, float minuteDuration)
        {
            return IsWavePhase(secondInMinute, minuteDuration) ? waveInterval : calmInterval;
        }

        /// <summary>
        /// With minuteDuration 60 and waveDuration 20, waveStart is 40, so seconds 40 to 60 are the
        /// wave. The Min stops a wave longer than the minute from pushing the start below zero;
        /// such a wave covers the whole minute instead.
        /// </summary>
        public bool IsWavePhase(float secondInMinute, float minuteDuration)
        {
            if (waveDuration <= 0f)
            {
                return false;
            }

            float waveStart = minuteDuration - Mathf.Min(waveDuration, minuteDuration);
            return secondInMinute >= waveStart;
        }

        /// <summary>
        /// Runs from OnValidate. The order matters: calmInterval is raised against waveInterval
        /// only after waveInterval has been floored at 0.1 s, so the calm part is never faster than
        /// the wave.
        /// </summary>
        public void Validate(float minuteDuration)
        {
            waveInterval = Mathf.Max(0.1f, waveInterval);
            calmInterval = Mathf.Max(waveInterval, calmInterval);
            waveDuration = Mathf.Clamp(waveDuration, 0f, minuteDuration);
        }
    }

    /// <summary>
    /// Null entries and entries missing data or a prefab are skipped both when prewarming and when
    /// picking.
    /// </summary>
    [SerializeField] private EnemySpawnEntry[] spawnEntries;

    [SerializeField] private Transform player;
    [SerializeField] private PlayerPerks playerPerks;

    /// <summary>
    /// TryGetSpawnPosition passes these radii to Random.Range as given. OnDrawGizmos sorts them, so
    /// the drawing stays right even if they are swapped.
    /// </summary>
    [SerializeField] private float minSpawnDistance = 8f;
    [SerializeField] private float maxSpawnDistance = 12f;
    [SerializeField] private int maxEnemies = 20;

    [Header("Spawn Timing")]
    [SerializeField] private float minuteDuration = 60f;
    /// <summary>
    /// Indexed by minute number; minutes past the end of the array reuse the last profile.
    /// </summary>
    [SerializeField] private SpawnMinuteProfile[] minuteProfiles;

    [SerializeField] private ZoneBoundaryController zoneBoundary;
    [SerializeField] private EnemyPathfinder2D enemyPathfinder;
    [SerializeField] private bool requireWalkableSpawn = true;
    /// <summary>
    /// Number of random positions tried on each spawn tick; at least one is always tried.
    /// </summary>
    [SerializeField] private int maxSpawnAttempts = 20;

    [SerializeField] private int prewarmCountPerEntry = 8;

    /// <summary>
    /// Raised in TrySpawnEnemy, lowered in HandleEnemyDied and set to zero by ClearAllEnemies;
    /// compared with maxEnemies before each spawn.
    /// </summary>
    private int activeEnemyCount;
    private float timeSinceRespawn;

    private Coroutine spawnRoutine;

    [Header("Gizmos")]
    [SerializeField] private Color spawnAreaColor = new Color(0.2f, 1f, 0.3f, 0.25f);
    [SerializeField] private Color exclusionAreaColor = new Color(1f, 0.3f, 0.3f, 0.2f);
    [SerializeField] private Color spawnBorderColor = new Color(0.2f, 1f, 0.3f, 0.9f);
    [SerializeField] private Color exclusionBorderColor = new Color(1f, 0.3f, 0.3f, 0.9f);
    [SerializeField] private bool showSpawnAreaGizmos = true;

    /// <summary>
    /// Fills in missing references from the player and from this object, then prewarms the pools
    /// before the spawn loop starts in OnEnable.
    /// </summary>
    private void Awake()
    {
        if (playerPerks == null && player != null)
        {
            player.TryGetComponent(out playerPerks);
        }

        if (enemyPathfinder == null)
        {
            TryGetComponent(out enemyPathfinder);
        }

        PrewarmEnemyPools();
    }

    private void PrewarmEnemyPools()
    {
        if (prewarmCountPerEntry <= 0 || spawnEntries == null)
        {
            return;
        }

        foreach (EnemySpawnEntry entry in spawnEntries)
        {
            if (entry?.EnemyPrefab != null)
            {
                ObjectPool.Prewarm(entry.EnemyPrefab, prewarmCountPerEntry);
            }
        }
    }

    private void OnEnable()
    {
        // Each enable starts a new loop, and OnDisable stops the one stored here.
        spawnRoutine = StartCoroutine(SpawnLoop());
    }

    private void OnDisable()
    {
        if (spawnRoutine != null)
        {
            StopCoroutine(spawnRoutine);
        }
    }

    private void Update()
    {
        timeSinceRespawn += Time.deltaTime;
    }

    public void NotifyPlayerRespawned()
    {
        timeSinceRespawn = 0f;
    }

    /// <summary>
    /// Tries a spawn at once, then waits the interval for the current time. A failed or skipped
    /// attempt still waits the full interval before the next try.
    /// </summary>
    private IEnumerator SpawnLoop()
    {
        while (true)
        {
            TrySpawnEnemy();
            yield return new WaitForSeconds(GetCurrentSpawnInterval());
        }
    }

    private float GetCurrentSpawnInterval()
    {
        float elapsedTime = GetWaveClockTime();
        ResolveMinute(elapsedTime, out SpawnMinuteProfile profile, out float secondInMinute);
        return profile.GetSpawnInterval(secondInMinute, minuteDuration);
    }

    /// <summary>
    /// With minuteDuration 60 and elapsed time 135, minuteIndex is 2 and secondInMinute is 15, so
    /// profile 2 is used fifteen seconds into its minute.
    /// </summary>
    private void ResolveMinute(float elapsedTime, out SpawnMinuteProfile profile, out float secondInMinute)
    {
        int minuteIndex = minuteDuration > 0f
            ? Mathf.FloorToInt(elapsedTime / minuteDuration)
            : 0;

        secondInMinute = minuteDuration > 0f
            ? elapsedTime - minuteIndex * minuteDuration
            : 0f;

        profile = GetProfileForMinute(minuteIndex);
    }

    private SpawnMinuteProfile GetProfileForMinute(int minuteIndex)
    {
        if (minuteProfiles == null || minuteProfiles.Length == 0)
        {
            // A fresh profile with default values: a 2.5 s calm interval, a 0.35 s wave interval
            // and a 20 s wave.
            return new SpawnMinuteProfile();
        }

        int profileIndex = Mathf.Clamp(minuteIndex, 0, minuteProfiles.Length - 1);
        return minuteProfiles[profileIndex];
    }

    private float GetWaveClockTime()
    {
        return zoneBoundary != null ? zoneBoundary.ElapsedTime : Time.time;
    }

    private void OnValidate()
    {
        // Raised to at least 1 before the profiles clamp their wave length against it.
        minuteDuration = Mathf.Max(1f, minuteDuration);

        if (minuteProfiles == null)
        {
            return;
        }

        for (int i = 0; i < minuteProfiles.Length; i++)
        {
            minuteProfiles[i]?.Validate(minuteDuration);
        }
    }

    private void TrySpawnEnemy()
    {
        // Pause, a missing player or a full enemy count skip this tick without any pool access.
        if (GameplayPause.IsActive || player == null || activeEnemyCount >= maxEnemies)
        {
            return;
        }

        if (!TryPickSpawnEntry(out EnemySpawnEntry selectedEntry))
        {
            return;
        }

        if (!TryGetSpawnPosition(out Vector2 spawnPosition))
        {
            return;
        }

        GameObject enemyObject = ObjectPool.Get(selectedEntry.EnemyPrefab, spawnPosition, Quaternion.identity);
        // A pooled object without an EnemyController goes straight back to the pool and is not
        // counted.
        if (!enemyObject.TryGetComponent(out EnemyController enemyController))
        {
            ObjectPool.Release(selectedEntry.EnemyPrefab, enemyObject);
            return;
        }

        enemyController.Initialize(selectedEntry.EnemyData, player, selectedEntry.EnemyPrefab, enemyPathfinder);
        // ForceDespawn returns enemies to the pool without raising Died, so a reused pooled enemy
        // can still hold the handler; removing it first keeps each death counted once.
        enemyController.Died -= HandleEnemyDied;
        enemyController.Died += HandleEnemyDied;
        activeEnemyCount++;
    }

    /// <summary>
    /// Makes two passes over the same availability filter, so the total matches the weights walked.
    /// With weights 1 and 3 the total is 4. A roll of 2.5 leaves 1.5 after the first entry and
    /// continues, then leaves -0.5 after the second, which is picked.
    /// </summary>
    private bool TryPickSpawnEntry(out EnemySpawnEntry selectedEntry)
    {
        selectedEntry = null;

        if (spawnEntries == null || spawnEntries.Length == 0)
        {
            return false;
        }

        float totalWeight = 0f;

        foreach (EnemySpawnEntry entry in spawnEntries)
        {
            if (!IsEntryAvailable(entry))
            {
                continue;
            }

            totalWeight += Mathf.Max(0f, entry.SpawnWeight);
        }

        if (totalWeight <= 0f)
        {
            return false;
        }

        // Negative weights were floored to zero above, so a zero-weight entry adds nothing to the
        // range.
        float roll = UnityEngine.Random.Range(0f, totalWeight);

        foreach (EnemySpawnEntry entry in spawnEntries)
        {
            if (!IsEntryAvailable(entry))
            {
                continue;
            }

            float entryWeight = Mathf.Max(0f, entry.SpawnWeight);
            roll -= entryWeight;

            if (roll > 0f)
            {
                continue;
            }

            selectedEntry = entry;
            return true;
        }

        // Reached only if float rounding leaves a small positive remainder after every entry.
        return false;
    }

    private bool IsEntryAvailable(EnemySpawnEntry entry)
    {
        if (entry == null || entry.EnemyData == null || entry.EnemyPrefab == null)
        {
            return false;
        }

        return timeSinceRespawn >= entry.UnlockDelayAfterRespawn;
    }

    private bool TryGetSpawnPosition(out Vector2 position)
    {
        position = default;

        if (player == null)
        {
            return false;
        }

        int attempts = Mathf.Max(1, maxSpawnAttempts);

        for (int i = 0; i < attempts; i++)
        {
            // The angle is uniform over a full turn and the distance uniform between the two
            // radii, giving a point on the ring around the player.
            float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float distance = UnityEngine.Random.Range(minSpawnDistance, maxSpawnDistance);
            Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
            Vector2 candidate = (Vector2)player.position + offset;

            if (!IsSpawnPositionValid(candidate))
            {
                continue;
            }

            position = candidate;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each check applies only when its component is assigned; without a zone boundary or
    /// pathfinder, any position passes.
    /// </summary>
    private bool IsSpawnPositionValid(Vector2 position)
    {
        if (zoneBoundary != null && !zoneBoundary.IsInsideInitialBoundary(position))
        {
            return false;
        }

        if (requireWalkableSpawn && enemyPathfinder != null && !enemyPathfinder.IsWalkable(position))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unsubscribes before counting, so one enemy's death lowers the count once. It then credits
    /// the kill to perks and, if present, to the player's run stats.
    /// </summary>
    private void HandleEnemyDied(EnemyController enemy)
    {
        enemy.Died -= HandleEnemyDied;
        // Clamped at zero so a stray death can never leave the count negative.
        activeEnemyCount = Mathf.Max(0, activeEnemyCount - 1);
        playerPerks?.RegisterEnemyKill();

        if (player != null && player.TryGetComponent(out PlayerRunStats playerRunStats))
        {
            playerRunStats.RegisterKill();
        }
    }

    /// <summary>
    /// Sets the count to zero directly rather than waiting for Died events.
    /// </summary>
    public void ClearAllEnemies()
    {
        EnemyController.DestroyAllActive();
        activeEnemyCount = 0;
    }

    private void OnDrawGizmos()
    {
        if (!showSpawnAreaGizmos)
        {
            return;
        }

        if (player == null)
        {
            return;
        }

        Vector3 center = player.position;
        center.z = 0f;

        // The outer circle is the spawn border and the inner one marks the excluded area close to
        // the player.
        float innerRadius = Mathf.Min(minSpawnDistance, maxSpawnDistance);
        float outerRadius = Mathf.Max(minSpawnDistance, maxSpawnDistance);
        Gizmos.color = spawnBorderColor;
        DrawWireCircle(center, outerRadius);

        Gizmos.color = exclusionBorderColor;
        DrawWireCircle(center, innerRadius);
    }

    /// <summary>
    /// Draws a circle in the XY plane as a chain of straight segments. The loop runs up to i ==
    /// segments, so the last point lands back on the starting point at angle 0 and closes the
    /// circle.
    /// </summary>
    private static void DrawWireCircle(Vector3 center, float radius, int segments = 64)
    {
        Vector3 prevPoint = center + new Vector3(radius, 0f, 0f);

        for (int i = 1; i <= segments; i++)
        {
            float angle = (float)i / segments * Mathf.PI * 2f;
            Vector3 nextPoint = center + new Vector3(
                Mathf.Cos(angle) * radius,
                Mathf.Sin(angle) * radius,
                0f);

            Gizmos.DrawLine(prevPoint, nextPoint);
            prevPoint = nextPoint;
        }
    }
}
