/*
 * Stores a one-shot flag in PlayerPrefs: granting sets it, and consuming returns true once and
 * deletes it, so the reward covers a single later run.
 */
using UnityEngine;

public static class GhostCosmeticReward
{
    private const string PendingGhostSkinKey = "phantom_ghost_skin_pending";

    public static void GrantGhostSkinForNextRun()
    {
        PlayerPrefs.SetInt(PendingGhostSkinKey, 1);
        PlayerPrefs.Save();
    }

    public static bool ConsumePendingGhostSkin()
    {
        if (PlayerPrefs.GetInt(PendingGhostSkinKey, 0) != 1)
        {
            return false;
        }

        PlayerPrefs.DeleteKey(PendingGhostSkinKey);
        PlayerPrefs.Save();
        return true;
    }
}
