/*
 * Runs each gameplay job end to end in the loaded Game or Menu scene. A test loads a scene through
 * TestGame and usually stops the enemy spawner, so only the enemies it places act. It then drives
 * the keyboard and mouse through Input, advances time with Run or RunUntil, and asserts on public
 * state or on private fields read through Host by name. Many expected values follow from the
 * scene's tuning: a player walking 5 units a second with 100 health, a 20-round rifle, a 90 second
 * zone timer and three lives. TestEnemyData at the end reads the first spawn entry, whose prefabs
 * supply the orbs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// One short test for each job in shared/jobs.md, through the scenes the example builds.
/// </summary>
public class JobTests
{
    [Fact]
    public void Job01_ARound_DeathRespawnsAndTheTimerWins()
    {
        // Load returns the save folder, which the win check later searches for the archive file.
        var folder = Load();
        var player = Find<PlayerController>();
        var level = Find<LevelController>();
        var zone = Find<ZoneBoundaryController>();
        Run(3f);
        // A walker killed far from the player drops experience orbs, which the respawn must later
        // clear.
        SpawnEnemy(0, new Vector2(8f, 8f)).TakeDamage(1000f);
        Run(0.6f);
        Assert.True(ExperienceOrb.ActiveCount > 0);
        // A perk, some experience and an off-spawn position give the respawn something to reset.
        player.GetComponent<PlayerPerks>().AddPerk(Perk("Swift"));
        player.GetComponent<PlayerExperience>().AddExperience(30);
        player.transform.position = new Vector3(5f, 5f, 0f);
        // Orbs placed in the scene, which no pool handed out, are cleared with the rest.
        Object.Instantiate(TestEnemyData().ExperienceOrbPrefab, new Vector3(-20f, -20f, 0f), Quaternion.identity);
        Object.Instantiate(TestEnemyData().HealthOrbPrefab, new Vector3(-20f, -20f, 0f), Quaternion.identity);

        // Losing a life respawns the player within two seconds and resets the whole round. Lives
        // fall from 3 to 2 and the player returns to the session spawn. Enemies and all orbs go,
        // level progress and perks are emptied, and the zone clock restarts.
        player.TakeDamage(1000f);
        Assert.True(RunUntil(() => !player.IsDead, 2f));
        Assert.Equal(2, level.RemainingLives);
        Assert.Equal(Find<PlayerSpawnPoints>().SessionSpawnPosition, player.transform.position);
        Assert.Empty(FindAll<EnemyController>());
        Assert.Equal(0, ExperienceOrb.ActiveCount);
        Assert.Equal(0, ActiveCount("HealthOrb(Clone)"));
        Assert.Equal(0, player.GetComponent<PlayerExperience>().CurrentLevelXp);
        Assert.Empty(player.GetComponent<PlayerPerks>().AcquiredPerks);
        Assert.True(zone.ElapsedTime < 0.1f);
        // After 1.1 s, exactly one ghost replays the life just lost.
        Run(1.1f);
        Assert.Single(FindAll<GhostController>());

        // Setting the countdown half a second past the elapsed time makes the zone timer run out
        // within the next 0.6 s, which wins the round.
        Host.Set(zone, "countdownDuration", zone.ElapsedTime + 0.5f);
        Run(0.6f);
        var winRoot = Host.Get<GameObject>(Find<WinPanel>(), "panelRoot");
        Assert.True(winRoot.activeSelf);
        // A won round freezes time and has already written the archive. The panel's button then
        // returns to the menu with time running again.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(File.Exists(Path.Combine(folder, "ghost_archive.json")));
        winRoot.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Job02_RecordingALife_KeepsFramesShotsSoundsAndPerks()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var recorder = player.GetComponent<PlayerActionRecorder>();
        // Holding D walks right, while the held left button fires at a point 5 units to the right.
        Input.SetKey(KeyCode.D, true);
        Input.SetMousePosition(ScreenPoint(player.transform.position + new Vector3(5f, 0f, 0f)));
        Input.SetMouseButton(0, true);
        Run(1f);
        // A perk and a kill are fed in directly so that the recording carries them.
        recorder.RecordPerkAcquired(Perk("Swift"));
        player.GetComponent<PlayerRunStats>().RegisterKill();

        // FinishRecording closes the life after about one second, holding more than 40 frames.
        var recording = recorder.FinishRecording();
        Assert.InRange(recording.duration, 0.95f, 1.05f);
        Assert.True(recording.frames.Count > 40);
        GhostFrame last = recording.frames[^1];
        // At 5 units a second, the last frame is over 4 units right of the first. It faces right,
        // moves at animation speed 1 and aims near 0 degrees, straight at the target.
        Assert.True(last.position.x > recording.frames[0].position.x + 4f);
        Assert.Equal((int)GhostMovementAnimator.Facing.Right, last.facing);
        Assert.True(last.isMoving);
        Assert.Equal(1f, last.animationSpeed);
        Assert.InRange(Mathf.DeltaAngle(0f, last.weaponAngle), -1f, 1f);
        Assert.Equal("Rifle", recording.weaponData.name);
        // One second of held fire gives 8 shots, each with its RifleShot sound.
        Assert.Equal(8, recording.shootEvents.Count);
        Assert.Equal(8, recording.audioEvents.Count(e => e.clip.name == "RifleShot"));
        Assert.Equal("Swift", recording.perkEvents.Single().perk.name);
        Assert.Equal(1, recording.levelReached);
        Assert.Equal(1, recording.killCount);
    }

    [Fact]
    public void Job03_KeepingTheBestGhosts_TheArchiveOutlivesTheSession()
    {
        var folder = Load();
        StopSpawner();
        var player = Find<PlayerController>();
        Input.SetMousePosition(ScreenPoint(player.transform.position + new Vector3(5f, 0f, 0f)));
        Input.SetMouseButton(0, true);
        Run(0.5f);
        // The death after half a second of firing closes the life. By 1.1 s later the archive file
        // holds it, with the weapon stored by name.
        player.TakeDamage(1000f);
        Run(1.1f);
        Assert.Contains("\"weaponDataName\":\"Rifle\"", File.ReadAllText(Path.Combine(folder, "ghost_archive.json")));

        // Loading the scene again rebuilds the archive from disk. The names resolve back to the
        // same catalog assets, both in the recording and in its shots and sounds.
        SceneManager.LoadScene("Game");
        var archived = GhostArchive.GetArchivedRecordings().Single();
        Assert.Same(Catalog.FindWeapon("Rifle"), archived.weaponData);
        Assert.Same(Catalog.FindWeapon("Rifle"), archived.shootEvents[0].weaponData);
        Assert.Equal("RifleShot", archived.audioEvents[0].clip.name);
    }

    [Fact]
    public void Job04_ReplayingAGhost_MovesFiresSoundsHoldsAndEnds()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        Input.SetKey(KeyCode.D, true);
        Input.SetMousePosition(ScreenPoint(player.transform.position + new Vector3(0f, 5f, 0f)));
        Input.SetMouseButton(0, true);
        Run(1f);
        Input.SetKey(KeyCode.D, false);
        Input.SetMouseButton(0, false);
        player.TakeDamage(1000000f);
        // The ghost of the life that was walking right and firing upward appears within three
        // seconds of the death.
        Assert.True(RunUntil(() => Find<GhostController>() != null, 3f));

        var ghost = Find<GhostController>();
        var body = Host.Get<Transform>(ghost, "bodyTransform");
        var start = body.position.x;
        Run(0.5f);
        // Half a second of replay moves the body more than 1.5 units, near the 2.5 the player
        // walked.
        Assert.True(body.position.x > start + 1.5f);
        // Ghost shots carry the Ghost owner, and the replayed RifleShot plays at volume 0.4.
        Assert.Equal(ProjectileOwner.Ghost, Host.Get<ProjectileOwner>(FindAll<Projectile>().Last(), "owner"));
        var sound = ghost.GetComponent<AudioSource>().Played.Last();
        Assert.Equal("RifleShot", sound.clip.name);
        Assert.Equal(0.4f, sound.volume, 3);

        // While paused, the body holds still. After a further second of play the roughly
        // one-second recording has run out, and the ghost deactivates.
        GameplayPause.SetActive(true);
        var held = body.position;
        Run(0.5f);
        Assert.Equal(held, body.position);
        GameplayPause.SetActive(false);
        Run(1f);
        Assert.False(ghost.gameObject.activeSelf);
    }

    [Fact]
    public void Job05_SpawningEnemies_OnTheRingInsideTheZoneUpToTheCap()
    {
        Load();
        var player = SturdyPlayer();
        var spawner = Find<EnemySpawner>();
        // Walkers only, as bombs would blow the crowd up before it reaches the cap.
        Host.Set(Host.Get<EnemySpawner.EnemySpawnEntry[]>(spawner, "spawnEntries")[1], "spawnWeight", 0f);
        var enemy = Find<EnemyController>();
        var distance = Vector2.Distance(enemy.transform.position, player.transform.position);
        // The first enemy lands 6 to 9 units from the player, inside the initial zone and on a
        // walkable cell.
        Assert.InRange(distance, 6f, 9f);
        Assert.True(Find<ZoneBoundaryController>().IsInsideInitialBoundary(enemy.transform.position));
        Assert.True(Find<EnemyPathfinder2D>().IsWalkable(enemy.transform.position));

        Run(30f);
        // Thirty seconds of spawning stop at the cap of 12 enemies.
        Assert.Equal(12, FindAll<EnemyController>().Length);
        var kills = player.GetComponent<PlayerRunStats>().KillCount;
        Find<EnemyController>().TakeDamage(1000f);
        Run(1f);
        // A kill shows up in the player's run stats within a second.
        Assert.Equal(kills + 1, player.GetComponent<PlayerRunStats>().KillCount);
    }

    [Fact]
    public void Job06_EnemiesHunting_AroundTheObstacleToContactFlashAndDeath()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        // The player and the walker start 8 units apart on the line x = 0. The walker straying
        // more than 3 units sideways shows it went around the obstacle rather than straight
        // through.
        player.transform.position = new Vector3(0f, 7f, 0f);
        var enemy = SpawnEnemy(0, new Vector2(0f, -1f));
        var widest = 0f;
        Assert.True(RunUntil(() =>
        {
            widest = Mathf.Max(widest, Mathf.Abs(enemy.transform.position.x));
            return player.CurrentHealth < player.MaxHealth;
        }, 15f));
        Assert.True(widest > 3f);
        // After the first contact hit, no damage lands for 0.5 s, then a second hit of 10 lands by
        // 1.1 s. Contact damage therefore repeats on a cooldown that falls between those times.
        var health = player.CurrentHealth;
        Run(0.5f);
        Assert.Equal(health, player.CurrentHealth);
        Run(0.6f);
        Assert.Equal(health - 10f, player.CurrentHealth);

        // A small hit tints the sprite to the flash colour. A lethal one plays Death and the
        // WalkerDeath sound on the EnemySfx source, then the walker is released within 0.6 s and
        // leaves orbs.
        enemy.TakeDamage(1f);
        Assert.Equal(new Color(1f, 0.35f, 0.35f, 1f), enemy.GetComponent<SpriteRenderer>().color);
        enemy.TakeDamage(1000f);
        Assert.True(enemy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        Assert.Contains(FindAll<AudioSource>(), source => source.name == "EnemySfx" && source.Played.Any(p => p.clip.name == "WalkerDeath"));
        Assert.True(RunUntil(() => !enemy.gameObject.activeSelf, 0.6f));
        Assert.True(ExperienceOrb.ActiveCount > 0);
    }

    [Fact]
    public void Job07_BombEnemies_ExplodeOnContactAndChain()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        Vector2 at = player.transform.position;
        // The bomb 0.5 units from the player touches it at once. The walker 1.5 units above it and
        // the victims below sit in its blast, the second bomb 2.3 units out is set off in a chain,
        // and the walker at 5 units stays out of reach.
        var bomb = SpawnEnemy(1, at + new Vector2(0.5f, 0f));
        var walker = SpawnEnemy(0, at + new Vector2(0.5f, 1.5f));
        var otherBomb = SpawnEnemy(1, at + new Vector2(2.3f, 0f));
        var farWalker = SpawnEnemy(0, at + new Vector2(5f, 0f));
        // Bomb bodies with the walker's data: no blast of their own and no death animation, so the
        // blast releases each at once.
        var victims = new[] { SpawnEnemy(1, at + new Vector2(0.5f, -1.5f)), SpawnEnemy(1, at + new Vector2(0.2f, -1.5f)) };
        foreach (var victim in victims)
        {
            Host.Set(victim, "enemyData", TestEnemyData());
        }

        // One 0.05 s step is enough for the whole chain. Both bombs explode, the victims are
        // released, the player is down at least 25 health and the near walker is dying.
        Run(0.05f);

        Assert.True(bomb.GetComponent<BombEnemyAnimator>().IsExploding);
        Assert.All(victims, victim => Assert.False(victim.gameObject.activeSelf));
        Assert.True(otherBomb.GetComponent<BombEnemyAnimator>().IsExploding);
        Assert.True(player.CurrentHealth <= player.MaxHealth - 25f);
        Assert.True(walker.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        Assert.False(farWalker.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        // A second later both bombs have finished and been released.
        Run(1f);
        Assert.False(bomb.gameObject.activeSelf);
        Assert.False(otherBomb.gameObject.activeSelf);

        // A bomb that walks into the player plays its explosion at normal speed, not its walk's.
        var walkingBomb = SpawnEnemy(1, at + new Vector2(0f, 3f));
        Assert.True(RunUntil(() => walkingBomb.GetComponent<BombEnemyAnimator>().IsExploding, 2f));
        Assert.Equal(1f, walkingBomb.GetComponent<Animator>().speed);
    }

    [Fact]
    public void Job08_ThePlayer_WalksSprintsTakesDamageHealsAndDies()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var x = player.transform.position.x;
        Input.SetKey(KeyCode.D, true);
        Run(1f);
        // Walking for 1 s moves 5 units. Sprinting a further second adds 8 more, reaching 13, and
        // drains stamina below 0.7.
        Assert.Equal(x + 5f, player.transform.position.x, 1);
        Input.SetKey(KeyCode.LeftShift, true);
        Run(1f);
        Assert.Equal(x + 13f, player.transform.position.x, 1);
        Assert.True(player.StaminaFillAmount < 0.7f);
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.D, false);
        // Two seconds of rest refill stamina completely.
        Run(2f);
        Assert.Equal(1f, player.StaminaFillAmount);

        // Healing clamps at the maximum: 100 − 30 + 10 = 80, then +50 stops at 100, not 130. A hit
        // of 100 then kills.
        player.TakeDamage(30f);
        player.Heal(10f);
        Assert.Equal(80f, player.CurrentHealth);
        player.Heal(50f);
        Assert.Equal(100f, player.CurrentHealth);
        player.TakeDamage(100f);
        Assert.True(player.IsDead);
    }

    [Fact]
    public void Job09_Shooting_FiresAtTheRateEmptiesReloadsAndHits()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        var weapon = player.GetComponent<WeaponController>();
        var enemy = SpawnEnemy(0, (Vector2)player.transform.position + new Vector2(4f, 0f));
        Input.SetMousePosition(ScreenPoint(enemy.transform.position));
        Input.SetMouseButton(0, true);
        // In the first 0.2 s two rounds leave the 20-round magazine.
        Run(0.2f);
        Assert.Equal(18, weapon.CurrentAmmo);
        // Bullets hit the walker 4 units away, which a BulletHit effect shows, and kill it within
        // two seconds.
        Assert.True(RunUntil(() => ActiveCount("BulletHit(Clone)") > 0, 1f));
        Assert.True(RunUntil(() => !enemy.gameObject.activeSelf, 2f));

        Assert.True(RunUntil(() => weapon.CurrentAmmo == 0, 3f));
        Input.SetMouseButton(0, false);
        // An empty magazine is still empty a second after the button is released. It is full again
        // 0.3 s later without any reload input.
        Run(1f);
        Assert.Equal(0, weapon.CurrentAmmo);
        Run(0.3f);
        Assert.Equal(20, weapon.CurrentAmmo);

        // Boomstick swaps the rifle for the shotgun and loads its 6-round magazine.
        player.GetComponent<PlayerPerks>().AddPerk(Perk("Boomstick"));
        Assert.Equal("Shotgun", weapon.WeaponData.name);
        Assert.Equal(6, weapon.CurrentAmmo);
    }

    [Fact]
    public void Job10_ExperienceAndLevels_OrbsFlyInAndLevelsRise()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var experience = player.GetComponent<PlayerExperience>();
        var prefab = TestEnemyData().ExperienceOrbPrefab;
        Vector2 at = player.transform.position;
        // The orbs 2 and about 2.2 units away fly in within a second and give 35 XP between them.
        // The one 5 units away stays, leaving one active orb.
        ObjectPool.Get(prefab, at + new Vector2(2f, 0f), Quaternion.identity).GetComponent<ExperienceOrb>().Initialize(prefab, false);
        ObjectPool.Get(prefab, at + new Vector2(-2f, 1f), Quaternion.identity).GetComponent<ExperienceOrb>().Initialize(prefab, true);
        ObjectPool.Get(prefab, at + new Vector2(0f, 5f), Quaternion.identity).GetComponent<ExperienceOrb>().Initialize(prefab, false);
        Run(1f);
        Assert.Equal(35, experience.CurrentLevelXp);
        Assert.Equal(1, ExperienceOrb.ActiveCount);

        var gained = 0;
        experience.LevelsGained += count => gained += count;
        // From 35, adding 240 makes 275. 100 of that reaches level 2, 150 more reaches level 3,
        // and 25 is left over; LevelsGained reports 2 in a single call.
        experience.AddExperience(240);
        Assert.Equal(2, gained);
        Assert.Equal(3, experience.Level);
        Assert.Equal(25, experience.CurrentLevelXp);
    }

    [Fact]
    public void Job11_HealthOrbs_HealTen()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var prefab = TestEnemyData().HealthOrbPrefab;
        // From 70 health, the orb placed about 1.4 units away heals 10, reaching 80 within a
        // second.
        player.TakeDamage(30f);
        ObjectPool.Get(prefab, player.transform.position + new Vector3(1f, 1f, 0f), Quaternion.identity).GetComponent<HealthOrb>()
            .Initialize(prefab);
        Run(1f);
        Assert.Equal(80f, player.CurrentHealth);
    }

    [Fact]
    public void Job12_ChoosingAPerk_PausesShowsCardsAndTakesTheLeftPress()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        // 100 XP is one level-up. It pauses play and shows three cards, each filled from its perk:
        // name, coloured stats text, icon and frame.
        player.GetComponent<PlayerExperience>().AddExperience(100);
        Assert.True(GameplayPause.IsActive);
        var cards = FindAll<PerkCardView>();
        Assert.Equal(3, cards.Length);
        var card = cards[0];
        Assert.Equal(card.Perk.PerkName, Host.Get<TMPro.TMP_Text>(card, "nameText").text);
        Assert.StartsWith("<color=#", Host.Get<TMPro.TMP_Text>(card, "statsText").text);
        Assert.True(Host.Get<Image>(card, "iconImage").enabled);
        Assert.True(Host.Get<Image>(card, "cardFrameImage").enabled);

        // A left press made at once, before any frame runs, takes nothing; a second later no perk
        // has been acquired.
        card.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Run(1f);
        Assert.Empty(player.GetComponent<PlayerPerks>().AcquiredPerks);
        // A right press is ignored. The left press after it takes the card's perk within 0.8 s,
        // records it for the ghost and ends the pause.
        card.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
        card.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Run(0.8f);
        Assert.Same(card.Perk, player.GetComponent<PlayerPerks>().AcquiredPerks.Single());
        Assert.Same(card.Perk, player.GetComponent<PlayerActionRecorder>().FinishRecording().perkEvents.Single().perk);
        Assert.False(GameplayPause.IsActive);
    }

    [Fact]
    public void Job13_PerkEffects_ChangeStatsHealAndSwapTheWeapon()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var perks = player.GetComponent<PlayerPerks>();
        // Swift raises move speed from 5 to 6. Vitality lifts maximum health to 120 and, from 50,
        // current health to 120 as well. Phantom then pins both to 10, and Boomstick brings the
        // shotgun.
        perks.AddPerk(Perk("Swift"));
        Assert.Equal(6f, player.MoveSpeed, 3);
        player.TakeDamage(50f);
        perks.AddPerk(Perk("Vitality"));
        Assert.Equal(120f, player.MaxHealth, 3);
        Assert.Equal(120f, player.CurrentHealth, 3);
        perks.AddPerk(Perk("Phantom"));
        Assert.Equal(10f, player.MaxHealth, 3);
        Assert.Equal(10f, player.CurrentHealth, 3);
        perks.AddPerk(Perk("Boomstick"));
        Assert.Equal("Shotgun", player.GetComponent<WeaponController>().WeaponData.name);
    }

    [Fact]
    public void Job14_TheShrinkingZone_ShrinksMovesWallsHurtsOutsideAndFinishesOnce()
    {
        Load();
        StopSpawner();
        var player = SturdyPlayer();
        var zone = Find<ZoneBoundaryController>();
        var top = Host.Get<Transform>(zone, "wallTop");
        var finished = 0;
        zone.TimerFinished += () => finished++;
        // By 25 s the zone is shrinking: the top wall has moved below 10 and narrowed below 22.
        Run(25f);
        Assert.True(zone.IsShrinking);
        Assert.True(top.position.y < 10f);
        Assert.True(top.localScale.x < 22f);

        // The corner at (9.5, 9.5) lies outside the shrunk zone. Standing there costs 10 health in
        // a second and turns the outside volume fully on.
        player.transform.position = new Vector3(9.5f, 9.5f, 0f);
        var health = player.CurrentHealth;
        Run(1f);
        Assert.Equal(health - 10f, player.CurrentHealth, 3);
        Assert.Equal(1f, Host.Get<UnityEngine.Rendering.Volume>(zone, "outsideZoneVolume").weight);

        player.transform.position = Vector3.zero;
        // Another 66 s take the clock past its 90 s, and TimerFinished must have fired exactly
        // once. ResetBoundary then restores the top wall at 10.5 and the full 90 s.
        Run(66f);
        Assert.Equal(1, finished);
        zone.ResetBoundary();
        Assert.Equal(10.5f, top.position.y, 3);
        Assert.Equal(90f, zone.RemainingTime);
    }

    [Fact]
    public void Job15_TheHud_FollowsTheGameAndBuildsMissingBars()
    {
        Load();
        StopSpawner();
        var hud = Find<PlayerHud>();
        var player = Find<PlayerController>();
        player.TakeDamage(30f);
        // After 30 damage and one second, the HUD shows 70/100, a full 20-round magazine, and 90 s
        // counted down to 01:29. It also shows all three lives and no XP toward the first 100.
        Run(1f);
        string Text(string field) => Host.Get<TMPro.TMP_Text>(hud, field).text;
        Assert.Equal("70/100", Text("healthText"));
        Assert.Equal("20", Text("ammoText"));
        Assert.Equal("01:29", Text("timerText"));
        Assert.Equal("3/3", Text("livesText"));
        Assert.Equal("Level 1", Text("levelText"));
        Assert.Equal("0 / 100 XP", Text("experienceText"));
        // The health fill the HUD builds sits in a HealthBarFillContainer under the health text's
        // parent. It fills to 70/100 = 0.7.
        var healthBar = Host.Get<Image>(hud, "healthFillImage");
        Assert.Equal("HealthBarFillContainer", healthBar.transform.parent.name);
        Assert.Same(Host.Get<TMPro.TMP_Text>(hud, "healthText").transform.parent, healthBar.transform.parent.parent);
        Assert.Equal(0.7f, healthBar.fillAmount, 3);
        Assert.Equal(1f, Host.Get<Image>(hud, "magazineFillImage").fillAmount);
    }

    [Fact]
    public void Job16_PausingAnimation_StopsAndResumesAtSavedSpeeds()
    {
        Load();
        StopSpawner();
        var enemy = SpawnEnemy(0, new Vector2(8f, 8f));
        var animator = enemy.GetComponent<Animator>();
        // Half a second in, the walker's animator runs above speed 1. The level-up pause sets it
        // to 0, and picking a card restores the exact saved speed.
        Run(0.5f);
        var speed = animator.speed;
        Assert.True(speed > 1f);
        Find<PlayerController>().GetComponent<PlayerExperience>().AddExperience(100);
        Assert.Equal(0f, animator.speed);
        Run(1f);
        // A press after a second of waiting is taken, unlike the immediate press in Job12.
        FindAll<PerkCardView>()[0].OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Run(0.8f);
        Assert.False(GameplayPause.IsActive);
        Assert.Equal(speed, animator.speed, 3);
    }

    [Fact]
    public void Job17_MenuGhosts_AppearWanderFleeAndDieWhenClicked()
    {
        Load("Menu");
        // There are no ghosts at 1.45 s and six by 2.95 s.
        Run(1.45f);
        Assert.Empty(FindAll<GhostMenu>());
        Run(1.5f);
        var ghosts = FindAll<GhostMenu>();
        Assert.Equal(6, ghosts.Length);
        var ghost = ghosts[0];
        var rect = (RectTransform)ghost.transform;
        var before = rect.anchoredPosition;
        var cursor = before + new Vector2(20f, 0f);
        // Anchored positions are treated as offsets from the screen point (640, 360), so the
        // cursor sits 20 units right of the ghost.
        Input.SetMousePosition(new Vector3(640f + cursor.x, 360f + cursor.y, 0f));
        Run(0.5f);
        // Half a second later the ghost heads away from the cursor: a dot product above 0.5 means
        // within 60 degrees of straight away.
        Assert.True(Vector2.Dot(ghost.MoveDirection, (rect.anchoredPosition - cursor).normalized) > 0.5f);
        Assert.NotNull(ghost.GetComponent<Image>().sprite);

        // A click only sets the Die trigger; the ghost is removed when the completion callback
        // runs.
        ghost.OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.True(ghost.GetComponent<Animator>().IsTriggerSet("Die"));
        ghost.OnDieAnimationComplete();
        Run(0.1f);
        Assert.Equal(5, FindAll<GhostMenu>().Length);
        // Each survivor speeds up to 200 × (1 + 2/6) ≈ 266.7 and shrinks to 1 − 0.5/6 ≈ 0.917
        // scale. SpawnGhosts then adds six more, giving 11.
        Assert.All(FindAll<GhostMenu>(), g => Assert.Equal(200f * (1f + 2f / 6f), g.moveSpeed, 3));
        Assert.All(FindAll<GhostMenu>(), g => Assert.Equal(1f - 0.5f / 6f, g.transform.localScale.x, 3));
        Find<GhostManager>().SpawnGhosts();
        Assert.Equal(11, FindAll<GhostMenu>().Length);
    }

    [Fact]
    public void Job18_TheGhostSkin_IsGrantedByTheLastMenuGhostAndTakenOnce()
    {
        Load("Menu");
        Run(3f);
        // Every ghost is clicked and finished, so the last one to die grants the skin.
        foreach (var ghost in FindAll<GhostMenu>())
        {
            ghost.OnPointerClick(new PointerEventData(EventSystem.current));
            ghost.OnDieAnimationComplete();
        }

        SceneManager.LoadScene("Game");
        Run(0.1f);
        // The first Game load tints the player with the skin colour. The next load is white again,
        // so the grant is used up after one round.
        Assert.Equal(new Color(0.7f, 0.85f, 1f, 0.6f), Find<PlayerController>().GetComponent<SpriteRenderer>().color);
        SceneManager.LoadScene("Game");
        Run(0.1f);
        Assert.Equal(Color.white, Find<PlayerController>().GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void Job19_SpawnPoints_OnePointServesEveryLifeAndTheZoneRoute()
    {
        // Seeds 1 to 4 vary the session's choices, and under each seed the player must spawn and
        // respawn at the same session point.
        foreach (var seed in new[] { 1, 2, 3, 4 })
        {
            Load(seed: seed);
            StopSpawner();
            var spawn = Find<PlayerSpawnPoints>();
            var player = Find<PlayerController>();
            Run(0.1f);
            Assert.Equal(spawn.SessionSpawnPosition, player.transform.position);
            var westFirst = Find<ZoneBoundaryController>().SessionPlan[0].name == "WestZone";
            // Either the chosen point is SpawnB or the zone plan begins with WestZone.
            Assert.True(spawn.SessionSpawnPoint.name == "SpawnB" || westFirst);
            player.transform.position = new Vector3(5f, 5f, 0f);
            player.TakeDamage(1000f);
            Assert.True(RunUntil(() => !player.IsDead, 2f));
            Assert.Equal(spawn.SessionSpawnPosition, player.transform.position);
        }
    }

    /// <summary>
    /// Entry 0 is the walker, whose data also carries the orb prefabs that several jobs place by
    /// hand.
    /// </summary>
    private static EnemyData TestEnemyData() =>
        Host.Get<EnemySpawner.EnemySpawnEntry[]>(Find<EnemySpawner>(), "spawnEntries")[0].EnemyData;
}
