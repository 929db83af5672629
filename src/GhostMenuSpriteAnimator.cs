/*
 * Chooses the Image sprite for a menu ghost from directional sprite sets. While the ghost is still
 * or slower than a threshold it shows an idle sprite. Otherwise it loops a walk cycle at
 * framesPerSecond for the facing that GhostMovementAnimator derives from the move direction.
 * Movement is read from the GhostMenu on the same object, and updates stop once that ghost is
 * dying.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GhostMenu))]
public class GhostMenuSpriteAnimator : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private GhostDirectionalSprites sprites;
    [SerializeField] private float framesPerSecond = 10f;
    [SerializeField] private float minMoveSpeedForWalk = 5f;

    private GhostMenu ghostMenu;
    private float frameTimer;
    private int frameIndex;
    /// <summary>
    /// Holds the enum's default value until the first movement sets a facing.
    /// </summary>
    private GhostMovementAnimator.Facing currentFacing;

    private void Awake()
    {
        if (image == null)
        {
            TryGetComponent(out image);
        }

        TryGetComponent(out ghostMenu);
    }

    private void Start()
    {
        ApplyIdle(currentFacing);
    }

    private void Update()
    {
        if (ghostMenu == null || sprites == null || image == null || ghostMenu.IsDying)
        {
            return;
        }

        Vector2 moveDir = ghostMenu.MoveDirection;
        // Both a non-zero direction and enough speed are needed to count as walking.
        bool isMoving = moveDir.sqrMagnitude > 0.0001f && ghostMenu.CurrentSpeed >= minMoveSpeedForWalk;

        if (!isMoving)
        {
            frameTimer = 0f;
            frameIndex = 0;
            ApplyIdle(currentFacing);
            return;
        }

        GhostMovementAnimator.Facing facing = GhostMovementAnimator.GetFacing(moveDir);
        // A new facing restarts its walk set, so a shorter set is never indexed past its end.
        if (facing != currentFacing)
        {
            frameIndex = 0;
        }

        currentFacing = facing;
        Sprite[] frames = sprites.GetWalk(currentFacing);

        if (frames == null || frames.Length == 0)
        {
            ApplyIdle(currentFacing);
            return;
        }

        frameTimer += Time.deltaTime;
        // The rate is floored at 1 fps; 10 fps gives a 0.1 s interval.
        float interval = 1f / Mathf.Max(framesPerSecond, 1f);

        if (frameTimer >= interval)
        {
            // Subtracting keeps the leftover time, and each Update advances at most one frame.
            frameTimer -= interval;
            frameIndex = (frameIndex + 1) % frames.Length;
        }

        image.sprite = frames[frameIndex];
    }

    /// <summary>
    /// A missing idle sprite leaves the current sprite showing.
    /// </summary>
    private void ApplyIdle(GhostMovementAnimator.Facing facing)
    {
        Sprite idle = sprites.GetIdle(facing);

        if (idle != null)
        {
            image.sprite = idle;
        }
    }
}
