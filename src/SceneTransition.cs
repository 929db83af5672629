/*
 * Returns to the menu scene after undoing gameplay state that would outlive a scene load.
 */
using UnityEngine.SceneManagement;

public static class SceneTransition
{
    public const string MenuSceneName = "Menu";

    public static void LoadMenu()
    {
        // A win sets the global time scale to 0, and that value persists across scene loads.
        UnityEngine.Time.timeScale = 1f;
        ClearPooledGameplayObjects();
        SceneManager.LoadScene(MenuSceneName);
    }

    private static void ClearPooledGameplayObjects()
    {
        ExperienceOrb.ClearAll();
        HealthOrb.ClearAll();
        Projectile.ReleaseAll();
        EnemyController.DestroyAllActive();
    }
}
