/// <summary>
/// Enumerations shared across the program for perk rarity tiers, projectile ownership, weapon fire
/// modes, the stat a perk changes, and perk special effects.
/// </summary>
public enum PerkRarity
{
    Common,
    Rare,
    Epic,
    Legendary,
    Mythic
}

public enum ProjectileOwner
{
    Player,
    Ghost
}

public enum FireMode { Single, Automatic }

public enum PerkStatType
{
    MoveSpeed, Damage, Spread, FireRate, MaxHealth, ReloadTime, MagazineSize, PickupRadius, MaxStamina
}

public enum PerkSpecialEffect
{
    None,
    EmergencyStability,
    ShatteredSystemBalance,
    FullHeal,
    PhantomOverdrive
}
