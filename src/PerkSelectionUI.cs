/*
 * Shows a perk-choice panel each time the player gains a level and applies the perk the player
 * picks. Level-up events from PlayerExperience add to a pending count. TryShowNextSelection draws
 * choices from PerkPool, opens the panel and pauses gameplay. A coroutine arms the cards only
 * after the intro and a stable mouse release. A click then runs ResolveSelection, which closes the
 * other cards, adds the perk, and either unpauses or opens the next queued choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PerkSelectionUI : MonoBehaviour
{
    /// <summary>
    /// Number of perks requested per panel; cards beyond the choices actually returned are hidden.
    /// </summary>
    private const int ChoiceCount = 3;

    [SerializeField] private GameObject panelRoot;
    [SerializeField] private Animator panelAnimator;
    [SerializeField] private string introAnimationStateName = "CardMenuAnim";
    /// <summary>
    /// About 0.67 seconds of unscaled time to wait before the cards accept input; when this is zero
    /// or less, interactionDelay is waited instead.
    /// </summary>
    [SerializeField] private float introAnimationDuration = 40f / 60f;
    [SerializeField] private PerkPool perkPool;
    [SerializeField] private PlayerPerks playerPerks;
    [SerializeField] private PlayerActionRecorder actionRecorder;
    [SerializeField] private PlayerExperience playerExperience;
    [SerializeField] private PerkCardView[] perkCards;
    [SerializeField] private float interactionDelay = 0.35f;
    /// <summary>
    /// Seconds the left mouse button must stay released before the cards are armed, so a held or
    /// repeated click cannot land on a card.
    /// </summary>
    [SerializeField] private float pointerReleaseGuard = 0.2f;
    /// <summary>
    /// Unscaled seconds between starting the close of the unselected cards and applying the chosen
    /// perk.
    /// </summary>
    [SerializeField] private float unselectedCardHideDelay = 40f / 60f;

    /// <summary>
    /// Level-ups still waiting for a choice: each gained level adds one and each resolved choice
    /// removes one, so several levels are offered one panel after another.
    /// </summary>
    private int pendingSelections;
    private int livesLost;
    private bool isOpen;
    private bool canInteract;
    /// <summary>
    /// Selection needs canInteract and armedForInteraction both set, and both are set only at the
    /// end of EnableInteractionWhenReady.
    /// </summary>
    private bool armedForInteraction;
    private bool isResolvingSelection;
    private Coroutine enableInteractionRoutine;
    private Coroutine resolveSelectionRoutine;
    private CanvasGroup panelCanvasGroup;
    /// <summary>
    /// Both lists are reused across panels to avoid allocating each time.
    /// </summary>
    private readonly List<PerkData> currentChoices = new List<PerkData>();
    private readonly List<PerkData> perkExclusions = new List<PerkData>();

    private void Awake()
    {
        // Hides the panel at start, finds its Animator if none is assigned and ensures a
        // CanvasGroup exists so interaction can be toggled for the whole panel.
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);

            if (panelAnimator == null)
            {
                panelRoot.TryGetComponent(out panelAnimator);
            }

            if (!panelRoot.TryGetComponent(out panelCanvasGroup))
            {
                panelCanvasGroup = panelRoot.AddComponent<CanvasGroup>();
            }
        }

        // Falls back to a PlayerPerks on the same object as PlayerExperience.
        if (playerPerks == null && playerExperience != null)
        {
            playerExperience.TryGetComponent(out playerPerks);
        }
    }

    private void OnEnable()
    {
        if (playerExperience != null)
        {
            // Subscribed on enable and removed on disable so the handler is never attached twice.
            playerExperience.LevelsGained += HandleLevelsGained;
        }
    }

    private void OnDisable()
    {
        if (playerExperience != null)
        {
            playerExperience.LevelsGained -= HandleLevelsGained;
        }
    }

    /// <summary>
    /// Example: a gain of 2 while closed sets pending to 2 and opens one panel; the second opens
    /// after the first choice resolves.
    /// </summary>
    private void HandleLevelsGained(int count)
    {
        if (count <= 0)
        {
            return;
        }

        pendingSelections += count;
        TryShowNextSelection();
    }

    private void TryShowNextSelection()
    {
        // While a panel is open or resolving, queued levels just wait; ResolveSelection calls back
        // here when done.
        if (isOpen || isResolvingSelection || pendingSelections <= 0)
        {
            return;
        }

        // With nothing able to show a panel, the queue is dropped and the pause released so
        // gameplay does not stay frozen.
        if (perkPool == null || playerPerks == null || perkCards == null || perkCards.Length == 0)
        {
            pendingSelections = 0;
            GameplayPause.SetActive(false);
            return;
        }

        if (!perkPool.TryGetRandomChoices(ChoiceCount, livesLost, BuildPerkExclusions(), currentChoices))
        {
            pendingSelections = 0;
            GameplayPause.SetActive(false);
            return;
        }

        isOpen = true;
        canInteract = false;
        armedForInteraction = false;
        GameplayPause.SetActive(true);
        // The panel starts non-interactable and is enabled only by EnableInteractionWhenReady.
        SetPanelInteractionEnabled(false);

        if (panelRoot != null)
        {
            panelRoot.SetActive(true);

            if (panelAnimator != null)
            {
                // Rebind, Play from time 0 and Update(0) restart the intro from its first frame
                // even when the panel was shown before.
                panelAnimator.Rebind();
                panelAnimator.Play(introAnimationStateName, 0, 0f);
                panelAnimator.Update(0f);
            }
        }

        for (var i = 0; i < perkCards.Length; i++)
        {
            if (perkCards[i] == null)
            {
                continue;
            }

            // Example: with 3 cards and 2 choices returned, the third card is deactivated but
            // still given a null perk.
            var perk = i < currentChoices.Count ? currentChoices[i] : null;

            if (perk != null)
            {
                perkCards[i].Show();
            }
            else
            {
                perkCards[i].gameObject.SetActive(false);
            }

            // CanAcceptSelection is passed as a predicate so each card can check the panel's
            // current state before reacting.
            perkCards[i].Setup(perk, perkPool.RarityConfig, HandlePerkSelected, CanAcceptSelection);
            perkCards[i].SetInteractable(false);
        }

        ClearUiPointerState();
        StartInteractionWhenReady();
    }

    /// <summary>
    /// Perks marked UniquePerLife that the player already owns are excluded from the draw; the
    /// returned list is shared and overwritten on each call.
    /// </summary>
    private IReadOnlyList<PerkData> BuildPerkExclusions()
    {
        perkExclusions.Clear();

        if (playerPerks == null)
        {
            return perkExclusions;
        }

        var acquiredPerks = playerPerks.AcquiredPerks;

        for (var i = 0; i < acquiredPerks.Count; i++)
        {
            var perk = acquiredPerks[i];

            if (perk != null && perk.UniquePerLife)
            {
                perkExclusions.Add(perk);
            }
        }

        return perkExclusions;
    }

    private static void ClearUiPointerState()
    {
        if (EventSystem.current == null)
        {
            return;
        }

        // Clears the UI selection so no card stays focused from earlier input.
        EventSystem.current.SetSelectedGameObject(null);
    }

    private bool CanAcceptSelection()
    {
        return isOpen && canInteract && armedForInteraction && !isResolvingSelection;
    }

    private void SetPanelInteractionEnabled(bool enabled)
    {
        if (panelCanvasGroup == null)
        {
            return;
        }

        panelCanvasGroup.interactable = enabled;
        // Raycasts stay blocked even while not interactable, so the panel keeps catching pointer
        // events during the intro and close.
        panelCanvasGroup.blocksRaycasts = true;
    }

    private void StartInteractionWhenReady()
    {
        // Stops an earlier arming routine so only one can set the flags.
        if (enableInteractionRoutine != null)
        {
            StopCoroutine(enableInteractionRoutine);
        }

        enableInteractionRoutine = StartCoroutine(EnableInteractionWhenReady());
    }

    private IEnumerator EnableInteractionWhenReady()
    {
        // Waits one frame, then the intro or fallback delay in unscaled time, so the wait is not
        // affected by Time.timeScale.
        yield return null;

        if (introAnimationDuration > 0f)
        {
            yield return new WaitForSecondsRealtime(introAnimationDuration);
        }
        else if (interactionDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(interactionDelay);
        }

        yield return WaitForStablePointerRelease();

        // The panel may close or a selection start during the waits, so each step rechecks before
        // arming.
        if (!isOpen || isResolvingSelection)
        {
            enableInteractionRoutine = null;
            yield break;
        }

        // Clears the selection and waits one more frame before arming, so input from the release
        // frame is not taken as a click.
        ClearUiPointerState();
        yield return null;

        if (!isOpen || isResolvingSelection)
        {
            enableInteractionRoutine = null;
            yield break;
        }

        armedForInteraction = true;
        canInteract = true;
        SetPanelInteractionEnabled(true);
        SetCardsInteractable(true);
        enableInteractionRoutine = null;
    }

    /// <summary>
    /// Example with a 0.2 s guard: released at 1.0 s and pressed again at 1.1 s, the inner loop
    /// breaks and the outer loop waits again. If it is then released at 1.5 s and stays up until
    /// 1.7 s, the routine ends. It also ends at once when the panel closes or a selection starts.
    /// </summary>
    private IEnumerator WaitForStablePointerRelease()
    {
        while (isOpen && !isResolvingSelection)
        {
            while (isOpen && !isResolvingSelection && Input.GetMouseButton(0))
            {
                yield return null;
            }

            if (!isOpen || isResolvingSelection)
            {
                yield break;
            }

            var releasedAt = Time.unscaledTime;

            while (isOpen && !isResolvingSelection && Time.unscaledTime - releasedAt < pointerReleaseGuard)
            {
                if (Input.GetMouseButton(0))
                {
                    break;
                }

                yield return null;
            }

            if (!isOpen || isResolvingSelection)
            {
                yield break;
            }

            if (!Input.GetMouseButton(0))
            {
                yield break;
            }
        }
    }

    private void SetCardsInteractable(bool interactable)
    {
        if (perkCards == null)
        {
            return;
        }

        for (var i = 0; i < perkCards.Length; i++)
        {
            if (perkCards[i] != null)
            {
                perkCards[i].SetInteractable(interactable);
            }
        }
    }

    private void SetNonSelectedCardsInteractable(PerkData selectedPerk, bool interactable)
    {
        if (perkCards == null)
        {
            return;
        }

        for (var i = 0; i < perkCards.Length; i++)
        {
            var perkCard = perkCards[i];

            // Cards are matched by their Perk, so every card holding the selected perk keeps its
            // state.
            if (perkCard == null || perkCard.Perk == selectedPerk)
            {
                continue;
            }

            perkCard.SetInteractable(interactable);
        }
    }

    private void HandlePerkSelected(PerkData perk)
    {
        // The first accepted click clears the arming flags and sets isResolvingSelection, so later
        // clicks on any card are rejected.
        if (!CanAcceptSelection() || perk == null)
        {
            return;
        }

        canInteract = false;
        armedForInteraction = false;
        isResolvingSelection = true;
        SetNonSelectedCardsInteractable(perk, false);

        var selectedCard = FindCard(perk);
        // Blocks pointer input on the chosen card while it stays visible during resolution.
        selectedCard?.SetPointerBlocked(true);

        if (resolveSelectionRoutine != null)
        {
            StopCoroutine(resolveSelectionRoutine);
        }

        resolveSelectionRoutine = StartCoroutine(ResolveSelection(perk));
    }

    private IEnumerator ResolveSelection(PerkData perk)
    {
        var selectedCard = FindCard(perk);

        for (var i = 0; i < perkCards.Length; i++)
        {
            var perkCard = perkCards[i];

            // Only active cards other than the chosen one are closed; cards hidden for lack of a
            // choice are skipped.
            if (perkCard == null || !perkCard.gameObject.activeSelf || perkCard == selectedCard)
            {
                continue;
            }

            perkCard.PlayClose();
        }

        if (unselectedCardHideDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(unselectedCardHideDelay);
        }

        // playerPerks is non-null here because TryShowNextSelection would not open the panel
        // without it.
        playerPerks.AddPerk(perk);
        actionRecorder?.RecordPerkAcquired(perk);
        // Clamped at zero so a reset during the wait cannot drive the count negative.
        pendingSelections = Mathf.Max(0, pendingSelections - 1);
        // Cleared before ClosePanel and TryShowNextSelection, which both depend on this flag being
        // false.
        isResolvingSelection = false;
        resolveSelectionRoutine = null;
        ClosePanel();

        if (pendingSelections > 0)
        {
            // Waits a frame after closing before opening the next queued panel.
            yield return null;
            TryShowNextSelection();
        }
    }

    private PerkCardView FindCard(PerkData perk)
    {
        if (perkCards == null || perk == null)
        {
            return null;
        }

        for (var i = 0; i < perkCards.Length; i++)
        {
            var card = perkCards[i];

            if (card != null && card.Perk == perk)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Disarms input, stops arming, resets all cards and hides the panel; gameplay is unpaused only
    /// when no selections remain, so it stays paused between queued panels.
    /// </summary>
    private void ClosePanel()
    {
        isOpen = false;
        canInteract = false;
        armedForInteraction = false;
        SetPanelInteractionEnabled(false);

        if (enableInteractionRoutine != null)
        {
            StopCoroutine(enableInteractionRoutine);
            enableInteractionRoutine = null;
        }

        SetCardsInteractable(false);
        ResetAllCards();

        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }

        if (pendingSelections <= 0)
        {
            isResolvingSelection = false;
            resolveSelectionRoutine = null;
            GameplayPause.SetActive(false);
        }
    }

    private void ResetAllCards()
    {
        if (perkCards == null)
        {
            return;
        }

        for (var i = 0; i < perkCards.Length; i++)
        {
            if (perkCards[i] != null)
            {
                perkCards[i].ResetForShow();
            }
        }
    }

    public void SetLivesLost(int count)
    {
        // Negative counts are clamped to zero; the value is passed to PerkPool when choices are
        // drawn.
        livesLost = Mathf.Max(0, count);
    }

    /// <summary>
    /// Drops all queued selections, stops both coroutines and closes the panel; because pending is
    /// zero, ClosePanel also releases the gameplay pause.
    /// </summary>
    public void ResetState()
    {
        pendingSelections = 0;
        isOpen = false;
        canInteract = false;
        armedForInteraction = false;
        isResolvingSelection = false;
        currentChoices.Clear();

        if (enableInteractionRoutine != null)
        {
            StopCoroutine(enableInteractionRoutine);
            enableInteractionRoutine = null;
        }

        if (resolveSelectionRoutine != null)
        {
            StopCoroutine(resolveSelectionRoutine);
            resolveSelectionRoutine = null;
        }

        SetCardsInteractable(false);
        ClosePanel();
    }
}
