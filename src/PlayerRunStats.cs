using UnityEngine;

/// <summary>
/// Статистика текущего прохождения игрока, сохраняемая в ghost-записи.
/// </summary>
public class PlayerRunStats : MonoBehaviour
{
    public int KillCount { get; private set; }

    /// <summary>
    /// Засчитывает одно убийство.
    /// </summary>
    public void RegisterKill()
    {
        // No upper limit is applied; only ResetForNewLife sets the count back.
        KillCount++;
    }

    /// <summary>
    /// Сбрасывает статистику перед новой жизнью.
    /// </summary>
    public void ResetForNewLife()
    {
        // Must run before a new life so killCount in the next recording counts only that life.
        KillCount = 0;
    }
}
