using UnityEngine;

/// <summary>
/// Shown when the round timer runs out; its button leaves for the menu, which also undoes the
/// win freeze.
/// </summary>
public class WinPanel : MonoBehaviour
{
    [SerializeField] private GameObject panelRoot;

    private void Awake()
    {
        if (panelRoot != null)
        {
            // Starts hidden so the panel appears only once the round is won.
            panelRoot.SetActive(false);
        }
    }

    public void Show()
    {
        if (panelRoot == null)
        {
            return;
        }

        panelRoot.SetActive(true);
    }

    /// <summary>
    /// Hooked to the panel's button. LoadMenu puts the time scale back to 1, so the frozen win
    /// screen does not carry into the menu.
    /// </summary>
    public void ReturnToMenu()
    {
        SceneTransition.LoadMenu();
    }
}
