/*
 * Perk modifiers are combined into stat values: percentages from all perks add into one
 * multiplier, flat values add into one sum, and Apply returns base × multiplier + flat. MaxHealth
 * modifiers always count as percentages, whatever their flag says.
 */
using System.Collections.Generic;

public static class PerkStatCalculator
{
    public static float GetMultiplier(PerkStatType stat, IReadOnlyList<PerkData> perks)
    {
        if (perks == null || perks.Count == 0)
        {
            return 1f;
        }

        float bonus = 0f;
        foreach (PerkData perk in perks)
        {
            if (perk == null)
            {
                continue;
            }

            // The all-stats bonus applies to every stat, with its sign flipped for stats where
            // lower is better.
            if (perk.HasAllStatsBonus)
            {
                bonus += GetAllStatsPercentContribution(stat, perk.AllStatsPercent);
            }

            if (perk.Modifiers != null)
            {
                foreach (PerkStatModifier mod in perk.Modifiers)
                {
                    if (mod.Stat != stat)
                    {
                        continue;
                    }

                    // Flat modifiers go to GetFlatBonus instead, except MaxHealth, whose modifiers
                    // all count here.
                    if (!mod.IsPercentage && stat != PerkStatType.MaxHealth)
                    {
                        continue;
                    }

                    bonus += mod.Value / 100f;
                }
            }
        }

        // Bonuses stack additively: two +30% perks give 1.6, not 1.69.
        return 1f + bonus;
    }

    public static float GetFlatBonus(PerkStatType stat, IReadOnlyList<PerkData> perks)
    {
        if (perks == null || perks.Count == 0)
        {
            return 0f;
        }

        float sum = 0f;
        foreach (PerkData perk in perks)
        {
            if (perk?.Modifiers == null)
            {
                continue;
            }

            foreach (PerkStatModifier mod in perk.Modifiers)
            {
                if (mod.Stat != stat)
                {
                    continue;
                }

                if (mod.IsPercentage || stat == PerkStatType.MaxHealth)
                {
                    continue;
                }

                sum += mod.Value;
            }
        }

        return sum;
    }

    public static float Apply(PerkStatType stat, float baseValue, IReadOnlyList<PerkData> perks)
    {
        // Example: base 100 with +20% and +5 flat gives 100 × 1.2 + 5 = 125.
        return baseValue * GetMultiplier(stat, perks) + GetFlatBonus(stat, perks);
    }

    private static float GetAllStatsPercentContribution(PerkStatType stat, float allStatsPercent)
    {
        if (allStatsPercent == 0f)
        {
            return 0f;
        }

        if (stat == PerkStatType.Spread || stat == PerkStatType.ReloadTime)
        {
            // Example: a 10% all-stats bonus gives Spread −0.1, a multiplier of 0.9, which
            // tightens spread.
            return -allStatsPercent / 100f;
        }

        return allStatsPercent / 100f;
    }
}
