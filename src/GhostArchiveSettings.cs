/// <summary>
/// Fixed caps on ghost counts: four archived, eight session ghosts.
/// </summary>
public static class GhostArchiveSettings
{
    public const int MaxArchivedGhosts = 4;
    public const int MaxSessionGhosts = 8;
}
