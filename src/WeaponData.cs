using UnityEngine;

/// <summary>
/// One weapon's settings. The player's perks act on fire rate, spread, damage, reload time and
/// magazine size at use, so the asset keeps the base values; ghosts find it again by asset name.
/// </summary>
[CreateAssetMenu(menuName = "Game/Weapon Data", fileName = "NewWeapon")]
public class WeaponData : ScriptableObject
{
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private Sprite weaponSprite;
    [SerializeField] private float damage = 10f;
    [SerializeField] private float projectileSpeed = 15f;
    /// <summary>
    /// Shots a second.
    /// </summary>
    [SerializeField] private float fireRate = 5f;
    /// <summary>
    /// Degrees either side of the aim, so 3 scatters shots over a 6-degree cone.
    /// </summary>
    [SerializeField] private float spread = 3f;
    [SerializeField] private int projectilesPerShot = 1;
    [SerializeField] private int magazineSize = 12;
    /// <summary>
    /// Seconds.
    /// </summary>
    [SerializeField] private float reloadTime = 1.2f;
    [SerializeField] private FireMode fireMode = FireMode.Automatic;
    [SerializeField] private AudioClip shotClip;
    [SerializeField] private float shotVolume = 1f;

    public GameObject ProjectilePrefab => projectilePrefab;
    public Sprite WeaponSprite => weaponSprite;
    public float Damage => damage;
    public float ProjectileSpeed => projectileSpeed;
    public float FireRate => fireRate;
    public float Spread => spread;
    public int ProjectilesPerShot => projectilesPerShot;
    public int MagazineSize => magazineSize;
    public float ReloadTime => reloadTime;
    public FireMode FireMode => fireMode;
    public AudioClip ShotClip => shotClip;
    public float ShotVolume => shotVolume;
}
