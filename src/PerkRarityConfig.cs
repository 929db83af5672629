/*
 * A rarity settings asset gives each entry a weight that changes by a bonus per life lost, plus a
 * card frame and glow color. RollRarity draws a rarity with probability proportional to those
 * weights, and TryGetEntry returns the first entry matching a rarity.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "PerkRarityConfig", menuName = "Game/Perk Rarity Config")]
public class PerkRarityConfig : ScriptableObject
{
    [Serializable]
    public class RarityEntry
    {
        [SerializeField] private PerkRarity rarity;
        [SerializeField] private float baseWeight = 1f;
        [SerializeField] private float weightBonusPerLife;
        [SerializeField] private Sprite cardFrame;
        [SerializeField] private Color glowColor = Color.white;

        public PerkRarity Rarity => rarity;
        public float BaseWeight => baseWeight;
        public float WeightBonusPerLife => weightBonusPerLife;
        public Sprite CardFrame => cardFrame;
        public Color GlowColor => glowColor;

        public float GetWeight(int livesLost)
        {
            // The 0.01 floor keeps every entry possible: base 1, bonus -0.5 and 3 lives lost give
            // -0.5, which becomes 0.01.
            return Mathf.Max(0.01f, baseWeight + weightBonusPerLife * livesLost);
        }
    }

    [SerializeField] private RarityEntry[] entries =
    {
        new RarityEntry(),
        new RarityEntry(),
        new RarityEntry(),
        new RarityEntry(),
        new RarityEntry()
    };

    public bool TryGetEntry(PerkRarity rarity, out RarityEntry entry)
    {
        entry = null;
        if (entries == null)
        {
            return false;
        }

        foreach (RarityEntry candidate in entries)
        {
            if (candidate != null && candidate.Rarity == rarity)
            {
                entry = candidate;
                return true;
            }
        }

        return false;
    }

    public PerkRarity RollRarity(int livesLost)
    {
        if (entries == null || entries.Length == 0)
        {
            return PerkRarity.Common;
        }

        // Each weight is at least 0.01, so the total can be zero only when every entry is null.
        float totalWeight = 0f;
        foreach (RarityEntry entry in entries)
        {
            if (entry != null)
            {
                totalWeight += entry.GetWeight(livesLost);
            }
        }

        if (totalWeight <= 0f)
        {
            return PerkRarity.Common;
        }

        // Example: weights 3 and 1 give a total of 4; a roll of 2.5 gives 2.5−3 < 0, so the first
        // entry is chosen; a roll of 3.5 leaves 0.5, then −0.5, so the second is chosen.
        float roll = UnityEngine.Random.Range(0f, totalWeight);
        foreach (RarityEntry entry in entries)
        {
            if (entry == null)
            {
                continue;
            }

            roll -= entry.GetWeight(livesLost);
            if (roll <= 0f)
            {
                return entry.Rarity;
            }
        }

        // Reached only if rounding leaves the roll slightly above zero after every subtraction.
        return entries[entries.Length - 1].Rarity;
    }

    private void OnValidate()
    {
        // Only five-element arrays are repaired; any other length is left as edited.
        if (entries == null || entries.Length != 5)
        {
            return;
        }

        // Refills null slots so every one of the five slots holds an editable entry.
        entries[0] ??= new RarityEntry();
        entries[1] ??= new RarityEntry();
        entries[2] ??= new RarityEntry();
        entries[3] ??= new RarityEntry();
        entries[4] ??= new RarityEntry();
    }
}
