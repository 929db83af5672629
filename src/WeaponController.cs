using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The player's weapon: aims at the mouse, fires from the pool, reloads, and reports each shot
/// and sound so the action recorder can hand them to the ghost of this run.
/// </summary>
public class WeaponController : MonoBehaviour
{
    [SerializeField] private WeaponData defaultWeapon;
    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerPerks playerPerks;
    [SerializeField] private Transform weaponPivot;
    [SerializeField] private SpriteRenderer weaponSpriteRenderer;
    [SerializeField] private Transform firePoint;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private KeyCode reloadKey = KeyCode.R;

    private WeaponData currentWeapon;
    private int currentAmmo;
    private bool isReloading;
    private float reloadTimeRemaining;
    private float nextFireTime;
    private Vector2 aimDirection = Vector2.right;

    /// <summary>
    /// Fire position, aim direction before spread, weapon. Field-like events exist from
    /// construction, so the recorder can subscribe in its Awake before this Awake has run.
    /// </summary>
    public event Action<Vector2, Vector2, WeaponData> ShotFired;
    /// <summary>
    /// Clip, volume, pitch of each sound the weapon plays.
    /// </summary>
    public event Action<AudioClip, float, float> SfxPlayed;

    /// <summary>
    /// Before Awake has picked the weapon (the recorder may ask first), the default is in hand.
    /// </summary>
    public WeaponData WeaponData => currentWeapon != null ? currentWeapon : defaultWeapon;
    public int CurrentAmmo => currentAmmo;

    public float MagazineFillAmount
    {
        get
        {
            int capacity = MagazineCapacity;
            // A penalty can shrink the magazine below the rounds in it; the bar stays full then.
            return capacity > 0 ? Mathf.Clamp01((float)currentAmmo / capacity) : 0f;
        }
    }

    private int MagazineCapacity =>
        WeaponData != null ? Mathf.RoundToInt(ApplyStat(PerkStatType.MagazineSize, WeaponData.MagazineSize)) : 0;

    private bool IsPlayerDead => player != null && player.IsDead;

    private void Awake()
    {
        if (player == null) TryGetComponent(out player);
        if (playerPerks == null) TryGetComponent(out playerPerks);
        if (audioSource == null) TryGetComponent(out audioSource);

        if (playerPerks != null)
        {
            // A perk that grants a weapon takes effect at once, and clearing perks on a new life
            // gives the default back.
            playerPerks.PerksChanged += RefreshWeapon;
        }

        RefreshWeapon();
    }

    private void OnDestroy()
    {
        if (playerPerks != null)
        {
            playerPerks.PerksChanged -= RefreshWeapon;
        }
    }

    private void Update()
    {
        if (WeaponData == null || IsPlayerDead || GameplayPause.IsActive)
        {
            return;
        }

        AimAtMouse();

        if (isReloading)
        {
            UpdateReload();
            return;
        }

        // An empty magazine reloads by itself, so a held button fires again once it is done.
        if (currentAmmo <= 0 || (Input.GetKeyDown(reloadKey) && currentAmmo < MagazineCapacity))
        {
            StartReload();
            return;
        }

        bool triggerPulled = WeaponData.FireMode == FireMode.Automatic
            ? Input.GetMouseButton(0)
            : Input.GetMouseButtonDown(0);

        if (triggerPulled && Time.time >= nextFireTime)
        {
            Fire();
        }
    }

    /// <summary>
    /// Takes the weapon a perk grants, else the default; only a change of weapon refills the
    /// magazine, so perk penalties coming and going do not.
    /// </summary>
    private void RefreshWeapon()
    {
        WeaponData granted = playerPerks != null ? playerPerks.GetGrantedWeapon() : null;
        WeaponData weapon = granted != null ? granted : defaultWeapon;

        if (weapon == currentWeapon)
        {
            return;
        }

        currentWeapon = weapon;
        isReloading = false;
        currentAmmo = MagazineCapacity;

        if (weaponSpriteRenderer != null && weapon != null)
        {
            weaponSpriteRenderer.sprite = weapon.WeaponSprite;
        }
    }

    private void AimAtMouse()
    {
        Camera camera = Camera.main;

        if (camera == null)
        {
            return;
        }

        Vector2 mouseWorld = camera.ScreenToWorldPoint(Input.mousePosition);
        Vector2 toMouse = mouseWorld - (Vector2)weaponPivot.position;

        // The mouse right on the pivot gives no direction; the last one is kept.
        if (toMouse.sqrMagnitude > 0f)
        {
            aimDirection = toMouse.normalized;
        }

        float angle = Mathf.Atan2(aimDirection.y, aimDirection.x) * Mathf.Rad2Deg;
        weaponPivot.rotation = Quaternion.Euler(0f, 0f, angle);

        if (weaponSpriteRenderer != null)
        {
            // Aiming left turns the sprite past 90 degrees, which would draw it upside down.
            weaponSpriteRenderer.flipY = aimDirection.x < 0f;
        }
    }

    private void Fire()
    {
        WeaponData weapon = WeaponData;
        nextFireTime = Time.time + 1f / ApplyStat(PerkStatType.FireRate, weapon.FireRate);
        currentAmmo--;

        Vector2 firePosition = firePoint != null ? firePoint.position : transform.position;
        SpawnProjectiles(weapon, firePosition);
        PlayShotSound(weapon);
        ShotFired?.Invoke(firePosition, aimDirection, weapon);
    }

    /// <summary>
    /// Fires as GhostController.FireProjectile replays it, so a ghost's shots match the player's.
    /// </summary>
    private void SpawnProjectiles(WeaponData weapon, Vector2 firePosition)
    {
        if (weapon.ProjectilePrefab == null)
        {
            return;
        }

        float spread = ApplyStat(PerkStatType.Spread, weapon.Spread);
        float damage = ApplyStat(PerkStatType.Damage, weapon.Damage);

        for (int i = 0; i < weapon.ProjectilesPerShot; i++)
        {
            // Each projectile draws its own angle, in degrees between -spread and +spread.
            Vector2 direction = Quaternion.Euler(0f, 0f, Random.Range(-spread, spread)) * aimDirection;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            GameObject projectileObject = ObjectPool.Get(
                weapon.ProjectilePrefab,
                firePosition,
                Quaternion.Euler(0f, 0f, angle));

            if (projectileObject.TryGetComponent(out Projectile projectile))
            {
                projectile.Initialize(
                    weapon.ProjectilePrefab,
                    direction,
                    weapon.ProjectileSpeed,
                    damage,
                    ProjectileOwner.Player);
            }
        }
    }

    private void PlayShotSound(WeaponData weapon)
    {
        if (audioSource == null || weapon.ShotClip == null)
        {
            return;
        }

        audioSource.PlayOneShot(weapon.ShotClip, weapon.ShotVolume);
        SfxPlayed?.Invoke(weapon.ShotClip, weapon.ShotVolume, audioSource.pitch);
    }

    private void StartReload()
    {
        isReloading = true;
        reloadTimeRemaining = ApplyStat(PerkStatType.ReloadTime, WeaponData.ReloadTime);
    }

    private void UpdateReload()
    {
        // Counted in frames outside a pause, as Time.time runs on through one.
        reloadTimeRemaining -= Time.deltaTime;

        if (reloadTimeRemaining > 0f)
        {
            return;
        }

        isReloading = false;
        currentAmmo = MagazineCapacity;
    }

    private float ApplyStat(PerkStatType stat, float baseValue)
    {
        return playerPerks != null ? playerPerks.ApplyStat(stat, baseValue) : baseValue;
    }
}
