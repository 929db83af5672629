/*
 * Builds every object of the Game scene in one pass: Build makes the camera and event system, then
 * the assets, the player hierarchy, the spawn points, the zone, the enemies, the perk data, the
 * ghost prefab and the canvas, and last wires the LevelController to all of them. Private
 * serialized fields are filled through Fields and Asset, which pass each (name, value) pair to
 * Host.Set. Field names are plain strings, so renaming a serialized field in a component means
 * changing the matching string here. An object must exist before it is passed as a field value,
 * and that fixes much of the order of steps.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the Game scene in code, as the scene file would: objects, components and serialized
/// fields, and the assets they use (blank sprites and clips).
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Layer index for level obstacles. The pathfinder's mask below is built as 1 &lt;&lt;
    /// ObstacleLayer, which selects this layer alone, so moving obstacles to another layer means
    /// changing this constant, not the mask.
    /// </summary>
    public const int ObstacleLayer = 8;

    /// <summary>
    /// Order matters wherever an object is handed over as a field value. The LevelController object
    /// is created before the spawner, but its fields are filled near the end, once the HUD, perk
    /// UI, win panel and ghost prefab exist.
    /// </summary>
    public static void Build()
    {
        var camera = New("Main Camera", null, typeof(Camera));
        // An orthographic size of 8 shows 8 units above and below the centre, so 16 units of
        // height, while the walled area spans 20 units, from -10 to 10.
        camera.GetComponent<Camera>().orthographicSize = 8f;
        var eventSystem = New("EventSystem", null, typeof(EventSystem));
        // Set directly so that EventSystem.current is there for code that builds PointerEventData,
        // as the driver in Program does.
        EventSystem.current = eventSystem.GetComponent<EventSystem>();

        // Assets.
        var shotClip = Clip("RifleShot");
        var shotgunClip = Clip("ShotgunShot");
        var hitPrefab = Prefab("BulletHit", typeof(SpriteRenderer));
        // A projectile is a trigger circle of radius 0.15 on a kinematic body. Triggers report
        // overlaps without pushing anything, and a kinematic body is moved only by code, not by
        // forces or gravity.
        var projectilePrefab = Prefab("Projectile", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(Projectile));
        projectilePrefab.GetComponent<CircleCollider2D>().isTrigger = true;
        projectilePrefab.GetComponent<CircleCollider2D>().radius = 0.15f;
        projectilePrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // Arguments follow Weapon's order: damage 10, fireRate 8, spread 2, one projectile per
        // shot and a magazine of 20, in Automatic mode.
        var rifle = Weapon("Rifle", projectilePrefab, shotClip, FireMode.Automatic, 10f, 8f, 2f, 1, 20);
        // The shotgun fires five projectiles per shot with spread 12 and holds six. The player
        // starts with the rifle as defaultWeapon, and the shotgun enters the scene here only
        // through the Boomstick perk's grantsWeapon and the ghost replay catalog.
        var shotgun = Weapon("Shotgun", projectilePrefab, shotgunClip, FireMode.Single, 8f, 2f, 12f, 5, 6);
        var xpOrbPrefab = Prefab("ExperienceOrb", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(ExperienceOrb));
        var healthOrbPrefab = Prefab("HealthOrb", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(HealthOrb));

        // Walkers drop one to three experience orbs, with both bounds inclusive, and a health orb
        // on 20% of deaths. Fields not named here keep their EnemyData defaults, such as the
        // one-second contact cooldown.
        var walkerData = Asset<EnemyData>("Walker", ("maxHealth", 20f), ("moveSpeed", 2.5f), ("contactDamage", 10f),
            ("deathClip", Clip("WalkerDeath")), ("bulletHitParticlePrefab", hitPrefab), ("experienceOrbPrefab", xpOrbPrefab),
            ("healthOrbPrefab", healthOrbPrefab), ("healthOrbDropChance", 0.2f), ("minExperienceOrbs", 1), ("maxExperienceOrbs", 3));
        // The bomb names no health orb prefab and no orb counts, so it keeps the defaults of one
        // to two orbs. Its blast deals 25 within radius 2, and its contact damage stays at the
        // default 10.
        var bombData = Asset<EnemyData>("Bomb", ("maxHealth", 10f), ("moveSpeed", 3f), ("isExplosive", true),
            ("explosionRadius", 2f), ("explosionDamage", 25f), ("explosionClip", Clip("Explosion")),
            ("bulletHitParticlePrefab", hitPrefab), ("experienceOrbPrefab", xpOrbPrefab));
        var walkerPrefab = Prefab("WalkerEnemy", typeof(SpriteRenderer), typeof(Animator), typeof(EnemyMovementAnimator), typeof(EnemyController));
        // This death clip is an AnimationClip on the walker's animator, separate from the audio
        // deathClip in walkerData. The bomb's animator is given no such clip here.
        Host.Set(walkerPrefab.GetComponent<EnemyMovementAnimator>(), "deathClip", new AnimationClip { name = "Walker_Death", length = 0.5f });
        var bombPrefab = Prefab("BombEnemy", typeof(SpriteRenderer), typeof(Animator), typeof(BombEnemyAnimator), typeof(EnemyController));
        // Both enemy prefabs get a collider radius of 0.4, the same as the player's, and a blank
        // sprite named after the prefab.
        foreach (var enemy in new[] { walkerPrefab, bombPrefab })
        {
            enemy.GetComponent<CircleCollider2D>().radius = 0.4f;
            enemy.GetComponent<SpriteRenderer>().sprite = Sprite.Create(enemy.name, Vector2.one);
        }

        // The player.
        var player = New("Player", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D),
            typeof(Animator), typeof(GhostMovementAnimator), typeof(PlayerPerks), typeof(PlayerExperience),
            typeof(PlayerRunStats), typeof(PlayerController), typeof(PlayerMovementAnimator), typeof(WeaponController),
            typeof(PlayerActionRecorder), typeof(ExperienceCollector), typeof(AudioSource));
        player.GetComponent<SpriteRenderer>().sprite = Sprite.Create("Player", Vector2.one);
        // With gravity off, the top-down body does not fall while it moves.
        player.GetComponent<Rigidbody2D>().gravityScale = 0f;
        player.GetComponent<CircleCollider2D>().radius = 0.4f;
        // The pivot has no offset from the player, so turning it swings the weapon sprite and the
        // fire point around the player's centre.
        var weaponPivot = New("WeaponPivot", player.transform);
        var weaponSprite = New("WeaponSprite", weaponPivot.transform, typeof(SpriteRenderer));
        weaponSprite.transform.localPosition = new Vector3(0.5f, 0f, 0f);
        var firePoint = New("FirePoint", weaponPivot.transform);
        // The fire point sits 0.4 units beyond the weapon sprite's centre along the pivot's x
        // axis, so shots start ahead of the gun.
        firePoint.transform.localPosition = new Vector3(0.9f, 0f, 0f);
        var controller = player.GetComponent<PlayerController>();
        var perks = player.GetComponent<PlayerPerks>();
        var experience = player.GetComponent<PlayerExperience>();
        var weapon = player.GetComponent<WeaponController>();
        var recorder = player.GetComponent<PlayerActionRecorder>();
        // The player's components are looked up once above and handed to each other here. Each
        // string must exactly match the target component's serialized field name.
        Fields(controller, ("body", player.GetComponent<Rigidbody2D>()), ("playerPerks", perks), ("actionRecorder", recorder),
            ("bodySpriteRenderer", player.GetComponent<SpriteRenderer>()));
        Fields(player.GetComponent<PlayerMovementAnimator>(), ("player", controller), ("movementAnimator", player.GetComponent<GhostMovementAnimator>()));
        Fields(weapon, ("defaultWeapon", rifle), ("player", controller), ("playerPerks", perks), ("weaponPivot", weaponPivot.transform),
            ("weaponSpriteRenderer", weaponSprite.GetComponent<SpriteRenderer>()), ("firePoint", firePoint.transform),
            ("audioSource", player.GetComponent<AudioSource>()));
        // The recorder is given the same pivot and weapon sprite renderer as the WeaponController,
        // together with the movement animator, the experience component and the run stats.
        Fields(recorder, ("player", controller), ("playerTransform", player.transform), ("weaponPivot", weaponPivot.transform),
            ("weaponSpriteRenderer", weaponSprite.GetComponent<SpriteRenderer>()), ("weaponController", weapon),
            ("movementAnimator", player.GetComponent<PlayerMovementAnimator>()), ("playerExperience", experience),
            ("playerRunStats", player.GetComponent<PlayerRunStats>()));
        Fields(player.GetComponent<ExperienceCollector>(), ("player", controller), ("playerExperience", experience), ("playerPerks", perks));

        // Spawn points, zone and shrink plan.
        var spawnPoints = New("SpawnPoints", null, typeof(PlayerSpawnPoints));
        var spawnA = New("SpawnA", spawnPoints.transform);
        // The SpawnPoints parent stays at the origin, so these world positions equal the local
        // ones and the two points lie 6 units apart on the x axis.
        spawnA.transform.position = new Vector3(-3f, 0f, 0f);
        var spawnB = New("SpawnB", spawnPoints.transform);
        spawnB.transform.position = new Vector3(3f, 0f, 0f);
        // Set as an array of transforms. SpawnA is also the spawn point named in the zone's shrink
        // route below.
        Host.Set(spawnPoints.GetComponent<PlayerSpawnPoints>(), "spawnPoints", new[] { spawnA.transform, spawnB.transform });

        // Made before the spawner, so its Awake places the player before the first enemy spawns around it.
        var level = New("LevelController", null, typeof(LevelController));
        var zone = New("Zone", null, typeof(ZoneBoundaryController));
        // FinalZone, an 8 by 8 box at the origin, is built first because both earlier targets list
        // it as their next target. It is given no next targets itself, so its nextTargets is an
        // empty array.
        var finalTarget = Target("FinalZone", Vector2.zero, new Vector2(8f, 8f));
        // The west and east boxes are 14 by 14 and centred 2 units off the origin, so each reaches
        // further on its own side: the west box covers x from -9 to 5.
        var westTarget = Target("WestZone", new Vector2(-2f, 0f), new Vector2(14f, 14f), finalTarget);
        var eastTarget = Target("EastZone", new Vector2(2f, 0f), new Vector2(14f, 14f), finalTarget);
        var volume = New("OutsideZoneVolume", null, typeof(UnityEngine.Rendering.Volume));
        // The walls are centred at ±10.5 with a thickness of 1, so their inner faces are at ±10.
        // Only SpawnA has a shrink route, leading to the west target. The first phase starts at 20
        // seconds and lasts 10. The second phase starts at 45 and ends at 55; it names no targets
        // and sets followPreviousBranches, and FinalZone is the only next target that either
        // branch lists. All of this happens within the 90-second countdown.
        Fields(zone.GetComponent<ZoneBoundaryController>(), ("countdownDuration", 90f),
            ("wallTop", Wall("WallTop", new Vector2(0f, 10.5f), new Vector2(22f, 1f))),
            ("wallBottom", Wall("WallBottom", new Vector2(0f, -10.5f), new Vector2(22f, 1f))),
            ("wallLeft", Wall("WallLeft", new Vector2(-10.5f, 0f), new Vector2(1f, 22f))),
            ("wallRight", Wall("WallRight", new Vector2(10.5f, 0f), new Vector2(1f, 22f))),
            ("player", controller), ("playerSpawnPoints", spawnPoints.GetComponent<PlayerSpawnPoints>()),
            ("outsideZoneVolume", volume.GetComponent<UnityEngine.Rendering.Volume>()),
            ("spawnShrinkRoutes", new[] { new SpawnShrinkRoute { spawnPoint = spawnA.transform, phaseTargets = new[] { westTarget } } }),
            ("shrinkPhases", new[]
            {
                new ZoneShrinkPhase { startTime = 20f, transitionDuration = 10f, targets = new[] { westTarget, eastTarget } },
                new ZoneShrinkPhase { startTime = 45f, transitionDuration = 10f, followPreviousBranches = true }
            }));

        // Enemies.
        var obstacle = New("Obstacle", null, typeof(SpriteRenderer), typeof(BoxCollider2D));
        // Putting the obstacle on ObstacleLayer brings it under the pathfinder's mask. Its 6 by 1
        // collider, centred at (0, 4), spans x from -3 to 3 and y from 3.5 to 4.5.
        obstacle.layer = ObstacleLayer;
        obstacle.transform.position = new Vector3(0f, 4f, 0f);
        obstacle.GetComponent<BoxCollider2D>().size = new Vector2(6f, 1f);
        var spawner = New("EnemySpawner", null, typeof(EnemyPathfinder2D), typeof(EnemySpawner));
        // Shifting 1 left by 8 gives 256, a mask with only bit 8 set.
        Host.Set(spawner.GetComponent<EnemyPathfinder2D>(), "obstacleMask", (LayerMask)(1 << ObstacleLayer));
        // Enemies spawn between 6 and 9 units from the player, with at most 12 at once, and with
        // two entries a prewarm of 4 each makes 8 prewarmed. The walker has weight 3 and no unlock
        // delay; the bomb has weight 1 and a delay of 10 after a respawn. The single minute
        // profile sets calm and wave intervals of 1.5 and 0.6 seconds and waves of 15 seconds.
        Fields(spawner.GetComponent<EnemySpawner>(), ("player", player.transform), ("playerPerks", perks),
            ("minSpawnDistance", 6f), ("maxSpawnDistance", 9f), ("maxEnemies", 12), ("zoneBoundary", zone.GetComponent<ZoneBoundaryController>()),
            ("prewarmCountPerEntry", 4),
            ("spawnEntries", new[] { SpawnEntry(walkerData, walkerPrefab, 3f, 0f), SpawnEntry(bombData, bombPrefab, 1f, 10f) }),
            ("minuteProfiles", new[] { Fields(new EnemySpawner.SpawnMinuteProfile(), ("calmInterval", 1.5f), ("waveInterval", 0.6f), ("waveDuration", 15f)) }));

        // Perks.
        var rarity = Asset<PerkRarityConfig>("PerkRarityConfig", ("entries", new[]
        {
            Rarity(PerkRarity.Common, 6f, -0.5f, Color.white), Rarity(PerkRarity.Rare, 3f, 0.2f, new Color(0.3f, 0.6f, 1f)),
            Rarity(PerkRarity.Epic, 1.5f, 0.4f, new Color(0.7f, 0.3f, 1f)), Rarity(PerkRarity.Legendary, 0.6f, 0.3f, new Color(1f, 0.7f, 0.1f)),
            Rarity(PerkRarity.Mythic, 0.2f, 0.2f, new Color(1f, 0.2f, 0.3f))
        }));
        // Modifiers read (stat, isPercentage, value): Swift adds 20 percent move speed and 30
        // percent max stamina, while HeavyRounds adds a flat 5 damage and 10 percent spread.
        // Fields that Perk does not take, such as specialEffect, uniquePerLife and grantsWeapon,
        // are set through Fields after creation. Overclock and Boomstick carry no modifiers at
        // all. The rarity config built just above is passed in as rarityConfig.
        var pool = Asset<PerkPool>("PerkPool", ("rarityConfig", rarity), ("perks", new[]
        {
            Perk("Swift", PerkRarity.Common, Mod(PerkStatType.MoveSpeed, true, 20f), Mod(PerkStatType.MaxStamina, true, 30f)),
            Perk("HeavyRounds", PerkRarity.Common, Mod(PerkStatType.Damage, false, 5f), Mod(PerkStatType.Spread, true, 10f)),
            Perk("SteadyHands", PerkRarity.Rare, Mod(PerkStatType.Spread, true, -30f), Mod(PerkStatType.ReloadTime, true, -20f)),
            Perk("RapidFire", PerkRarity.Rare, Mod(PerkStatType.FireRate, true, 25f), Mod(PerkStatType.MagazineSize, false, 4f)),
            Fields(Perk("Vitality", PerkRarity.Epic, Mod(PerkStatType.MaxHealth, false, 20f), Mod(PerkStatType.PickupRadius, true, 50f)),
                ("specialEffect", PerkSpecialEffect.FullHeal)),
            Fields(Perk("Overclock", PerkRarity.Epic), ("allStatsPercent", 15f), ("specialEffect", PerkSpecialEffect.EmergencyStability)),
            Fields(Perk("Shatter", PerkRarity.Legendary, Mod(PerkStatType.Damage, true, 40f)), ("specialEffect", PerkSpecialEffect.ShatteredSystemBalance)),
            Fields(Perk("Phantom", PerkRarity.Mythic, Mod(PerkStatType.Damage, true, 50f)), ("specialEffect", PerkSpecialEffect.PhantomOverdrive), ("uniquePerLife", true)),
            Fields(Perk("Boomstick", PerkRarity.Rare), ("grantsWeapon", shotgun), ("uniquePerLife", true))
        }));
        // Gathers both weapon assets, both shot clips and the perk pool into one asset, which is
        // later handed to the LevelController as ghostReplayCatalog.
        var catalog = Asset<GhostReplayCatalog>("GhostReplayCatalog", ("weapons", new[] { rifle, shotgun }), ("perkPool", pool),
            ("audioClips", new[] { shotClip, shotgunClip }));

        // The ghost prefab: the body moves, the weapon pivot turns under it.
        var ghost = Prefab("Ghost", typeof(Rigidbody2D), typeof(AudioSource), typeof(AudioPlayer), typeof(GhostController));
        // Body, pivot and weapon sprite are made as prefab objects of their own and attached
        // below. SetParent with false keeps their zero local position, so each child sits exactly
        // on its parent.
        var ghostBody = Prefab("Body", typeof(SpriteRenderer), typeof(Animator), typeof(GhostMovementAnimator));
        ghostBody.transform.SetParent(ghost.transform, false);
        var ghostPivot = Prefab("WeaponPivot");
        ghostPivot.transform.SetParent(ghostBody.transform, false);
        var ghostWeapon = Prefab("WeaponSprite", typeof(SpriteRenderer));
        ghostWeapon.transform.SetParent(ghostPivot.transform, false);
        // The AudioPlayer is handed the ghost's own AudioSource here. Its Awake would otherwise
        // look one up on the same object.
        Host.Set(ghost.GetComponent<AudioPlayer>(), "audioSource", ghost.GetComponent<AudioSource>());
        Fields(ghost.GetComponent<GhostController>(), ("bodyTransform", ghostBody.transform), ("weaponPivot", ghostPivot.transform),
            ("bodySpriteRenderer", ghostBody.GetComponent<SpriteRenderer>()), ("weaponSpriteRenderer", ghostWeapon.GetComponent<SpriteRenderer>()),
            ("audioPlayer", ghost.GetComponent<AudioPlayer>()), ("movementAnimator", ghostBody.GetComponent<GhostMovementAnimator>()));

        // The canvas: HUD, perk picker and win panel.
        var canvas = New("Canvas", null, typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1280f, 720f);
        // The HUD texts sit at fixed anchored positions on the 1280 by 720 canvas: x of ±500 at
        // the sides, y of 320 near the top and -300 near the bottom.
        var hud = New("Hud", canvas.transform, typeof(RectTransform), typeof(PlayerHud));
        Fields(hud.GetComponent<PlayerHud>(), ("player", controller), ("playerExperience", experience), ("weapon", weapon),
            ("levelController", level.GetComponent<LevelController>()), ("zoneBoundary", zone.GetComponent<ZoneBoundaryController>()),
            ("healthText", Text("HealthText", hud.transform, new Vector2(-500f, 320f))), ("ammoText", Text("AmmoText", hud.transform, new Vector2(-500f, 260f))),
            ("timerText", Text("TimerText", hud.transform, new Vector2(0f, 320f))), ("livesText", Text("LivesText", hud.transform, new Vector2(500f, 320f))),
            ("levelText", Text("LevelText", hud.transform, new Vector2(-500f, -300f))), ("experienceText", Text("ExperienceText", hud.transform, new Vector2(0f, -300f))),
            ("experienceFillImage", New("ExperienceFill", hud.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()),
            ("staminaFillImage", New("StaminaFill", hud.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()));

        // The panel holds the Animator and the three cards, and PerkSelectionUI receives it as
        // panelRoot.
        var perkUi = New("PerkSelection", canvas.transform, typeof(RectTransform), typeof(PerkSelectionUI));
        var panel = New("PerkPanel", perkUi.transform, typeof(RectTransform), typeof(Animator));
        var cards = new PerkCardView[3];
        for (var i = 0; i < cards.Length; i++)
        {
            // (i - 1) * 320 places the cards at x = -320, 0 and 320. Each card is 280 wide, which
            // leaves 40 units between neighbours.
            cards[i] = Card("Card" + i, panel.transform, new Vector2((i - 1) * 320f, 0f));
        }

        Fields(perkUi.GetComponent<PerkSelectionUI>(), ("panelRoot", panel), ("perkPool", pool), ("playerPerks", perks),
            ("actionRecorder", recorder), ("playerExperience", experience), ("perkCards", cards));

        var win = New("WinPanel", canvas.transform, typeof(RectTransform), typeof(WinPanel));
        var winRoot = New("WinPanelRoot", win.transform, typeof(RectTransform), typeof(Image));
        var menuButton = New("MenuButton", winRoot.transform, typeof(RectTransform), typeof(Image), typeof(Button));
        // The button calls WinPanel.ReturnToMenu directly, and Program presses it by invoking
        // onClick.
        menuButton.GetComponent<Button>().onClick.AddListener(win.GetComponent<WinPanel>().ReturnToMenu);
        // The root starts hidden. Program treats its becoming active as the sign that the round
        // timer ran out.
        winRoot.SetActive(false);
        Host.Set(win.GetComponent<WinPanel>(), "panelRoot", winRoot);

        // Filled last, once every object it refers to exists. maxLives is 3.
        Fields(level.GetComponent<LevelController>(), ("player", controller), ("playerExperience", experience), ("playerPerks", perks),
            ("perkSelectionUI", perkUi.GetComponent<PerkSelectionUI>()), ("playerSpawnPoints", spawnPoints.GetComponent<PlayerSpawnPoints>()),
            ("ghostPrefab", ghost.GetComponent<GhostController>()), ("enemySpawner", spawner.GetComponent<EnemySpawner>()),
            ("zoneBoundary", zone.GetComponent<ZoneBoundaryController>()), ("winPanel", win.GetComponent<WinPanel>()),
            ("ghostReplayCatalog", catalog), ("maxLives", 3));
        // The controller and the level refer to each other, so this back-reference is set only
        // after the level's own fields are filled.
        Host.Set(controller, "levelController", level.GetComponent<LevelController>());
    }

    /// <summary>
    /// Builds one 280 by 400 perk card with child Frame, Glow and Icon images and Name and Stats
    /// texts, and returns its PerkCardView. The button's targetGraphic is the card's own Image, so
    /// the button's tint states show on the card.
    /// </summary>
    private static PerkCardView Card(string name, Transform parent, Vector2 position)
    {
        var card = New(name, parent, typeof(RectTransform), typeof(Image), typeof(Animator), typeof(Button), typeof(PerkCardView));
        var rect = (RectTransform)card.transform;
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(280f, 400f);
        card.GetComponent<Button>().targetGraphic = card.GetComponent<Image>();
        return Fields(card.GetComponent<PerkCardView>(), ("selectButton", card.GetComponent<Button>()),
            ("cardFrameImage", New("Frame", card.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()),
            ("glowImage", New("Glow", card.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()),
            ("iconImage", New("Icon", card.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()),
            ("nameText", Text("Name", card.transform, new Vector2(0f, 150f))), ("statsText", Text("Stats", card.transform, new Vector2(0f, -60f))));
    }

    /// <summary>
    /// Creates a 200 by 50 TextMeshProUGUI at the given anchored position under the parent and
    /// returns it as its base type, TMP_Text.
    /// </summary>
    private static TMP_Text Text(string name, Transform parent, Vector2 position)
    {
        var text = New(name, parent, typeof(RectTransform), typeof(TextMeshProUGUI));
        var rect = (RectTransform)text.transform;
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(200f, 50f);
        return text.GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Walls are sized through localScale rather than through a collider size as Target does, so
    /// the renderer and collider stretch together: (22, 1) gives a wall 22 wide and 1 tall.
    /// </summary>
    private static Transform Wall(string name, Vector2 position, Vector2 size)
    {
        var wall = New(name, null, typeof(SpriteRenderer), typeof(BoxCollider2D));
        wall.GetComponent<SpriteRenderer>().sprite = Sprite.Create(name, Vector2.one);
        wall.transform.position = position;
        wall.transform.localScale = new Vector3(size.x, size.y, 1f);
        return wall.transform;
    }

    /// <summary>
    /// next is a params array, so leaving it out stores an empty nextTargets array rather than
    /// null.
    /// </summary>
    private static ZoneShrinkTarget Target(string name, Vector2 center, Vector2 size, params ZoneShrinkTarget[] next)
    {
        var target = New(name, null, typeof(BoxCollider2D), typeof(ZoneShrinkTarget));
        target.transform.position = center;
        target.GetComponent<BoxCollider2D>().size = size;
        return Fields(target.GetComponent<ZoneShrinkTarget>(), ("nextTargets", next));
    }

    /// <summary>
    /// Packs the weapon stats into a WeaponData asset with a 1 by 0.3 sprite named after the
    /// weapon. The parameter order must match the two calls in Build.
    /// </summary>
    private static WeaponData Weapon(string name, GameObject projectile, AudioClip shot, FireMode mode, float damage,
        float fireRate, float spread, int perShot, int magazine)
    {
        return Asset<WeaponData>(name, ("projectilePrefab", projectile), ("weaponSprite", Sprite.Create(name, new Vector2(1f, 0.3f))),
            ("shotClip", shot), ("fireMode", mode), ("damage", damage), ("fireRate", fireRate), ("spread", spread),
            ("projectilesPerShot", perShot), ("magazineSize", magazine));
    }

    /// <summary>
    /// Returns the value produced by Fields, not the bare instance created in the call.
    /// </summary>
    private static EnemySpawner.EnemySpawnEntry SpawnEntry(EnemyData data, GameObject prefab, float weight, float unlockDelay)
    {
        return Fields(new EnemySpawner.EnemySpawnEntry(), ("enemyData", data), ("enemyPrefab", prefab), ("spawnWeight", weight),
            ("unlockDelayAfterRespawn", unlockDelay));
    }

    /// <summary>
    /// The frame sprite takes the enum name, so PerkRarity.Common gets a sprite called CommonFrame.
    /// </summary>
    private static PerkRarityConfig.RarityEntry Rarity(PerkRarity rarity, float weight, float bonusPerLife, Color glow)
    {
        return Fields(new PerkRarityConfig.RarityEntry(), ("rarity", rarity), ("baseWeight", weight), ("weightBonusPerLife", bonusPerLife),
            ("cardFrame", Sprite.Create(rarity + "Frame", new Vector2(2f, 3f))), ("glowColor", glow));
    }

    /// <summary>
    /// The name serves as the asset name, the perkName and the base of the icon name, so Swift gets
    /// an icon called SwiftIcon. When no modifiers are passed, modifiers is an empty array.
    /// </summary>
    public static PerkData Perk(string name, PerkRarity rarity, params PerkStatModifier[] modifiers)
    {
        return Asset<PerkData>(name, ("perkName", name), ("rarity", rarity), ("icon", Sprite.Create(name + "Icon", Vector2.one)),
            ("modifiers", modifiers));
    }

    public static PerkStatModifier Mod(PerkStatType stat, bool percentage, float value)
    {
        return Fields(new PerkStatModifier(), ("stat", stat), ("isPercentage", percentage), ("value", value));
    }

    /// <summary>
    /// Creates the ScriptableObject in memory, names it and then fills its serialized fields by
    /// name. With no pairs it returns the asset with its defaults, as MenuScene does for
    /// GhostSprites.
    /// </summary>
    public static T Asset<T>(string name, params (string field, object value)[] fields) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return Fields(asset, fields);
    }

    /// <summary>
    /// Applies each pair in order, each time replacing target with what Host.Set returns, and then
    /// returns the final value. Callers must therefore use the return value rather than the
    /// argument.
    /// </summary>
    public static T Fields<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            target = Host.Set(target, field, value);
        }

        return target;
    }

    /// <summary>
    /// 22050 samples at 44100 Hz on one channel make a blank clip half a second long; false creates
    /// it unstreamed.
    /// </summary>
    public static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 22050, 1, 44100, false);
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        return Host.CreatePrefab(name, components);
    }

    /// <summary>
    /// With a parent, SetParent's false keeps the new object's zero local position, rotation and
    /// scale, so it sits on the parent. Without a parent it stays a root object at the origin.
    /// </summary>
    private static GameObject New(string name, Transform parent, params Type[] components)
    {
        var gameObject = new GameObject(name, components);
        if (parent != null)
        {
            gameObject.transform.SetParent(parent, false);
        }

        return gameObject;
    }
}
