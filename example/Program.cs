// The start program: plays the Unity editor's part for the game's scripts. It loads the input
// actions, lays out the Menu and SampleScene scenes in code with the scripts' fields set as their
// scene files would set them, and runs frames on commands typed one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

/// <summary>
/// Plays the editor and the player for the scripts: Boot registers both scene layouts and loads
/// Menu, Run turns each typed command into frames, clicks, slider moves or input action changes,
/// and State prints one line of what the scene shows. These static fields are shared by those steps
/// and live across scene loads.
/// </summary>
public static class Program
{
    /// <summary>
    /// The wall is put on this layer and WallRun is given the mask 1 &lt;&lt; 8 = 256 built from
    /// it, so the layer and the mask must change together.
    /// </summary>
    public const int WallLayer = 8;
    static readonly string dir = AppContext.BaseDirectory;
    static InputActionAsset actions;
    /// <summary>
    /// Holds the objects made since the last Activate. Each layout ends with Activate, which
    /// switches them on and empties the list, so one scene's objects are never switched on by
    /// another scene's layout.
    /// </summary>
    static readonly List<GameObject> laidOut = new();
    /// <summary>
    /// These outlive a scene change. Once their objects are destroyed, the stub's == makes them
    /// compare equal to null, so State leaves them out in Menu.
    /// </summary>
    static Canvas hud;
    static TextMeshProUGUI prompt;

    public static void Main()
    {
        Boot();
        string line;
        // Runs until input ends or a script calls Application.Quit. An exception from one command
        // is printed and the loop goes on; for example, "click" with no name indexes past the
        // words and throws.
        while (!Application.quitCalled && (line = Console.ReadLine()) != null)
        {
            try
            {
                string output = Run(line);
                if (output != null) Console.WriteLine(output);
            }
            catch (Exception e)
            {
                Console.WriteLine($"error: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Starts the game afresh in this process: input actions, the build's scenes, then "Menu".
    /// </summary>
    public static void Boot()
    {
        // Reset empties the build list first, so a second Boot in the same process again gives
        // Menu index 0 and SampleScene index 1.
        Engine.Reset();
        actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(dir, "InputSystem_Actions.inputactions")));
        // Hands the same asset to the global property, so scripts that read InputSystem.actions
        // and the commands here use one set of actions.
        InputSystem.actions = actions;
        SceneManager.AddToBuild("Menu", LayOutMenu);
        SceneManager.AddToBuild("SampleScene", LayOutSampleScene);
        // LoadScene only marks Menu as pending. EndOfFrame lays it out at once, so Menu exists
        // before the first command while the frame count is still 0.
        SceneManager.LoadScene("Menu");
        Engine.EndOfFrame();
    }

    public static string Run(string line)
    {
        // Words are split on spaces with empty ones dropped, so "  frames   3" gives ["frames",
        // "3"]. A blank line gives no words, so FirstOrDefault is null and nothing is printed.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case null:
                return null;
            case "frames":
                // Runs one frame when no count is given, and none for "frames 0". The loop stops
                // early once a script quits.
                for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 0 && !Application.quitCalled; i--) Engine.Frame();
                return null;
            case "click":
                // Only a button that is shown can be clicked. A hidden or misnamed one throws, and
                // Main prints the message.
                Button button = Shown<Button>(w[1]) ?? throw new ArgumentException($"no shown button {w[1]}");
                button.Click();
                return null;
            case "slide":
                Slider slider = Shown<Slider>(w[1]) ?? throw new ArgumentException($"no shown slider {w[1]}");
                slider.value = Number(w[2]);
                return null;
            case "hold":
                // A missing second number counts as 0, so "hold Move 1" holds (1, 0).
                Action(w[1]).Hold(new Vector2(Number(w[2]), w.Length > 3 ? Number(w[3]) : 0f));
                return null;
            case "release":
                Action(w[1]).Release();
                return null;
            case "press":
                Action(w[1]).Press();
                return null;
            // The guard sends "key" with any other letter, or with none, to the default case.
            case "key" when w.Length > 1 && w[1] == "e":
                Keyboard.current.eKey.Press();
                return null;
            case "die":
                // Stands in for whatever kills the player, which no script holds.
                (Object.FindObjectOfType<DeathScreenManager>() ?? throw new ArgumentException("no death screen in this scene")).Show();
                return null;
            case "state":
                return State();
            default:
                return $"unknown command: {line}";
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so "0.5" reads the same whatever the machine's locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    static InputAction Action(string name) => actions.FindAction(name) ?? throw new ArgumentException($"no action {name}");

    /// <summary>
    /// The element of that name on an active panel that neither it nor a parent hides, if any.
    /// </summary>
    public static T Shown<T>(string name) where T : VisualElement =>
        PanelElements().OfType<T>().FirstOrDefault(e => e.name == name && IsShown(e));

    /// <summary>
    /// FindObjectsOfType returns only components on active objects, so panels on inactive objects
    /// add nothing.
    /// </summary>
    static IEnumerable<VisualElement> PanelElements() => Object.FindObjectsOfType<PanelRenderer>().SelectMany(p => p.rootVisualElement.All());

    /// <summary>
    /// The null past the root counts as shown, and display None on the element or any ancestor
    /// hides it. Opacity is not checked, so a fully transparent element still counts as shown.
    /// </summary>
    static bool IsShown(VisualElement e) => e == null || (e.style.display != DisplayStyle.None && IsShown(e.parent));

    static string State()
    {
        // The "0.##" format prints 1 as "1" and 0.5 as "0.5".
        var s = new StringBuilder($"scene={SceneManager.GetActiveScene().name} timeScale={Time.timeScale:0.##} cursor={Cursor.lockState}");
        Movement player = Object.FindObjectOfType<Movement>();
        if (player != null)
        {
            var controller = player.GetComponent<CharacterController>();
            s.Append($" pos={player.transform.position} vel={controller.velocity} grounded={controller.isGrounded} wall={player.WallRunState}");
        }
        SurveillanceCamera surveillance = Object.FindObjectOfType<SurveillanceCamera>();
        if (surveillance != null)
        {
            // Counts active objects whose names end in "(Clone)", the name Instantiate gives its
            // copies. The count is reported only in a scene with a surveillance camera.
            s.Append($" cam={surveillance.transform.position} placed={Object.FindObjectsOfType<Transform>().Count(t => t.name.EndsWith("(Clone)"))}");
        }
        // Buttons and sliders are left out. An element with opacity under 1 shows that opacity, as
        // "name(0.50)" at half.
        var shown = PanelElements()
            .Where(e => e.name != null && e is not Button && e is not Slider && IsShown(e))
            .Select(e => e.name + (e.style.opacity < 1f ? $"({e.style.opacity:0.00})" : ""));
        if (hud != null && hud.enabled) shown = shown.Prepend("HUD");
        s.Append($" ui={string.Join(",", shown)}");
        if (prompt != null) s.Append($" prompt=\"{prompt.text}\"");
        s.Append($" sens={GameSettings.Sensitivity:0.00} sfx={GameSettings.SfxVolume:0.00} music={GameSettings.MusicVolume:0.00}");
        AudioSource[] sources = Object.FindObjectOfType<AudioManager>()?.GetComponents<AudioSource>();
        // Reports volumes only when there are exactly two sources, read in component order:
        // effects first, music second.
        if (sources?.Length == 2) s.Append($" sfxSource={sources[0].volume:0.00} musicSource={sources[1].volume:0.00}");
        return s.ToString();
    }

    static void LayOutMenu()
    {
        Panel(Make("MainMenu"), "MainMenu.uxml").AddComponent<MenuManager>();
        Make("AudioManager").AddComponent<AudioManager>();
        Activate();
    }

    static void LayOutSampleScene()
    {
        // A centre at -0.5 and a height of 1 put the floor's top at y = 0.
        Box(Make("Floor", new Vector3(0f, -0.5f, 0f)), new Vector3(80f, 1f, 80f));
        // Along the player's right: its face 0.55 from the player's centre, from 2 m behind to 4 m ahead.
        GameObject wall = Make("Wall", new Vector3(0.8f, 2.5f, 1f));
        wall.layer = WallLayer;
        Box(wall, new Vector3(0.5f, 5f, 6f));

        GameObject player = Make("Player", new Vector3(0f, 1f, 0f));
        player.AddComponent<CharacterController>();
        Set(player.AddComponent<Movement>(), "inputActions", actions);
        Set(player.AddComponent<Jump>(), "inputActions", actions);
        Set(player.AddComponent<WallRun>(), "wallLayer", (LayerMask)(1 << WallLayer));
        // The eye is a child of the player, so with the player at y 1 the eye sits at world y 1.6.
        GameObject eye = Make("Main Camera", new Vector3(0f, 0.6f, 0f), player.transform);
        eye.tag = "MainCamera";
        eye.AddComponent<Camera>();
        Set(player.AddComponent<CameraController>(), "inputActions", actions, "playerBody", player.transform, "cameraTransform", eye.transform);

        GameObject canvas = Make("HUD");
        hud = canvas.AddComponent<Canvas>();
        GameObject promptRoot = Make("InteractPrompt", Vector3.zero, canvas.transform);
        prompt = promptRoot.AddComponent<TextMeshProUGUI>();
        // The prompt object is a child of the HUD canvas.
        Set(player.AddComponent<InteractionController>(), "interactPromptRoot", promptRoot, "interactPromptText", prompt);
        // Given no asset here; its Awake takes Movement's.
        player.AddComponent<MonitorModeController>();

        // Met by the centre of the view after turning left.
        Box(Make("Console", new Vector3(-2f, 1f, 0f)), new Vector3(0.6f, 2f, 2f)).AddComponent<ConsoleInteractable>();

        // Met after turning round; its camera rides a bent rail above the floor behind it, looking down.
        GameObject rail = Make("CameraRail", new Vector3(0f, 4f, -6f));
        // Waypoint positions are local to the rail, which has no rotation, so in world space they
        // are (-3, 4, -6), (0, 4, -5) and (3, 4, -6).
        Transform[] waypoints = new[] { new Vector3(-3f, 0f, 0f), new Vector3(0f, 0f, 1f), new Vector3(3f, 0f, 0f) }
            .Select(p => Make("Waypoint", p, rail.transform).transform).ToArray();
        Set(rail.AddComponent<CameraRail>(), "waypoints", waypoints);
        // Made at the origin. SurveillanceCamera's Awake calls MoveAlongRail(0), which moves it
        // onto the rail at railPosition 0.5.
        GameObject lens = Make("SurveillanceCamera", Vector3.zero);
        lens.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        lens.AddComponent<Camera>();
        var surveillance = Set(lens.AddComponent<SurveillanceCamera>(), "rail", rail.GetComponent<CameraRail>(), "railPosition", 0.5f);
        // Made without Make, so it is not in laidOut and stays inactive as a prefab; Instantiate
        // activates each copy.
        var crate = new GameObject("Crate");
        crate.SetActive(false);
        Box(crate, new Vector3(0.5f, 0.5f, 0.5f)).AddComponent<MeshRenderer>();
        GameObject monitor = Make("Monitor", new Vector3(0f, 1.6f, -2.5f));
        GameObject screen = Box(Make("Screen", Vector3.zero, monitor.transform), new Vector3(1.6f, 0.9f, 0.05f));
        // With one prefab, the index wraps to 0 after each placement, so every placement is a
        // crate.
        Set(monitor.AddComponent<CameraMonitor>(), "surveillanceCamera", surveillance, "placeablePrefabs", new[] { crate }, "screenRenderer", screen.AddComponent<MeshRenderer>());

        Set(Panel(Make("PauseMenu"), "PauseMenu.uxml").AddComponent<PauseManager>(), "inputActions", actions, "gameCanvas", hud);
        Panel(Make("DeathScreen"), "DeathScreen.uxml").AddComponent<DeathScreenManager>();
        // Each scene lays out its own AudioManager.
        Make("AudioManager").AddComponent<AudioManager>();
        Activate();
    }

    // A scene is laid out inactive, its fields set, then activated, so Awake sees what the scene set.
    static GameObject Make(string name, Vector3 position = default, Transform parent = null)
    {
        // Each object is switched off before it is parented and positioned, so nothing wakes until
        // Activate. SetParent with false keeps the local position, which is then set relative to
        // the parent.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        laidOut.Add(go);
        return go;
    }

    static void Activate()
    {
        foreach (GameObject go in laidOut) go.SetActive(true);
        laidOut.Clear();
    }

    static GameObject Box(GameObject go, Vector3 size)
    {
        // Returns the object rather than the collider, so calls can chain, as
        // Box(...).AddComponent does.
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static GameObject Panel(GameObject go, string uxml)
    {
        // UXML files are read from a UI folder beside the program.
        go.AddComponent<PanelRenderer>().uxmlPath = Path.Combine(dir, "UI", uxml);
        return go;
    }

    // Sets serialized fields by name, as a scene file does.
    public static T Set<T>(T component, params object[] fieldsAndValues) where T : Component
    {
        // Names sit at even places, each followed by its value. An odd count runs past the array
        // and throws.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            FieldInfo field = null;
            // GetField does not return a private field declared in a base class, so base types are
            // searched in turn. A name found nowhere ends with t null and a
            // NullReferenceException.
            for (Type t = component.GetType(); field == null; t = t.BaseType)
            {
                field = t.GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            // The value's type must fit the field, hence the LayerMask cast for wallLayer;
            // otherwise SetValue throws ArgumentException.
            field.SetValue(component, fieldsAndValues[i + 1]);
        }
        return component;
    }
}
