/*
 * Holds one perk's authoring data as a Unity asset and turns it into display text: name, rarity,
 * icon, stat modifiers, an optional all-stats percentage, an optional granted weapon and a special
 * effect. GetDescriptionEntries builds the lines, each with a benefit flag. GetDescriptionLines
 * keeps only the text of those same entries, so both views match in count and order.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Perk Data", fileName = "NewPerk")]
public class PerkData : ScriptableObject
{
    [SerializeField] private string perkName;
    [SerializeField] private PerkRarity rarity;
    [SerializeField] private Sprite icon;
    [SerializeField] private PerkStatModifier[] modifiers;
    [SerializeField] private PerkSpecialEffect specialEffect;
    [Tooltip("Один бонус ко всем статам: 20 = +20%. Spread и перезарядка — в выгодную сторону.")]
    [SerializeField] private float allStatsPercent;
    [SerializeField] private WeaponData grantsWeapon;
    [Tooltip("Не предлагать повторно в той же жизни, если перк уже взят.")]
    [SerializeField] private bool uniquePerLife;

    public string PerkName => perkName;
    public PerkRarity Rarity => rarity;
    public Sprite Icon => icon;
    public PerkStatModifier[] Modifiers => modifiers;
    public PerkSpecialEffect SpecialEffect => specialEffect;
    public float AllStatsPercent => allStatsPercent;
    /// <summary>
    /// Zero means no all-stats bonus. Any other value, positive or negative, counts as one and
    /// suppresses the per-modifier lines in the description.
    /// </summary>
    public bool HasAllStatsBonus => allStatsPercent != 0f;
    public WeaponData GrantsWeapon => grantsWeapon;
    public bool UniquePerLife => uniquePerLife;

    /// <summary>
    /// A thin wrapper for callers that only need text; the result has the same length and order as
    /// GetDescriptionEntries.
    /// </summary>
    public string[] GetDescriptionLines()
    {
        DescriptionLine[] entries = GetDescriptionEntries();
        var lines = new string[entries.Length];
        for (int i = 0; i < entries.Length; i++)
        {
            lines[i] = entries[i].Text;
        }

        return lines;
    }

    /// <summary>
    /// One description row: its text plus whether it reads as a benefit, so UI can tint good and
    /// bad lines differently.
    /// </summary>
    public readonly struct DescriptionLine
    {
        public readonly string Text;
        public readonly bool IsBeneficial;

        public DescriptionLine(string text, bool isBeneficial)
        {
            Text = text;
            IsBeneficial = isBeneficial;
        }
    }

    /// <summary>
    /// Order is fixed: stat lines first, then weapon, then special effect. An all-stats bonus hides
    /// the individual modifier lines. A negative bonus keeps only its own minus sign, e.g. "-10%".
    /// </summary>
    public DescriptionLine[] GetDescriptionEntries()
    {
        var lines = new List<DescriptionLine>();

        if (HasAllStatsBonus)
        {
            // Format "0.#" drops a trailing zero and keeps at most one decimal, so 20 prints
            // "+20%" and 12.5 prints "+12.5%". Zero never reaches here because of
            // HasAllStatsBonus.
            string sign = allStatsPercent >= 0f ? "+" : string.Empty;
            lines.Add(new DescriptionLine(
                $"{sign}{allStatsPercent:0.#}% ко всем статам",
                allStatsPercent > 0f));
        }
        else if (modifiers != null)
        {
            for (int i = 0; i < modifiers.Length; i++)
            {
                lines.Add(new DescriptionLine(
                    modifiers[i].GetDescriptionLine(),
                    modifiers[i].IsBeneficial()));
            }
        }

        if (grantsWeapon != null)
        {
            lines.Add(new DescriptionLine("Заменяет текущее оружие", true));
        }

        // Any effect value not listed adds no line.
        switch (specialEffect)
        {
            case PerkSpecialEffect.EmergencyStability:
                lines.Add(new DescriptionLine("Каждые 10 сек. случайный стат -60% на 3 сек.", false));
                break;
            case PerkSpecialEffect.ShatteredSystemBalance:
                lines.Add(new DescriptionLine("Каждые 5 убийств случайный стат до 10% на 5 сек.", false));
                break;
            case PerkSpecialEffect.FullHeal:
                lines.Add(new DescriptionLine("Полностью восстанавливает HP", true));
                break;
            case PerkSpecialEffect.PhantomOverdrive:
                lines.Add(new DescriptionLine("Макс. HP снижается до минимума", false));
                break;
        }

        return lines.ToArray();
    }
}
