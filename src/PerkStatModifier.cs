/*
 * One serialized stat change on a perk holds the stat, the value and whether it is a percentage.
 * IsBeneficial reports whether the change helps the player, and GetDescriptionLine builds the
 * display line from a localized label and a signed value.
 */
using System;
using UnityEngine;

[Serializable]
public class PerkStatModifier
{
    [SerializeField] private PerkStatType stat;
    [SerializeField] private bool isPercentage = true;
    [Tooltip("Для процентов: 30 = +30%")]
    [SerializeField] private float value;

    public PerkStatType Stat => stat;
    public bool IsPercentage => isPercentage;
    public float Value => value;

    public bool IsBeneficial()
    {
        // A zero value counts as beneficial.
        if (value == 0f)
        {
            return true;
        }

        switch (stat)
        {
            case PerkStatType.Spread:
            case PerkStatType.ReloadTime:
                // For Spread and ReloadTime a lower value is better, so only a negative value
                // helps.
                return value < 0f;
            default:
                return value > 0f;
        }
    }

    public string GetDescriptionLine()
    {
        string label = GetStatLabel(stat);
        // MaxHealth is shown as a percent, matching the calculator, which always treats it as one.
        bool isPercent = isPercentage || stat == PerkStatType.MaxHealth;
        string formatted = FormatValue(value, isPercent);

        if (stat == PerkStatType.Spread || stat == PerkStatType.ReloadTime)
        {
            // The sign is flipped so that an improvement reads as positive: ReloadTime −20 shows
            // as "+20%".
            formatted = FormatValue(-value, isPercent);
        }

        return $"{label} {formatted}";
    }

    private static string GetStatLabel(PerkStatType statType)
    {
        switch (statType)
        {
            case PerkStatType.MoveSpeed: return "Скорость";
            case PerkStatType.Damage: return "Урон";
            case PerkStatType.Spread: return "Точность";
            case PerkStatType.FireRate: return "Темп огня";
            case PerkStatType.MaxHealth: return "Макс. HP";
            case PerkStatType.ReloadTime: return "Перезарядка";
            case PerkStatType.MagazineSize: return "Магазин";
            case PerkStatType.PickupRadius: return "Радиус сбора";
            case PerkStatType.MaxStamina: return "Макс. стамина";
            default: return statType.ToString();
        }
    }

    private static string FormatValue(float modifierValue, bool percentage)
    {
        if (percentage)
        {
            string sign = modifierValue >= 0f ? "+" : string.Empty;
            // "0.#" shows at most one decimal: 12.5 gives "+12.5%" and 30 gives "+30%"; negative
            // values carry their own minus sign.
            return $"{sign}{modifierValue:0.#}%";
        }

        string prefix = modifierValue >= 0f ? "+" : string.Empty;
        return $"{prefix}{modifierValue:0.#}";
    }
}
