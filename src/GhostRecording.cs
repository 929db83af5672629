using System.Collections.Generic;

/// <summary>
/// Полная запись одного выполнения с кадрами позиции/поворота и событиями стрельбы.
/// </summary>
public class GhostRecording
{
    public List<GhostFrame> frames = new List<GhostFrame>();
    public List<GhostShootEvent> shootEvents = new List<GhostShootEvent>();
    public List<GhostAudioEvent> audioEvents = new List<GhostAudioEvent>();
    public List<GhostPerkEvent> perkEvents = new List<GhostPerkEvent>();
    public WeaponData weaponData;
    public float duration;
    public int levelReached = 1;
    public int killCount;

    /// <summary>
    /// Оценка записи по времени, достигнутому уровню и числу убийств.
    /// </summary>
    public float ComputeScore()
    {
        // Level dominates: 60 seconds, level 3 and 10 kills give 60 + 135 + 50 = 245.
        return duration + levelReached * 45f + killCount * 5f;
    }
}
