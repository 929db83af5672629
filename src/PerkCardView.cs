/*
 * Drives one perk choice card in a uGUI offer. Setup stores the perk, a selection callback and an
 * optional gate, resets the card's transform and animator, then fills in the name, the icon, the
 * colored stat lines and the rarity frame and glow. A left-button press goes through TrySelect,
 * which checks the perk, the button's interactable flag and the gate before it plays the select
 * state and invokes the callback. Default transform values are captured once and restored on each
 * reset. Animator names are hashed in Awake and again in OnValidate, and every Play, SetTrigger
 * and ResetTrigger call uses those hashes.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One clickable perk choice card.
///
/// State names: CardNormal, CardClick (close uses trigger, not a named state).
/// </summary>
public class PerkCardView : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// rectTransform and animator fall back to components on this GameObject in Awake. Every other
    /// reference is optional, and each use checks it for null first.
    /// </summary>
    [SerializeField] private Image cardFrameImage;
    [SerializeField] private Image glowImage;
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text statsText;
    [SerializeField] private Button selectButton;
    [SerializeField] private Animator animator;
    [SerializeField] private RectTransform rectTransform;

    /// <summary>
    /// CacheAnimatorHashes hashes these names. An empty select or close name turns
    /// PlaySelectAnimation or PlayClose into a no-op, but the normal state name is never checked.
    /// </summary>
    [Header("Animator")]
    [SerializeField] private string normalStateName = "CardNormal";
    [SerializeField] private string selectStateName = "CardClick";
    [SerializeField] private string closeTriggerName = "Close";

    [Header("Stats Text")]
    [SerializeField] private Color beneficialStatColor = new Color(0.45f, 0.92f, 0.45f);
    [SerializeField] private Color harmfulStatColor = new Color(0.95f, 0.35f, 0.35f);

    private PerkData perk;
    private Action<PerkData> onSelected;
    /// <summary>
    /// When canSelect is null, no extra gate applies to selection.
    /// </summary>
    private Func<bool> canSelect;
    private Vector2 defaultAnchoredPosition;
    private Vector3 defaultLocalScale;
    private Quaternion defaultLocalRotation;
    /// <summary>
    /// Defaults are captured only once, the first time rectTransform is available, so later resets
    /// restore that first pose even if an animation has moved the card since.
    /// </summary>
    private bool defaultsCached;

    private int normalStateHash;
    private int selectStateHash;
    private int closeTriggerHash;

    public PerkData Perk => perk;

    private void Awake()
    {
        if (rectTransform == null)
        {
            TryGetComponent(out rectTransform);
        }

        if (animator == null)
        {
            TryGetComponent(out animator);
        }

        // CacheDefaults must run after the rectTransform lookup above; otherwise nothing is
        // captured until ResetForShow runs.
        CacheDefaults();
        CacheAnimatorHashes();

        if (iconImage != null)
        {
            iconImage.preserveAspect = true;
        }
    }

    private void CacheAnimatorHashes()
    {
        normalStateHash = Animator.StringToHash(normalStateName);
        selectStateHash = Animator.StringToHash(selectStateName);
        closeTriggerHash = Animator.StringToHash(closeTriggerName);
    }

    /// <summary>
    /// Rehashes the names when they are edited in the Inspector, so the hash fields stay in sync
    /// with the strings.
    /// </summary>
    private void OnValidate()
    {
        CacheAnimatorHashes();
    }

    /// <summary>
    /// Selects the card when it is pressed with the left pointer button.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Right and middle button presses are ignored.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        TrySelect();
    }

    private void CacheDefaults()
    {
        if (defaultsCached || rectTransform == null)
        {
            return;
        }

        defaultAnchoredPosition = rectTransform.anchoredPosition;
        defaultLocalScale = rectTransform.localScale;
        defaultLocalRotation = rectTransform.localRotation;
        defaultsCached = true;
    }

    public void Setup(
        PerkData perkData,
        PerkRarityConfig rarityConfig,
        Action<PerkData> selectedCallback,
        Func<bool> canSelectCallback = null)
    {
        // Every Setup call replaces both callbacks, so passing no canSelectCallback clears a gate
        // left over from an earlier offer.
        perk = perkData;
        onSelected = selectedCallback;
        canSelect = canSelectCallback;

        // The card is reset before its content is filled, so the perk appears on a card that is
        // already in its normal pose.
        ResetForShow();

        if (nameText != null)
        {
            nameText.text = perkData != null ? perkData.PerkName : string.Empty;
        }

        if (iconImage != null)
        {
            iconImage.sprite = perkData != null ? perkData.Icon : null;
            // The icon Image is turned off when there is no sprite, since an enabled Image with no
            // sprite draws a plain rectangle.
            iconImage.enabled = iconImage.sprite != null;
        }

        if (statsText != null)
        {
            ApplyStatsText(perkData);
        }

        ApplyRarityVisuals(perkData, rarityConfig);
    }

    private void ApplyStatsText(PerkData perkData)
    {
        if (statsText == null)
        {
            return;
        }

        if (perkData == null)
        {
            statsText.text = string.Empty;
            return;
        }

        // Each entry becomes one colored line, joined by newlines. For example, a beneficial entry
        // A followed by a harmful entry B gives
        // "<color=#beneficial>A</color>\n<color=#harmful>B</color>", where each placeholder is the
        // matching hex value.
        PerkData.DescriptionLine[] lines = perkData.GetDescriptionEntries();
        if (lines.Length == 0)
        {
            statsText.text = string.Empty;
            return;
        }

        // Rich text is switched on so the color tags are parsed rather than shown as text.
        statsText.richText = true;
        string beneficialHex = ColorUtility.ToHtmlStringRGB(beneficialStatColor);
        string harmfulHex = ColorUtility.ToHtmlStringRGB(harmfulStatColor);

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < lines.Length; i++)
        {
            if (i > 0)
            {
                builder.Append('\n');
            }

            string hex = lines[i].IsBeneficial ? beneficialHex : harmfulHex;
            builder.Append("<color=#");
            builder.Append(hex);
            builder.Append('>');
            builder.Append(lines[i].Text);
            builder.Append("</color>");
        }

        statsText.text = builder.ToString();
    }

    private void ApplyRarityVisuals(PerkData perkData, PerkRarityConfig rarityConfig)
    {
        // Both images are hidden first, so a reused card whose perk has no rarity entry doesn't
        // keep the previous perk's frame or glow.
        if (cardFrameImage != null)
        {
            cardFrameImage.enabled = false;
        }

        if (glowImage != null)
        {
            glowImage.enabled = false;
        }

        if (perkData == null || rarityConfig == null)
        {
            return;
        }

        if (!rarityConfig.TryGetEntry(perkData.Rarity, out PerkRarityConfig.RarityEntry entry))
        {
            return;
        }

        if (cardFrameImage != null)
        {
            cardFrameImage.sprite = entry.CardFrame;
            cardFrameImage.enabled = entry.CardFrame != null;
        }

        if (glowImage != null)
        {
            glowImage.color = entry.GlowColor;
            // The glow is shown only when the configured alpha is above 0.01, so a fully
            // transparent glow color switches it off.
            glowImage.enabled = entry.GlowColor.a > 0.01f;
        }
    }

    public void SetInteractable(bool interactable)
    {
        if (selectButton != null)
        {
            // The interactable flag also gates TrySelect, and raycastTarget on the target graphic
            // decides whether that graphic receives pointer raycasts.
            selectButton.interactable = interactable;

            if (selectButton.targetGraphic != null)
            {
                selectButton.targetGraphic.raycastTarget = interactable;
            }
        }
    }

    /// <summary>
    /// Only the raycast flag changes here; the button's interactable state stays as it was.
    /// </summary>
    public void SetPointerBlocked(bool blocked)
    {
        if (selectButton != null && selectButton.targetGraphic != null)
        {
            selectButton.targetGraphic.raycastTarget = !blocked;
        }
    }

    /// <summary>
    /// Snaps cards back to their normal state before a new offer is shown.
    /// Plays CardNormal and resets all Selectable/close trigger params.
    /// </summary>
    public void ResetForShow()
    {
        CacheDefaults();

        if (rectTransform != null)
        {
            rectTransform.anchoredPosition = defaultAnchoredPosition;
            rectTransform.localScale = defaultLocalScale;
            rectTransform.localRotation = defaultLocalRotation;
        }

        if (animator == null)
        {
            return;
        }

        // Pending triggers are cleared first so they can't start a transition after the normal
        // state has been forced.
        ResetAnimatorTriggers();

        // Rebind restores the animator's default values, and Update(0) applies them. Play then
        // starts the normal state at time 0, and the second Update(0) evaluates that pose in the
        // same frame.
        animator.Rebind();
        animator.Update(0f);
        animator.Play(normalStateHash, 0, 0f);
        animator.Update(0f);
    }

    /// <summary>
    /// Plays the close animation by firing the close trigger.
    /// </summary>
    public void PlayClose()
    {
        if (animator == null || string.IsNullOrEmpty(closeTriggerName))
        {
            return;
        }

        // Resetting before setting leaves exactly one pending Close trigger, even if PlayClose is
        // called twice.
        animator.ResetTrigger(closeTriggerHash);
        animator.SetTrigger(closeTriggerHash);
    }

    /// <summary>
    /// Plays the select state on the card that was selected.
    /// </summary>
    public void PlaySelectAnimation()
    {
        if (animator == null || string.IsNullOrEmpty(selectStateName))
        {
            return;
        }

        // The select state is entered directly rather than through a trigger, and Update(0) shows
        // its first frame at once.
        ResetAnimatorTriggers();
        animator.Play(selectStateHash, 0, 0f);
        animator.Update(0f);
    }

    /// <summary>
    /// Clears Selectable animation triggers and Close so stale params
    /// from a previous show do not override the normal state.
    /// </summary>
    private void ResetAnimatorTriggers()
    {
        if (animator == null)
        {
            return;
        }

        // The button's own trigger names are reset only when its transition mode is Animation.
        if (selectButton != null && selectButton.transition == Selectable.Transition.Animation)
        {
            AnimationTriggers triggers = selectButton.animationTriggers;
            animator.ResetTrigger(triggers.normalTrigger);
            animator.ResetTrigger(triggers.highlightedTrigger);
            animator.ResetTrigger(triggers.pressedTrigger);
            animator.ResetTrigger(triggers.selectedTrigger);
            animator.ResetTrigger(triggers.disabledTrigger);
        }

        if (!string.IsNullOrEmpty(closeTriggerName))
        {
            animator.ResetTrigger(closeTriggerHash);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    private void TrySelect()
    {
        // Selection needs a perk set through Setup and a button that is present and interactable.
        if (perk == null || selectButton == null || !selectButton.interactable)
        {
            return;
        }

        if (canSelect != null && !canSelect())
        {
            return;
        }

        // The select animation starts before the callback runs.
        PlaySelectAnimation();
        onSelected?.Invoke(perk);
    }
}
