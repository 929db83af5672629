/*
 * Builds the menu: an event system, a GhostDirectionalSprites asset holding an idle sprite and
 * four walk sets, and a MenuGhost prefab whose GhostMenu and sprite animator are wired to the
 * prefab's own components. It also builds a 1280 by 720 canvas whose GhostManager is given that
 * prefab and a starting count of six.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the Menu scene in code: a canvas whose GhostManager spawns the clickable menu ghosts.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// Program waits this many seconds after clicking a ghost before calling its
    /// OnDieAnimationComplete.
    /// </summary>
    public const float DieClipLength = 0.5f;

    public static void Build()
    {
        var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
        EventSystem.current = eventSystem.GetComponent<EventSystem>();

        var sprites = GameScene.Asset<GhostDirectionalSprites>("GhostSprites");
        sprites.downIdle = Sprite.Create("GhostDownIdle", Vector2.one);
        sprites.downWalk = Frames("GhostDownWalk", 4);
        // The up set is shorter than the others, as walk sets of different lengths are allowed.
        sprites.upWalk = Frames("GhostUpWalk", 2);
        sprites.leftWalk = Frames("GhostLeftWalk", 4);
        sprites.rightWalk = Frames("GhostRightWalk", 3);

        var ghost = Host.CreatePrefab("MenuGhost", typeof(RectTransform), typeof(Image), typeof(Animator), typeof(GhostMenu),
            typeof(GhostMenuSpriteAnimator));
        ((RectTransform)ghost.transform).sizeDelta = new Vector2(80f, 80f);
        // GhostMenu.animator is a public field, so it is assigned directly rather than through
        // Fields.
        ghost.GetComponent<GhostMenu>().animator = ghost.GetComponent<Animator>();
        GameScene.Fields(ghost.GetComponent<GhostMenuSpriteAnimator>(), ("image", ghost.GetComponent<Image>()), ("sprites", sprites));

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GhostManager));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1280f, 720f);
        var manager = canvas.GetComponent<GhostManager>();
        manager.ghostPrefab = ghost;
        manager.initialGhostCount = 6;
    }

    /// <summary>
    /// Makes count blank sprites named with their index, such as GhostDownWalk0 to GhostDownWalk3
    /// for a count of 4.
    /// </summary>
    private static Sprite[] Frames(string name, int count)
    {
        var frames = new Sprite[count];
        for (var i = 0; i < count; i++)
        {
            frames[i] = Sprite.Create(name + i, Vector2.one);
        }

        return frames;
    }
}
