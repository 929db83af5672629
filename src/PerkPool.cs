/*
 * A perk list asset draws a set of distinct random perk choices. TryGetRandomChoices builds a list
 * without nulls, duplicates or excluded perks, then picks from it repeatedly, removing each pick
 * so that no perk is offered twice. Each pick first rolls a rarity from the optional rarity
 * config, weighted by lives lost, and falls back to a uniform pick.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PerkPool", menuName = "Game/Perk Pool")]
public class PerkPool : ScriptableObject
{
    [SerializeField] private PerkData[] perks;
    [SerializeField] private PerkRarityConfig rarityConfig;

    public IReadOnlyList<PerkData> Perks => perks;
    public PerkRarityConfig RarityConfig => rarityConfig;

    public bool TryGetRandomChoices(int count, int livesLost, IReadOnlyList<PerkData> exclude, List<PerkData> results)
    {
        results.Clear();
        if (perks == null || perks.Length == 0)
        {
            return false;
        }

        List<PerkData> available = BuildAvailableList(exclude);
        // A count of zero or less makes no picks, and the method returns false.
        int choiceCount = Mathf.Min(count, available.Count);

        for (int i = 0; i < choiceCount; ++i)
        {
            PerkData picked = PickWeightedPerk(available, livesLost);
            if (picked == null)
            {
                break;
            }

            results.Add(picked);
            // Removing the pick keeps later picks in this call from returning the same perk.
            available.Remove(picked);
        }

        return results.Count > 0;
    }

    private List<PerkData> BuildAvailableList(IReadOnlyList<PerkData> exclude)
    {
        List<PerkData> available = new List<PerkData>();
        foreach (PerkData perk in perks)
        {
            // Skipping repeats keeps a perk listed twice from doubling its odds.
            if (perk == null || IsExcluded(perk, exclude) || available.Contains(perk))
            {
                continue;
            }

            available.Add(perk);
        }

        return available;
    }

    private PerkData PickWeightedPerk(List<PerkData> available, int livesLost)
    {
        if (available == null || available.Count == 0)
        {
            return null;
        }

        if (rarityConfig != null)
        {
            // A rolled rarity with no remaining perk yields null, so up to 8 rolls are tried;
            // after that, or with no config, a uniform pick means a non-empty list always returns
            // a perk.
            for (int attempt = 0; attempt < 8; ++attempt)
            {
                PerkRarity rarity = rarityConfig.RollRarity(livesLost);
                PerkData pick = PickRandomFromRarity(available, rarity);
                if (pick != null)
                {
                    return pick;
                }
            }
        }

        return available[Random.Range(0, available.Count)];
    }

    private PerkData PickRandomFromRarity(List<PerkData> available, PerkRarity rarity)
    {
        List<PerkData> pool = new List<PerkData>();
        foreach (PerkData perk in available)
        {
            if (perk != null && perk.Rarity == rarity)
            {
                pool.Add(perk);
            }
        }

        if (pool.Count == 0)
        {
            return null;
        }

        return pool[Random.Range(0, pool.Count)];
    }

    private static bool IsExcluded(PerkData perk, IReadOnlyList<PerkData> exclude)
    {
        if (exclude == null)
        {
            return false;
        }

        for (int i = 0; i < exclude.Count; ++i)
        {
            if (exclude[i] == perk)
            {
                return true;
            }
        }

        return false;
    }
}
