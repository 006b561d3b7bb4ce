/*
 * Each test drives one of the game's classes through the calls its users make and checks a rule it
 * keeps: deck order, HashVector keys, toggle group navigation, slider decimals, GalnefenInput
 * action states, display mode mapping, and the switch between gamepad and mouse. Input tests build
 * their component with MakeInput, press and release keys on Keyboard.current, and advance frames
 * with EngineLoop. GalnefenInput reports one queued state per frame, so the number of steps
 * between a press and an assertion decides which state is seen. MakeGroup focuses a
 * ToggleButtonGroup and waits out the frame it skips, so the first tap already moves the
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using Galnefen;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The rules the src/ classes state, each driven through the class itself.
[Collection("Engine")]
public class RuleTests
{
    // An input object whose "Default" scheme uses buttons bound to the keyboard arrows, enter and escape.
    static GalnefenInput MakeInput()
    {
        // The action asset is assigned to PlayerInput before GalnefenInput is added, so the new
        // component starts with these actions in place.
        var go = new GameObject("Input", typeof(PlayerInput));
        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        actions.AddAction("UI/Up", "<Keyboard>/upArrow");
        actions.AddAction("UI/Down", "<Keyboard>/downArrow");
        actions.AddAction("UI/Left", "<Keyboard>/leftArrow");
        actions.AddAction("UI/Right", "<Keyboard>/rightArrow");
        actions.AddAction("UI/Submit", "<Keyboard>/enter");
        actions.AddAction("UI/Cancel", "<Keyboard>/escape");
        go.GetComponent<PlayerInput>().actions = actions;
        var input = go.AddComponent<GalnefenInput>();
        input.logDebug = false;
        // The scheme's action names must match the names added to the asset above; "Default" is
        // the only scheme.
        input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme {
            name = "Default", confirm = "UI/Submit", cancel = "UI/Cancel",
            navigationType = GalnefenInput.NavigationScheme.NavigationType.Buttons,
            navigateUp = "UI/Up", navigateDown = "UI/Down", navigateLeft = "UI/Left", navigateRight = "UI/Right" } };
        return input;
    }

    /// <summary>
    /// Press, one step for the Down frame, release, and three more steps; the action is Off again
    /// afterwards, so the next Tap gives a fresh Down.
    /// </summary>
    static void Tap(string key)
    {
        Keyboard.current.Press(key);
        EngineLoop.Step();
        Keyboard.current.Release(key);
        EngineLoop.Run(3); // On, Up, Off: one queued state per frame
    }

    [Fact]
    public void ADeckDealtToTheEndReshufflesAndDealsTheSameCardsAgain()
    {
        var deck = new VoDeck<string>();
        deck.AddRange(new List<string> { "a", "b", "c" });

        // The first pass deals the cards in the order they were added.
        var first = new[] { deck.Draw(), deck.Draw(), deck.Draw() };
        var second = new[] { deck.Draw(), deck.Draw(), deck.Draw() };

        Assert.Equal(new[] { "a", "b", "c" }, first);
        // After the third card the deck reshuffles: the same three cards come back in some order,
        // and count stays at 3 because drawing doesn't shrink it.
        Assert.Equal(new[] { "a", "b", "c" }, second.OrderBy(s => s));
        Assert.Equal(3, deck.count);
    }

    [Fact]
    public void PuttingBackAddingToTheTopAndRemovingKeepTheDealInOrder()
    {
        var deck = new VoDeck<string>();
        deck.AddRange(new List<string> { "a", "b", "c", "d" });
        Assert.Equal("a", deck.Draw());

        // After "a" is drawn, b, c, d remain; putting "a" at the bottom gives b, c, d, a.
        deck.PutBackAtBottom("a");
        Assert.Equal("b", deck.Draw());
        // After "b" is drawn, "x" goes on top: x, c, d, a.
        deck.AddToTop("x");
        Assert.Equal("x", deck.Draw());
        Assert.Equal(new[] { "c", "d" }, new[] { deck.Draw(), deck.Draw() });

        // Only "a" remains undealt. Removing it empties the dealing order, so the next Draw
        // reshuffles the remaining cards: b, x, c, d.
        deck.Remove("a");
        Assert.Contains(deck.Draw(), new[] { "b", "x", "c", "d" });
    }

    [Fact]
    public void EqualHashVectorsAreOneDictionaryKeyAndDifferentOnesAreTwo()
    {
        var keys = new Dictionary<HashVector, int>();
        keys[new HashVector(new Vector2(1f, 2f))] = 1;
        // This key counts as equal to the one above, so it overwrites value 1 with 2 instead of
        // adding a second entry.
        keys[new HashVector(new Vector2(1.0001f, 2f))] = 2;
        Assert.Single(keys);
        Assert.Equal(2, keys[new HashVector(new Vector2(1f, 2f))]);

        // A y of 2.5 differs from 2, so this is a second key.
        keys[new HashVector(new Vector2(1f, 2.5f))] = 3;
        Assert.Equal(2, keys.Count);
    }

    /// <summary>
    /// Builds a group under parent with one ToggleButton at each given local position. Every toggle
    /// is a child of the group and names the group directly.
    /// </summary>
    static (ToggleButtonGroup group, ToggleButton[] toggles) MakeGroup(Transform parent, ToggleButtonGroup.Axis axis, params Vector2[] positions)
    {
        var group = new GameObject("Group").AddComponent<ToggleButtonGroup>();
        group.transform.SetParent(parent);
        group.axis = axis;
        group.groupNavigation = new ToggleButtonGroupNavigation();
        var toggles = positions.Select((p, i) =>
        {
            var toggle = new GameObject("Toggle" + i).AddComponent<ToggleButton>();
            toggle.transform.SetParent(group.transform);
            toggle.transform.localPosition = new Vector3(p.x, p.y, 0f);
            toggle.group = group;
            return toggle;
        }).ToArray();
        // Two frames pass before Focus, so the new components have run their start-up frames
        // first.
        EngineLoop.Step();
        EngineLoop.Step();
        group.Focus();
        EngineLoop.Step(); // the group skips the frame it gained focus
        return (group, toggles);
    }

    [Fact]
    public void AVerticalGroupStepsDownOneOnEachDownPressAndWrapsFromLastToFirst()
    {
        EngineLoop.Reset();
        var input = MakeInput();
        // Positions run from y 0 down to y -100, so the list order is top to bottom.
        var (group, toggles) = MakeGroup(input.transform, ToggleButtonGroup.Axis.Vertical,
            new Vector2(0, 0), new Vector2(0, -50), new Vector2(0, -100));
        // Focus selects the first toggle.
        Assert.Same(toggles[0], group.selectedToggle);

        Tap("downArrow");
        Assert.Same(toggles[1], group.selectedToggle);
        Tap("downArrow");
        Assert.Same(toggles[2], group.selectedToggle);
        // A fresh press on the last toggle wraps to the first.
        Tap("downArrow");
        Assert.Same(toggles[0], group.selectedToggle);

        // Held past the last active toggle, the selection stays; only a fresh press wraps.
        toggles[2].gameObject.SetActive(false);
        // From toggles[0], the press moves to toggles[1], now the last active toggle.
        Keyboard.current.Press("downArrow");
        EngineLoop.Step();
        // The check runs on every frame of the hold, repeat frames included, and the selection
        // never wraps back to toggles[0].
        for (int i = 0; i < 40; i++)
        {
            EngineLoop.Step();
            Assert.Same(toggles[1], group.selectedToggle);
        }
    }

    [Fact]
    public void AGridGroupMovesToTheRightNeighbourOnARightPress()
    {
        EngineLoop.Reset();
        var input = MakeInput();
        // toggles[1] sits 100 to the right and only 10 lower, while toggles[2] is straight below,
        // so a right press should pick toggles[1].
        var (group, toggles) = MakeGroup(input.transform, ToggleButtonGroup.Axis.Grid,
            new Vector2(0, 0), new Vector2(100, -10), new Vector2(0, -100));
        Assert.Same(toggles[0], group.selectedToggle);

        Tap("rightArrow");
        Assert.Same(toggles[1], group.selectedToggle);
    }

    [Fact]
    public void AFloatSliderKeepsTheGivenDecimalsAndShowsThemInItsLabel()
    {
        EngineLoop.Reset();
        var go = new GameObject("Slider");
        // The object stays inactive until its slider, label and rects are assigned, so the
        // component starts with all of them in place.
        go.SetActive(false);
        var button = go.AddComponent<SliderToggleButton>();
        button.slider = new GameObject("Track", typeof(UnityEngine.UI.Slider)).GetComponent<UnityEngine.UI.Slider>();
        button.labelField = new GameObject("Label", typeof(TMPro.TMP_Text)).GetComponent<TMPro.TMP_Text>();
        button.handleSizeRect = new GameObject("HandleSize", typeof(RectTransform)).GetComponent<RectTransform>();
        button.handleContainer = new GameObject("HandleArea", typeof(RectTransform)).GetComponent<RectTransform>();
        go.SetActive(true);
        button.sliderBehavior = SliderToggleButton.SliderBehavior.Floats;
        button.decimalPlaces = 2;
        button.minValue = 0f;
        button.maxValue = 2f;

        // 1.579 at two decimals becomes 1.57, not 1.58: the extra digit is dropped, not rounded.
        button.value = 1.579f;

        Assert.Equal(1.57f, button.value, 4);
        Assert.Equal("1.57", button.labelField.text);
    }

    [Fact]
    public void AnActionIsDownOnItsPressFrameRepeatsAfterTheDelayAndIsUpOnItsReleaseFrame()
    {
        EngineLoop.Reset();
        var input = MakeInput();
        // One frame passes first, so the component is set up before the key goes down.
        EngineLoop.Step();

        Keyboard.current.Press("leftArrow");
        // Each step here lasts 0.1 s, so the held time can be counted against the repeat delay.
        EngineLoop.Step(0.1f);
        Assert.True(input.IsActionDown("UI/Left"));
        // The next frame the action is no longer Down, and the repeat delay has not run out yet.
        EngineLoop.Step(0.1f);
        Assert.False(input.IsActionDown("UI/Left"));
        Assert.False(input.IsActionRepeating("UI/Left"));
        EngineLoop.Step(0.1f); // 0.2 s held, still inside the 0.35 s delay
        Assert.False(input.IsActionRepeating("UI/Left"));
        // The key is still held, so within 30 frames the action must report a repeat.
        Assert.True(EngineLoop.RunUntil(() => input.IsActionRepeating("UI/Left"), 30));
        // A repeating action also reports On.
        Assert.True(input.IsActionOn("UI/Left"));
        EngineLoop.Step(); // the frame after a Repeat is On, with nothing queued

        Keyboard.current.Release("leftArrow");
        EngineLoop.Step();
        // Up shows only on the release frame; the next frame it is gone.
        Assert.True(input.IsActionUp("UI/Left"));
        EngineLoop.Step();
        Assert.False(input.IsActionUp("UI/Left"));

        // Released and pressed again between two frames: Up, then Down, then held On.
        Keyboard.current.Press("leftArrow");
        // Two frames give Down and then On.
        EngineLoop.Run(2);
        // Both changes land before the next frame, yet each gets its own frame, Up and then Down,
        // instead of being merged.
        Keyboard.current.Release("leftArrow");
        Keyboard.current.Press("leftArrow");
        EngineLoop.Step();
        Assert.True(input.IsActionUp("UI/Left"));
        EngineLoop.Step();
        Assert.True(input.IsActionDown("UI/Left"));
        EngineLoop.Step();
        Assert.True(input.IsActionOn("UI/Left"));

        // A stick moved twice before a frame is one press: one Down frame.
        input.GetComponent<PlayerInput>().actions.AddAction("UI/Move", "<Gamepad>/leftStick");
        InputSystem.AddDevice<Gamepad>();
        // UI/Move is added after the component was set up, so the test starts processing it by
        // hand.
        input.StartProcessingAction(input.GetAction("UI/Move"));
        Gamepad.current.Set("leftStick", new Vector2(0.5f, 0f));
        Gamepad.current.Set("leftStick", new Vector2(0.9f, 0f));
        EngineLoop.Step();
        Assert.True(input.IsActionDown("UI/Move"));
        EngineLoop.Step();
        // The second stick value made no second Down.
        Assert.False(input.IsActionDown("UI/Move"));
    }

    [Fact]
    public void NavigationQueriesAreFalseWhileADisableRequestIsHeld()
    {
        EngineLoop.Reset();
        var input = MakeInput();
        EngineLoop.Step();

        // The disable request is added before the press, so the Down frame comes while it is held.
        input.AddDisableRequest();
        Keyboard.current.Press("enter");
        EngineLoop.Step();
        Assert.False(input.IsConfirmButtonDown());
        Keyboard.current.Release("enter");
        EngineLoop.Run(3); // On, Up, Off

        input.RemoveDisableRequest();
        Keyboard.current.Press("enter");
        EngineLoop.Step();
        // Once the request is removed, a fresh press is seen again.
        Assert.True(input.IsConfirmButtonDown());
    }

    [Fact]
    public void EachDisplayModeMapsToAFullScreenModeAndBack()
    {
        // Each DisplayMode maps one-to-one to a FullScreenMode in both directions.
        var pairs = new[] {
            (DisplayMode.Windowed, FullScreenMode.Windowed),
            (DisplayMode.Borderless, FullScreenMode.FullScreenWindow),
            (DisplayMode.Fullscreen, FullScreenMode.ExclusiveFullScreen) };
        foreach (var (display, fullScreen) in pairs)
        {
            Assert.Equal(fullScreen, PlatformState.GetFullScreenMode(display));
            Assert.Equal(display, PlatformState.GetDisplayMode(fullScreen));
        }
        // MaximizedWindow has no DisplayMode of its own and reads back as Fullscreen, which maps
        // to ExclusiveFullScreen, not MaximizedWindow.
        Assert.Equal(DisplayMode.Fullscreen, PlatformState.GetDisplayMode(FullScreenMode.MaximizedWindow));
    }

    [Fact]
    public void APressOnAGamepadSwitchesToTheGamepadAndAKeyPressSwitchesBackToTheMouse()
    {
        EngineLoop.Reset();
        new GameObject("Platform").AddComponent<PlatformController>();
        InputSystem.AddDevice<Gamepad>();
        // One frame passes so the controller is running before the first press.
        EngineLoop.Step();

        // A gamepad press sets the gamepad flag, clears the mouse flag, hides the cursor and keeps
        // the screen from sleeping.
        Gamepad.current.Press("buttonSouth");
        EngineLoop.Step();
        Assert.True(PlatformState.isUsingGamepad);
        Assert.False(PlatformState.isUsingMouse);
        Assert.False(Cursor.visible);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

        Gamepad.current.Release("buttonSouth");
        // A keyboard press counts as the mouse side: it switches back, shows the cursor and
        // restores the system sleep timeout.
        Keyboard.current.Press("leftArrow");
        EngineLoop.Step();
        Assert.True(PlatformState.isUsingMouse);
        Assert.False(PlatformState.isUsingGamepad);
        Assert.True(Cursor.visible);
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
    }
}
