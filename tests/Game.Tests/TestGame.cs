using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// The game keeps static state (pause, pools, archive), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the example's scenes afresh for a test, with its own data folder, and steps frames.
/// </summary>
public static class TestGame
{
    public static string Load(string scene = "Game", int seed = 1)
    {
        Host.Reset();
        GameplayPause.SetActive(false);
        Program.RegisterScenes();
        UnityEngine.Random.InitState(seed);
        Screen.SetResolution(1280, 720, false);
        var folder = Path.Combine(Path.GetTempPath(), "ghost-game-tests", Guid.NewGuid().ToString("N"));
        Host.SetPersistentDataPath(folder);
        SceneManager.LoadScene(scene);
        return folder;
    }

    public static void Run(float seconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(seconds / Program.FrameTime); i++)
        {
            Host.Step(Program.FrameTime);
        }
    }

    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(maxSeconds / Program.FrameTime); i++)
        {
            if (condition())
            {
                return true;
            }

            Host.Step(Program.FrameTime);
        }

        return condition();
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    /// <summary>Stops the spawner and clears its first enemy, so only those a test places are in the arena.</summary>
    public static void StopSpawner()
    {
        var spawner = Find<EnemySpawner>();
        spawner.enabled = false;
        spawner.ClearAllEnemies();
    }

    /// <summary>A player that outlives the enemies' contact damage during a test.</summary>
    public static PlayerController SturdyPlayer()
    {
        var player = Find<PlayerController>();
        Host.Set(player, "baseMaxHealth", 100000f);
        player.Heal(100000f);
        return player;
    }

    public static EnemyController SpawnEnemy(int entry, Vector2 position)
    {
        var spawner = Find<EnemySpawner>();
        var spawnEntry = Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries")[entry];
        var enemy = ObjectPool.Get(spawnEntry.EnemyPrefab, position, Quaternion.identity).GetComponent<EnemyController>();
        enemy.Initialize(spawnEntry.EnemyData, Find<PlayerController>().transform, spawnEntry.EnemyPrefab,
            spawner.GetComponent<EnemyPathfinder2D>());
        return enemy;
    }

    public static GhostReplayCatalog Catalog => Host.Get<GhostReplayCatalog>(Find<LevelController>(), "ghostReplayCatalog");

    public static PerkData Perk(string name) => Catalog.FindPerk(name);

    public static Vector3 ScreenPoint(Vector2 world) => Camera.main.WorldToScreenPoint(world);

    public static int ActiveCount(string name) => FindAll<Transform>().Count(t => t.name == name);
}
