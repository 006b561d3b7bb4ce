using System.Linq;
using System.Threading.Tasks;
using Galnefen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The scene jobs, with the scenes and prefabs that the example builds, run from scene 0.
[Collection("Engine")]
public class JobTests
{
    /// <summary>
    /// Resets the shared engine, which puts Screen, Cursor and the clipboard back to their defaults
    /// through EngineLoop.OnReset, and sets the static GalnefenCanvas.scaleFactor back to 1. It
    /// then loads scene 0 and runs 30 frames so its objects have started before a test acts on
    /// them.
    /// </summary>
    static void Boot()
    {
        EngineLoop.Reset();
        GalnefenCanvas.scaleFactor = 1f;
        Scenes.Register();
        SceneManager.LoadScene(0);
        EngineLoop.Run(30);
    }

    static void Click(string name)
    {
        // Matches a toggle by object name or by the text of a child TMP_Text; when several enabled
        // toggles match, the last one found is used. The click calls OnPointerClick directly, so
        // no raycast or pointer position is involved.
        var toggle = Object.FindObjectsOfType<ToggleButton>().Last(t => t.isActiveAndEnabled && (t.name == name || t.GetComponentInChildren<TMPro.TMP_Text>()?.text == name));
        toggle.OnPointerClick(new PointerEventData(EventSystem.current));
        EngineLoop.Run(30);
    }

    /// <summary>
    /// The single Step between press and release gives one frame that sees the key held; without it
    /// the press and release would happen before any frame ran.
    /// </summary>
    static void Key(string control)
    {
        Keyboard.current.Press(control);
        EngineLoop.Step();
        Keyboard.current.Release(control);
        EngineLoop.Run(30);
    }

    /// <summary>
    /// True if any instance of the view is open, so duplicate views don't make the check fail.
    /// </summary>
    static bool IsOpen<T>() where T : OpenCloseView => Object.FindObjectsOfType<T>().Any(v => v.isOpen);

    [Fact]
    public void StartLoadsTheMainMenuWithOneToolboxAndItsManagers()
    {
        Boot();
        Assert.Equal(Scenes.MainMenuScene, SceneManager.GetActiveScene().name);
        Assert.NotNull(GalnefenToolbox.I.input);
        Assert.NotNull(SettingsController.I.state);

        // Loading another scene must not create a second toolbox or input manager.
        SceneManager.LoadScene(1);
        EngineLoop.Run(2);
        Assert.Single(Object.FindObjectsOfType<GalnefenToolbox>());
        Assert.Single(Object.FindObjectsOfType<GalnefenInput>());
    }

    [Fact]
    public void MainMenuShowsTheVersionTakesFocusOpensLinksQuitsAndStarts()
    {
        Boot();
        var view = Object.FindObjectOfType<MainMenuView>();
        Assert.Equal(Scenes.Version, view.versionField.text);
        // A down arrow gives the main menu's button group the focus.
        Key("downArrow");
        Assert.Same(view.buttonGroup, ToggleButtonGroup.GetFocusedGroup());

        Click("Discord");
        Click("Quit");
        Assert.Equal(new[] { "http://game-studio.example/discord" }, Application.openedURLs);
        Assert.True(Application.quitRequested);

        Click("Start");
        Assert.Equal(Scenes.GameScene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseStopsTimeResumeEasesItBackAndMainMenuAsksFirst()
    {
        Boot();
        Click("Start");
        Key("escape");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(IsOpen<PauseMenuView>());

        // timeScale must be back at 1 within the 30 frames that Click runs.
        Click("Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GalnefenToolbox.I.isPaused);

        Key("escape");
        Click("Settings");
        Key("downArrow");
        // Settings opened from the pause menu takes the focus the next arrow press gives.
        Assert.NotNull(ToggleButtonGroup.GetFocusedGroup().GetComponentInParent<SettingsMenuView>());
        Click("Back");
        Click("Main menu");
        Assert.True(IsOpen<AlertMenuView>());
        // Main menu asks first; only Yes leaves, and time runs at full speed again in the menu.
        Click("Yes");
        Assert.Equal(Scenes.MainMenuScene, SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SettingsMarksAChangedOptionAndPromptsBeforeLeavingItsCategory()
    {
        Boot();
        Click("Settings");
        var menu = Object.FindObjectOfType<SettingsMenuView>();
        Assert.True(menu.isOpen);

        Click("Display mode");
        Click("Windowed");
        Assert.True(menu.currentCategory.isDirty);
        // The choice goes into the category's own state under "displayMode" and marks the category
        // dirty.
        Assert.Equal((int)DisplayMode.Windowed, menu.currentCategory.categoryState.GetInt("displayMode"));

        Click("Gameplay");
        // Leaving a dirty category opens a prompt and keeps the current category until it is
        // answered; Discard then moves on and clears the first category's dirty flag.
        Assert.True(IsOpen<AlertMenuView>());
        Assert.Equal("graphics", menu.currentCategory.categoryKey);
        Click("Discard");
        Assert.Equal("gameplay", menu.currentCategory.categoryKey);
        Assert.False(menu.categories[0].isDirty);

        Click("Back");
        Assert.False(menu.isOpen);
    }

    [Fact]
    public void ANewResolutionIsSetAndRevertsWhenNotKept()
    {
        Boot();
        Click("Settings");
        Click("Resolution");
        Key("enter");
        Click("1280 x 720 (16:9)");
        Click("Apply");
        // Apply changes the screen at once and asks whether to keep it; No brings back the 1920
        // width and leaves the saved X resolution at 1920.
        Assert.Equal(1280, Screen.width);
        Assert.True(IsOpen<AlertMenuView>());

        Click("No");
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1920, SettingsController.I.state.GetInt("graphics.resolutionX"));
    }

    [Fact]
    public void TheUIScaleSliderAppliesTheCanvasScaleAtOnce()
    {
        Boot();
        Click("Settings");
        Click("UI scale");
        Key("rightArrow");
        // One right arrow step moves the scale from 1 to 1.01, checked to 3 decimals, and the
        // category counts as changed.
        Assert.Equal(1.01f, GalnefenCanvas.scaleFactor, 3);
        Assert.True(Object.FindObjectOfType<SettingsMenuView>().currentCategory.isDirty);

        Key("downArrow");
        Key("rightArrow");
        // After a down arrow, a second right arrow must leave the scale at 1.01.
        Assert.Equal(1.01f, GalnefenCanvas.scaleFactor, 3);
    }

    [Fact]
    public void AConfirmTimerAnswersNoAtZero()
    {
        Boot();
        bool? answer = null;
        async Task Ask() => answer = await (await GalnefenToolbox.I.GetAlertMenu()).PromptConfirmTimer("Keep?", "", 0);
        // Not awaited, so the prompt runs on while frames advance; a timer of 0 must answer false
        // (No) within 180 paced frames.
        Ask();
        EngineLoop.paced = true;
        try { EngineLoop.RunUntil(() => answer != null, 180); }
        finally { EngineLoop.paced = false; }
        Assert.False(answer);
    }

    [Fact]
    public void AThrownErrorShowsTheErrorScreenWhoseCopyAndEmailCarryIt()
    {
        Boot();
        // A component that throws with the message "Broken" must bring up the error screen, which
        // stops time.
        new GameObject("GameCode").AddComponent<ThrowingGameCode>().message = "Broken";
        EngineLoop.Run(30);
        var view = Object.FindObjectOfType<ErrorDisplayView>();
        Assert.Equal(Scenes.Version, view.errorField.text);
        Assert.Contains("Broken", view.stackField.text);
        Assert.Equal(0f, Time.timeScale);

        Click("Copy");
        Click("Email");
        // Carriage returns are stripped so the check holds for either line ending; the copied text
        // must start with the version line.
        Assert.StartsWith(Scenes.Version + "\n", GUIUtility.systemCopyBuffer.Replace("\r", ""));
        Assert.Contains("Broken", GUIUtility.systemCopyBuffer);
        // Single also checks that the email opened exactly one URL.
        Assert.StartsWith("mailto:", Application.openedURLs.Single());

        // A portrait size needs only one frame to leave exactly one error view, the one named
        // "Portrait".
        Screen.SetSize(1080, 1920);
        EngineLoop.Step();
        Assert.True(Object.FindObjectsOfType<ErrorDisplayView>().Single().name == "Portrait");
    }

    [Fact]
    public void TheCanvasScalesByScreenHeightAndTheGlobalFactor()
    {
        Boot();
        var scaler = Object.FindObjectOfType<GalnefenCanvas>().canvasScaler;
        Screen.SetSize(2560, 1440);
        EngineLoop.Run(2);
        // At 1440 pixels high the scaler reads 0.75; setting the global factor to 2 gives 1.5
        // (0.75 × 2) without running a frame.
        Assert.Equal(0.75f, scaler.scaleFactor, 3);
        GalnefenCanvas.scaleFactor = 2f;
        Assert.Equal(1.5f, scaler.scaleFactor, 3);
    }

    [Fact]
    public void StampsFloatUpFadeAndAreReusedOnceGone()
    {
        // No scene is loaded; these checks need only a reset engine and the stamp manager.
        EngineLoop.Reset();
        var info = new TextStampInfo();
        TextStampManager.I.Stamp("+1", Color.white, Vector3.zero, info);
        TextStampManager.I.Stamp("+2", Color.white, Vector3.zero, info);
        var first = TextStampManager.I.GetComponentsInChildren<TextStamp>()[0];
        EngineLoop.Run(30);
        // After 30 frames the first stamp has risen to y 100, checked to one decimal.
        Assert.Equal(100f, first.transform.position.y, 1);

        EngineLoop.Run(60);
        // After 90 frames in all the stamp is gone, and the next Stamp reuses it, so there are
        // still only 2 stamps, counting inactive ones.
        Assert.False(first.isAlive);
        TextStampManager.I.Stamp("+3", Color.white, Vector3.zero, info);
        Assert.Equal("+3", first.text.text);
        Assert.Equal(2, TextStampManager.I.GetComponentsInChildren<TextStamp>(true).Length);
    }
}
