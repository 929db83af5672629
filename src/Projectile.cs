using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled shot of the player or a ghost: flies straight, hurts the first enemy it touches and
/// goes back to the pool on a hit or when its lifetime runs out.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Projectile : MonoBehaviour
{
    private static readonly List<Projectile> activeProjectiles = new List<Projectile>();

    [SerializeField] private float lifetime = 2f;
    [SerializeField] private float hitEffectDuration = 0.3f;

    private Rigidbody2D rb;
    private GameObject sourcePrefab;
    private Vector2 velocity;
    private float damage;
    /// <summary>
    /// Kept for the record only: the shots of both owners hurt enemies alike.
    /// </summary>
    private ProjectileOwner owner;
    private float remainingLifetime;
    private bool hasHit;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void OnEnable()
    {
        activeProjectiles.Add(this);
    }

    private void OnDisable()
    {
        // Release disables the projectile, so a pooled one is never in the list.
        activeProjectiles.Remove(this);
    }

    public void Initialize(GameObject prefab, Vector2 direction, float speed, float damage, ProjectileOwner owner)
    {
        sourcePrefab = prefab;
        velocity = direction.normalized * speed;
        this.damage = damage;
        this.owner = owner;
        // A reused projectile starts a new flight: full lifetime, no hit yet.
        remainingLifetime = lifetime;
        hasHit = false;
        rb.linearVelocity = velocity;
    }

    private void FixedUpdate()
    {
        // Set every step so a pause stops the projectile and the end of the pause resumes it.
        rb.linearVelocity = GameplayPause.IsActive ? Vector2.zero : velocity;
    }

    private void Update()
    {
        // Time.time runs on through a pause, so the lifetime is counted down only outside one.
        if (GameplayPause.IsActive)
        {
            return;
        }

        remainingLifetime -= Time.deltaTime;

        if (remainingLifetime <= 0f)
        {
            ReleaseToPool();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // One hit per projectile, even when it enters two enemies in the same step.
        if (hasHit || !other.TryGetComponent(out EnemyController enemy))
        {
            return;
        }

        hasHit = true;
        enemy.TakeDamage(damage);
        SpawnHitEffect(enemy.BulletHitParticlePrefab);
        ReleaseToPool();
    }

    /// <summary>
    /// Returns every live projectile to the pool, so none carries over into a new life or scene.
    /// </summary>
    public static void ReleaseAll()
    {
        // Iterates backwards because each release disables the projectile, and OnDisable removes
        // it from the list during the loop.
        for (int i = activeProjectiles.Count - 1; i >= 0; i--)
        {
            Projectile projectile = activeProjectiles[i];

            if (projectile != null)
            {
                projectile.ReleaseToPool();
            }
            else
            {
                activeProjectiles.RemoveAt(i);
            }
        }
    }

    private void SpawnHitEffect(GameObject effectPrefab)
    {
        if (effectPrefab == null)
        {
            return;
        }

        // The effect is left at the point of impact and not pooled; it lives only a moment.
        GameObject effect = Instantiate(effectPrefab, transform.position, Quaternion.identity);
        Destroy(effect, hitEffectDuration);
    }

    private void ReleaseToPool()
    {
        // A projectile with no source prefab was never handed out by the pool, so it is destroyed
        // instead.
        if (sourcePrefab == null)
        {
            Destroy(gameObject);
            return;
        }

        ObjectPool.Release(sourcePrefab, gameObject);
    }
}
