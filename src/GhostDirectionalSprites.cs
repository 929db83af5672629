/*
 * Asset holding an idle sprite and walk frames for each facing. Each lookup falls back to the down
 * set when a direction has no sprite or no frames, so only the down entries need to be filled in.
 * If the down entry is empty too, GetIdle returns null, and GetWalk returns it as it is, possibly
 * null or empty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GhostDirectionalSprites", menuName = "Phantom/Ghost Directional Sprites")]
public class GhostDirectionalSprites : ScriptableObject
{
    [Header("Вниз")]
    public Sprite downIdle;
    public Sprite[] downWalk;

    [Header("Вверх")]
    public Sprite upIdle;
    public Sprite[] upWalk;

    [Header("Влево")]
    public Sprite leftIdle;
    public Sprite[] leftWalk;

    [Header("Вправо")]
    public Sprite rightIdle;
    public Sprite[] rightWalk;

    public Sprite GetIdle(GhostMovementAnimator.Facing facing)
    {
        switch (facing)
        {
            case GhostMovementAnimator.Facing.Up:
                return upIdle != null ? upIdle : downIdle;
            case GhostMovementAnimator.Facing.Left:
                return leftIdle != null ? leftIdle : downIdle;
            case GhostMovementAnimator.Facing.Right:
                return rightIdle != null ? rightIdle : downIdle;
            default:
                return downIdle;
        }
    }

    public Sprite[] GetWalk(GhostMovementAnimator.Facing facing)
    {
        switch (facing)
        {
            case GhostMovementAnimator.Facing.Up:
                return HasFrames(upWalk) ? upWalk : downWalk;
            case GhostMovementAnimator.Facing.Left:
                return HasFrames(leftWalk) ? leftWalk : downWalk;
            case GhostMovementAnimator.Facing.Right:
                return HasFrames(rightWalk) ? rightWalk : downWalk;
            default:
                return downWalk;
        }
    }

    private static bool HasFrames(Sprite[] frames)
    {
        return frames != null && frames.Length > 0;
    }
}
