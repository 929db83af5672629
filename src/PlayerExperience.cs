using System;
using UnityEngine;

/// <summary>
/// Experience of the current life. Each level costs a fixed step more than the one before, and
/// one pickup can carry the player over several levels at once.
/// </summary>
public class PlayerExperience : MonoBehaviour
{
    [SerializeField] private int xpForLevelTwo = 100;
    [SerializeField] private int xpIncreasePerLevel = 50;

    private int level = 1;
    private int currentLevelXp;

    /// <summary>
    /// Raised once per AddExperience with the number of levels it brought, so the perk picker can
    /// queue one choice per level.
    /// </summary>
    public event Action<int> LevelsGained;

    public int Level => level;
    public int CurrentLevelXp => currentLevelXp;
    /// <summary>
    /// With the defaults: 100 to reach level 2, 150 for level 3, 200 for level 4.
    /// </summary>
    public int XpToNextLevel => xpForLevelTwo + (level - 1) * xpIncreasePerLevel;
    public float XpFillAmount => XpToNextLevel > 0 ? Mathf.Clamp01((float)currentLevelXp / XpToNextLevel) : 0f;

    public void AddExperience(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        currentLevelXp += amount;

        int levelsGained = 0;
        // The leftover carries into the next level; a cost of zero or less would never stop, so
        // it ends the loop.
        while (XpToNextLevel > 0 && currentLevelXp >= XpToNextLevel)
        {
            currentLevelXp -= XpToNextLevel;
            level++;
            levelsGained++;
        }

        if (levelsGained > 0)
        {
            LevelsGained?.Invoke(levelsGained);
        }
    }

    /// <summary>
    /// Each life starts again from level 1; no event is raised, since no levels were gained.
    /// </summary>
    public void ResetExperience()
    {
        level = 1;
        currentLevelXp = 0;
    }
}
