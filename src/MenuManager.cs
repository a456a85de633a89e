/*
 * Drives the main menu panel: when its UI loads it wires the Play, Settings, Back and Quit buttons
 * and writes the three sliders straight into GameSettings as they change. Settings and Back swap
 * the main button group and the settings panel by toggling their display styles. Play loads
 * SampleScene through a coroutine that waits a frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

[RequireComponent(typeof(PanelRenderer))]
public class MenuManager : MonoBehaviour
{
    private PanelRenderer panelRenderer;
    private VisualElement mainButtons;
    private VisualElement settingsPanel;

    void Awake()
    {
        panelRenderer = GetComponent<PanelRenderer>();
        panelRenderer.RegisterUIReloadCallback(OnUIReload);
    }

    private void OnUIReload(PanelRenderer _, VisualElement root, int __)
    {
        mainButtons = root.Q("MainButtons");
        settingsPanel = root.Q("SettingsPanel");

        // The load is pushed to the next frame, so the scene change happens outside the click
        // callback.
        root.Q<Button>("Play").clicked += () => StartCoroutine(LoadAfterFrame("SampleScene"));
        root.Q<Button>("Settings").clicked += ShowSettings;
        root.Q<Button>("SettingsBack").clicked += HideSettings;
        root.Q<Button>("Quit").clicked += QuitGame;

        // Each slider change is written at once; there is no separate apply step.
        root.Q<Slider>("SensitivitySlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.Sensitivity = evt.newValue;
        });

        root.Q<Slider>("SfxSlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.SfxVolume = evt.newValue;
        });

        root.Q<Slider>("MusicSlider").RegisterValueChangedCallback(evt =>
        {
            GameSettings.MusicVolume = evt.newValue;
        });
    }

    private void ShowSettings()
    {
        mainButtons.style.display = DisplayStyle.None;
        settingsPanel.style.display = DisplayStyle.Flex;
    }

    private void HideSettings()
    {
        mainButtons.style.display = DisplayStyle.Flex;
        settingsPanel.style.display = DisplayStyle.None;
    }

    private IEnumerator LoadAfterFrame(string scene)
    {
        yield return null;
        SceneManager.LoadScene(scene);
    }

    private void QuitGame()
    {
        // Application.Quit has no effect when running inside the Editor.
        Application.Quit();
    }
}
