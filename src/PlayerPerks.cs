/*
 * A player's acquired perks are stored here and turned into stat values, with timed penalties from
 * two special effects layered on top. AddPerk records a perk, arms its special effect and raises
 * PerkAcquired and PerksChanged; consumers then read stats through ApplyStat, GetMultiplier or
 * GetFlatBonus. With EmergencyStability, Update multiplies a random stat by 0.4 for 3 seconds
 * every 10 seconds. With ShatteredSystemBalance, every fifth reported kill drops a random stat to
 * a tenth for 5 seconds. Update also prunes expired penalties, is skipped during gameplay pause,
 * and raises PerksChanged when anything changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPerks : MonoBehaviour
{
    private readonly List<PerkData> acquiredPerks = new List<PerkData>();
    private readonly List<TemporaryStatPenalty> activePenalties = new List<TemporaryStatPenalty>();
    private bool hasEmergencyStability;
    private bool hasShatteredSystemBalance;
    private int shatteredBalanceKillCounter;
    private float nextEmergencyStabilityTime;

    /// <summary>
    /// Shared floor fraction, used for clamping, for zeroing penalties and for PhantomOverdrive.
    /// </summary>
    private const float MinStatFraction = 0.1f;
    private const int ShatteredBalanceKillThreshold = 5;
    private const float EmergencyStabilityInterval = 10f;
    private const float EmergencyStabilityDuration = 3f;
    private const float EmergencyStabilityMultiplier = 0.4f;
    private const float ShatteredBalanceDuration = 5f;

    private static readonly PerkStatType[] AllStats =
    {
        PerkStatType.MoveSpeed,
        PerkStatType.Damage,
        PerkStatType.Spread,
        PerkStatType.FireRate,
        PerkStatType.MaxHealth,
        PerkStatType.ReloadTime,
        PerkStatType.MagazineSize,
        PerkStatType.PickupRadius,
        PerkStatType.MaxStamina
    };

    /// <summary>
    /// Multiplier is ignored when ZeroesStat is set.
    /// </summary>
    private struct TemporaryStatPenalty
    {
        public PerkStatType Stat;
        public float EndTime;
        public bool ZeroesStat;
        public float Multiplier;
    }

    public event Action<PerkData> PerkAcquired;
    public event Action PerksChanged;

    public IReadOnlyList<PerkData> AcquiredPerks => acquiredPerks;

    public float GetMultiplier(PerkStatType stat)
    {
        // In this overload a zeroing penalty returns a tenth of the multiplier itself: 1.5 becomes
        // 0.15.
        return ApplyTemporaryPenalties(stat, PerkStatCalculator.GetMultiplier(stat, acquiredPerks));
    }

    public float GetFlatBonus(PerkStatType stat)
    {
        return ApplyTemporaryPenalties(stat, PerkStatCalculator.GetFlatBonus(stat, acquiredPerks));
    }

    public float ApplyStat(PerkStatType stat, float baseValue)
    {
        if (stat == PerkStatType.MaxHealth && HasPhantomOverdrive())
        {
            // PhantomOverdrive fixes max health at a tenth of base, bypassing perks, penalties and
            // clamping: base 100 gives 10.
            return baseValue * MinStatFraction;
        }

        float value = PerkStatCalculator.Apply(stat, baseValue, acquiredPerks);
        // Multiplier penalties scale the perk-adjusted value, but a zeroing penalty uses the raw
        // base: base 100 boosted to 150 still drops to 10.
        value = ApplyTemporaryPenalties(stat, value, baseValue);
        return ClampAppliedStat(stat, baseValue, value);
    }

    private bool HasPhantomOverdrive()
    {
        for (int i = 0; i < acquiredPerks.Count; ++i)
        {
            if (acquiredPerks[i] != null && acquiredPerks[i].SpecialEffect == PerkSpecialEffect.PhantomOverdrive)
            {
                return true;
            }
        }

        return false;
    }

    public WeaponData GetGrantedWeapon()
    {
        // Searches newest first, so the most recently acquired weapon perk wins.
        for (int i = acquiredPerks.Count - 1; i >= 0; --i)
        {
            PerkData perk = acquiredPerks[i];
            WeaponData grantsWeapon = perk.GrantsWeapon;
            if (grantsWeapon != null)
            {
                return grantsWeapon;
            }
        }

        return null;
    }

    public void AddPerk(PerkData perk)
    {
        if (perk == null)
        {
            return;
        }

        // Duplicates are allowed, and each copy counts again in the calculator.
        acquiredPerks.Add(perk);
        RegisterSpecialEffect(perk.SpecialEffect);
        PerkAcquired?.Invoke(perk);
        PerksChanged?.Invoke();
    }

    public void ClearPerks()
    {
        // Returns early so PerksChanged does not fire when there is nothing to clear.
        if (acquiredPerks.Count == 0 && activePenalties.Count == 0)
        {
            return;
        }

        acquiredPerks.Clear();
        activePenalties.Clear();
        hasEmergencyStability = false;
        hasShatteredSystemBalance = false;
        shatteredBalanceKillCounter = 0;
        nextEmergencyStabilityTime = 0f;
        PerksChanged?.Invoke();
    }

    public void RegisterEnemyKill()
    {
        if (!hasShatteredSystemBalance)
        {
            return;
        }

        shatteredBalanceKillCounter++;
        if (shatteredBalanceKillCounter < ShatteredBalanceKillThreshold)
        {
            return;
        }

        // The counter resets on each trigger, so kills 5, 10, 15 and so on each apply a penalty.
        shatteredBalanceKillCounter = 0;
        ApplyRandomPenalty(ShatteredBalanceDuration, zeroesStat: true);
        PerksChanged?.Invoke();
    }

    private void Update()
    {
        if (GameplayPause.IsActive)
        {
            return;
        }

        bool changed = RemoveExpiredPenalties();

        if (hasEmergencyStability && Time.time >= nextEmergencyStabilityTime)
        {
            // Scheduling from now, not from the missed due time, prevents a burst of catch-up
            // penalties.
            nextEmergencyStabilityTime = Time.time + EmergencyStabilityInterval;
            ApplyRandomPenalty(EmergencyStabilityDuration, zeroesStat: false,
                multiplier: EmergencyStabilityMultiplier);
            changed = true;
        }

        if (changed)
        {
            PerksChanged?.Invoke();
        }
    }

    private void RegisterSpecialEffect(PerkSpecialEffect specialEffect)
    {
        switch (specialEffect)
        {
            case PerkSpecialEffect.EmergencyStability:
                hasEmergencyStability = true;
                // A second copy of the perk keeps the pending timer; the first copy schedules the
                // first penalty 10 seconds out.
                if (nextEmergencyStabilityTime <= Time.time)
                {
                    nextEmergencyStabilityTime = Time.time + EmergencyStabilityInterval;
                }

                break;
            case PerkSpecialEffect.ShatteredSystemBalance:
                hasShatteredSystemBalance = true;
                break;
        }
    }

    private void ApplyRandomPenalty(float duration, bool zeroesStat, float multiplier = 1f)
    {
        // Any of the nine stats is equally likely, and penalties can stack on the same stat.
        PerkStatType stat = AllStats[UnityEngine.Random.Range(0, AllStats.Length)];
        activePenalties.Add(new TemporaryStatPenalty
        {
            Stat = stat,
            EndTime = Time.time + duration,
            ZeroesStat = zeroesStat,
            Multiplier = multiplier
        });
    }

    private bool RemoveExpiredPenalties()
    {
        bool removedAny = false;
        // Walking backwards keeps RemoveAt from skipping the next entry.
        for (int i = activePenalties.Count - 1; i >= 0; --i)
        {
            if (Time.time < activePenalties[i].EndTime)
            {
                continue;
            }

            activePenalties.RemoveAt(i);
            removedAny = true;
        }

        return removedAny;
    }

    private float ApplyTemporaryPenalties(PerkStatType stat, float value)
    {
        return ApplyTemporaryPenalties(stat, value, value);
    }

    private float ApplyTemporaryPenalties(PerkStatType stat, float value, float baseValue)
    {
        float result = value;
        for (int i = 0; i < activePenalties.Count; ++i)
        {
            TemporaryStatPenalty penalty = activePenalties[i];
            // The time is checked again because entries past their end time can remain until
            // Update next runs.
            if (penalty.Stat != stat || Time.time >= penalty.EndTime)
            {
                continue;
            }

            if (penalty.ZeroesStat)
            {
                // The first active zeroing penalty wins, and any multipliers on that stat are
                // ignored.
                return baseValue * MinStatFraction;
            }

            // Two emergency penalties on one stat give 0.4 × 0.4 = 0.16.
            result *= penalty.Multiplier;
        }

        return result;
    }

    private static float ClampAppliedStat(PerkStatType stat, float baseValue, float value)
    {
        // With a non-positive base, the value is only kept from going below zero.
        if (baseValue <= 0f)
        {
            return Mathf.Max(0f, value);
        }

        // Example: base 2 clamps Spread and ReloadTime to 0.2–20; other stats only get the 0.2
        // floor.
        float minValue = baseValue * MinStatFraction;
        float maxValue = baseValue * 10f;

        switch (stat)
        {
            case PerkStatType.Spread:
            case PerkStatType.ReloadTime:
                return Mathf.Clamp(value, minValue, maxValue);
            case PerkStatType.MaxHealth:
                return Mathf.Max(minValue, value);
            default:
                return Mathf.Max(minValue, value);
        }
    }
}
