using UnityEngine;
using Facing = GhostMovementAnimator.Facing;

/// <summary>
/// Drives the directional states of an ordinary enemy with the same facing rules as
/// BombEnemyAnimator, so both kinds turn alike in a crowd. Its controller is used as it is; art is
/// swapped per controller, not per component.
/// </summary>
[RequireComponent(typeof(Animator), typeof(Rigidbody2D))]
public class EnemyMovementAnimator : MonoBehaviour
{
    // State hashes are built once, indexed by Facing, whose member names double as the state name
    // suffixes ("Walk_Left"), so Update plays states without building strings every frame.
    private static readonly int[] IdleStates = BuildStateHashes("Idle_");
    private static readonly int[] WalkStates = BuildStateHashes("Walk_");
    private static readonly int[] AttackStates = BuildStateHashes("Attack_");
    private static readonly int DeathState = Animator.StringToHash("Death");

    /// <summary>
    /// If left empty, Awake takes the Animator on this object.
    /// </summary>
    [SerializeField] private Animator animator;
    [SerializeField] private float moveThresholdSqr = 0.01f;
    [SerializeField] private float minWalkAnimationSpeed = 0.5f;
    [SerializeField] private float maxWalkAnimationSpeed = 2.5f;
    /// <summary>
    /// Only its length is read, to tell EnemyController how long the death lasts.
    /// </summary>
    [SerializeField] private AnimationClip deathClip;
    [SerializeField] private float defaultDeathDuration = 0.5f;

    private Rigidbody2D rb;
    private int currentStateHash;
    private Facing facing = Facing.Down;
    private Vector2 focusDirection;
    private bool isAttacking;
    private bool isDying;

    private void Awake()
    {
        if (animator == null) TryGetComponent(out animator);
        rb = GetComponent<Rigidbody2D>();

        // Same pause hookup as the bomb: without an Animator there is nothing to pause.
        if (animator != null && !TryGetComponent<GameplayPauseAnimator>(out _))
            gameObject.AddComponent<GameplayPauseAnimator>();
    }

    private void Start()
    {
        PlayState(IdleStates[(int)facing]);
    }

    public void ResetForSpawn()
    {
        isDying = false;
        isAttacking = false;
        focusDirection = Vector2.zero;
        facing = Facing.Down;
        // A pooled enemy may come back in the state it died in; forgetting the hash makes the idle
        // state play even when it matches the last one cached.
        currentStateHash = 0;

        if (animator != null) animator.speed = 1f;
        PlayState(IdleStates[(int)facing]);
    }

    private void Update()
    {
        // While dying or paused, the current state and the animator speed are left as they are.
        if (animator == null || isDying || GameplayPause.IsActive) return;

        Vector2 velocity = rb.linearVelocity;
        bool isMoving = velocity.sqrMagnitude > moveThresholdSqr;
        // The focus direction wins over velocity; with neither, the last facing is kept.
        Vector2 facingSource = focusDirection.sqrMagnitude > moveThresholdSqr ? focusDirection : velocity;
        Facing nextFacing = facingSource.sqrMagnitude > moveThresholdSqr
            ? GhostMovementAnimator.GetFacing(facingSource)
            : facing;

        // An attack stays on screen until the enemy moves or turns; otherwise the idle state would
        // replace it on the very next frame.
        if (isAttacking && !isMoving && nextFacing == facing) return;

        isAttacking = false;
        facing = nextFacing;
        PlayState(isMoving ? WalkStates[(int)facing] : IdleStates[(int)facing]);
        // Walk speed is half the body speed, clamped, as for the bomb; idle runs at normal speed.
        animator.speed = isMoving
            ? Mathf.Clamp(velocity.magnitude / 2f, minWalkAnimationSpeed, maxWalkAnimationSpeed)
            : 1f;
    }

    public void SetChaseFacing(Vector2 velocity, Vector2 toPlayer, bool followPath)
    {
        // A target within the move threshold clears focus, so Update falls back to velocity.
        if (isDying || toPlayer.sqrMagnitude <= moveThresholdSqr)
        {
            focusDirection = Vector2.zero;
            return;
        }

        focusDirection = toPlayer;
        bool pathTurnsAway = followPath && velocity.sqrMagnitude > moveThresholdSqr &&
                             GhostMovementAnimator.GetFacing(velocity) != GhostMovementAnimator.GetFacing(toPlayer);
        // While the path heads another way than the player, only the player's dominant axis is
        // kept, so the sprite looks toward the player instead of flipping at each path turn.
        if (pathTurnsAway)
            focusDirection = Mathf.Abs(toPlayer.x) > Mathf.Abs(toPlayer.y)
                ? new Vector2(toPlayer.x, 0f)
                : new Vector2(0f, toPlayer.y);
    }

    public void SetFocusDirection(Vector2 direction)
    {
        if (isDying) return;

        focusDirection = direction.sqrMagnitude > moveThresholdSqr ? direction : Vector2.zero;
    }

    public void PlayAttack(Vector2 direction)
    {
        if (animator == null || isDying) return;

        if (direction.sqrMagnitude > moveThresholdSqr) facing = GhostMovementAnimator.GetFacing(direction);

        isAttacking = true;
        // The attack may come right after walking, which left a walk speed behind.
        animator.speed = 1f;
        // Forgetting the hash restarts the clip when attacks follow each other in the same facing.
        currentStateHash = 0;
        PlayState(AttackStates[(int)facing]);
    }

    /// <summary>
    /// Returns false without an Animator, so EnemyController completes the death at once. A faster
    /// death (an explosion victim, say) shortens the reported duration in step with the clip.
    /// </summary>
    public bool BeginDeath(out float duration, float speedMultiplier)
    {
        duration = 0f;
        if (animator == null) return false;

        // A zero or negative multiplier would freeze or reverse the clip, so normal speed is used.
        float speed = speedMultiplier > 0f ? speedMultiplier : 1f;
        duration = (deathClip != null ? deathClip.length : defaultDeathDuration) / speed;

        isDying = true;
        isAttacking = false;
        animator.speed = speed;
        PlayState(DeathState);
        return true;
    }

    private void PlayState(int stateHash)
    {
        // Play restarts the state at time 0, so replaying the current state every frame would
        // freeze it on its first frame.
        if (animator == null || stateHash == currentStateHash) return;

        animator.Play(stateHash, 0, 0f);
        currentStateHash = stateHash;
    }

    private static int[] BuildStateHashes(string prefix)
    {
        var hashes = new int[4];
        for (int i = 0; i < hashes.Length; i++)
            hashes[i] = Animator.StringToHash(prefix + (Facing)i);

        return hashes;
    }
}
