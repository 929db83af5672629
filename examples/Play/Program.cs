/*
 * Drives a scene with no one at the keyboard. Main resets the host, registers both scenes, fixes
 * the random seed and loads the named scene, Game by default, then hands control to the loop for
 * that scene. Each pass of a loop sets device input through Input, advances one frame with
 * Host.Step and logs what changed. The Game loop walks a square of waypoints, sprints part of the
 * time, shoots the nearest enemy and takes the first perk offered. It ends when another scene
 * becomes active or after MaxFrames. The Menu loop clicks each ghost and sends it its die event
 * itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: registers the scenes, loads one and steps its frames with scripted device
/// input, as a person would play, printing what the game shows.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame at 60 frames per second, so each Host.Step simulates about 0.0167 seconds.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    /// <summary>
    /// 24,000 frames, or 400 seconds of game time at FrameTime. This caps the Game loop if the
    /// scene never changes.
    /// </summary>
    private const int MaxFrames = 60 * 400;

    public static void RegisterScenes()
    {
        Host.RegisterScene("Game", GameScene.Build);
        Host.RegisterScene(SceneTransition.MenuSceneName, MenuScene.Build);
    }

    public static int Main(string[] args)
    {
        // The first argument names the scene. Any name other than the menu scene's is driven by
        // PlayGame.
        var scene = args.Length > 0 ? args[0] : "Game";
        Host.Reset();
        RegisterScenes();
        // A fixed seed makes the UnityEngine.Random draws repeat from run to run, as long as the
        // scripted input does too.
        UnityEngine.Random.InitState(20261214);
        // Matches the 1280 by 720 canvas that both scenes build.
        Screen.SetResolution(1280, 720, false);
        Console.WriteLine($"Data folder: {Application.persistentDataPath}");
        SceneManager.LoadScene(scene);
        if (scene == SceneTransition.MenuSceneName)
        {
            PlayMenu();
        }
        else
        {
            PlayGame();
        }

        return 0;
    }

    private static void PlayGame()
    {
        var player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        var level = UnityEngine.Object.FindObjectOfType<LevelController>();
        var hud = UnityEngine.Object.FindObjectOfType<PlayerHud>();
        // The win panel's root is a private field, read once through Host.Get; its activeSelf is
        // then checked on every frame.
        var winRoot = Host.Get<GameObject>(UnityEngine.Object.FindObjectOfType<WinPanel>(), "panelRoot");
        player.GetComponent<PlayerExperience>().LevelsGained += count =>
            Log($"Level up to {player.GetComponent<PlayerExperience>().Level} (+{count})");
        player.GetComponent<PlayerPerks>().PerkAcquired += perk => Log($"Perk taken: {perk.PerkName}");
        var wasDead = false;
        var ghostCount = 0;
        var waypoint = 0;
        Vector2[] waypoints = { new Vector2(3f, 3f), new Vector2(-3f, 3f), new Vector2(-3f, -3f), new Vector2(3f, -3f) };

        for (var frame = 0; frame < MaxFrames; frame++)
        {
            // Checked first: once another scene is active, the objects found above belong to a
            // scene that is no longer running.
            if (SceneManager.GetActiveScene().name != "Game")
            {
                Log($"The round is over: scene \"{SceneManager.GetActiveScene().name}\" is loaded.");
                return;
            }

            // While the win panel shows, each pass only presses its button and steps a frame; the
            // rest of the pass is skipped.
            if (winRoot.activeSelf)
            {
                Log("The timer ran out: the WinPanel shows; pressing its button.");
                winRoot.GetComponentInChildren<Button>().onClick.Invoke();
                Host.Step(FrameTime);
                continue;
            }

            // wasDead holds the previous frame's state, so only the change from alive to dead
            // prints, once per death.
            if (player.IsDead && !wasDead)
            {
                Log($"The player died with {level.RemainingLives} lives on the counter.");
            }

            wasDead = player.IsDead;
            var ghosts = UnityEngine.Object.FindObjectsOfType<GhostController>().Length;
            // Only a rise in the count is logged, so ghosts that disappear print nothing, though
            // the new count is still stored.
            if (ghosts > ghostCount)
            {
                Log($"A ghost started ({ghosts} replaying).");
            }

            ghostCount = ghosts;
            Vector2 position = player.transform.position;
            // A squared distance under 0.25 means the player is within 0.5 units of the waypoint.
            // The index then moves on and wraps from 3 to 0, around the four corners of the
            // square.
            if ((waypoints[waypoint] - position).sqrMagnitude < 0.25f)
            {
                waypoint = (waypoint + 1) % waypoints.Length;
            }

            Walk(waypoints[waypoint] - position);
            // Sprint is held for two seconds out of every six: at Time.time 7.5, 7 % 6 is 1 and
            // Shift is down; at 9.0 the result is 3 and Shift is up.
            Input.SetKey(KeyCode.LeftShift, (int)Time.time % 6 < 2);
            AimAndFire(position, frame);
            PickFirstPerkWhenReady();
            // Whole unscaled seconds are compared before and after the step, so the HUD prints
            // each time a second boundary is crossed, for example going from 4.99 to 5.006.
            var second = (int)Time.unscaledTime;
            Host.Step(FrameTime);
            if ((int)Time.unscaledTime != second)
            {
                PrintHud(hud);
            }
        }
    }

    /// <summary>
    /// Each key is held only when the target is more than 0.3 units away on that axis, so a target
    /// at (0.2, -1) holds S alone. This dead zone keeps the player from stepping back and forth on
    /// an axis it has already reached.
    /// </summary>
    private static void Walk(Vector2 toTarget)
    {
        Input.SetKey(KeyCode.D, toTarget.x > 0.3f);
        Input.SetKey(KeyCode.A, toTarget.x < -0.3f);
        Input.SetKey(KeyCode.W, toTarget.y > 0.3f);
        Input.SetKey(KeyCode.S, toTarget.y < -0.3f);
    }

    /// <summary>
    /// Aims at the nearest enemy that is strictly closer than 12 units. With none in range the
    /// mouse stays where it was and the button is released.
    /// </summary>
    private static void AimAndFire(Vector2 position, int frame)
    {
        EnemyController nearest = null;
        var nearestDistance = 12f;
        foreach (var enemy in UnityEngine.Object.FindObjectsOfType<EnemyController>())
        {
            var distance = Vector2.Distance(position, enemy.transform.position);
            if (distance < nearestDistance)
            {
                nearest = enemy;
                nearestDistance = distance;
            }
        }

        if (nearest != null)
        {
            // The enemy's world position is converted to screen pixels through the main camera, as
            // a real mouse position would be.
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(nearest.transform.position));
        }

        // Pressed two frames in four, so a single-shot weapon sees fresh presses too; released
        // while the perk panel is open, as a person lets go to pick a card.
        Input.SetMouseButton(0, nearest != null && !GameplayPause.IsActive && frame % 4 < 2);
    }

    /// <summary>
    /// Runs only while gameplay is paused. It presses the first interactable card it finds and then
    /// stops.
    /// </summary>
    private static void PickFirstPerkWhenReady()
    {
        if (!GameplayPause.IsActive)
        {
            return;
        }

        foreach (var card in UnityEngine.Object.FindObjectsOfType<PerkCardView>())
        {
            if (card.GetComponent<Button>().interactable)
            {
                // The card is pressed through its OnPointerDown handler with a left-button event,
                // not through its Button's onClick.
                card.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                return;
            }
        }
    }

    /// <summary>
    /// The HUD texts are private fields read by name through Host.Get, so these strings must match
    /// PlayerHud's serialized field names.
    /// </summary>
    private static void PrintHud(PlayerHud hud)
    {
        string Text(string field) => Host.Get<TMP_Text>(hud, field).text;
        Log($"HP {Text("healthText")} | ammo {Text("ammoText")} | {Text("timerText")} | lives {Text("livesText")} | " +
            $"{Text("levelText")} | {Text("experienceText")}");
    }

    /// <summary>
    /// Runs at most 30 seconds of frames. The first click comes at 3.5 seconds, and later clicks
    /// come at least 0.4 seconds apart, because updating nextClick makes every other ghost skip
    /// until then.
    /// </summary>
    private static void PlayMenu()
    {
        var dying = new List<(GhostMenu ghost, float dieAt)>();
        var nextClick = 3.5f;
        for (var frame = 0; frame < 60 * 30; frame++)
        {
            Host.Step(FrameTime);
            foreach (var ghost in UnityEngine.Object.FindObjectsOfType<GhostMenu>())
            {
                if (ghost.IsDying || Time.time < nextClick)
                {
                    continue;
                }

                var spot = ((RectTransform)ghost.transform).anchoredPosition;
                // Anchored positions are measured from the canvas centre, so half the screen size
                // is added: a ghost at (100, -50) on a 1280 by 720 screen puts the mouse at (740,
                // 310).
                Input.SetMousePosition(new Vector3(Screen.width / 2f + spot.x, Screen.height / 2f + spot.y, 0f));
                ghost.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                dying.Add((ghost, Time.time + MenuScene.DieClipLength));
                nextClick = Time.time + 0.4f;
            }

            // Walking the list backwards lets RemoveAt drop an entry without skipping the one
            // after it.
            for (var i = dying.Count - 1; i >= 0; i--)
            {
                if (Time.time < dying[i].dieAt)
                {
                    continue;
                }

                // The Die clip's event, sent as the clip would at its end.
                dying[i].ghost.OnDieAnimationComplete();
                dying.RemoveAt(i);
                Log($"A ghost died: {UnityEngine.Object.FindObjectsOfType<GhostMenu>().Length - 1} left.");
            }

            // Ends early once a click would be due, no die events are pending and no menu ghost is
            // left.
            if (Time.time > nextClick && dying.Count == 0 && UnityEngine.Object.FindObjectsOfType<GhostMenu>().Length == 0)
            {
                break;
            }
        }

        // The reward's own key in PlayerPrefs, read without consuming it, so the next run still takes it.
        Log($"Ghost skin granted for the next run: {(PlayerPrefs.GetInt("phantom_ghost_skin_pending", 0) == 1 ? "yes" : "no")}");
    }

    private static void Log(string line)
    {
        // The time is padded to six characters with two decimals, so 3.5 seconds prints as [
        // 3.50s].
        Console.WriteLine($"[{Time.unscaledTime,6:0.00}s] {line}");
    }
}
