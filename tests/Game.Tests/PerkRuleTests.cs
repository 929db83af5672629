/*
 * Checks the perk rules on their own: the stat maths in PerkStatCalculator and PlayerPerks,
 * drawing from PerkPool, and rarity rolls. It also covers the text and colour lines each perk
 * shows, the card queue in PerkSelectionUI, the animator bookkeeping in GameplayPause, and two
 * health effects seen in the HUD and on the player. The pure rule tests build perks with
 * GameScene's Perk, Mod and Fields helpers after Host.Reset; the rest load the Game scene and stop
 * the spawner. AllStats lists every stat type, so the penalty tests can count how many stats are
 * lowered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GameScene;
using static TestGame;

/// <summary>
/// The perk rules the level-up jobs rest on: stat maths, penalties, pools, rarity and card lines.
/// </summary>
public class PerkRuleTests
{
    [Fact]
    public void PerkStatCalculator_AddsPercentBeforeFlat_MaxHealthAlwaysPercent_AllStatsFavoursSpreadAndReload()
    {
        // Percent comes before flat: 10 × 1.5 + 2 = 17, not (10 + 2) × 1.5 = 18.
        var perks = new[] { Perk("A", PerkRarity.Common, Mod(PerkStatType.Damage, true, 50f), Mod(PerkStatType.Damage, false, 2f)) };
        Assert.Equal(17f, PerkStatCalculator.Apply(PerkStatType.Damage, 10f, perks));
        // Two +30% fire-rate perks add to 1 + 0.3 + 0.3 = 1.6 rather than multiply to 1.69.
        var twice = new[] { Perk("B", PerkRarity.Common, Mod(PerkStatType.FireRate, true, 30f)), Perk("C", PerkRarity.Common, Mod(PerkStatType.FireRate, true, 30f)) };
        Assert.Equal(1.6f, PerkStatCalculator.GetMultiplier(PerkStatType.FireRate, twice), 4);
        // A flat 20 on max health is read as 20%, so 100 becomes 120 and the flat bonus stays 0.
        var health = new[] { Perk("D", PerkRarity.Common, Mod(PerkStatType.MaxHealth, false, 20f)) };
        Assert.Equal(120f, PerkStatCalculator.Apply(PerkStatType.MaxHealth, 100f, health), 3);
        Assert.Equal(0f, PerkStatCalculator.GetFlatBonus(PerkStatType.MaxHealth, health));

        // A 20% all-stats bonus raises damage from 10 to 12. It lowers spread from 10 to 8 and
        // reload time from 1 to 0.8, since less is better for those. A null list gives a
        // multiplier of 1.
        var all = new[] { Fields(Perk("E", PerkRarity.Common), ("allStatsPercent", 20f)) };
        Assert.Equal(12f, PerkStatCalculator.Apply(PerkStatType.Damage, 10f, all), 4);
        Assert.Equal(8f, PerkStatCalculator.Apply(PerkStatType.Spread, 10f, all), 4);
        Assert.Equal(0.8f, PerkStatCalculator.Apply(PerkStatType.ReloadTime, 1f, all), 4);
        Assert.Equal(1f, PerkStatCalculator.GetMultiplier(PerkStatType.Damage, null));
    }

    [Fact]
    public void PlayerPerks_ClampsPinsPhantomHealthAndAppliesTimedPenalties()
    {
        Host.Reset();
        var perks = new GameObject("Perks", typeof(PlayerPerks)).GetComponent<PlayerPerks>();
        // +2000% spread would take 3 to 63 but is pinned at 30. −95% damage would leave 0.5 but is
        // held at 1.
        perks.AddPerk(Perk("Wide", PerkRarity.Common, Mod(PerkStatType.Spread, true, 2000f), Mod(PerkStatType.Damage, true, -95f)));
        Assert.Equal(30f, perks.ApplyStat(PerkStatType.Spread, 3f), 3);
        Assert.Equal(1f, perks.ApplyStat(PerkStatType.Damage, 10f), 3);
        // With PhantomOverdrive, max health reads 10 even alongside a +50% health modifier.
        perks.AddPerk(Fields(Perk("Ghostly", PerkRarity.Mythic, Mod(PerkStatType.MaxHealth, true, 50f)), ("specialEffect", PerkSpecialEffect.PhantomOverdrive)));
        Assert.Equal(10f, perks.ApplyStat(PerkStatType.MaxHealth, 100f), 3);

        perks.ClearPerks();
        perks.AddPerk(Fields(Perk("Shatter", PerkRarity.Legendary), ("specialEffect", PerkSpecialEffect.ShatteredSystemBalance)));
        // Four kills bring no penalty. The fifth lowers exactly one stat to 10 of 100, and that
        // penalty lapses within 5.1 s.
        for (var i = 0; i < 4; i++)
        {
            perks.RegisterEnemyKill();
        }

        Assert.DoesNotContain(AllStats(), stat => perks.ApplyStat(stat, 100f) < 100f);
        perks.RegisterEnemyKill();
        Assert.Single(AllStats(), stat => perks.ApplyStat(stat, 100f) == 10f);
        Run(5.1f);
        Assert.DoesNotContain(AllStats(), stat => perks.ApplyStat(stat, 100f) < 100f);

        perks.ClearPerks();
        // EmergencyStability leaves stats alone for 9.9 s. By 10.1 s one stat is at 40 of 100, and
        // it is back within 3 s.
        perks.AddPerk(Fields(Perk("Steady", PerkRarity.Epic), ("specialEffect", PerkSpecialEffect.EmergencyStability)));
        Run(9.9f);
        Assert.DoesNotContain(AllStats(), stat => perks.ApplyStat(stat, 100f) < 100f);
        Run(0.2f);
        Assert.Single(AllStats(), stat => Mathf.Approximately(perks.ApplyStat(stat, 100f), 40f));
        Run(3f);
        Assert.DoesNotContain(AllStats(), stat => perks.ApplyStat(stat, 100f) < 100f);
    }

    [Fact]
    public void PerkPool_DrawsDistinctPerks_SkipsExcludedAndFailsWhenEmpty()
    {
        Host.Reset();
        var a = Perk("A", PerkRarity.Common);
        var b = Perk("B", PerkRarity.Rare);
        var c = Perk("C", PerkRarity.Epic);
        // The pool holds b twice and a null. Asking for five gives the three distinct perks, with
        // the duplicate and the null skipped.
        var pool = Asset<PerkPool>("Pool", ("perks", new[] { a, b, b, c, null }));
        var results = new List<PerkData>();
        Assert.True(pool.TryGetRandomChoices(5, 0, null, results));
        Assert.Equal(new[] { "A", "B", "C" }, results.Select(p => p.name).OrderBy(n => n));
        // Excluding a and c leaves only b, which comes back alone though three were asked for.
        // Excluding everything fails, as does an empty pool.
        Assert.True(pool.TryGetRandomChoices(3, 0, new[] { a, c }, results));
        Assert.Same(b, results.Single());
        Assert.False(pool.TryGetRandomChoices(3, 0, new[] { a, b, c }, results));
        Assert.False(Asset<PerkPool>("Empty", ("perks", new PerkData[0])).TryGetRandomChoices(3, 0, null, results));
    }

    [Fact]
    public void PerkRarityConfig_RarerPerksGrowLikelierWithLivesLost()
    {
        Host.Reset();
        UnityEngine.Random.InitState(3);
        // Weights are base plus a bonus per life lost. Common gives 1 − 0.5 × 3 = −0.5, held at
        // 0.01; mythic gives 0.05 + 0.5 × 3 = 1.55.
        var common = Fields(new PerkRarityConfig.RarityEntry(), ("rarity", PerkRarity.Common), ("baseWeight", 1f), ("weightBonusPerLife", -0.5f));
        var mythic = Fields(new PerkRarityConfig.RarityEntry(), ("rarity", PerkRarity.Mythic), ("baseWeight", 0.05f), ("weightBonusPerLife", 0.5f));
        var config = Asset<PerkRarityConfig>("Rarity", ("entries", new[] { common, mythic }));
        Assert.Equal(0.01f, common.GetWeight(3), 4);
        Assert.Equal(1.55f, mythic.GetWeight(3), 4);
        // With no lives lost, mythic has 0.05 / 1.05 ≈ 4.8%, about 19 of 400 rolls. After three
        // lives lost it has 1.55 / 1.56 ≈ 99.4%, about 397 rolls. InitState(3) fixes the sequence.
        int Mythics(int livesLost) => Enumerable.Range(0, 400).Count(_ => config.RollRarity(livesLost) == PerkRarity.Mythic);
        Assert.InRange(Mythics(0), 5, 40);
        Assert.InRange(Mythics(3), 380, 400);
        // A rarity with no entry is not found.
        Assert.False(config.TryGetEntry(PerkRarity.Epic, out _));
    }

    [Fact]
    public void PerkLines_SignAndColourEachStat_AndAllStatsReplacesThem()
    {
        Host.Reset();
        // Lines are signed by effect, not by the number's sign. −30% spread reads as a +30% gain
        // and +20% reload time as a −20% loss. The flat 20 on max health reads as a percent, and
        // −4 magazine reads as a loss.
        var lines = Perk("Mixed", PerkRarity.Common, Mod(PerkStatType.MoveSpeed, true, 20f), Mod(PerkStatType.Spread, true, -30f),
            Mod(PerkStatType.ReloadTime, true, 20f), Mod(PerkStatType.MaxHealth, false, 20f), Mod(PerkStatType.MagazineSize, false, -4f))
            .GetDescriptionEntries();
        Assert.Equal(new[] { "Скорость +20%", "Точность +30%", "Перезарядка -20%", "Макс. HP +20%", "Магазин -4" }, lines.Select(l => l.Text));
        Assert.Equal(new[] { true, true, false, true, false }, lines.Select(l => l.IsBeneficial));

        // An all-stats percent replaces every per-stat line, here the damage one. The weapon grant
        // and the full heal add their own lines. A negative all-stats line is marked harmful, and
        // a positive one gets a plus sign.
        var all = Fields(Perk("All", PerkRarity.Common, Mod(PerkStatType.Damage, true, 5f)), ("allStatsPercent", -10f),
            ("grantsWeapon", ScriptableObject.CreateInstance<WeaponData>()), ("specialEffect", PerkSpecialEffect.FullHeal));
        Assert.Equal(new[] { "-10% ко всем статам", "Заменяет текущее оружие", "Полностью восстанавливает HP" }, all.GetDescriptionLines());
        Assert.False(all.GetDescriptionEntries()[0].IsBeneficial);
        Assert.Equal("+15% ко всем статам", Fields(Perk("Up", PerkRarity.Common), ("allStatsPercent", 15f)).GetDescriptionLines()[0]);
    }

    [Fact]
    public void PerkSelectionUI_QueuesSeveralLevels_AndNeverOffersATakenUniquePerk()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var perks = player.GetComponent<PlayerPerks>();
        var experience = player.GetComponent<PlayerExperience>();
        // 250 XP is exactly two levels, 100 then 150. Each of the two picks finds play paused, and
        // after the second one play resumes with both perks acquired.
        experience.AddExperience(250);
        for (var pick = 0; pick < 2; pick++)
        {
            Run(1f);
            Assert.True(GameplayPause.IsActive);
            FindAll<PerkCardView>()[0].OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Run(0.7f);
        }

        Assert.Equal(2, perks.AcquiredPerks.Count);
        Assert.False(GameplayPause.IsActive);

        // With Phantom and Boomstick taken, no card offered over 30 further level-ups is a perk
        // marked unique per life.
        perks.AddPerk(Perk("Phantom"));
        perks.AddPerk(Perk("Boomstick"));
        var ui = Find<PerkSelectionUI>();
        for (var i = 0; i < 30; i++)
        {
            experience.AddExperience(experience.XpToNextLevel);
            Assert.DoesNotContain(FindAll<PerkCardView>(), card => card.Perk.UniquePerLife);
            ui.ResetState();
        }
    }

    [Fact]
    public void GameplayPause_StopsRegisteredAnimatorsAndRestoresTheirSavedSpeeds()
    {
        Host.Reset();
        GameplayPause.SetActive(false);
        var fast = new GameObject("Fast", typeof(Animator)).GetComponent<Animator>();
        var stopped = new GameObject("Stopped", typeof(Animator)).GetComponent<Animator>();
        fast.speed = 2f;
        stopped.speed = 0f;
        GameplayPause.RegisterAnimator(fast);
        GameplayPause.RegisterAnimator(stopped);
        // Activating twice must keep the speeds saved by the first call, so fast later resumes at
        // 2, not 0.
        GameplayPause.SetActive(true);
        GameplayPause.SetActive(true);
        Assert.Equal(0f, fast.speed);
        // An animator registered during a pause is stopped at once and later resumes at its own
        // 1.5.
        var late = new GameObject("Late", typeof(Animator)).GetComponent<Animator>();
        late.speed = 1.5f;
        GameplayPause.RegisterAnimator(late);
        Assert.Equal(0f, late.speed);
        GameplayPause.SetActive(false);
        Assert.Equal(2f, fast.speed);
        // An animator saved at speed 0 resumes at 1.
        Assert.Equal(1f, stopped.speed);
        Assert.Equal(1.5f, late.speed);
        // Once unregistered, an animator is left alone by later pauses.
        GameplayPause.UnregisterAnimator(late);
        GameplayPause.SetActive(true);
        Assert.Equal(1.5f, late.speed);
        GameplayPause.SetActive(false);
    }

    [Fact]
    public void GameplayPause_ResumesEachPauseAtTheSpeedItBeganWith()
    {
        Host.Reset();
        GameplayPause.SetActive(false);
        var animator = new GameObject("Walker", typeof(Animator)).GetComponent<Animator>();
        GameplayPause.RegisterAnimator(animator);
        GameplayPause.SetActive(true);
        GameplayPause.SetActive(false);
        // The speed set between pauses is the one the next pause saves and restores: 1.25, not the
        // 1 from the first pause.
        animator.speed = 1.25f;
        GameplayPause.SetActive(true);
        GameplayPause.SetActive(false);
        Assert.Equal(1.25f, animator.speed);
    }

    [Fact]
    public void PlayerHud_ShowsAPerkRaisedMaximumWhole_AndAFractionLeftAsOne()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var healthText = Host.Get<TMPro.TMP_Text>(Find<PlayerHud>(), "healthText");
        player.GetComponent<PlayerPerks>().AddPerk(Perk("Vitality"));
        Run(0.1f);
        Assert.Equal("120/120", healthText.text);
        // 120 − 119.7 leaves 0.3 health, which is shown as 1 rather than 0.
        player.TakeDamage(119.7f);
        Run(0.1f);
        Assert.Equal("1/120", healthText.text);
    }

    [Fact]
    public void PlayerPerks_AShatterPenaltyReachesThePlayersHealth()
    {
        Load();
        StopSpawner();
        var player = Find<PlayerController>();
        var perks = player.GetComponent<PlayerPerks>();
        perks.AddPerk(Perk("Shatter"));
        // Kills go on, up to 500, until a Shatter penalty lands on max health; the player then
        // reads 10 of 10.
        for (var kill = 0; kill < 500 && player.MaxHealth >= 100f; kill++)
        {
            perks.RegisterEnemyKill();
        }

        Assert.Equal(10f, player.MaxHealth, 3);
        Assert.Equal(10f, player.CurrentHealth, 3);
    }

    private static IEnumerable<PerkStatType> AllStats() => (PerkStatType[])System.Enum.GetValues(typeof(PerkStatType));
}
