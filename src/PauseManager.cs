/*
 * Toggles a pause overlay from the Pause action in the UI input map. Pause hides the game canvas,
 * shows the overlay's main container, frees the cursor and sets timeScale to 0; Resume reverses
 * all of it and locks the cursor again. Inside the overlay a settings panel swaps with the
 * container, and its sliders write to GameSettings as the main menu's do. Quit restores time and
 * loads Menu, and IsPaused lets other code read the state.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

[RequireComponent(typeof(PanelRenderer))]
public class PauseManager : MonoBehaviour
{
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private Canvas gameCanvas;

    private PanelRenderer panelRenderer;
    private InputAction pauseAction;
    private VisualElement overlay;
    private VisualElement container;
    private VisualElement settingsPanel;

    public bool IsPaused { get; private set; }

    void Awake()
    {
        panelRenderer = GetComponent<PanelRenderer>();

        if (inputActions == null)
        {
            // With no asset assigned, the project-wide actions asset is used.
            inputActions = InputSystem.actions;
        }

        var uiMap = inputActions.FindActionMap("UI");
        // If the UI map is missing, pauseAction stays null.
        uiMap?.Enable();
        pauseAction = uiMap?.FindAction("Pause");

        panelRenderer.RegisterUIReloadCallback(OnUIReload);
    }

    /// <summary>
    /// Pause, Resume and the panel swaps all use overlay, container and settingsPanel, so this
    /// callback must have run before any of them.
    /// </summary>
    private void OnUIReload(PanelRenderer _, VisualElement root, int __)
    {
        overlay = root.Q("PauseOverlay");
        container = overlay.Q("Container");
        settingsPanel = overlay.Q("SettingsPanel");

        overlay.Q<Button>("Resume").clicked += Resume;
        overlay.Q<Button>("Settings").clicked += ShowSettings;
        overlay.Q<Button>("SettingsBack").clicked += HideSettings;
        overlay.Q<Button>("Quit").clicked += QuitToMenu;

        overlay.Q<Slider>("SensitivitySlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.Sensitivity = evt.newValue;
        });

        overlay.Q<Slider>("SfxSlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.SfxVolume = evt.newValue;
        });

        overlay.Q<Slider>("MusicSlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.MusicVolume = evt.newValue;
        });
    }

    void OnEnable()
    {
        pauseAction.performed += OnPausePerformed;
    }

    void OnDisable()
    {
        if (pauseAction != null)
        {
            pauseAction.performed -= OnPausePerformed;
        }
    }

    private void OnPausePerformed(InputAction.CallbackContext _)
    {
        // A callback reaching a disabled manager is dropped.
        if (!enabled) return;

        // The same key both pauses and resumes.
        if (IsPaused)
            Resume();
        else
            Pause();
    }

    public void Pause()
    {
        IsPaused = true;
        if (gameCanvas != null) gameCanvas.enabled = false;
        overlay.style.display = DisplayStyle.Flex;
        container.style.display = DisplayStyle.Flex;
        // Pausing always opens on the main buttons, never on the settings panel.
        settingsPanel.style.display = DisplayStyle.None;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Zero timeScale also makes CameraController skip its look handling.
        Time.timeScale = 0f;
    }

    private void ShowSettings()
    {
        container.style.display = DisplayStyle.None;
        settingsPanel.style.display = DisplayStyle.Flex;
    }

    private void HideSettings()
    {
        container.style.display = DisplayStyle.Flex;
        settingsPanel.style.display = DisplayStyle.None;
    }

    private void QuitToMenu()
    {
        IsPaused = false;
        Time.timeScale = 1f;

        // The cursor is left free for the menu, unlike Resume, which locks it for play.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SceneManager.LoadScene("Menu");
    }

    public void Resume()
    {
        IsPaused = false;
        Time.timeScale = 1f;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (gameCanvas != null) gameCanvas.enabled = true;
        // All three overlay parts are hidden, so a resume from the settings panel closes it as
        // well.
        overlay.style.display = DisplayStyle.None;
        container.style.display = DisplayStyle.None;
        settingsPanel.style.display = DisplayStyle.None;
    }
}
