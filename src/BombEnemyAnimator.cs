/*
 * Drives a 2D enemy's Animator. Each frame it picks an idle or walk state for one of four facings
 * and scales walk playback by the Rigidbody2D's speed. Facing comes from a focus direction set
 * through SetChaseFacing or SetFocusDirection, or from velocity when no focus is set. Awake builds
 * an override controller that swaps base clips for inspector clips by name suffix. BeginExplosion
 * sets isExploding, which stops Update and focus changes until ResetForSpawn clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(Rigidbody2D))]
public class BombEnemyAnimator : MonoBehaviour
{
    public enum Facing
    {
        Down,
        Up,
        Left,
        Right
    }

    [Serializable]
    public class DirectionalAnimationClips
    {
        public AnimationClip idle;
        public AnimationClip walk;
    }

    [SerializeField] private Animator animator;
    [SerializeField] private RuntimeAnimatorController animatorController;

    [Header("Locomotion - Down")]
    [SerializeField] private DirectionalAnimationClips down;
    [Header("Locomotion - Up")]
    [SerializeField] private DirectionalAnimationClips up;
    [Header("Locomotion - Left")]
    [SerializeField] private DirectionalAnimationClips left;
    [Header("Locomotion - Right")]
    [SerializeField] private DirectionalAnimationClips right;

    [Header("Explosion")]
    [SerializeField] private AnimationClip explosion;

    /// <summary>
    /// Compared against squared magnitudes, so 0.01 means a vector must be longer than 0.1 to count
    /// as movement or a direction.
    /// </summary>
    [SerializeField] private float moveThresholdSqr = 0.01f;
    [SerializeField] private float minWalkAnimationSpeed = 0.5f;
    [SerializeField] private float maxWalkAnimationSpeed = 2.5f;
    [SerializeField] private float defaultExplosionDuration = 0.6f;

    private Rigidbody2D rb;
    private Facing facing = Facing.Down;
    private Vector2 focusDirection;
    /// <summary>
    /// Hash of the last state played; PlayState uses it to avoid restarting the same state, and 0
    /// forces the next request to play.
    /// </summary>
    private int currentStateHash;
    private bool isExploding;

    public bool IsExploding => isExploding;

    /// <summary>
    /// Clearing the hash here makes the Idle_Down request below actually play, even if Idle_Down
    /// was the last state before the explosion.
    /// </summary>
    public void ResetForSpawn()
    {
        isExploding = false;
        focusDirection = Vector2.zero;
        currentStateHash = 0;
        facing = Facing.Down;

        if (animator != null)
            animator.speed = 1f;

        PlayLocomotion(facing, isMoving: false);
    }

    private void Awake()
    {
        // RequireComponent ensures an Animator exists on this object when none is assigned in the
        // inspector.
        if (animator == null)
            TryGetComponent(out animator);

        rb = GetComponent<Rigidbody2D>();
        SetupAnimatorController();
        // Runs after the animator is resolved, so GameplayPauseAnimator is added only when an
        // animator exists, and never twice.
        EnsureGameplayPauseAnimator();
    }

    private void Start()
    {
        PlayLocomotion(facing, isMoving: false);
    }

    private void EnsureGameplayPauseAnimator()
    {
        if (animator == null || TryGetComponent<GameplayPauseAnimator>(out _))
            return;

        gameObject.AddComponent<GameplayPauseAnimator>();
    }

    private void Update()
    {
        if (animator == null || isExploding || GameplayPause.IsActive)
            return;

        var velocity = rb.linearVelocity;
        bool isMoving = velocity.sqrMagnitude > moveThresholdSqr;
        // A focus direction wins over velocity; for example, with no focus and velocity (0.3,
        // -0.5), facing becomes Down. If neither passes the threshold, the previous facing is
        // kept.
        Vector2 facingSource = focusDirection.sqrMagnitude > moveThresholdSqr ? focusDirection :
            (isMoving ? velocity : Vector2.zero);

        if (facingSource.sqrMagnitude > moveThresholdSqr)
            facing = GetRawFacing(facingSource);

        PlayLocomotion(facing, isMoving);
        UpdateWalkSpeed(isMoving);
    }

    public void SetChaseFacing(Vector2 velocity, Vector2 toPlayer, bool followPath)
    {
        // A player too close to give a bearing clears the focus, so Update falls back to velocity.
        if (isExploding || toPlayer.sqrMagnitude <= moveThresholdSqr)
        {
            focusDirection = Vector2.zero;
            return;
        }

        var toPlayerFacing = GetRawFacing(toPlayer);
        bool isMoving = velocity.sqrMagnitude > moveThresholdSqr;
        if (!followPath || !isMoving)
        {
            // Use the straight-line player bearing for facing.
            focusDirection = toPlayer;
            return;
        }

        var pathFacing = GetRawFacing(velocity);
        if (toPlayerFacing == pathFacing)
        {
            focusDirection = toPlayer;
            return;
        }

        // The bearing and path disagree here, so only the player bearing's dominant axis is kept;
        // for example, toPlayer (3, 1) becomes (3, 0).
        if (Mathf.Abs(toPlayer.x) > Mathf.Abs(toPlayer.y))
            focusDirection = new Vector2(toPlayer.x, 0f);
        else
            focusDirection = new Vector2(0f, toPlayer.y);
    }

    public void SetFocusDirection(Vector2 direction)
    {
        if (isExploding)
            return;

        focusDirection = direction.sqrMagnitude > moveThresholdSqr ? direction : Vector2.zero;
    }

    /// <summary>
    /// Always returns true. A repeat call only reports the duration again, without restarting the
    /// clip.
    /// </summary>
    public bool BeginExplosion(out float duration)
    {
        duration = GetClipDuration(explosion, defaultExplosionDuration);
        if (isExploding)
            return true;

        isExploding = true;
        // Velocity is zeroed here, and Update stops driving locomotion while exploding, so the
        // explosion clip stays in place. The walk's speed is dropped, so the clip lasts the
        // duration reported.
        rb.linearVelocity = Vector2.zero;
        animator.speed = 1f;
        PlayState("Explosion");
        return true;
    }

    private void SetupAnimatorController()
    {
        if (animator == null || animatorController == null)
            return;

        // Base clips whose names match no suffix in GetInspectorClip, or whose inspector slot is
        // empty, keep their original clip.
        var overrideController = new AnimatorOverrideController(animatorController);
        var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        overrideController.GetOverrides(overrides);

        for (int i = 0; i < overrides.Count; i++)
        {
            var baseClip = overrides[i].Key;
            var clipName = baseClip != null ? baseClip.name : null;
            var directClip = GetInspectorClip(clipName);

            if (directClip != null)
                overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(baseClip, directClip);
        }

        overrideController.ApplyOverrides(overrides);
        animator.runtimeAnimatorController = overrideController;
    }

    private void PlayLocomotion(Facing direction, bool isMoving)
    {
        // The controller must contain states named like "Idle_Down" and "Walk_Left", because the
        // names are built from the facing.
        PlayState(isMoving ? GetWalkStateName(direction) : GetIdleStateName(direction));
    }

    private void UpdateWalkSpeed(bool isMoving)
    {
        if (!isMoving)
        {
            animator.speed = 1f;
            return;
        }

        float speed = rb.linearVelocity.magnitude;
        // Half the physics speed, clamped; for example, speed 3 gives 1.5, speed 0.6 gives 0.5,
        // and speed 6 gives 2.5.
        animator.speed = Mathf.Clamp(speed / 2f, minWalkAnimationSpeed, maxWalkAnimationSpeed);
    }

    private void PlayState(string stateName)
    {
        // Called every frame from Update, so the hash check stops the current clip from restarting
        // at time 0 each frame.
        int stateHash = Animator.StringToHash(stateName);
        if (stateHash == currentStateHash)
            return;

        // Plays on layer 0 from normalized time 0.
        animator.Play(stateHash, 0, 0f);
        currentStateHash = stateHash;
    }

    private AnimationClip GetInspectorClip(string clipName)
    {
        if (string.IsNullOrEmpty(clipName))
            return null;

        // Matching is by suffix only, so a base clip named "Enemy_Walk_Up" maps to up.walk.
        if (clipName.EndsWith("_Idle_Down")) return down == null ? null : down.idle;
        if (clipName.EndsWith("_Walk_Down")) return down == null ? null : down.walk;
        if (clipName.EndsWith("_Idle_Up")) return up == null ? null : up.idle;
        if (clipName.EndsWith("_Walk_Up")) return up == null ? null : up.walk;
        if (clipName.EndsWith("_Idle_Left")) return left == null ? null : left.idle;
        if (clipName.EndsWith("_Walk_Left")) return left == null ? null : left.walk;
        if (clipName.EndsWith("_Idle_Right")) return right == null ? null : right.idle;
        if (clipName.EndsWith("_Walk_Right")) return right == null ? null : right.walk;
        if (clipName.EndsWith("_Explosion")) return explosion;

        return null;
    }

    private static float GetClipDuration(AnimationClip clip, float fallback)
    {
        // Lets the explosion timing work even when no explosion clip is assigned.
        return clip != null ? clip.length : fallback;
    }

    private static string GetIdleStateName(Facing direction) => "Idle_" + GetDirectionSuffix(direction);
    private static string GetWalkStateName(Facing direction) => "Walk_" + GetDirectionSuffix(direction);

    private static string GetDirectionSuffix(Facing direction)
    {
        // Down is both its own case and the default.
        return direction switch
        {
            Facing.Up => "Up",
            Facing.Left => "Left",
            Facing.Right => "Right",
            _ => "Down"
        };
    }

    private static Facing GetRawFacing(Vector2 direction)
    {
        // Ties go to the vertical axis: (1, 1) gives Up, (1, -1) gives Down, and a zero vector
        // gives Down.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            return direction.x > 0f ? Facing.Right : Facing.Left;

        return direction.y > 0f ? Facing.Up : Facing.Down;
    }
}
