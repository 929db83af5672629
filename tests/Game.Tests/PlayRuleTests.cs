/*
 * Tests the rules the player, weapon, projectile and enemy jobs rest on by stepping the loaded
 * game scene frame by frame with simulated mouse and key input. Each test first calls Load and
 * StopSpawner, so it starts from a fresh scene with no enemies. Tests can then place their own
 * objects and run frames. Every check reads state after a set number of simulated seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// The rules the player, weapon and enemy jobs rest on: recording gaps, fire modes, projectile
/// lifetimes, the pool and the pathfinder's limits.
/// </summary>
public class PlayRuleTests
{
    [Fact]
    public void PlayerActionRecorder_KeepsNoFramesWhilePausedOrDead()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        var recorder = player.GetComponent<PlayerActionRecorder>();
        Run(0.5f);
        GameplayPause.SetActive(true);
        Run(0.5f);
        GameplayPause.SetActive(false);
        Run(0.5f);
        var frames = recorder.FinishRecording().frames;
        // About one second of play runs unpaused, and the frame count must fit that second; the
        // half second spent paused adds no frames.
        Assert.InRange(frames.Count, 45, 55);
        // The frames recorded after the pause still carry times past one second, so the paused
        // span shows as a jump in the time stamps rather than being closed up.
        Assert.Contains(frames, f => f.time > 1f);
        Assert.DoesNotContain(frames, f => f.time > 0.55f && f.time < 0.95f);
    }

    [Fact]
    public void WeaponController_SingleShotsNeedFreshPresses_AndTheReloadKeyRefills()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var weapon = player.GetComponent<WeaponController>();
        player.GetComponent<PlayerPerks>().AddPerk(Perk("Boomstick"));
        Input.SetMousePosition(ScreenPoint(player.transform.position + Vector3.right));
        Input.SetMouseButton(0, true);
        Run(1f);
        // Holding the button for a full second spends one round, while five projectiles are in the
        // scene.
        Assert.Equal(5, weapon.CurrentAmmo);
        Assert.Equal(5, FindAll<Projectile>().Length);
        Input.SetMouseButton(0, false);
        Run(0.6f);
        Input.SetMouseButton(0, true);
        Run(0.1f);
        // Pressing again after the release spends exactly one more round.
        Assert.Equal(4, weapon.CurrentAmmo);
        Input.SetMouseButton(0, false);
        Input.SetKey(KeyCode.R, true);
        Run(0.1f);
        Input.SetKey(KeyCode.R, false);
        Run(1.2f);
        // The magazine is full again after the reload key and 1.2 seconds of waiting.
        Assert.Equal(6, weapon.CurrentAmmo);
        Assert.Equal(1f, weapon.MagazineFillAmount);
    }

    [Fact]
    public void Projectile_HoldsThroughAPause_ReturnsAfterItsLifetime_AndIsReusedByThePool()
    {
        Load();
        StopSpawner();
        var rifle = Catalog.FindWeapon("Rifle");
        var shot = ObjectPool.Get(rifle.ProjectilePrefab, Vector3.zero, Quaternion.identity);
        shot.GetComponent<Projectile>().Initialize(rifle.ProjectilePrefab, Vector2.up, 10f, 5f, ProjectileOwner.Player);
        Run(0.5f);
        var y = shot.transform.position.y;
        // The shot is at y = 5 after 0.5 seconds, which matches a speed of 10 along Vector2.up.
        Assert.Equal(5f, y, 0);
        GameplayPause.SetActive(true);
        Run(1f);
        Assert.Equal(y, shot.transform.position.y);
        GameplayPause.SetActive(false);
        // Unpaused time now totals 1.95 seconds and the shot is still active; by 2.05 seconds it
        // is gone, so the paused second never counted toward its lifetime.
        Run(1.45f);
        Assert.True(shot.activeSelf);
        Run(0.1f);
        Assert.False(shot.activeSelf);
        Assert.Same(shot, ObjectPool.Get(rifle.ProjectilePrefab, Vector3.zero, Quaternion.identity));

        // A pooled object that has been destroyed must be skipped, and Get then returns a live
        // instance.
        ObjectPool.Release(rifle.ProjectilePrefab, shot);
        Object.Destroy(shot);
        Run(0.02f);
        var fresh = ObjectPool.Get(rifle.ProjectilePrefab, Vector3.zero, Quaternion.identity);
        Assert.True(fresh != null && fresh.activeInHierarchy);
    }

    [Fact]
    public void EnemyPathfinder2D_EndsPathsAtTheGoal_AndGivesUpOnAWalledInOne()
    {
        Load();
        StopSpawner();
        var pathfinder = Find<EnemyPathfinder2D>();
        var path = new List<Vector2>();
        var below = new Vector2(0f, 2f);
        var above = new Vector2(0.3f, 6f);
        Assert.False(pathfinder.HasLineOfSight(below, above, 0.4f));
        Assert.True(pathfinder.HasLineOfSight(below, new Vector2(5f, 2f), 0.4f));
        Assert.True(pathfinder.TryFindPath(below, above, 0.4f, path));
        Assert.Equal(above, path[^1]);
        Assert.All(path, point => Assert.True(pathfinder.IsWalkable(point) || point == above));
        Assert.True(pathfinder.TryGetSteeringDirection(new Vector2(0f, 3f), above, 0.4f, out var direction));
        // The sideways part of the steering from (0, 3) shows it goes around what blocks the
        // straight line.
        Assert.True(Mathf.Abs(direction.x) > 0.4f);

        foreach (var (name, position, size) in new[]
        {
            ("Lid", new Vector2(0f, 12f), new Vector2(4f, 1f)), ("Floor", new Vector2(0f, 9f), new Vector2(4f, 1f)),
            ("West", new Vector2(-1.5f, 10.5f), new Vector2(1f, 4f)), ("East", new Vector2(1.5f, 10.5f), new Vector2(1f, 4f))
        })
        {
            // Using the obstacle layer makes the pathfinder treat each box as a wall. Together the
            // boxes close off the space x -1 to 1, y 9.5 to 11.5.
            var wall = new GameObject(name, typeof(BoxCollider2D)) { layer = GameScene.ObstacleLayer };
            wall.transform.position = position;
            wall.GetComponent<BoxCollider2D>().size = size;
        }

        Assert.False(pathfinder.TryFindPath(below, new Vector2(0f, 10.5f), 0.4f, path));
        // A failed search leaves the list empty, even though the earlier search had filled it.
        Assert.Empty(path);
    }
}
