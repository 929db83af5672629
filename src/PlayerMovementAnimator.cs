using UnityEngine;

/// <summary>
/// Turns the player's input into the same facing, walk and pace states that ghosts replay, so the
/// player and its ghosts share one animator and the recorder can store exactly what was shown.
/// </summary>
public class PlayerMovementAnimator : MonoBehaviour
{
    private const float MoveThresholdSqr = 0.01f;
    private const float MinWalkAnimationSpeed = 0.5f;
    private const float MaxWalkAnimationSpeed = 2.5f;

    [SerializeField] private PlayerController player;
    [SerializeField] private GhostMovementAnimator movementAnimator;

    private GhostMovementAnimator.Facing currentFacing = GhostMovementAnimator.Facing.Down;
    private bool isLocomoting;
    private float currentAnimationSpeed = 1f;

    public GhostMovementAnimator.Facing CurrentFacing => currentFacing;
    public bool IsLocomoting => isLocomoting;
    public float CurrentAnimationSpeed => currentAnimationSpeed;

    private void Awake()
    {
        if (player == null)
        {
            TryGetComponent(out player);
        }

        if (movementAnimator == null)
        {
            TryGetComponent(out movementAnimator);
        }
    }

    private void Update()
    {
        if (player == null)
        {
            return;
        }

        // Same threshold and limits as PlayerActionRecorder's fallbacks, so a recording reads the
        // same whether or not this component is present.
        Vector2 moveInput = player.MoveInput;
        isLocomoting = moveInput.sqrMagnitude > MoveThresholdSqr;
        if (isLocomoting)
        {
            // Only set while moving, so the player keeps facing the last direction when idle.
            currentFacing = GhostMovementAnimator.GetFacing(moveInput);
        }

        currentAnimationSpeed = isLocomoting && player.BaseMoveSpeed > 0f
            ? Mathf.Clamp(player.MoveSpeed / player.BaseMoveSpeed, MinWalkAnimationSpeed, MaxWalkAnimationSpeed)
            : 1f;

        if (movementAnimator != null)
        {
            movementAnimator.SetReplayState(currentFacing, isLocomoting, currentAnimationSpeed);
        }
    }
}
