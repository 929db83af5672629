/*
 * Runs a round built on a fixed number of lives, where each death resets the world and replays
 * earlier lives as ghosts. Awake sets the lives, loads the ghost archive and places the player at
 * the session spawn. Start subscribes to the zone timer and starts any ghosts already available. A
 * death reported through OnPlayerDeath runs a coroutine that spends a life, clears the world,
 * stores the dying life's recording, respawns the player and restarts every ghost one by one. The
 * timer finishing wins the round and freezes time, while running out of lives returns to the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelController : MonoBehaviour
{
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerExperience playerExperience;
    [SerializeField] private PlayerPerks playerPerks;
    [SerializeField] private PerkSelectionUI perkSelectionUI;
    [SerializeField] private PlayerSpawnPoints playerSpawnPoints;
    [SerializeField] private GhostController ghostPrefab;
    [SerializeField] private EnemySpawner enemySpawner;
    [SerializeField] private ZoneBoundaryController zoneBoundary;
    [SerializeField] private WinPanel winPanel;
    [SerializeField] private GhostReplayCatalog ghostReplayCatalog;
    [SerializeField] private float ghostSpawnInterval = 1f;
    [SerializeField] private int maxLives = 9;
    /// <summary>
    /// Caps how many archive entries are replayed, counted from the start of the archive's list.
    /// </summary>
    [SerializeField] private int maxArchivedGhosts = GhostArchiveSettings.MaxArchivedGhosts;
    /// <summary>
    /// Caps how many recordings from this scene are kept; the oldest are dropped first.
    /// </summary>
    [SerializeField] private int maxSessionGhosts = GhostArchiveSettings.MaxSessionGhosts;

    private readonly List<GhostRecording> sessionGhostRecordings = new();
    /// <summary>
    /// The list that is actually replayed: archived recordings first, then session ones; entry i is
    /// played by activeGhosts[i].
    /// </summary>
    private readonly List<GhostRecording> playbackGhostRecordings = new();
    /// <summary>
    /// Pool of ghost instances reused across respawns and resized to match playbackGhostRecordings
    /// before each replay.
    /// </summary>
    private readonly List<GhostController> activeGhosts = new();

    /// <summary>
    /// Handle of the running stagger coroutine so a restart can stop it; null when none is running.
    /// </summary>
    private Coroutine ghostSpawnRoutine;
    private int remainingLives;
    private bool hasWon;
    private bool isReturningToMenu;

    public int RemainingLives => remainingLives;
    public int MaxLives => maxLives;
    /// <summary>
    /// Once true, later death and timer events are ignored; neither flag is reset by this class.
    /// </summary>
    public bool IsRoundEnded => hasWon || isReturningToMenu;

    private void Awake()
    {
        remainingLives = maxLives;

        GhostArchive.Configure(ghostReplayCatalog);
        // Start's RebuildPlaybackGhosts reads what is loaded here, so this must happen first.
        GhostArchive.LoadForSession();
        CachePlayerExperience();

        PlacePlayerAtSessionSpawn();
    }

    private void Start()
    {
        // With no lives lost yet, this passes 0.
        UpdatePerkRarityBonus();

        if (zoneBoundary != null)
        {
            zoneBoundary.TimerFinished += OnTimerFinished;
        }

        RebuildPlaybackGhosts();
        // With no recordings there is nothing to replay, so no ghost coroutine starts.
        if (playbackGhostRecordings.Count > 0)
        {
            RestartAllGhostsStaggered();
        }
    }

    private void OnDestroy()
    {
        if (zoneBoundary != null)
        {
            zoneBoundary.TimerFinished -= OnTimerFinished;
        }
    }

    private void OnTimerFinished()
    {
        if (IsRoundEnded)
        {
            return;
        }

        hasWon = true;
        // The winning life is recorded too, so it can be replayed later.
        SaveCurrentLifeRecording();
        // A time scale of 0 also halts WaitForSeconds, so pending ghost spawns and delayed deaths
        // stay frozen; SceneTransition.LoadMenu sets it back to 1.
        Time.timeScale = 0f;
        if (winPanel != null)
        {
            winPanel.Show();
        }
    }

    public void OnPlayerDeath(GhostRecording recording, float delay = 0f)
    {
        if (IsRoundEnded)
        {
            return;
        }

        // Handled as a coroutine so the delay can be waited out in scaled time.
        StartCoroutine(HandlePlayerDeath(recording, delay));
    }

    private IEnumerator HandlePlayerDeath(GhostRecording recording, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // Checked again because the timer may have finished or the menu load begun during the
        // delay.
        if (IsRoundEnded)
        {
            yield break;
        }

        remainingLives--;

        // With maxLives 9, the ninth death takes lives from 1 to 0 and goes to the menu; that last
        // recording is not stored.
        if (remainingLives <= 0)
        {
            GoToMenu();
            yield break;
        }

        // Called after the decrement, so with 9 max and 7 left it passes 2 lives lost.
        UpdatePerkRarityBonus();

        ClearEnemies();
        ClearProjectiles();
        ClearExperienceOrbs();
        ClearHealthOrbs();
        ResetPlayerExperience();
        ResetPlayerPerks();
        ResetZoneBoundary();
        // Stored before ghosts restart, so the life that just ended is already in
        // playbackGhostRecordings when replay begins.
        AddGhostRecording(recording);
        RespawnPlayer();
        NotifyEnemySpawnerRespawn();
        RestartAllGhostsStaggered();
    }

    private void GoToMenu()
    {
        // Keeps repeated deaths or events from loading the menu more than once.
        if (isReturningToMenu)
        {
            return;
        }

        isReturningToMenu = true;
        SceneTransition.LoadMenu();
    }

    private void SaveCurrentLifeRecording()
    {
        // Without a recorder on the player, the winning life is simply not recorded.
        if (player == null || !player.TryGetComponent(out PlayerActionRecorder recorder))
        {
            return;
        }

        AddGhostRecording(recorder.FinishRecording());
    }

    private void AddGhostRecording(GhostRecording recording)
    {
        if (recording == null)
        {
            return;
        }

        // A recording with neither frames nor shots has nothing to replay and is skipped.
        if (recording.frames.Count == 0 && recording.shootEvents.Count == 0)
        {
            return;
        }

        sessionGhostRecordings.Add(recording);
        // With a cap of 3 and 3 stored, adding a fourth removes index 0; a cap of 0 or less
        // empties the list.
        while (sessionGhostRecordings.Count > maxSessionGhosts)
        {
            sessionGhostRecordings.RemoveAt(0);
        }

        // The archive is offered every kept recording regardless of the session cap, and the
        // result of TryAdd is ignored.
        GhostArchive.TryAdd(recording);
        RebuildPlaybackGhosts();
    }

    private void RebuildPlaybackGhosts()
    {
        playbackGhostRecordings.Clear();

        IReadOnlyList<GhostRecording> archivedGhosts = GhostArchive.GetArchivedRecordings();
        // With 5 archived and a cap of 3, the first 3 are taken.
        int archivedCount = Mathf.Min(maxArchivedGhosts, archivedGhosts.Count);
        for (int i = 0; i < archivedCount; i++)
        {
            playbackGhostRecordings.Add(archivedGhosts[i]);
        }

        for (int i = 0; i < sessionGhostRecordings.Count; i++)
        {
            playbackGhostRecordings.Add(sessionGhostRecordings[i]);
        }
    }

    private void RestartAllGhostsStaggered()
    {
        if (ghostSpawnRoutine != null)
        {
            // Stopping the old run keeps two coroutines from activating the same pool entries.
            StopCoroutine(ghostSpawnRoutine);
        }

        ghostSpawnRoutine = StartCoroutine(SpawnGhostsStaggered());
    }

    private IEnumerator SpawnGhostsStaggered()
    {
        PrepareGhostPool();

        for (int i = 0; i < playbackGhostRecordings.Count; i++)
        {
            // The wait comes before each ghost, so with an interval of 1 and 4 ghosts they appear
            // at 1, 2, 3 and 4 seconds of scaled time.
            yield return new WaitForSeconds(ghostSpawnInterval);

            GhostController ghost = activeGhosts[i];
            ghost.gameObject.SetActive(true);
            ghost.Initialize(playbackGhostRecordings[i]);
        }

        ghostSpawnRoutine = null;
    }

    private void PrepareGhostPool()
    {
        if (ghostPrefab == null)
        {
            return;
        }

        // Surplus ghosts are destroyed from the end of the list.
        while (activeGhosts.Count > playbackGhostRecordings.Count)
        {
            GhostController ghost = activeGhosts[^1];
            activeGhosts.RemoveAt(activeGhosts.Count - 1);
            Destroy(ghost.gameObject);
        }

        while (activeGhosts.Count < playbackGhostRecordings.Count)
        {
            GhostController ghost = Instantiate(ghostPrefab, Vector3.zero, Quaternion.identity);
            ghost.gameObject.SetActive(false);
            activeGhosts.Add(ghost);
        }

        // Reused ghosts from the previous life are hidden too, so each one reappears only when it
        // is initialized again in turn.
        foreach (GhostController ghost in activeGhosts)
        {
            ghost.gameObject.SetActive(false);
        }
    }

    private void ClearEnemies()
    {
        // The spawner is preferred when assigned; otherwise the static cleanup on EnemyController
        // is used.
        if (enemySpawner != null)
        {
            enemySpawner.ClearAllEnemies();
            return;
        }

        EnemyController.DestroyAllActive();
    }

    private void ClearProjectiles()
    {
        Projectile.ReleaseAll();
    }

    private void ClearExperienceOrbs()
    {
        ExperienceOrb.ClearAll();
    }

    private void ClearHealthOrbs()
    {
        HealthOrb.ClearAll();
    }

    private void ResetPlayerExperience()
    {
        CachePlayerExperience();

        if (playerExperience != null)
        {
            playerExperience.ResetExperience();
        }
    }

    private void CachePlayerExperience()
    {
        if (playerExperience == null && player != null)
        {
            // A reference set in the inspector wins; the component is looked up on the player only
            // when it is missing.
            player.TryGetComponent(out playerExperience);
        }
    }

    private void ResetPlayerPerks()
    {
        if (playerPerks == null && player != null)
        {
            player.TryGetComponent(out playerPerks);
        }

        if (playerPerks != null)
        {
            playerPerks.ClearPerks();
        }

        if (perkSelectionUI != null)
        {
            perkSelectionUI.ResetState();
        }
    }

    private void UpdatePerkRarityBonus()
    {
        if (perkSelectionUI != null)
        {
            perkSelectionUI.SetLivesLost(maxLives - remainingLives);
        }
    }

    private void NotifyEnemySpawnerRespawn()
    {
        if (enemySpawner != null)
        {
            enemySpawner.NotifyPlayerRespawned();
        }
    }

    private void ResetZoneBoundary()
    {
        if (zoneBoundary != null)
        {
            zoneBoundary.ResetBoundary();
        }
    }

    private void RespawnPlayer()
    {
        if (player == null)
        {
            return;
        }

        // Every respawn uses the same spawn, because PlayerSpawnPoints picks it only once.
        player.Respawn(GetSessionSpawnPosition());
    }

    private void PlacePlayerAtSessionSpawn()
    {
        if (player == null || playerSpawnPoints == null)
        {
            return;
        }

        player.transform.position = GetSessionSpawnPosition();
    }

    private Vector3 GetSessionSpawnPosition()
    {
        // Without spawn points, the world origin is used.
        return playerSpawnPoints != null ? playerSpawnPoints.SessionSpawnPosition : Vector3.zero;
    }
}
