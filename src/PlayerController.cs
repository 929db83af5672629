using UnityEngine;

/// <summary>
/// The player's body: health, stamina and movement with perk-adjusted stats. Its death is what
/// hands the life's recording to the round, and its start and respawn are what begin a new one.
/// </summary>
public class PlayerController : MonoBehaviour
{
    private const float MoveThresholdSqr = 0.01f;

    [SerializeField] private Rigidbody2D body;
    [SerializeField] private PlayerPerks playerPerks;
    [SerializeField] private PlayerActionRecorder actionRecorder;
    [SerializeField] private LevelController levelController;
    [SerializeField] private SpriteRenderer bodySpriteRenderer;
    [SerializeField] private float baseMoveSpeed = 5f;
    [SerializeField] private float sprintMultiplier = 1.6f;
    [SerializeField] private KeyCode sprintKey = KeyCode.LeftShift;
    [SerializeField] private float baseMaxHealth = 100f;
    [SerializeField] private float baseMaxStamina = 100f;
    [SerializeField] private float staminaDrainPerSecond = 35f;
    [SerializeField] private float staminaRegenPerSecond = 20f;
    /// <summary>
    /// Time between death and the round's reset, so the death can be seen before the respawn.
    /// </summary>
    [SerializeField] private float deathDelay = 1f;
    /// <summary>
    /// Applied when the menu's ghosts were all destroyed in the previous visit, which grants the
    /// ghost skin for one run.
    /// </summary>
    [SerializeField] private Color ghostSkinTint = new Color(0.7f, 0.85f, 1f, 0.6f);

    private float currentHealth;
    private float currentStamina;
    private bool isDead;
    private bool isSprinting;

    public bool IsDead => isDead;
    public float CurrentHealth => currentHealth;
    /// <summary>
    /// Read through the perks each time, so a perk or penalty applies at once without a cached
    /// copy to refresh.
    /// </summary>
    public float MaxHealth => ApplyStat(PerkStatType.MaxHealth, baseMaxHealth);
    public float HealthFillAmount => MaxHealth > 0f ? Mathf.Clamp01(currentHealth / MaxHealth) : 0f;
    public float StaminaFillAmount => MaxStamina > 0f ? Mathf.Clamp01(currentStamina / MaxStamina) : 0f;
    public float BaseMoveSpeed => baseMoveSpeed;
    /// <summary>
    /// Includes the sprint bonus, so the walk animation speeds up with it.
    /// </summary>
    public float MoveSpeed => ApplyStat(PerkStatType.MoveSpeed, baseMoveSpeed) * (isSprinting ? sprintMultiplier : 1f);

    /// <summary>
    /// Capped at length 1 so diagonal movement is no faster than straight movement.
    /// </summary>
    public Vector2 MoveInput =>
        Vector2.ClampMagnitude(new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")), 1f);

    private float MaxStamina => ApplyStat(PerkStatType.MaxStamina, baseMaxStamina);

    private void Awake()
    {
        if (body == null)
        {
            TryGetComponent(out body);
        }

        if (playerPerks == null)
        {
            TryGetComponent(out playerPerks);
        }

        if (actionRecorder == null)
        {
            TryGetComponent(out actionRecorder);
        }

        if (bodySpriteRenderer == null)
        {
            TryGetComponent(out bodySpriteRenderer);
        }

        currentHealth = MaxHealth;
        currentStamina = MaxStamina;
    }

    private void OnEnable()
    {
        if (playerPerks != null)
        {
            playerPerks.PerkAcquired += HandlePerkAcquired;
            playerPerks.PerksChanged += HandlePerksChanged;
        }
    }

    private void OnDisable()
    {
        if (playerPerks != null)
        {
            playerPerks.PerkAcquired -= HandlePerkAcquired;
            playerPerks.PerksChanged -= HandlePerksChanged;
        }
    }

    private void Start()
    {
        // The pending skin is consumed here, at the run's start, so it lasts exactly one run.
        if (GhostCosmeticReward.ConsumePendingGhostSkin() && bodySpriteRenderer != null)
        {
            bodySpriteRenderer.color = ghostSkinTint;
        }

        BeginNewLife();
    }

    private void Update()
    {
        if (isDead || GameplayPause.IsActive)
        {
            isSprinting = false;
            return;
        }

        // Sprinting needs movement and some stamina left; standing with the key held still refills.
        isSprinting = Input.GetKey(sprintKey) && MoveInput.sqrMagnitude > MoveThresholdSqr && currentStamina > 0f;
        float staminaChange = isSprinting ? -staminaDrainPerSecond : staminaRegenPerSecond;
        // Clamped to the current maximum, which also trims stamina when a perk lowers it.
        currentStamina = Mathf.Clamp(currentStamina + staminaChange * Time.deltaTime, 0f, MaxStamina);
    }

    private void FixedUpdate()
    {
        if (body == null)
        {
            return;
        }

        if (isDead || GameplayPause.IsActive)
        {
            body.linearVelocity = Vector2.zero;
            return;
        }

        body.linearVelocity = MoveInput * MoveSpeed;
    }

    public void TakeDamage(float damage)
    {
        if (isDead)
        {
            return;
        }

        currentHealth = Mathf.Max(0f, currentHealth - damage);
        if (currentHealth > 0f)
        {
            return;
        }

        Die();
    }

    public void Heal(float amount)
    {
        if (isDead)
        {
            return;
        }

        currentHealth = Mathf.Min(MaxHealth, currentHealth + amount);
    }

    public void Respawn(Vector3 position)
    {
        transform.position = position;
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }

        isDead = false;
        isSprinting = false;
        currentHealth = MaxHealth;
        currentStamina = MaxStamina;
        BeginNewLife();
    }

    private void Die()
    {
        isDead = true;
        isSprinting = false;
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }

        // Finished at the moment of death, so the ghost's recording ends where this life did
        // rather than after the death delay.
        GhostRecording recording = actionRecorder != null ? actionRecorder.FinishRecording() : null;
        if (levelController != null)
        {
            levelController.OnPlayerDeath(recording, deathDelay);
        }
    }

    /// <summary>
    /// Kills must be zeroed before recording starts, so the new recording counts only this life.
    /// </summary>
    private void BeginNewLife()
    {
        if (TryGetComponent(out PlayerRunStats runStats))
        {
            runStats.ResetForNewLife();
        }

        if (actionRecorder != null)
        {
            actionRecorder.BeginRecording();
        }
    }

    private void HandlePerkAcquired(PerkData perk)
    {
        if (perk.SpecialEffect != PerkSpecialEffect.FullHeal)
        {
            return;
        }

        Heal(MaxHealth);
    }

    private void HandlePerksChanged()
    {
        // Only lowers: a raised maximum leaves current health as it is, so a max-health perk does
        // not heal on its own.
        currentHealth = Mathf.Min(currentHealth, MaxHealth);
    }

    /// <summary>
    /// Without a PlayerPerks component the base values are used unchanged.
    /// </summary>
    private float ApplyStat(PerkStatType stat, float baseValue)
    {
        return playerPerks != null ? playerPerks.ApplyStat(stat, baseValue) : baseValue;
    }
}
