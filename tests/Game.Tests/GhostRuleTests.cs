/*
 * Checks the ghost pieces under the jobs one rule at a time: the archive's file handling and
 * ranking, the serializer's round trip of assets by name, the controller's timed replay, and the
 * menu ghost's sprite and speed rules. Each test starts from TestGame's Load, advances frames with
 * Run or RunUntil, and reads private fields through Host by field name. A renamed serialized field
 * therefore breaks these tests before any rule does. The Recording helper at the bottom gives the
 * archive test recordings that differ only in length.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// The rules the ghost jobs rest on: the archive, the serializer, the replay and the menu ghost's
/// walk cycle.
/// </summary>
public class GhostRuleTests
{
    [Fact]
    public void GhostArchive_KeepsTheFourBestByScore_AndSurvivesABrokenFile()
    {
        var folder = Load();
        var path = Path.Combine(folder, "ghost_archive.json");
        // A file that is not JSON must not throw on load; the archive simply starts empty.
        File.WriteAllText(path, "{ not json");
        GhostArchive.LoadForSession();
        Assert.Empty(GhostArchive.GetArchivedRecordings());

        // A blank recording, with no frames and zero duration, is offered first. The file still
        // holding the broken text afterwards shows that this add did not rewrite it.
        GhostArchive.TryAdd(new GhostRecording());
        Assert.Equal("{ not json", File.ReadAllText(path));
        foreach (var duration in new[] { 30f, 10f, 50f, 20f, 40f })
        {
            GhostArchive.TryAdd(Recording(duration));
        }

        // Reloading reads the ranking back from disk, so the check covers what was written, not
        // only what is in memory. Of the five recordings the one lasting 10 is dropped, and the
        // rest come back best first.
        GhostArchive.LoadForSession();
        Assert.Equal(new[] { 50f, 40f, 30f, 20f }, GhostArchive.GetArchivedRecordings().Select(r => r.duration));
    }

    [Fact]
    public void GhostRecordingSerializer_RoundTripsAssetsByName_AndDropsUnknownOnes()
    {
        Load();
        var catalog = Catalog;
        var recording = Recording(12f);
        recording.weaponData = catalog.FindWeapon("Shotgun");
        recording.shootEvents.Add(new GhostShootEvent { time = 1f, direction = Vector2.up, weaponData = catalog.FindWeapon("Rifle") });
        recording.audioEvents.Add(new GhostAudioEvent { time = 1f, clip = catalog.FindAudio("RifleShot"), volume = 0.5f, pitch = 1.2f });
        recording.perkEvents.Add(new GhostPerkEvent { time = 2f, perk = catalog.FindPerk("Swift") });
        // A perk made outside the catalog has no entry to resolve by name, so it must come back
        // null. The named assets, by contrast, come back as the very same catalog objects.
        recording.perkEvents.Add(new GhostPerkEvent { time = 3f, perk = GameScene.Perk("Unlisted", PerkRarity.Common) });

        var json = JsonUtility.ToJson(GhostRecordingSerializer.ToSerializable(recording, catalog));
        var data = JsonUtility.FromJson<SerializableGhostRecording>(json);
        Assert.Equal(recording.ComputeScore(), data.score);
        var back = GhostRecordingSerializer.FromSerializable(data, catalog);
        Assert.Same(catalog.FindWeapon("Shotgun"), back.weaponData);
        Assert.Same(catalog.FindWeapon("Rifle"), back.shootEvents[0].weaponData);
        Assert.Equal(Vector2.up, back.shootEvents[0].direction);
        Assert.Same(catalog.FindAudio("RifleShot"), back.audioEvents[0].clip);
        Assert.Equal(1.2f, back.audioEvents[0].pitch);
        Assert.Same(catalog.FindPerk("Swift"), back.perkEvents[0].perk);
        Assert.Null(back.perkEvents[1].perk);
        Assert.Equal(recording.frames[1].position, back.frames[1].position);
        // With no catalog nothing can be looked up, and the weapon is left null.
        Assert.Null(GhostRecordingSerializer.FromSerializable(data, null).weaponData);
    }

    [Fact]
    public void GhostController_InterpolatesFrames_TakesPerksBeforeShots_HoldsThroughAPauseAndEnds()
    {
        Load();
        StopSpawner();
        var rifle = Catalog.FindWeapon("Rifle");
        var recording = new GhostRecording { duration = 2f, weaponData = rifle };
        // Angles 350 and 30 are 40 degrees apart the short way. At 0.4 s the pivot reads 350 + 0.4
        // × 40 = 366, shown as 6; a plain lerp through 320 degrees would give 222.
        recording.frames.Add(new GhostFrame { time = 0f, position = Vector2.zero, weaponAngle = 350f, weaponFlipY = false });
        recording.frames.Add(new GhostFrame { time = 1f, position = new Vector2(2f, 0f), weaponAngle = 30f, weaponFlipY = true });
        // The perk and the shot share time 0.5. The expected projectile damage of 15 reflects the
        // perk being taken before the shot fires.
        recording.perkEvents.Add(new GhostPerkEvent { time = 0.5f, perk = Perk("HeavyRounds") });
        recording.shootEvents.Add(new GhostShootEvent { time = 0.5f, firePosition = new Vector2(0f, -5f), direction = Vector2.down, weaponData = rifle });
        var ghost = Object.Instantiate(Host.Get<GhostController>(Find<LevelController>(), "ghostPrefab"));
        ghost.Initialize(recording);
        var body = Host.Get<Transform>(ghost, "bodyTransform");
        var pivot = Host.Get<Transform>(ghost, "weaponPivot");
        var weapon = Host.Get<SpriteRenderer>(ghost, "weaponSpriteRenderer");

        Run(0.4f);
        // At 0.4 s into a move from 0 to 2 over 1 s, x = 0.8, and flipY is still off until the
        // later frame takes over.
        Assert.Equal(0.8f, body.position.x, 2);
        Assert.Equal(6f, pivot.eulerAngles.z, 0);
        Assert.False(weapon.flipY);
        Assert.True(Host.Get<Animator>(body.GetComponent<GhostMovementAnimator>(), "animator").GetCurrentAnimatorStateInfo(0).IsName("Walk_Right"));
        Run(0.2f);
        Assert.True(weapon.flipY);
        Assert.Equal(15f, Host.Get<float>(FindAll<Projectile>().Single(), "damage"));

        GameplayPause.SetActive(true);
        var held = body.position;
        // A second of pause must not advance playback. Afterwards 0.6 + 0.2 = 0.8 s have played,
        // which gives x = 1.6.
        Run(1f);
        Assert.Equal(held, body.position);
        GameplayPause.SetActive(false);
        Run(0.2f);
        Assert.Equal(1.6f, body.position.x, 2);
        Assert.True(ghost.gameObject.activeSelf);
        // Playback reaches 2.1 s, past the 2 s duration, so the ghost deactivates.
        Run(1.3f);
        Assert.False(ghost.gameObject.activeSelf);
    }

    [Fact]
    public void GhostMenuSpriteAnimator_RestartsTheWalkSetWhenTheFacingChanges()
    {
        Load("Menu");
        Run(1.6f);
        var ghost = Find<GhostMenu>();
        // Disabling GhostMenu stops it steering, so only the direction written through reflection
        // drives the sprite animator.
        ghost.enabled = false;
        var image = ghost.GetComponent<Image>();
        var sprites = Host.Get<GhostDirectionalSprites>(ghost.GetComponent<GhostMenuSpriteAnimator>(), "sprites");
        var direction = typeof(GhostMenu).GetField("direction", BindingFlags.NonPublic | BindingFlags.Instance);
        direction.SetValue(ghost, Vector2.right);
        Assert.True(RunUntil(() => image.sprite == sprites.rightWalk[2], 1f));
        // Turning from right to up must restart at the first sprite of the up set, not carry on
        // from index 2.
        direction.SetValue(ghost, Vector2.up);
        Run(0.02f);
        Assert.Same(sprites.upWalk[0], image.sprite);
    }

    [Fact]
    public void GhostMenu_AGhostMadeInTheFrameOfADeathTakesTheDifficultyFromItsBaseSpeed()
    {
        Load("Menu");
        Assert.True(RunUntil(() => FindAll<GhostMenu>().Length == 2, 2f));
        var manager = Find<GhostManager>();
        // Taken while two ghosts exist, the last one is the newest; the first is then killed in
        // front of it.
        var newest = FindAll<GhostMenu>().Last();
        FindAll<GhostMenu>().First().OnDieAnimationComplete();
        Run(0.1f);
        var baseSpeed = manager.ghostPrefab.GetComponent<GhostMenu>().moveSpeed;
        // The newest ghost's speed is scaled once from the prefab's base speed by 1 + 2 /
        // initialGhostCount. With six ghosts and a base of 200, for example, that gives 200 × 4/3
        // ≈ 266.7.
        Assert.Equal(baseSpeed * (1f + 2f / manager.initialGhostCount), newest.CurrentSpeed, 3);
    }

    private static GhostRecording Recording(float duration)
    {
        // Frames run from (0, 0) at time 0 to (1, duration) at the end, so recordings differ only
        // in length.
        var recording = new GhostRecording { duration = duration };
        recording.frames.Add(new GhostFrame { time = 0f, position = Vector2.zero });
        recording.frames.Add(new GhostFrame { time = duration, position = new Vector2(1f, duration) });
        return recording;
    }
}
