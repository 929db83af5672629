using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Глобальная пауза анимации для зарегистрированных аниматоров.
/// </summary>
public static class GameplayPause
{
    private static readonly HashSet<Animator> registeredAnimators = new HashSet<Animator>();
    /// <summary>
    /// Speed held at the start of the latest pause, kept until the animator is unregistered.
    /// </summary>
    private static readonly Dictionary<Animator, float> animatorSpeeds = new Dictionary<Animator, float>();

    public static bool IsActive { get; private set; }

    /// <summary>
    /// Регистрирует аниматор; если пауза активна, сразу останавливает его.
    /// </summary>
    public static void RegisterAnimator(Animator animator)
    {
        if (animator == null) return;

        registeredAnimators.Add(animator);
        // An animator registered mid-pause stops at once instead of waiting for the next toggle.
        if (IsActive) ApplyPause(animator);
    }

    /// <summary>
    /// Снимает регистрацию и возвращает аниматору сохранённую скорость.
    /// </summary>
    public static void UnregisterAnimator(Animator animator)
    {
        if (animator == null) return;

        // Restores speed before the saved value is deleted; this runs even if the animator was
        // never paused, which sets speed to 1.
        ResumeAnimator(animator);
        registeredAnimators.Remove(animator);
        animatorSpeeds.Remove(animator);
    }

    /// <summary>
    /// Включает или снимает паузу для всех зарегистрированных аниматоров.
    /// </summary>
    public static void SetActive(bool active)
    {
        // Repeated calls with the same value do nothing, so saved speeds are not overwritten with
        // 0.
        if (IsActive == active) return;
        IsActive = active;
        foreach (Animator animator in registeredAnimators)
        {
            if (active) ApplyPause(animator);
            else ResumeAnimator(animator);
        }
    }

    private static void ApplyPause(Animator animator)
    {
        if (animator == null) return;
        // Each pause saves the speed it began with, and a speed of 0 is saved as 1 so resuming
        // cannot leave it stopped.
        animatorSpeeds[animator] = animator.speed > 0f ? animator.speed : 1f;
        animator.speed = 0f;
    }

    private static void ResumeAnimator(Animator animator)
    {
        if (animator == null) return;
        // Without a saved value the animator resumes at speed 1.
        animator.speed = animatorSpeeds.TryGetValue(animator, out float speed) ? speed : 1f;
    }
}
