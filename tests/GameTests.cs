/*
 * Drives the whole game end to end through Program: each test boots it afresh, sends text commands
 * such as click, hold, press, release, slide, key, die and frames, then checks engine objects,
 * settings, scene names and captured console output. The helpers make any rejected command fail
 * the test, capture console output to count interaction messages, and turn the player by fixed
 * amounts of Look input. Saved preferences are cleared before each boot so one test's settings
 * never reach the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in's engine state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh through the start program and drives it by its commands.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so this runs before each one; clearing
    /// PlayerPrefs first keeps settings written by an earlier test out of the new game.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        Program.Boot();
    }

    /// <summary>
    /// Program.Run returns something other than null for a command it cannot carry out, so any such
    /// command fails the test at once instead of being skipped silently.
    /// </summary>
    static void Run(params string[] commands)
    {
        foreach (string command in commands) Assert.Null(Program.Run(command));
    }

    /// <summary>
    /// The finally puts the real writer back even when a command's assertion throws, so output from
    /// later tests is not swallowed.
    /// </summary>
    static string Logged(params string[] commands)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { Run(commands); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// Splitting gives one more piece than there are matches, e.g. one message in "a Interaction
    /// detected! b" gives two pieces, hence the minus one.
    /// </summary>
    static int Uses(string log) => log.Split("Interaction detected!").Length - 1;
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static bool Shown(string name) => Program.Shown<VisualElement>(name) != null;
    static string Scene => SceneManager.GetActiveScene().name;
    static Movement Player => Find<Movement>();
    static CharacterController Body => Find<CharacterController>();
    static MonoBehaviour[] PlayerScripts => new MonoBehaviour[] { Player, Find<Jump>(), Find<WallRun>(), Find<CameraController>() };
    /// <summary>
    /// The level becomes active one frame after the click, as the first test checks; the further
    /// frames let its scripts run before the test acts.
    /// </summary>
    static void Play() => Run("click Play", "frames 3");
    // With the default sensitivity of 0.3, ten frames of Look 30 turn 90 degrees.
    static void Turn(int look) => Run($"hold Look {look} 0", "frames 10", "release Look", "frames");
    /// <summary>
    /// Vectors count as equal within 0.01, which absorbs float error from rotations and movement
    /// steps.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

    [Fact]
    public void MainMenuSwitchesPanelsPlaysAFrameLaterAndQuits()
    {
        Run("click Settings");
        Assert.True(Shown("SettingsPanel") && !Shown("MainButtons"));
        Run("click SettingsBack");
        Assert.True(Shown("MainButtons") && !Shown("SettingsPanel"));
        // The click alone leaves the menu loaded; the level is active only after the next frame.
        Run("click Play");
        Assert.Equal("Menu", Scene);
        Run("frames");
        Assert.Equal("SampleScene", Scene);
        // The first Quit leaves the paused level for the menu; only the second, from the menu,
        // quits the application.
        Run("press Pause", "frames", "click Quit", "frames", "click Quit");
        Assert.True(Application.quitCalled);
    }

    [Fact]
    public void SettingsSlidersWriteClampedSettingsThatTheAudioFollows()
    {
        // A sensitivity of 5 ends as 2, the top of its range, while the volumes, already within 0
        // to 1, pass through unchanged.
        Run("click Settings", "slide SensitivitySlider 5", "slide SfxSlider 0.25", "slide MusicSlider 0.5");
        AudioSource[] sources = Find<AudioManager>().GetComponents<AudioSource>();
        Assert.Equal(2f, GameSettings.Sensitivity);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("Settings_SfxVolume", -1f));
        // The AudioManager's first source carries the effects volume and its second the music
        // volume.
        Assert.Equal(new[] { 0.25f, 0.5f }, sources.Select(s => s.volume));
        // Setting the properties directly clamps too: 0.01 rises to 0.05, -1 to 0 and 3 to 1, and
        // the sources follow with no frame in between.
        GameSettings.Sensitivity = 0.01f;
        GameSettings.SfxVolume = -1f;
        GameSettings.MusicVolume = 3f;
        Assert.Equal((0.05f, 0f, 1f), (GameSettings.Sensitivity, GameSettings.SfxVolume, GameSettings.MusicVolume));
        Assert.Equal(new[] { 0f, 1f }, sources.Select(s => s.volume));
    }

    [Fact]
    public void AudioManagerSurvivesScenesAndStartsMusicOnce()
    {
        AudioManager first = Find<AudioManager>();
        // Loading the level and returning to the menu each leave exactly one AudioManager, the one
        // made at boot.
        Play();
        Assert.Same(first, Object.FindObjectsOfType<AudioManager>().Single());
        Run("press Pause", "frames", "click Quit", "frames 2");
        Assert.Same(first, Object.FindObjectsOfType<AudioManager>().Single());
        AudioSource sfx = first.GetComponents<AudioSource>()[0], music = first.GetComponents<AudioSource>()[1];
        // A setting changed after the return to the menu still reaches that first manager's
        // effects source.
        GameSettings.SfxVolume = 0.3f;
        Assert.Equal(0.3f, sfx.volume);

        AudioClip clip = new(), other = new();
        AudioManager.PlayMusic(clip);
        Assert.True(music.isPlaying && music.loop && music.clip == clip);
        // Stopping and playing the same clip again restarts it; switching to another clip keeps
        // the music playing.
        AudioManager.StopMusic();
        AudioManager.PlayMusic(clip);
        Assert.True(music.isPlaying);
        AudioManager.PlayMusic(other);
        Assert.True(music.isPlaying);
        // A null effect plays nothing, so the source stays idle until a real clip is given.
        AudioManager.PlaySFX(null);
        Assert.False(sfx.isPlaying);
        AudioManager.PlaySFX(clip);
        Assert.True(sfx.isPlaying);
    }

    [Fact]
    public void MovementSpeedsUpTowardWalkAndSprintSpeedAndSlowsToRest()
    {
        Play();
        // Five frames in, the body is still speeding up: its forward speed lies strictly between
        // rest and the walking speed of 3.
        Run("hold Move 0 1", "frames 5");
        Assert.InRange(Body.velocity.z, 0.1f, 2.9f);
        Run("frames 60");
        // Walking settles at 3 units per second and sprinting at 7, each checked to two decimal
        // places.
        Assert.Equal(3f, Body.velocity.z, 2);
        Run("hold Sprint 1", "frames 90");
        Assert.Equal(7f, Body.velocity.z, 2);
        // With both released the body slows to rest on the floor at y 1, the baseline the jump
        // test subtracts.
        Run("release Move", "release Sprint", "frames 60");
        Assert.Equal(0f, Body.velocity.magnitude, 3);
        Assert.True(Body.isGrounded);
        Assert.Equal(1f, Player.transform.position.y, 3);
    }

    [Fact]
    public void JumpRisesAboutJumpHeightOnceAndWallJumpPushesAwayFromTheWall()
    {
        Play();
        // Turned to face -x first; the next test shows that jumping at the spawn while facing +z
        // starts a wall run at once.
        Turn(-30);
        float top = 0f;
        Run("press Jump");
        for (int i = 0; i < 90; i++)
        {
            // A second press in the air, still within the coyote time.
            if (i == 3) Run("press Jump");
            Run("frames");
            top = Mathf.Max(top, Player.transform.position.y);
        }
        // A top of 1.35 to 1.6 above the resting y of 1 shows that the press at frame 3 added no
        // second rise.
        Assert.InRange(top - 1f, 1.35f, 1.6f);
        Assert.True(Body.isGrounded);

        // Facing +z again, moving forward and jumping starts a run on the right wall, whose normal
        // points to -x; jumping off drives the body toward -x and upward and ends the run.
        Turn(30);
        Run("hold Move 0 1", "press Jump", "frames 10");
        Assert.Equal(WallRunning.Right, Player.WallRunState);
        Run("press Jump", "frames 2");
        Assert.True(Body.velocity.x < -1f && Body.velocity.y > 0f);
        Assert.Equal(WallRunning.None, Player.WallRunState);

        // Off the floor's far edge, a press within the coyote time still jumps.
        Run("hold Sprint 1");
        // Sprints until the body is airborne past z 39, the floor's far edge; the 900-frame cap
        // makes a miss fail instead of hang.
        for (int i = 0; i < 900 && (Body.isGrounded || Player.transform.position.z < 39f); i++) Run("frames");
        Run("frames 3", "press Jump", "frames 2");
        Assert.True(Body.velocity.y > 0f);
    }

    [Fact]
    public void WallRunHoldsTheFallBesideTheWallAndEndsOnTheGroundOrPastItsEnd()
    {
        Play();
        // Jumping at the spawn while facing +z reaches the wall on the right within five frames.
        Run("press Jump", "frames 5");
        Assert.Equal(WallRunning.Right, Player.WallRunState);
        Assert.Equal(-1f, Player.WallNormal.x);
        // Sixty frames into the run the fall is held at 2 units per second.
        Run("frames 55");
        Assert.Equal(-2f, Body.velocity.y, 3);
        Run("frames 60");
        Assert.True(Body.isGrounded);
        Assert.Equal(WallRunning.None, Player.WallRunState);

        // Runs forward, jumps onto the wall and rides it for at most 120 frames; ending airborne
        // beyond z 4 means the run stopped at the wall's end, not on landing.
        Run("hold Move 0 1", "frames 30", "press Jump", "frames 10");
        Assert.Equal(WallRunning.Right, Player.WallRunState);
        for (int i = 0; i < 120 && Player.WallRunState != WallRunning.None; i++) Run("frames");
        Assert.False(Body.isGrounded);
        Assert.True(Player.transform.position.z > 4f);
    }

    [Fact]
    public void LookTurnsTheBodyAndPitchesTheCameraWithinLimitsButNotWhilePaused()
    {
        Play();
        Transform eye = Camera.main.transform;
        Turn(-30);
        Near(new Vector3(-1f, 0f, 0f), Player.transform.forward);
        Run("press Pause", "frames");
        // The body still faces -x after this turn, so Look input is ignored while paused.
        Turn(30);
        Near(new Vector3(-1f, 0f, 0f), Player.transform.forward);
        Run("press Pause", "frames");

        // A shake of strength 10 for 0.5 seconds must tilt the camera away from the body's facing
        // within 20 frames, and 20 frames later the two agree again.
        Find<CameraController>().Shake(10f, 0.5f);
        float most = 0f;
        for (int i = 0; i < 20; i++)
        {
            Run("frames");
            most = Mathf.Max(most, Vector3.Distance(eye.forward, Player.transform.forward));
        }
        Assert.True(most > 0.01f);
        Run("frames 20");
        Near(Player.transform.forward, eye.forward);

        // Huge Look inputs for two frames reach the pitch limits, which lie at straight down and
        // straight up.
        Run("hold Look 0 -1000", "frames 2");
        Near(new Vector3(0f, -1f, 0f), eye.forward);
        Run("hold Look 0 1000", "frames 2");
        Near(new Vector3(0f, 1f, 0f), eye.forward);
    }

    [Fact]
    public void ConsolePromptsWithinReachAndLogsItsUseOnceWhenOneTime()
    {
        Play();
        // The prompt's object starts inactive, so GetComponentInChildren needs includeInactive set
        // to true to find it.
        TextMeshProUGUI prompt = Find<Canvas>().GetComponentInChildren<TextMeshProUGUI>(true);
        Assert.False(prompt.gameObject.activeSelf);
        Turn(-30);
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("Нажмите E", prompt.text);
        // The Interact action and the keyboard E key each use the console once per press.
        string log = Logged("press Interact", "frames");
        Assert.Contains("Console Output: Interaction detected!", log);
        Assert.Contains("Interactor: Player", log);
        Assert.Equal(1, Uses(log));
        Assert.Equal(1, Uses(Logged("key e", "frames")));
        Turn(30);
        Assert.False(prompt.gameObject.activeSelf);
        Assert.Equal("", prompt.text);

        // Program.Set writes the field by name; with oneTime on, one more use is logged and then
        // none, even after looking away and back.
        Program.Set(Find<ConsoleInteractable>(), "oneTime", true);
        Turn(-30);
        Assert.Equal(1, Uses(Logged("press Interact", "frames")));
        Assert.Equal(0, Uses(Logged("key e", "frames")));
        Turn(30);
        Turn(-30);
        Assert.Equal(0, Uses(Logged("key e", "frames")));

        // Out of the object's own reach, though the ray meets it.
        Program.Set(Find<ConsoleInteractable>(), "interactDistance", 1f);
        // One frame is enough for the prompt to follow the shortened reach.
        Run("frames");
        Assert.False(prompt.gameObject.activeSelf);

        // Another OneTime object is still usable: the monitor behind.
        Program.Set(Find<CameraMonitor>(), "oneTime", true);
        // Using the monitor takes control from the player, so Player.enabled turning false proves
        // the use went through.
        Turn(-30);
        Run("press Interact", "frames");
        Assert.False(Player.enabled);
    }

    [Fact]
    public void MonitorShowsTheCameraAndHandsItTheInputUntilInteractAgain()
    {
        Play();
        CameraMonitor monitor = Find<CameraMonitor>();
        SurveillanceCamera lens = monitor.SurveillanceCamera;
        Material screen = monitor.ScreenRenderer.material;
        // The screen shows the camera's render texture through an unlit texture material; 910 by
        // 512 gives about 1.777, matching the camera aspect 1.6/0.9 within three decimals.
        Assert.Equal("Unlit/Texture", screen.shader.name);
        Assert.Same(lens.RenderTexture, screen.mainTexture);
        Assert.Equal((910, 512), (lens.RenderTexture.width, lens.RenderTexture.height));
        Assert.Equal(1.6f / 0.9f, lens.Camera.aspect, 3);

        // Turn(60) turns 60 × 0.3 × 10 = 180 degrees, to face -z and the monitor.
        Turn(60);
        Vector3 standing = Player.transform.position;
        Run("press Interact", "frames");
        Assert.All(PlayerScripts, b => Assert.False(b.enabled));
        // While viewing, Move carries the camera along its rail to x 1.5, and Jump acts for the
        // camera: the player stays put and a Crate clone stands at ground height below the lens.
        Run("hold Move 1 0", "frames 30", "release Move", "press Jump", "frames");
        Near(new Vector3(1.5f, 4f, -5.5f), lens.transform.position);
        Near(standing, Player.transform.position);
        Near(new Vector3(1.5f, 0f, -5.5f), Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "Crate(Clone)").transform.position);
        // A second Interact gives all four player scripts back.
        Run("press Interact", "frames");
        Assert.All(PlayerScripts, b => Assert.True(b.enabled));
    }

    [Fact]
    public void CameraRailFollowsItsWaypointsClampedAtTheEnds()
    {
        Play();
        CameraRail rail = Find<CameraRail>();
        // Reflection reads the private waypoints so the one-waypoint case below can reuse one of
        // them.
        var points = (Transform[])typeof(CameraRail).GetField("waypoints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rail);
        Near(new Vector3(-1.5f, 4f, -5.5f), rail.GetPosition(0.25f));
        Near(new Vector3(1.5f, 4f, -5.5f), rail.GetPosition(0.75f));
        // Parameters below 0 and above 1 are clamped to the rail's two ends.
        Near(new Vector3(-3f, 4f, -6f), rail.GetPosition(-1f));
        Near(new Vector3(3f, 4f, -6f), rail.GetPosition(2f));
        Near(new Vector3(3f, 0f, 1f).normalized, rail.GetDirection(0.25f));
        Near(new Vector3(3f, 0f, -1f).normalized, rail.GetDirection(1f));

        // With one waypoint the position is that point and the direction the rail's own forward;
        // with none the rail's own position is used.
        Program.Set(rail, "waypoints", new[] { points[1] });
        Near(points[1].position, rail.GetPosition(0.9f));
        Near(rail.transform.forward, rail.GetDirection(0.9f));
        Program.Set(rail, "waypoints", null);
        Near(rail.transform.position, rail.GetPosition(0.9f));
    }

    [Fact]
    public void PauseStopsTimeShowsTheOverlaySwitchesPanelsResumesAndQuitsToMenu()
    {
        Play();
        Canvas hud = Find<Canvas>();
        Run("press Pause", "frames");
        Assert.Equal((0f, CursorLockMode.None, false), (Time.timeScale, Cursor.lockState, hud.enabled));
        Assert.True(Shown("Container"));
        // Settings opened from the pause overlay replaces the Container, and its slider writes
        // GameSettings just as on the menu.
        Run("click Settings", "slide MusicSlider 0.1");
        Assert.True(Shown("SettingsPanel") && !Shown("Container"));
        Assert.Equal(0.1f, GameSettings.MusicVolume);
        Run("click SettingsBack");
        Assert.True(Shown("Container") && !Shown("SettingsPanel"));
        Run("press Pause", "frames");
        Assert.Equal((1f, CursorLockMode.Locked, true), (Time.timeScale, Cursor.lockState, hud.enabled));
        Assert.False(Shown("PauseOverlay"));
        // Quitting to the menu puts timeScale back to 1 after the pause had set it to 0.
        Run("press Pause", "frames", "click Quit", "frames");
        Assert.Equal(("Menu", 1f), (Scene, Time.timeScale));
    }

    [Fact]
    public void DeathScreenStopsThePlayerFadesInThenStopsTimeAndRestartsOrQuits()
    {
        Play();
        // Move stays held through the death, yet the body keeps its place afterwards because the
        // four scripts are off.
        Run("hold Move 0 1", "frames 30", "die", "frames 5");
        Vector3 at = Player.transform.position;
        VisualElement overlay = Program.Shown<VisualElement>("DeathOverlay");
        Assert.All(PlayerScripts, b => Assert.False(b.enabled));
        // Five frames in, the overlay is part way through its fade and time still runs.
        Assert.InRange(overlay.style.opacity, 0.2f, 0.5f);
        Assert.Equal(1f, Time.timeScale);
        Run("frames 20");
        // Once the fade completes, time stops and the cursor is freed.
        Assert.Equal((1f, 0f, CursorLockMode.None), (overlay.style.opacity, Time.timeScale, Cursor.lockState));
        Near(at, Player.transform.position);
        // A second death leaves the finished overlay at full opacity instead of fading again.
        Run("die");
        Assert.Equal(1f, overlay.style.opacity);

        Movement dead = Player;
        // Restart reloads the level at normal speed; the old Movement compares equal to null and a
        // new one is enabled.
        Run("click Restart", "frames");
        Assert.Equal(("SampleScene", 1f), (Scene, Time.timeScale));
        Assert.True(dead == null && Player.enabled);
        // Shown while paused, it still fades in on unscaled time.
        Run("press Pause", "frames", "die", "frames 30");
        Assert.Equal(1f, Program.Shown<VisualElement>("DeathOverlay").style.opacity);
        Run("press Pause", "frames", "click Quit", "frames");
        Assert.Equal("Menu", Scene);
    }
}
