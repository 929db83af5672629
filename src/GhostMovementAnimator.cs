using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Общий аниматор направлений для игрока и его ghost-записей, с покадровой скоростью ходьбы.
/// </summary>
[RequireComponent(typeof(Animator))]
public class GhostMovementAnimator : MonoBehaviour
{
    /// <summary>
    /// The enum order fixes the integer values stored in recorded frames, so reordering members
    /// changes how existing recordings replay.
    /// </summary>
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

    /// <summary>
    /// If left empty, Awake takes the Animator on this object; RequireComponent guarantees one
    /// exists.
    /// </summary>
    [SerializeField] private Animator animator;
    [SerializeField] private RuntimeAnimatorController animatorController;
    /// <summary>
    /// Walk playback speed is clamped to this range, so a recorded speed of 3 plays at 2.5 and 0.2
    /// plays at 0.5.
    /// </summary>
    [SerializeField] private float minWalkAnimationSpeed = 0.5f;
    [SerializeField] private float maxWalkAnimationSpeed = 2.5f;

    [Header("Вниз")]
    [SerializeField] private DirectionalAnimationClips down;
    [Header("Вверх")]
    [SerializeField] private DirectionalAnimationClips up;
    [Header("Влево")]
    [SerializeField] private DirectionalAnimationClips left;
    [Header("Вправо")]
    [SerializeField] private DirectionalAnimationClips right;

    private SpriteRenderer spriteRenderer;
    private int currentStateHash;
    private Sprite cachedSprite;
    /// <summary>
    /// Fallback frame used when the renderer shows no sprite at the moment of freezing.
    /// </summary>
    private Sprite lastKnownSprite;
    private Facing lastFacing = Facing.Down;
    private bool lastMoving;
    private bool isVisualFrozen;
    /// <summary>
    /// Speed restored on unfreeze; a zero speed is never stored, so unfreezing cannot leave the
    /// animator stopped.
    /// </summary>
    private float frozenAnimatorSpeed = 1f;

    private void Awake()
    {
        if (animator == null)
        {
            TryGetComponent(out animator);
        }
        TryGetComponent(out spriteRenderer);
        // Runs before anything plays so the first PlayState already uses the inspector clips.
        SetupAnimatorController();

        // Общий компонент паузы здесь не нужен: этот аниматор сам управляет своей паузой.
        if (TryGetComponent(out GameplayPauseAnimator legacyPauseAnimator))
        {
            // Two pause owners would both write animator.speed and could restore the wrong value.
            Destroy(legacyPauseAnimator);
        }
    }

    private void OnEnable()
    {
        if (animator == null)
        {
            TryGetComponent(out animator);
        }
        if (animator != null)
        {
            // Takes the animator out of the global pause every time it is enabled, since this
            // component owns its pause.
            GameplayPause.UnregisterAnimator(animator);
        }
    }

    /// <summary>
    /// Запоминает последний видимый кадр, пока анимация не заморожена.
    /// </summary>
    private void LateUpdate()
    {
        if (!isVisualFrozen && spriteRenderer != null && spriteRenderer.sprite != null)
        {
            lastKnownSprite = spriteRenderer.sprite;
        }
    }

    /// <summary>
    /// Останавливает анимацию и сохраняет текущий кадр для состояния паузы.
    /// </summary>
    public void FreezeVisual()
    {
        if (isVisualFrozen) return;
        if (animator != null)
        {
            // Пауза этого аниматора управляется здесь; глобальная
            // GameplayPause не должна дополнительно менять animator.speed.
            GameplayPause.UnregisterAnimator(animator);
            // If the animator is already stopped, 1 is remembered instead, so resuming never
            // restores speed 0.
            frozenAnimatorSpeed = animator.speed > 0f ? animator.speed : 1f;
            // A zero-step update applies any pending Play call, so the frame captured next matches
            // the current state.
            animator.Update(0f);
            animator.speed = 0f;
        }
        // Must run after the zero-step update so the sprite reflects that update.
        cachedSprite = ResolveCurrentSprite();
        isVisualFrozen = true;
        MaintainPauseVisual();
    }

    /// <summary>
    /// Возвращает обычное покадровое воспроизведение анимации.
    /// </summary>
    public void UnfreezeVisual()
    {
        if (!isVisualFrozen) return;
        if (animator != null)
        {
            animator.speed = frozenAnimatorSpeed > 0f ? frozenAnimatorSpeed : 1f;
            // Unregistering again keeps GameplayPause from holding a stale speed that it could
            // later write back.
            GameplayPause.UnregisterAnimator(animator);
        }
        isVisualFrozen = false;
    }

    /// <summary>
    /// Удерживает сохранённый кадр на время паузы.
    /// </summary>
    public void MaintainPauseVisual()
    {
        if (!isVisualFrozen || spriteRenderer == null)
        {
            return;
        }

        // Order of preference: frame captured at freeze, last frame seen while playing, then
        // whatever is shown now; with none of them the renderer is left untouched.
        Sprite sprite = cachedSprite ?? lastKnownSprite ?? ResolveCurrentSprite();
        if (sprite == null)
        {
            return;
        }

        spriteRenderer.sprite = sprite;
        // Forces the renderer on so a paused ghost stays visible even if something disabled it.
        spriteRenderer.enabled = true;
    }

    /// <summary>
    /// Возвращает аниматор в состояние для перезапуска записи.
    /// </summary>
    public void ResetReplay()
    {
        // Must come before the state reset: while frozen, SetReplayState ignores every call.
        UnfreezeVisual();
        // Clearing the hash makes PlayState restart Idle_Down even if that state was already
        // playing.
        currentStateHash = 0;
        lastFacing = Facing.Down;
        lastMoving = false;
        if (animator != null)
        {
            animator.speed = 1f;
            GameplayPause.UnregisterAnimator(animator);
        }
        PlayState(Facing.Down, false);
    }

    /// <summary>
    /// Переключает анимацию на нужную направленность.
    /// </summary>
    /// <param name="facing">Куда направлен персонаж.</param>
    /// <param name="isMoving">Идёт ли персонаж в этом кадре.</param>
    /// <param name="animationSpeed">Множитель скорости только для клипа ходьбы.</param>
    public void SetReplayState(Facing facing, bool isMoving, float animationSpeed = 1f)
    {
        // Frozen animators ignore replay updates so the saved pause frame stays on screen.
        if (animator == null || isVisualFrozen) return;

        lastFacing = facing;
        lastMoving = isMoving;
        PlayState(facing, isMoving);
        // Idle always plays at normal speed; only walking follows the recorded pace.
        animator.speed = isMoving
            ? Mathf.Clamp(animationSpeed, minWalkAnimationSpeed, maxWalkAnimationSpeed)
            : 1f;

        if (spriteRenderer != null && spriteRenderer.sprite != null)
        {
            // Запоминаем последний видимый кадр.
            lastKnownSprite = spriteRenderer.sprite;
        }
    }

    /// <summary>
    /// Возвращает текущий кадр или последний сохранённый.
    /// </summary>
    private Sprite ResolveCurrentSprite()
    {
        if (spriteRenderer != null && spriteRenderer.sprite != null)
        {
            return spriteRenderer.sprite;
        }

        if (lastKnownSprite != null) return lastKnownSprite;
        return null;
    }

    /// <summary>
    /// Заменяет заглушечные клипы загрузочного аниматора на клипы из инспектора.
    /// </summary>
    private void SetupAnimatorController()
    {
        if (animator == null || animatorController == null) return;

        // A fresh override per instance, so each character can use its own clips without changing
        // the shared controller.
        AnimatorOverrideController overrideController = new AnimatorOverrideController(animatorController);
        List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        overrideController.GetOverrides(overrides);

        for (int i = 0; i < overrides.Count; i++)
        {
            AnimationClip original = overrides[i].Key;
            AnimationClip replacement = GetInspectorClip(original != null ? original.name : null);
            // Clips with no inspector match, or an empty inspector slot, keep the base
            // controller's clip.
            if (replacement != null)
            {
                overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(original, replacement);
            }
        }

        overrideController.ApplyOverrides(overrides);
        animator.runtimeAnimatorController = overrideController;
    }

    /// <summary>
    /// Запускает состояние только при смене направленности или движения.
    /// </summary>
    private void PlayState(Facing direction, bool isMoving)
    {
        int stateHash = Animator.StringToHash(GetStateName(direction, isMoving));
        // Skipping the replay of an unchanged state keeps the walk cycle running instead of
        // restarting it every frame.
        if (stateHash == currentStateHash) return;

        // Starts the new state on layer 0 at normalized time 0.
        animator.Play(stateHash, 0, 0f);
        currentStateHash = stateHash;
    }

    /// <summary>
    /// Возвращает имя состояния «idle/walk + направление».
    /// </summary>
    private static string GetStateName(Facing direction, bool isMoving)
    {
        string facing = direction switch
        {
            Facing.Up => "Up",
            Facing.Left => "Left",
            Facing.Right => "Right",
            _ => "Down"
        };
        // For example Left with movement gives "Walk_Left"; the controller must contain states
        // with exactly these names.
        return (isMoving ? "Walk_" : "Idle_") + facing;
    }

    /// <summary>
    /// Возвращает клип из инспектора по имени исходного клипа.
    /// </summary>
    private AnimationClip GetInspectorClip(string clipName)
    {
        if (string.IsNullOrEmpty(clipName)) return null;

        // The keys must equal the clip names in the base controller; a renamed clip silently keeps
        // its placeholder.
        return clipName switch
        {
            "Player_Down_Idle" => down?.idle,
            "Player_Down_Walk" => down?.walk,
            "Player_Up_Idle" => up?.idle,
            "Player_Up_Walk" => up?.walk,
            "Player_Left_Idle" => left?.idle,
            "Player_Left_Walk" => left?.walk,
            "Player_Right_Idle" => right?.idle,
            "Player_Right_Walk" => right?.walk,
            _ => null
        };
    }

    /// <summary>
    /// Определяет главное направление по вектору движения.
    /// </summary>
    /// <param name="direction">Движение игрока или ghost-кадра.</param>
    public static Facing GetFacing(Vector2 direction)
    {
        // Near-zero input, under 0.01 in length, counts as standing and faces Down.
        if (direction.sqrMagnitude <= 0.0001f) return Facing.Down;
        // On an exact diagonal tie the vertical axis wins, for example (1, 1) gives Up.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            return direction.x > 0f ? Facing.Right : Facing.Left;
        }
        return direction.y > 0f ? Facing.Up : Facing.Down;
    }
}
