/*
 * Replays a recorded run as a translucent ghost. Each frame advances replayTime by deltaTime and
 * interpolates position, weapon angle and walk animation between recorded frames. It then plays
 * perk, shot and audio events through cursors that only move forward, which requires each event
 * list to be sorted by time. While gameplay is paused, replay time stops and the body position and
 * sprites captured at pause start are re-applied in both Update and LateUpdate. Once replay time
 * reaches the duration, the object deactivates itself. Initialize must be given a recording before
 * Update runs, or the ghost finishes at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostController : MonoBehaviour
{
    [SerializeField] private Transform bodyTransform;
    [SerializeField] private Transform weaponPivot;
    [SerializeField] private SpriteRenderer bodySpriteRenderer;
    [SerializeField] private SpriteRenderer weaponSpriteRenderer;
    [SerializeField] private AudioPlayer audioPlayer;
    [SerializeField] private GhostMovementAnimator movementAnimator;
    /// <summary>
    /// Applied to both the body and the weapon renderer; an alpha below 1 makes the ghost
    /// translucent.
    /// </summary>
    [SerializeField] private Color ghostTint = new Color(0.7f, 0.85f, 1f, 0.45f);

    private GhostRecording recording;
    private float replayTime;
    /// <summary>
    /// Each index points at the next unplayed event in its list. Indexes only grow until Initialize
    /// resets them, so each event plays once per replay.
    /// </summary>
    private int nextShootIndex;
    private int nextAudioIndex;
    private int nextPerkIndex;
    /// <summary>
    /// Perks whose event time has passed; FireProjectile uses them to scale spread and damage.
    /// </summary>
    private readonly List<PerkData> activePerks = new List<PerkData>();
    private bool wasGameplayPaused;
    private Sprite cachedBodySprite;
    private Sprite cachedWeaponSprite;
    private Rigidbody2D rb;

    /// <summary>
    /// Body position captured at the start of a pause and re-applied every frame until play
    /// resumes.
    /// </summary>
    private Vector2 pausedBodyPosition;
    private bool hasPausedBodyPosition;

    private void Awake()
    {
        if (movementAnimator == null && bodyTransform != null)
        {
            bodyTransform.TryGetComponent(out movementAnimator);
        }

        rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // With the body kinematic and gravity off, physics does not move the body away from
            // the replayed positions set on the transform.
            rb.gravityScale = 0f;
            rb.bodyType = RigidbodyType2D.Kinematic;
        }
    }

    /// <summary>
    /// Resets every cursor and the perk list so the same controller can replay another recording.
    /// It also places the ghost on the first frame right away instead of waiting for the next
    /// Update.
    /// </summary>
    public void Initialize(GhostRecording ghostRecording)
    {
        recording = ghostRecording;
        replayTime = 0f;
        nextShootIndex = 0;
        nextAudioIndex = 0;
        nextPerkIndex = 0;
        activePerks.Clear();
        ApplyGhostVisuals();
        movementAnimator?.ResetReplay();

        if (recording.frames.Count > 0)
        {
            ApplyFrame(recording.frames[0], recording.frames[0]);
        }
    }

    private void ApplyGhostVisuals()
    {
        if (bodySpriteRenderer != null)
        {
            bodySpriteRenderer.color = ghostTint;
        }

        if (weaponSpriteRenderer != null)
        {
            weaponSpriteRenderer.color = ghostTint;

            if (recording.weaponData != null)
            {
                weaponSpriteRenderer.sprite = recording.weaponData.WeaponSprite;
                weaponSpriteRenderer.enabled = recording.weaponData.WeaponSprite != null;
            }
        }
    }

    private void Update()
    {
        // A missing recording or a duration of zero or less deactivates the ghost immediately.
        if (recording == null || recording.duration <= 0f)
        {
            FinishReplay();
            return;
        }

        if (GameplayPause.IsActive)
        {
            HandleGameplayPause();
            return;
        }

        if (wasGameplayPaused)
        {
            ResumeAfterGameplayPause();
        }

        // Paused frames return early, so pause time is never added to replayTime.
        replayTime += Time.deltaTime;

        // Finishing is checked before anything is applied, so events timed at or after the
        // duration never play.
        if (replayTime >= recording.duration)
        {
            FinishReplay();
            return;
        }

        ApplyMovementAtTime(replayTime);
        // Perks are applied before shots, so a perk recorded at the same time as a shot already
        // affects it.
        ProcessPerkEvents(replayTime);
        ProcessShootEvents(replayTime);
        ProcessAudioEvents(replayTime);
    }

    private void LateUpdate()
    {
        // Runs after every Update, so the frozen position and sprites override any change made
        // earlier in the same frame.
        if (GameplayPause.IsActive && wasGameplayPaused)
        {
            MaintainPauseVisuals();
        }
    }

    private void HandleGameplayPause()
    {
        // Runs on the first paused frame only: it snapshots the position, stops the body's
        // velocity, freezes the animator and caches the current sprites.
        if (!wasGameplayPaused)
        {
            if (bodyTransform != null)
            {
                pausedBodyPosition = bodyTransform.position;
                hasPausedBodyPosition = true;
            }

            if (rb != null)
            {
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
            }

            movementAnimator?.FreezeVisual();
            movementAnimator?.MaintainPauseVisual();
            CachePauseSprites();
            wasGameplayPaused = true;
        }

        RestorePausedBodyPosition();
        MaintainPauseVisuals();
    }

    /// <summary>
    /// Clearing the cached sprites and position makes the next pause take a fresh snapshot.
    /// </summary>
    private void ResumeAfterGameplayPause()
    {
        movementAnimator?.UnfreezeVisual();
        wasGameplayPaused = false;
        hasPausedBodyPosition = false;
        cachedBodySprite = null;
        cachedWeaponSprite = null;
    }

    private void RestorePausedBodyPosition()
    {
        if (!hasPausedBodyPosition || bodyTransform == null)
        {
            return;
        }

        bodyTransform.position = pausedBodyPosition;
    }

    private void CachePauseSprites()
    {
        if (bodySpriteRenderer != null)
        {
            cachedBodySprite = bodySpriteRenderer.sprite;
        }

        if (weaponSpriteRenderer != null)
        {
            cachedWeaponSprite = weaponSpriteRenderer.sprite;
        }
    }

    private void MaintainPauseVisuals()
    {
        RestorePausedBodyPosition();
        movementAnimator?.MaintainPauseVisual();

        if (bodySpriteRenderer != null && cachedBodySprite != null)
        {
            bodySpriteRenderer.sprite = cachedBodySprite;
            bodySpriteRenderer.enabled = true;
        }

        if (weaponSpriteRenderer != null && cachedWeaponSprite != null)
        {
            weaponSpriteRenderer.sprite = cachedWeaponSprite;
            weaponSpriteRenderer.enabled = true;
        }
    }

    private void ProcessPerkEvents(float time)
    {
        if (recording.perkEvents == null)
        {
            return;
        }

        while (nextPerkIndex < recording.perkEvents.Count && recording.perkEvents[nextPerkIndex].time <= time)
        {
            PerkData perk = recording.perkEvents[nextPerkIndex].perk;

            if (perk != null)
            {
                activePerks.Add(perk);
            }

            nextPerkIndex++;
        }
    }

    private void ApplyMovementAtTime(float time)
    {
        if (recording.frames.Count == 0)
        {
            return;
        }

        if (TryGetInterpolatedFrame(time, out GhostFrame from, out GhostFrame to, out float t))
        {
            ApplyFrame(from, to, t);
        }
    }

    /// <summary>
    /// Scans frame pairs for the one that brackets the time. With frames at 1.0 and 1.5 and a time
    /// of 1.2, t = 0.2 / 0.5 = 0.4. Two frames with equal times give t = 0. Times before the first
    /// or after the last frame clamp to that end frame, so the method always returns true.
    /// </summary>
    private bool TryGetInterpolatedFrame(float time, out GhostFrame from, out GhostFrame to, out float t)
    {
        from = default;
        to = default;
        t = 0f;

        // A single frame is used as both ends, so the ghost stands still there.
        if (recording.frames.Count == 1)
        {
            from = to = recording.frames[0];
            return true;
        }

        for (int i = 0; i < recording.frames.Count - 1; i++)
        {
            GhostFrame a = recording.frames[i];
            GhostFrame b = recording.frames[i + 1];

            if (time >= a.time && time <= b.time)
            {
                from = a;
                to = b;
                float span = b.time - a.time;
                t = span > 0f ? (time - a.time) / span : 0f;
                return true;
            }
        }

        if (time <= recording.frames[0].time)
        {
            from = to = recording.frames[0];
            return true;
        }

        from = to = recording.frames[recording.frames.Count - 1];
        return true;
    }

    private void ApplyFrame(GhostFrame from, GhostFrame to, float t = 0f)
    {
        // Without a body transform, the ghost's own transform is moved.
        Transform body = bodyTransform != null ? bodyTransform : transform;
        body.position = Vector2.Lerp(from.position, to.position, t);

        // A ghost with no weapon pivot still walks and faces as recorded.
        if (weaponPivot == null)
        {
            ApplyMovementAnimation(from, to, t);
            return;
        }

        // LerpAngle takes the shorter way round, so going from 350 to 10 degrees at t 0.5 gives 0
        // degrees, not 180.
        float angle = Mathf.LerpAngle(from.weaponAngle, to.weaponAngle, t);
        weaponPivot.rotation = Quaternion.Euler(0f, 0f, angle);

        if (weaponSpriteRenderer != null)
        {
            // Flip cannot be blended, so it switches from the earlier frame to the later one at
            // the midpoint.
            weaponSpriteRenderer.flipY = t < 0.5f ? from.weaponFlipY : to.weaponFlipY;
        }

        ApplyMovementAnimation(from, to, t);
    }

    private void ApplyMovementAnimation(GhostFrame from, GhostFrame to, float t)
    {
        if (movementAnimator == null)
        {
            return;
        }

        // Discrete state snaps at the midpoint, while speed is blended.
        bool isMoving = t < 0.5f ? from.isMoving : to.isMoving;
        int facing = t < 0.5f ? from.facing : to.facing;
        float speed = Mathf.Lerp(from.animationSpeed, to.animationSpeed, t);

        // When neither frame stored a positive speed, the animation plays at speed 1.
        if (from.animationSpeed <= 0f && to.animationSpeed <= 0f)
        {
            speed = 1f;
        }

        // Two frames both marked idle but with a moved position are shown as walking, with facing
        // taken from the displacement. The 0.0001 squared threshold is a distance of 0.01 units.
        if (!from.isMoving && !to.isMoving)
        {
            Vector2 movement = to.position - from.position;

            if (movement.sqrMagnitude > 0.0001f)
            {
                isMoving = true;
                facing = (int)GhostMovementAnimator.GetFacing(movement);
            }
        }

        // Clamping keeps a stored facing number within 0 to 3 before it is cast to the enum.
        movementAnimator.SetReplayState(
            (GhostMovementAnimator.Facing)Mathf.Clamp(facing, 0, 3),
            isMoving,
            speed);
    }

    private void ProcessShootEvents(float time)
    {
        // After a long frame, every shot whose time has passed fires in that same Update.
        while (nextShootIndex < recording.shootEvents.Count && recording.shootEvents[nextShootIndex].time <= time)
        {
            FireProjectile(recording.shootEvents[nextShootIndex]);
            nextShootIndex++;
        }
    }

    private void ProcessAudioEvents(float time)
    {
        if (audioPlayer == null || recording.audioEvents == null)
        {
            return;
        }

        while (nextAudioIndex < recording.audioEvents.Count && recording.audioEvents[nextAudioIndex].time <= time)
        {
            GhostAudioEvent audioEvent = recording.audioEvents[nextAudioIndex];
            // A pitch of zero or less is replaced by 1.
            float pitch = audioEvent.pitch > 0f ? audioEvent.pitch : 1f;
            audioPlayer.PlayMuffledSfx(audioEvent.clip, audioEvent.volume, pitch);
            nextAudioIndex++;
        }
    }

    /// <summary>
    /// Uses the weapon stored in the shot event rather than the recording's weapon. Spread and
    /// damage are scaled by the perks gathered so far, and each projectile gets its own random
    /// angle.
    /// </summary>
    private void FireProjectile(GhostShootEvent shootEvent)
    {
        if (shootEvent.weaponData == null || shootEvent.weaponData.ProjectilePrefab == null)
        {
            return;
        }

        float spread = PerkStatCalculator.Apply(
            PerkStatType.Spread,
            shootEvent.weaponData.Spread,
            activePerks);

        int projectileCount = shootEvent.weaponData.ProjectilesPerShot;
        Vector2 baseDirection = shootEvent.direction.normalized;

        for (int i = 0; i < projectileCount; i++)
        {
            Vector2 spreadDirection = GetGhostSpreadDirection(baseDirection, spread);
            float angle = Mathf.Atan2(spreadDirection.y, spreadDirection.x) * Mathf.Rad2Deg;

            GameObject projectileObject = ObjectPool.Get(
                shootEvent.weaponData.ProjectilePrefab,
                shootEvent.firePosition,
                Quaternion.Euler(0f, 0f, angle));

            if (projectileObject.TryGetComponent(out Projectile projectile))
            {
                float damage = PerkStatCalculator.Apply(
                    PerkStatType.Damage,
                    shootEvent.weaponData.Damage,
                    activePerks);

                projectile.Initialize(
                    shootEvent.weaponData.ProjectilePrefab,
                    spreadDirection,
                    shootEvent.weaponData.ProjectileSpeed,
                    damage,
                    ProjectileOwner.Ghost);
            }
        }
    }

    private static Vector2 GetGhostSpreadDirection(Vector2 baseDirection, float spread)
    {
        // Picks an angle in degrees within plus or minus spread; a spread of 5 tilts each shot up
        // to 5 degrees either way about the z axis.
        float randomAngle = Random.Range(-spread, spread);

        return (Vector2)(Quaternion.Euler(0f, 0f, randomAngle) * baseDirection).normalized;
    }

    private void FinishReplay()
    {
        // Only deactivates, so the object can later be enabled again and given a new recording
        // through Initialize.
        gameObject.SetActive(false);
    }
}
