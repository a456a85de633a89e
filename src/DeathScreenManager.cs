/*
 * Shows a UI Toolkit death overlay: Show stops the player and disables its movement and camera
 * scripts, reveals the overlay and fades it in, then freezes time and frees the cursor. The
 * Restart and Quit buttons undo the freeze and load either the current scene again or Menu.
 * IsShown keeps a second Show from running twice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

[RequireComponent(typeof(PanelRenderer))]
public class DeathScreenManager : MonoBehaviour
{
    [SerializeField] private float fadeDuration = 0.3f;

    private PanelRenderer panelRenderer;
    private VisualElement overlay;
    private VisualElement content;

    public bool IsShown { get; private set; }

    void Awake()
    {
        panelRenderer = GetComponent<PanelRenderer>();
        panelRenderer.RegisterUIReloadCallback(OnUIReload);
    }

    /// <summary>
    /// Runs whenever the panel UI loads; Show uses overlay, so this must have run first.
    /// </summary>
    private void OnUIReload(PanelRenderer _, VisualElement root, int __)
    {
        overlay = root.Q("DeathOverlay");
        content = overlay.Q("Content");

        overlay.Q<Button>("Restart").clicked += Restart;
        overlay.Q<Button>("Quit").clicked += QuitToMenu;
    }

    public void Show()
    {
        if (IsShown) return;
        IsShown = true;

        var player = FindObjectOfType<Movement>();
        if (player != null)
        {
            player.StopAllVelocity();
            DisablePlayerScripts(player.gameObject);
        }

        overlay.style.display = DisplayStyle.Flex;

        StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Only these four player scripts are turned off; any other behaviours on the player stay
    /// enabled.
    /// </summary>
    private static void DisablePlayerScripts(GameObject player)
    {
        foreach (var mb in player.GetComponents<MonoBehaviour>())
        {
            if (mb is Movement || mb is CameraController || mb is Jump || mb is WallRun)
                mb.enabled = false;
        }
    }

    private IEnumerator FadeIn()
    {
        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            // Unscaled delta keeps the fade moving whatever timeScale is; at 0.3 seconds and 60
            // frames a second opacity rises about 0.056 per frame.
            elapsed += Time.unscaledDeltaTime;
            overlay.style.opacity = elapsed / fadeDuration;
            yield return null;
        }
        overlay.style.opacity = 1f;

        // Time freezes only once the overlay is fully opaque, which also makes CameraController
        // ignore look input.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void Restart()
    {
        IsShown = false;
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // timeScale carries over scene loads, so it is reset before reloading the current scene by
        // build index.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private void QuitToMenu()
    {
        IsShown = false;
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        SceneManager.LoadScene("Menu");
    }
}
