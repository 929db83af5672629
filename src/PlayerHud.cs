/*
 * Refreshes the player's HUD every frame with health, ammo, zone timer, lives, level, experience
 * and stamina, read from the assigned components. Each part is skipped when its source or UI
 * element is missing. On Awake, health and magazine bars not assigned in the inspector are built
 * under their text labels, so later updates only set fill amounts.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHud : MonoBehaviour
{
    /// <summary>
    /// Float error that health loses before rounding up: 100 × 1.2 gives 120.00001, not 120.
    /// </summary>
    private const float HealthRoundingSlack = 0.001f;

    [SerializeField] private PlayerController player;
    [SerializeField] private PlayerExperience playerExperience;
    [SerializeField] private WeaponController weapon;
    [SerializeField] private LevelController levelController;
    [SerializeField] private ZoneBoundaryController zoneBoundary;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private TMP_Text ammoText;
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private TMP_Text livesText;
    [SerializeField] private TMP_Text levelText;
    [SerializeField] private TMP_Text experienceText;
    [SerializeField] private Image experienceFillImage;

    [Header("Health")]
    [SerializeField] private Image healthFillImage;
    [SerializeField] private Color healthFillColor = new Color(0.85f, 0.2f, 0.2f, 1f);

    [Header("Magazine")]
    [SerializeField] private Image magazineFillImage;
    [SerializeField] private Color magazineFillColor = new Color(0.95f, 0.78f, 0.2f, 1f);

    [Header("Stamina")]
    [SerializeField] private Image staminaFillImage;

    private void Awake()
    {
        // Unity's null test is used, because in the editor an unassigned field holds a placeholder
        // object rather than a C# null, so a bar not assigned in the inspector is generated.
        if (healthFillImage == null)
        {
            healthFillImage = CreateFillBar(healthText, "HealthBarFill", healthFillColor);
        }

        if (magazineFillImage == null)
        {
            magazineFillImage = CreateFillBar(ammoText, "MagazineBarFill", magazineFillColor);
        }
    }

    /// <summary>
    /// Every value is polled each frame rather than pushed by events.
    /// </summary>
    private void Update()
    {
        UpdateHealth();
        UpdateAmmo();
        UpdateTimer();
        UpdateLives();
        UpdateExperience();
        UpdateStamina();
    }

    private void UpdateHealth()
    {
        if (player == null)
        {
            return;
        }

        // Rounded up so a fractional remainder such as 0.3 health shows as 1 rather than 0 while
        // the player is alive, while a percent perk's float error does not add a point.
        var currentHealth = Mathf.CeilToInt(player.CurrentHealth - HealthRoundingSlack);
        var maxHealth = Mathf.CeilToInt(player.MaxHealth - HealthRoundingSlack);

        if (healthText != null)
        {
            healthText.text = $"{currentHealth}/{maxHealth}";
        }

        if (healthFillImage != null)
        {
            // The bar uses the player's own fill fraction, not the rounded numbers shown as text.
            healthFillImage.fillAmount = player.HealthFillAmount;
        }
    }

    private void UpdateAmmo()
    {
        if (weapon == null)
        {
            return;
        }

        if (ammoText != null)
        {
            ammoText.text = weapon.CurrentAmmo.ToString();
        }

        if (magazineFillImage != null)
        {
            magazineFillImage.fillAmount = weapon.MagazineFillAmount;
        }
    }

    private void UpdateTimer()
    {
        if (timerText == null || zoneBoundary == null)
        {
            return;
        }

        var remainingTime = zoneBoundary.RemainingTime;
        // Example: 125.7 seconds remaining gives 2 minutes and floor(5.7) = 5 seconds, shown as
        // 02:05.
        var flooredMinutes = Mathf.FloorToInt(remainingTime / 60f);
        var flooredSeconds = Mathf.FloorToInt(remainingTime % 60f);
        timerText.text = $"{flooredMinutes:00}:{flooredSeconds:00}";
    }

    private void UpdateLives()
    {
        if (livesText == null || levelController == null)
        {
            return;
        }

        // Shown as remaining over maximum, for example 2/3.
        livesText.text = $"{levelController.RemainingLives}/{levelController.MaxLives}";
    }

    private void UpdateExperience()
    {
        if (playerExperience == null)
        {
            return;
        }

        if (levelText != null)
        {
            levelText.text = $"Level {playerExperience.Level}";
        }

        if (experienceText != null)
        {
            experienceText.text = $"{playerExperience.CurrentLevelXp} / {playerExperience.XpToNextLevel} XP";
        }

        if (experienceFillImage != null)
        {
            experienceFillImage.fillAmount = playerExperience.XpFillAmount;
        }
    }

    private void UpdateStamina()
    {
        if (staminaFillImage == null || player == null)
        {
            return;
        }

        staminaFillImage.fillAmount = player.StaminaFillAmount;
    }

    /// <summary>
    /// Builds a dark bar with a fill image beneath the given label and returns the fill image. It
    /// returns null when there is no label or the label has no parent, and the matching Update step
    /// then skips the bar.
    /// </summary>
    private static Image CreateFillBar(TMP_Text label, string fillObjectName, Color fillColor)
    {
        if (label == null)
        {
            return null;
        }

        var labelRect = label.rectTransform;
        var parent = labelRect.parent;

        if (parent == null)
        {
            return null;
        }

        var barSprite = (Sprite)Resources.GetBuiltinResource(typeof(Sprite), "UI/Skin/UISprite.psd");

        var container = new GameObject(fillObjectName + "Container", typeof(RectTransform), typeof(Image));
        var containerRect = container.GetComponent<RectTransform>();
        container.transform.SetParent(parent, false);
        // Taking the label's sibling index places the bar before the label, so the label draws on
        // top of it.
        container.transform.SetSiblingIndex(labelRect.GetSiblingIndex());
        containerRect.anchorMin = labelRect.anchorMin;
        containerRect.anchorMax = labelRect.anchorMax;
        containerRect.pivot = labelRect.pivot;
        // The container copies the label's anchors and pivot, sits lower by 42% of the label's
        // height and is 92% of its width and 28 units tall.
        containerRect.anchoredPosition = labelRect.anchoredPosition + new Vector2(0f, -labelRect.sizeDelta.y * 0.42f);
        containerRect.sizeDelta = new Vector2(labelRect.sizeDelta.x * 0.92f, 28f);

        var containerImage = container.GetComponent<Image>();
        containerImage.sprite = barSprite;
        containerImage.type = Image.Type.Sliced;
        containerImage.color = new Color(0f, 0f, 0f, 0.55f);
        // Neither image is a raycast target, so the bars never intercept pointer input.
        containerImage.raycastTarget = false;

        var fillObject = new GameObject(fillObjectName, typeof(RectTransform), typeof(Image));
        fillObject.transform.SetParent(containerRect, false);
        var fillRect = fillObject.GetComponent<RectTransform>();
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.one;
        // The fill stretches to the container with a 4-unit inset on each side, leaving a dark
        // border.
        fillRect.offsetMin = new Vector2(4f, 4f);
        fillRect.offsetMax = new Vector2(-4f, -4f);

        var fillImage = fillObject.GetComponent<Image>();
        fillImage.sprite = barSprite;
        fillImage.type = Image.Type.Filled;
        fillImage.fillMethod = Image.FillMethod.Horizontal;
        fillImage.fillOrigin = (int)Image.OriginHorizontal.Left;
        fillImage.color = fillColor;
        fillImage.raycastTarget = false;
        // A horizontal fill from the left starts full until the first Update sets the real amount.
        fillImage.fillAmount = 1f;

        return fillImage;
    }
}
