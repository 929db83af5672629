/*
 * Tests the arena's zone, enemy spawner and round rules by loading the game scene, advancing
 * simulated time by given spans and checking positions, counts, health and the active scene. Each
 * test starts from Load and often isolates one rule by rewriting private fields through Host.Set
 * and Host.Get. It then alternates Run calls with assertions, so the order of those calls is the
 * timeline under test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestGame;

/// <summary>
/// The rules the arena jobs rest on: the zone's plan and damage, the spawner's timing, the round's
/// last life.
/// </summary>
public class ArenaRuleTests
{
    [Fact]
    public void Zone_FollowsTheSpawnRouteThenBranches_OrPicksAtRandomWithoutARoute()
    {
        var firstTargets = new HashSet<string>();
        // Twelve seeds are taken as enough for the random branch to pick each first target at
        // least once. The final check needs exactly EastZone and WestZone among the runs that did
        // not start at SpawnA.
        foreach (var seed in Enumerable.Range(1, 12))
        {
            Load(seed: seed);
            Run(0.02f);
            var plan = Find<ZoneBoundaryController>().SessionPlan.Select(t => t.name).ToArray();
            Assert.Equal("FinalZone", plan[1]);
            if (Find<PlayerSpawnPoints>().SessionSpawnPoint.name == "SpawnA")
            {
                Assert.Equal("WestZone", plan[0]);
            }
            else
            {
                firstTargets.Add(plan[0]);
            }
        }

        // Sorting makes the set comparable with the ordered array.
        Assert.Equal(new[] { "EastZone", "WestZone" }, firstTargets.OrderBy(n => n));
    }

    [Fact]
    public void Zone_LerpsEachPhaseAndHoldsBetweenThem()
    {
        Load();
        StopSpawner();
        var zone = Find<ZoneBoundaryController>();
        Run(25f);
        var first = zone.SessionPlan[0].GetWorldBounds();
        Assert.True(zone.IsShrinking);
        // Halfway from the 20-wide start to the 14-wide first target.
        var expectedMaxX = Mathf.Lerp(10f, first.max.x, 0.5f);
        // The probes 0.05 to either side pin the moving edge to within a tenth of a unit of the
        // expected value.
        Assert.True(zone.IsInsideCurrentZone(new Vector2(expectedMaxX - 0.05f, 0f)));
        Assert.False(zone.IsInsideCurrentZone(new Vector2(expectedMaxX + 0.05f, 0f)));
        // Ten more seconds pass the end of the first phase. The edge is then found at the first
        // target's max.x while the zone is not shrinking, rather than moving on toward FinalZone.
        Run(10f);
        Assert.False(zone.IsShrinking);
        Assert.True(zone.IsInsideCurrentZone(new Vector2(first.max.x - 0.05f, 0f)));
        Assert.False(zone.IsInsideCurrentZone(new Vector2(first.max.x + 0.05f, 0f)));
    }

    [Fact]
    public void Zone_ShrinksUniformlyWithoutPhases_AndHurtsOutsideInTicks()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        var zone = Find<ZoneBoundaryController>();
        // With the phases emptied, the zone shrinks on its own uniform schedule. The corner probe
        // at (8.4, 8.4) checks both axes at once.
        Host.Set(zone, "shrinkPhases", new ZoneShrinkPhase[0]);
        Host.Set(zone, "shrinkDelay", 30f);
        Run(60f);
        // Half of the 30 s window: 15% of the 20-wide zone is gone, 8.5 each side of the centre.
        Assert.True(zone.IsInsideCurrentZone(new Vector2(8.4f, 8.4f)));
        Assert.False(zone.IsInsideCurrentZone(new Vector2(8.6f, 0f)));

        var health = player.CurrentHealth;
        player.transform.position = new Vector3(9f, 0f, 0f);
        // Traced: one 5-point hit on the first 0.02 s step outside, none more by 0.47 s, and a
        // second by 0.57 s. So the tick interval lies between those two times.
        Run(0.02f);
        Assert.Equal(health - 5f, player.CurrentHealth, 3);
        Run(0.45f);
        Assert.Equal(health - 5f, player.CurrentHealth, 3);
        Run(0.1f);
        Assert.Equal(health - 10f, player.CurrentHealth, 3);
        player.transform.position = Vector3.zero;
        Run(1f);
        Assert.Equal(health - 10f, player.CurrentHealth, 3);
    }

    [Fact]
    public void EnemySpawner_WaitsForUnlockDelays_AndSpawnsFasterInTheWave()
    {
        Load();
        var player = SturdyPlayer();
        var spawner = Find<EnemySpawner>();
        var entries = Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries");
        // With the first entry's weight at zero, only the second entry can spawn. The quiet first
        // 9.9 s therefore come from that entry's unlock delay.
        Host.Set(entries[0], "spawnWeight", 0f);
        spawner.ClearAllEnemies();
        Run(9.9f);
        Assert.Empty(FindAll<EnemyController>());
        // RunUntil is given 2 s, so the first spawn must land between 9.9 and 11.9 s.
        Assert.True(RunUntil(() => FindAll<EnemyController>().Length > 0, 2f));
        spawner.ClearAllEnemies();
        // A respawn restarts the unlock delay: another 9.5 s pass with no enemy.
        spawner.NotifyPlayerRespawned();
        Run(9.5f);
        Assert.Empty(FindAll<EnemyController>());

        Load();
        SturdyPlayer();
        spawner = Find<EnemySpawner>();
        Host.Set(spawner, "maxEnemies", 100);
        Host.Set(spawner, "minuteDuration", 10f);
        Host.Set(Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries")[1], "spawnWeight", 0f);
        // A 10 s minute with a 5 s wave puts the first 4.9 s in the calm part and the next 5 s in
        // the wave. Only the first entry can spawn here.
        Host.Set(Host.Get<EnemySpawner.SpawnMinuteProfile[]>(spawner, "minuteProfiles")[0], "waveDuration", 5f);
        Run(4.9f);
        var calm = FindAll<EnemyController>().Length;
        Run(5f);
        var wave = FindAll<EnemyController>().Length - calm;
        // 1.5 s apart in the calm half of the minute, 0.6 s apart in the wave half.
        Assert.InRange(calm, 3, 4);
        Assert.InRange(wave, 6, 8);
    }

    [Fact]
    public void EnemySpawner_PicksEntriesByTheirWeights()
    {
        Load();
        SturdyPlayer();
        var spawner = Find<EnemySpawner>();
        var entries = Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries");
        // Bombs that do not explode, so every spawn stays countable.
        Host.Set(entries[1].EnemyData, "isExplosive", false);
        Host.Set(entries[1], "unlockDelayAfterRespawn", 0f);
        Host.Set(spawner, "maxEnemies", 200);
        // A wave as long as the 60 s minute keeps the faster spacing throughout, so 36 s at about
        // 0.6 s apart gives roughly 60 spawns.
        Host.Set(Host.Get<EnemySpawner.SpawnMinuteProfile[]>(spawner, "minuteProfiles")[0], "waveDuration", 60f);
        Run(36f);
        var walkers = FindAll<EnemyController>().Count(e => e.name == "WalkerEnemy(Clone)");
        var bombs = FindAll<EnemyController>().Count(e => e.name == "BombEnemy(Clone)");
        // Weights 3 and 1: about three walkers to each bomb over some 60 spawns.
        Assert.InRange(walkers + bombs, 55, 62);
        Assert.InRange(walkers / (float)bombs, 2f, 4.5f);
    }

    [Fact]
    public void EnemySpawner_CountsEachDeathOnce_AndHoldsTheCapWithReusedEnemies()
    {
        Load();
        var player = SturdyPlayer();
        var spawner = Find<EnemySpawner>();
        Host.Set(Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries")[1], "spawnWeight", 0f);
        // No orbs picked up, so no perk panel pauses the spawner.
        player.GetComponent<ExperienceCollector>().enabled = false;
        Run(10f);
        // As a respawn does: the pooled enemies come back without raising Died.
        spawner.ClearAllEnemies();
        Run(30f);
        var stats = player.GetComponent<PlayerRunStats>();
        var kills = stats.KillCount;
        // Six enemies spawned after the clear are killed outright. The kill count must rise by
        // exactly six, one per death.
        foreach (var enemy in FindAll<EnemyController>().Take(6))
        {
            enemy.TakeDamage(1000f);
        }

        Run(1f);
        Assert.Equal(kills + 6, stats.KillCount);
        Run(20f);
        // Twenty seconds later the spawner has refilled to exactly 12 live enemies and not beyond,
        // the cap this test expects.
        Assert.Equal(12, FindAll<EnemyController>().Length);
    }

    [Fact]
    public void LevelController_TheLastLifeLoadsTheMenu_AndADeathAfterTheWinIsIgnored()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        // Three deaths, each followed by 1.1 s, use up the lives. The Game scene must still be
        // active before each death.
        for (var life = 0; life < 3; life++)
        {
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            player.TakeDamage(1000f);
            Run(1.1f);
        }

        Assert.Equal("Menu", SceneManager.GetActiveScene().name);

        Load();
        StopSpawner();
        player = Find<PlayerController>();
        var zone = Find<ZoneBoundaryController>();
        // A 0.5 s countdown lets the round reach its win within the 0.6 s run.
        Host.Set(zone, "countdownDuration", 0.5f);
        Run(0.6f);
        player.TakeDamage(1000f);
        // The time scale is set back to 1 so the 1.5 s run advances game time, whatever the win
        // did to it.
        Time.timeScale = 1f;
        Run(1.5f);
        // The death after the win leaves all three lives, yet the player still counts as dead.
        Assert.Equal(3, Find<LevelController>().RemainingLives);
        Assert.True(player.IsDead);
    }
}
