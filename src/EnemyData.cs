using UnityEngine;

/// <summary>
/// One asset per enemy kind, so several prefabs can share the same tuning and a spawner entry can
/// pair any prefab with any stats.
/// </summary>
[CreateAssetMenu(menuName = "Game/Enemy Data", fileName = "NewEnemy")]
public class EnemyData : ScriptableObject
{
    [Header("Stats")]
    [SerializeField] private float maxHealth = 30f;
    [SerializeField] private float moveSpeed = 2.5f;
    [SerializeField] private float contactDamage = 10f;
    /// <summary>
    /// Seconds between two contact hits; touching the player lasts many physics steps, and each of
    /// them would otherwise deal damage.
    /// </summary>
    [SerializeField] private float contactDamageCooldown = 1f;

    /// <summary>
    /// An explosive enemy blows up on touching the player and on any death, instead of dying
    /// normally.
    /// </summary>
    [Header("Explosion")]
    [SerializeField] private bool isExplosive;
    [SerializeField] private float explosionRadius = 2f;
    [SerializeField] private float explosionDamage = 40f;
    /// <summary>
    /// Used only when the bomb animator reports no duration of its own.
    /// </summary>
    [SerializeField] private float explosionDuration = 0.6f;
    /// <summary>
    /// Enemies killed by the blast play their death faster, so a chain of explosions clears
    /// quickly.
    /// </summary>
    [SerializeField] private float explosionVictimDeathAnimationSpeed = 2f;
    /// <summary>
    /// Left empty, the explosion plays the death clip at the death volume.
    /// </summary>
    [SerializeField] private AudioClip explosionClip;
    [SerializeField] private float explosionVolume = 1f;

    [Header("Death")]
    [SerializeField] private AudioClip deathClip;
    [SerializeField] private float deathVolume = 1f;
    [SerializeField] private GameObject bulletHitParticlePrefab;

    [Header("Drops")]
    [SerializeField] private GameObject experienceOrbPrefab;
    /// <summary>
    /// Both bounds are inclusive: 1 and 2 drop one or two orbs.
    /// </summary>
    [SerializeField] private int minExperienceOrbs = 1;
    [SerializeField] private int maxExperienceOrbs = 2;
    /// <summary>
    /// Chance that one of the dropped orbs is large; at most one per death.
    /// </summary>
    [SerializeField] private float largeExperienceOrbChance = 0.1f;
    /// <summary>
    /// The health orb reuses this radius, so all drops land in the same circle.
    /// </summary>
    [SerializeField] private float experienceOrbScatterRadius = 0.5f;
    [SerializeField] private GameObject healthOrbPrefab;
    /// <summary>
    /// 0 never drops a health orb, 1 always does.
    /// </summary>
    [SerializeField] private float healthOrbDropChance = 0.1f;

    public float MaxHealth => maxHealth;
    public float MoveSpeed => moveSpeed;
    public float ContactDamage => contactDamage;
    public float ContactDamageCooldown => contactDamageCooldown;
    public bool IsExplosive => isExplosive;
    public float ExplosionRadius => explosionRadius;
    public float ExplosionDamage => explosionDamage;
    public float ExplosionDuration => explosionDuration;
    public float ExplosionVictimDeathAnimationSpeed => explosionVictimDeathAnimationSpeed;
    public AudioClip ExplosionClip => explosionClip;
    public float ExplosionVolume => explosionVolume;
    public AudioClip DeathClip => deathClip;
    public float DeathVolume => deathVolume;
    public GameObject BulletHitParticlePrefab => bulletHitParticlePrefab;
    public GameObject ExperienceOrbPrefab => experienceOrbPrefab;
    public int MinExperienceOrbs => minExperienceOrbs;
    public int MaxExperienceOrbs => maxExperienceOrbs;
    public float LargeExperienceOrbChance => largeExperienceOrbChance;
    public float ExperienceOrbScatterRadius => experienceOrbScatterRadius;
    public GameObject HealthOrbPrefab => healthOrbPrefab;
    public float HealthOrbDropChance => healthOrbDropChance;
}
