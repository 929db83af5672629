using UnityEngine;

/// <summary>
/// Записывает движение и выстрелы текущего забега.
/// Кадры идут с фиксированным FixedUpdate, по времени с начала забега.
/// </summary>
public class PlayerActionRecorder : MonoBehaviour
{
    [SerializeField] private PlayerController player;
    [SerializeField] private Transform playerTransform;
    [SerializeField] private Transform weaponPivot;
    [SerializeField] private SpriteRenderer weaponSpriteRenderer;
    [SerializeField] private WeaponController weaponController;
    [SerializeField] private PlayerMovementAnimator movementAnimator;
    [SerializeField] private PlayerExperience playerExperience;
    [SerializeField] private PlayerRunStats playerRunStats;

    private GhostRecording currentRecording;
    private float recordingStartTime;
    private bool isRecording;

    /// <summary>
    /// Находит компоненты игрока и подписывается на события выстрела и звука WeaponController.
    /// </summary>
    private void Awake()
    {
        // Each missing reference is looked up only on the player object, not on its children.
        if (movementAnimator == null && player != null) player.TryGetComponent(out movementAnimator);
        if (weaponController == null && player != null) player.TryGetComponent(out weaponController);
        if (playerExperience == null && player != null) player.TryGetComponent(out playerExperience);
        if (playerRunStats == null && player != null) player.TryGetComponent(out playerRunStats);
        if (weaponController != null)
        {
            // Subscribed once in Awake, for the object's whole lifetime; recording state is
            // checked inside each handler.
            weaponController.ShotFired += RecordShoot;
            weaponController.SfxPlayed += HandleWeaponSfx;
        }
    }

    private void OnDestroy()
    {
        if (weaponController != null)
        {
            weaponController.ShotFired -= RecordShoot;
            weaponController.SfxPlayed -= HandleWeaponSfx;
        }
    }

    /// <summary>
    /// Пишет кадр позиции и угла ствола, пока игра не на паузе.
    /// </summary>
    private void FixedUpdate()
    {
        // No frames while paused or after death, so gaps in frame time mark pauses.
        if (!isRecording || player == null || player.IsDead || GameplayPause.IsActive) return;

        RecordFrame();
    }

    /// <summary>
    /// Начинает новую запись с пустой стартовой точки.
    /// </summary>
    public void BeginRecording()
    {
        currentRecording = new GhostRecording();
        if (weaponController != null)
        {
            // Taken at start; if none is available, the first recorded shot fills it in.
            currentRecording.weaponData = weaponController.WeaponData;
        }
        // Every event time is measured from this moment, so a run starts at 0.
        recordingStartTime = Time.time;
        isRecording = true;
    }

    /// <summary>
    /// Завершает запись и возвращает её для сохранения или воспроизведения.
    /// </summary>
    public GhostRecording FinishRecording()
    {
        isRecording = false;
        // Finishing without a start still returns a valid recording, with a duration measured from
        // recordingStartTime.
        if (currentRecording == null) currentRecording = new GhostRecording();
        currentRecording.duration = Time.time - recordingStartTime;
        // Defaults to level 1 and zero kills when those components are missing.
        currentRecording.levelReached = playerExperience != null ? playerExperience.Level : 1;
        currentRecording.killCount = playerRunStats != null ? playerRunStats.KillCount : 0;
        return currentRecording;
    }

    /// <summary>
    /// Записывает звук для воспроизведения в ghost-записи.
    /// </summary>
    public void RecordAudio(AudioClip clip, float volume, float pitch = 1f)
    {
        // Sounds after death are dropped, as are all calls when no recording is active.
        if (!isRecording || player == null || player.IsDead || clip == null) return;

        currentRecording.audioEvents.Add(new GhostAudioEvent
        {
            time = Time.time - recordingStartTime,
            clip = clip,
            volume = volume,
            pitch = pitch
        });
    }

    /// <summary>
    /// Фиксирует perk, полученный в текущем забеге.
    /// </summary>
    public void RecordPerkAcquired(PerkData perk)
    {
        if (!isRecording || player == null || player.IsDead || perk == null) return;

        currentRecording.perkEvents.Add(new GhostPerkEvent
        {
            time = Time.time - recordingStartTime,
            perk = perk
        });
    }

    /// <summary>
    /// Передаёт звуки оружия из WeaponController в запись.
    /// </summary>
    private void HandleWeaponSfx(AudioClip clip, float volume, float pitch)
    {
        RecordAudio(clip, volume, pitch);
    }

    /// <summary>
    /// Добавляет в текущую запись один кадр с центром игрока, углом и флипом ствола.
    /// </summary>
    private void RecordFrame()
    {
        // Uses Time.time to match the event timestamps, even though this runs in FixedUpdate.
        float time = Time.time - recordingStartTime;
        currentRecording.frames.Add(new GhostFrame
        {
            time = time,
            position = playerTransform.position,
            weaponAngle = weaponPivot.eulerAngles.z,
            weaponFlipY = weaponSpriteRenderer != null && weaponSpriteRenderer.flipY,
            facing = GetRecordedFacing(),
            isMoving = IsRecordedMoving(),
            animationSpeed = GetRecordedAnimationSpeed()
        });
    }

    /// <summary>
    /// Возвращает направление персонажа для текущего кадра.
    /// </summary>
    private int GetRecordedFacing()
    {
        if (movementAnimator != null) return (int)movementAnimator.CurrentFacing;
        // Falls back to integer 0, which is Facing.Down.
        return player != null ? (int)GhostMovementAnimator.GetFacing(player.MoveInput) : 0;
    }

    /// <summary>
    /// Определяет, идёт ли игрок в текущем кадре.
    /// </summary>
    private bool IsRecordedMoving()
    {
        if (movementAnimator != null) return movementAnimator.IsLocomoting;
        return player != null && player.MoveInput.sqrMagnitude > 0.01f;
    }

    /// <summary>
    /// Возвращает темп анимации ходьбы игрока в текущем кадре.
    /// </summary>
    private float GetRecordedAnimationSpeed()
    {
        if (movementAnimator != null) return movementAnimator.CurrentAnimationSpeed;
        // The 0.01 threshold matches the moving test above; a zero BaseMoveSpeed returns 1 so the
        // division below never runs.
        if (player == null || player.MoveInput.sqrMagnitude <= 0.01f || player.BaseMoveSpeed <= 0f)
        {
            return 1f;
        }

        // For example a move speed of 6 on a base of 4 gives 1.5; the same 0.5 to 2.5 limits as
        // the animator defaults.
        return Mathf.Clamp(player.MoveSpeed / player.BaseMoveSpeed, 0.5f, 2.5f);
    }

    /// <summary>
    /// Добавляет событие выстрела с точкой спавна пули и параметрами оружия.
    /// </summary>
    private void RecordShoot(Vector2 firePosition, Vector2 direction, WeaponData weaponData)
    {
        if (!isRecording || player == null || player.IsDead) return;

        currentRecording.shootEvents.Add(new GhostShootEvent
        {
            time = Time.time - recordingStartTime,
            firePosition = firePosition,
            direction = direction,
            weaponData = weaponData
        });

        if (currentRecording.weaponData == null)
        {
            currentRecording.weaponData = weaponData;
        }
    }
}
