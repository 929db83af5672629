/*
 * Ties an animator's registration with the global animation pause to this component's enabled
 * state, so the animator stops while a pause is active.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class GameplayPauseAnimator : MonoBehaviour
{
    [SerializeField] private Animator animator;

    /// <summary>
    /// Находит аниматор на объекте или в дочерних объектах.
    /// </summary>
    private void Awake()
    {
        if (animator == null) TryGetComponent(out animator);
        // If no animator is found, the register and unregister calls below return without doing
        // anything.
        if (animator == null) animator = GetComponentInChildren<Animator>();
    }

    private void OnEnable() => GameplayPause.RegisterAnimator(animator);
    private void OnDisable() => GameplayPause.UnregisterAnimator(animator);
}
