/*
 * The host's part: what the Unity project's scenes and prefabs would hold, built in code with the
 * fewest objects each view needs. Register builds the prefabs and registers the three scenes:
 * 0 holds InitializeScene, 1 the main menu (toolbox, canvas, main menu), 2 the game.
 */
using System;
using Galnefen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Register must run before scene 0 is loaded, because the scene callbacks only instantiate the
/// prefabs that Register built and captured. Every object made here goes through Prefab or Child,
/// so each one carries a RectTransform.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The pause menu's main menu button targets this name. It must match the name given to index 1
    /// in Register.
    /// </summary>
    public const string MainMenuScene = "1_MainMenu";
    /// <summary>
    /// The main menu's start button targets this name. It must match the name given to index 2 in
    /// Register.
    /// </summary>
    public const string GameScene = "2_Game";

    public const string Version = "1.0.0";

    public static void Register()
    {
        // The build data goes into Resources under "BuildData" before any scene loads, so it can
        // be found however early it is asked for.
        var buildData = ScriptableObject.CreateInstance<BuildData>();
        buildData.buildVersion = Version;
        Resources.Register("BuildData", buildData);
        // These prefabs are built once. Each scene load instantiates fresh copies of them, so
        // state changed on a copy does not carry over to the next load.
        var toolbox = Toolbox();
        var canvas = Prefab("Canvas");
        canvas.AddComponent<GalnefenCanvas>();
        var mainMenu = MainMenu();
        var game = Prefab("Game");
        game.AddComponent<PauseOnKey>();

        SceneManager.Register(0, "0_Initialize", () => new GameObject("InitializeScene", typeof(InitializeScene)));
        SceneManager.Register(1, MainMenuScene, () =>
        {
            // Only scene 1 creates a toolbox. Scene 2 creates none, so PauseOnKey there relies on
            // GalnefenToolbox.I still existing from the main menu scene.
            Object.Instantiate(toolbox);
            Object.Instantiate(canvas);
            // Each scene makes its own EventSystem, and Program's click command builds its
            // PointerEventData from EventSystem.current.
            new GameObject("EventSystem", typeof(EventSystem));
            Object.Instantiate(mainMenu);
        });
        SceneManager.Register(2, GameScene, () =>
        {
            Object.Instantiate(canvas);
            new GameObject("EventSystem", typeof(EventSystem));
            Object.Instantiate(game);
        });
    }

    static GameObject Toolbox()
    {
        // The managers are components on prefab objects. The three menus are asset references
        // whose asset is set directly, with the menu's name passed as the guid.
        var toolbox = Prefab("GalnefenToolbox").AddComponent<GalnefenToolbox>();
        toolbox.inputManagerPrefab = Input();
        toolbox.platformManagerPrefab = Prefab("PlatformManager").AddComponent<PlatformController>();
        toolbox.settingsPrefab = Prefab("SettingsManager").AddComponent<SettingsController>();
        toolbox.errorManagerPrefab = Prefab("ErrorManager").AddComponent<ErrorController>();
        // The error screen prefab hangs off the error manager prefab. ErrorController instantiates
        // it under itself on the first logged exception.
        toolbox.errorManagerPrefab.errorDisplayPrefab = ErrorDisplay();
        toolbox.alertMenuReference = new AssetReferenceAlertMenu("AlertMenu") { asset = AlertMenu() };
        toolbox.settingsMenuReference = new AssetReferenceSettingsMenu("SettingsMenu") { asset = SettingsMenu() };
        toolbox.pauseMenuReference = new AssetReferencePauseMenu("PauseMenu") { asset = PauseMenu() };
        return toolbox.gameObject;
    }

    /// <summary>
    /// The action names given here must match the names used by the navigation scheme below and by
    /// PauseOnKey.
    /// </summary>
    static GalnefenInput Input()
    {
        var go = Prefab("InputManager");
        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        actions.AddAction("UI/Submit", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
        // Escape is bound to both UI/Cancel and UI/Menu. One Escape press can therefore back out
        // of a menu and also be seen by PauseOnKey's UI/Menu check.
        actions.AddAction("UI/Cancel", "<Keyboard>/escape", "<Gamepad>/buttonEast");
        actions.AddAction("UI/Menu", "<Keyboard>/escape", "<Gamepad>/start");
        actions.AddAction("UI/Left", "<Keyboard>/leftArrow", "<Gamepad>/dpad/left");
        actions.AddAction("UI/Right", "<Keyboard>/rightArrow", "<Gamepad>/dpad/right");
        actions.AddAction("UI/Up", "<Keyboard>/upArrow", "<Gamepad>/dpad/up");
        actions.AddAction("UI/Down", "<Keyboard>/downArrow", "<Gamepad>/dpad/down");
        actions.AddAction("Click", "<Mouse>/leftButton");
        actions.AddAction("RightClick", "<Mouse>/rightButton");
        actions.AddAction("Drag", "<Pointer>/press");
        actions.AddAction("Point", "<Pointer>/position");
        go.AddComponent<PlayerInput>().actions = actions;
        var input = go.AddComponent<GalnefenInput>();
        input.logDebug = false;
        // There is a single scheme, and its confirm, cancel and four navigate entries name actions
        // added above.
        input.navigationSchemes = new[]
        {
            new GalnefenInput.NavigationScheme
            {
                name = "Default", confirm = "UI/Submit", cancel = "UI/Cancel",
                navigationType = GalnefenInput.NavigationScheme.NavigationType.Buttons,
                navigateLeft = "UI/Left", navigateRight = "UI/Right", navigateUp = "UI/Up", navigateDown = "UI/Down",
            }
        };
        return input;
    }

    /// <summary>
    /// MainMenuView is added directly rather than through View&lt;T&gt;, so it gets no open/close
    /// animator states. Program lists it apart from the open menus.
    /// </summary>
    static GameObject MainMenu()
    {
        var go = Prefab("MainMenu");
        var controller = go.AddComponent<MainMenuController>();
        var view = go.AddComponent<MainMenuView>();
        controller.view = view;
        controller.startSceneName = GameScene;
        // With a vertical group, Position stacks Start, Settings, Quit, Twitter and Discord at y
        // 0, -40, -80, -120 and -160.
        view.buttonGroup = Group(go, "Buttons", ToggleButtonGroup.Axis.Vertical);
        view.startButton = Button(view.buttonGroup, "Start");
        view.settingsButton = Button(view.buttonGroup, "Settings");
        view.quitButton = Button(view.buttonGroup, "Quit");
        view.twitterButton = Button(view.buttonGroup, "Twitter");
        view.discordButton = Button(view.buttonGroup, "Discord");
        view.versionField = Text(go, "Version", "");
        return go;
    }

    /// <summary>
    /// The controller is returned rather than the GameObject, because the pause menu reference is
    /// typed to PauseMenuController.
    /// </summary>
    static PauseMenuController PauseMenu()
    {
        var go = Prefab("PauseMenu");
        var controller = go.AddComponent<PauseMenuController>();
        var view = View<PauseMenuView>(go);
        controller.view = view;
        controller.mainMenuScene = MainMenuScene;
        view.buttonGroup = Group(go, "Buttons", ToggleButtonGroup.Axis.Vertical);
        view.resumeButton = Button(view.buttonGroup, "Resume");
        view.settingsButton = Button(view.buttonGroup, "Settings");
        view.menuButton = Button(view.buttonGroup, "Main menu");
        view.quitButton = Button(view.buttonGroup, "Quit");
        return controller;
    }

    static AlertMenuController AlertMenu()
    {
        var go = Prefab("AlertMenu");
        var controller = go.AddComponent<AlertMenuController>();
        var view = View<AlertMenuView>(go);
        // Stays active when closed, so the next Show finds the labels of the buttons it spawns.
        view.activateOnOpen = view.deactivateOnClose = false;
        controller.view = view;
        view.headerField = Text(go, "Header", "");
        view.contentField = Text(go, "Content", "");
        view.timerField = Text(go, "Timer", "");
        view.buttonGroup = Group(go, "Buttons", ToggleButtonGroup.Axis.Horizontal);
        // The alert's buttons come from this pool, so their count and labels are set at show time.
        view.buttonPool = Pool(view.buttonGroup);
        return controller;
    }

    static ErrorDisplayController ErrorDisplay()
    {
        var go = Prefab("ErrorDisplay");
        var controller = go.AddComponent<ErrorDisplayController>();
        // The two views are built alike. Portrait starts inactive, and Program's OnScreen skips
        // inactive objects, so only the active view is listed.
        controller.landscapeView = ErrorView(go, "Landscape");
        controller.portraitView = ErrorView(go, "Portrait");
        controller.portraitView.gameObject.SetActive(false);
        return controller;
    }

    static ErrorDisplayView ErrorView(GameObject parent, string name)
    {
        var view = Child(parent, name).AddComponent<ErrorDisplayView>();
        view.errorField = Text(view.gameObject, "Version", "");
        view.stackField = Text(view.gameObject, "Error", "");
        view.scrollRect = Child(view.gameObject, "Scroll").AddComponent<ScrollRect>();
        view.buttonGroup = Group(view.gameObject, "Buttons", ToggleButtonGroup.Axis.Horizontal);
        view.emailButton = Button(view.buttonGroup, "Email");
        view.copyButton = Button(view.buttonGroup, "Copy");
        view.quitButton = Button(view.buttonGroup, "Quit");
        return view;
    }

    static SettingsMenuController SettingsMenu()
    {
        var go = Prefab("SettingsMenu");
        var controller = go.AddComponent<SettingsMenuController>();
        var view = View<SettingsMenuView>(go);
        controller.view = view;
        // The category headers share one horizontal group with the Back button. Graphics sits at x
        // 0, Gameplay at 120 and Back at 240.
        var headers = Group(go, "Headers", ToggleButtonGroup.Axis.Horizontal);
        // This is off, so the chosen category header stays on while focus moves down into its
        // option rows.
        headers.onLoseFocusTurnOffAll = false;

        var graphics = Category<GraphicsCategoryController, GraphicsCategoryView>(go, headers, "Graphics", "graphics");
        var graphicsView = graphics.graphicsView;
        graphicsView.uiSlider = SliderOption(graphicsView.optionGroup, "UI scale", "uiScale", 0.5f, 2f);
        // The labels follow the order of DisplayMode's first three members. The index of the
        // chosen toggle is what lines up with the int stored in displayMode.
        graphicsView.displayModeOption = ListOption(graphicsView.optionGroup, "Display mode", "displayMode", "Windowed", "Borderless", "Fullscreen");
        // This row uses the custom control type and has no key. Its values group holds only the
        // dropdown built next.
        graphicsView.resolutionOption = Option(graphicsView.optionGroup.gameObject, graphicsView.optionGroup, "Resolution", SettingsOptionView.ControlType.Custom, null, true);
        graphicsView.resolutionDropdown = Dropdown(graphicsView.resolutionOption);

        var gameplay = Category<SettingsCategoryController, SettingsCategoryView>(go, headers, "Gameplay", "gameplay");
        // The keys "difficulty" and "textSpeed" match the field names of GameplaySettingsState.
        // Easy, Normal and Hard fall at indices 0, 1 and 2.
        ListOption(gameplay.view.optionGroup, "Difficulty", "difficulty", "Easy", "Normal", "Hard");
        SliderOption(gameplay.view.optionGroup, "Text speed", "textSpeed", 0.5f, 3f);
        controller.categories = new SettingsCategoryController[] { graphics, gameplay };

        view.backButton = Button(headers, "Back");
        // This group is not placed in any option group, so it gets position zero and then the
        // explicit offset on the next line.
        view.applyOptionGroup = Option(go, null, "Changes", SettingsOptionView.ControlType.Custom, null, true);
        view.applyOptionGroup.transform.localPosition = new Vector3(0, -200, 0); // below the option rows
        // Apply, Cancel and Defaults sit in the row's horizontal values group at x 0, 120 and 240.
        view.applyChangesButton = Button(view.applyOptionGroup.group, "Apply");
        view.cancelChangesButton = Button(view.applyOptionGroup.group, "Cancel");
        view.applyDefaultsButton = Button(view.applyOptionGroup.group, "Defaults");
        return controller;
    }

    static TController Category<TController, TView>(GameObject menu, ToggleButtonGroup headers, string name, string key)
        where TController : SettingsCategoryController where TView : SettingsCategoryView
    {
        var controller = Child(menu, name + "Category").AddComponent<TController>();
        controller.categoryKey = key;
        // The header uses Toggle behaviour, so a chosen category stays on instead of switching
        // itself off like a one-shot button.
        controller.headerToggle = Button(headers, name, ToggleButton.Behavior.Toggle);
        controller.view = Child(controller.gameObject, name + "View").AddComponent<TView>();
        controller.view.focusGroupPriority = 10000; // above the pause menu (9999), below an alert (99999)
        controller.view.optionGroup = Group(controller.view.gameObject, "Options", ToggleButtonGroup.Axis.Vertical);
        // Pressing up from the top option row moves focus to the category headers.
        controller.view.optionGroup.groupNavigation = new ToggleButtonGroupNavigation { selectOnUp = headers };
        return controller;
    }

    // An option row: its header toggle sits in the category's option group, its values in its own group.
    static SettingsOptionView Option(GameObject parent, ToggleButtonGroup options, string name, SettingsOptionView.ControlType type, string key, bool buttons)
    {
        // Position runs before Child adds the new row, so its index is the current child count. A
        // null options group skips Position and puts the row at the origin.
        var option = Child(parent, name, options == null ? default : Position(options)).AddComponent<SettingsOptionView>();
        option.controlType = type;
        option.optionKey = key;
        option.groupToggle.group = options;
        Text(option.gameObject, "Label", name);
        // The buttons flag passes straight through to Group. False makes the values a toggle list,
        // true makes them one-shot buttons.
        option.group = Group(option.gameObject, "Values", ToggleButtonGroup.Axis.Horizontal, buttons);
        return option;
    }

    static SettingsOptionView ListOption(ToggleButtonGroup options, string name, string key, params string[] values)
    {
        var option = Option(options.gameObject, options, name, SettingsOptionView.ControlType.IntToggleList, key, false);
        // This is off, so the chosen value stays on after focus leaves the row.
        option.group.onLoseFocusTurnOffAll = false;
        foreach (var value in values) Button(option.group, value, ToggleButton.Behavior.Toggle);
        return option;
    }

    static SliderToggleButton SliderOption(ToggleButtonGroup options, string name, string key, float min, float max)
    {
        var option = Option(options.gameObject, options, name, SettingsOptionView.ControlType.FloatSlider, key, false);
        // With ToggleOnSelect, moving focus onto the slider turns it on, and the turn-off-all
        // setting on the next line lets it go again.
        option.group.toggleBehavior = ToggleButtonGroup.ToggleBehavior.ToggleOnSelect;
        option.group.onLoseFocusTurnOffAll = true; // the slider lets go when focus leaves it
        var slider = Child(option.group.gameObject, name + " slider").AddComponent<SliderToggleButton>();
        slider.group = option.group;
        slider.slider = Child(slider.gameObject, "Slider").AddComponent<Slider>();
        slider.labelField = Text(slider.gameObject, "Value", "");
        slider.handleContainer = Child(slider.gameObject, "Handles").AddComponent<RectTransform>();
        slider.handleSizeRect = Child(slider.handleContainer.gameObject, "Handle").AddComponent<RectTransform>();
        slider.sliderBehavior = SliderToggleButton.SliderBehavior.Floats;
        // The range is passed in by the caller. For example, UI scale is built with 0.5 to 2 and
        // text speed with 0.5 to 3.
        slider.decimalPlaces = 2;
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }

    static DropdownToggleButton Dropdown(SettingsOptionView option)
    {
        var dropdown = Child(option.group.gameObject, option.name + " dropdown").AddComponent<DropdownToggleButton>();
        dropdown.group = option.group;
        dropdown.textField = Text(dropdown.gameObject, "Label", "");
        // The choices panel is a child of the option row, not of its values group. It starts
        // inactive on the line below until the dropdown opens it.
        var choices = Child(option.gameObject, "Choices").AddComponent<DropdownToggleButtonChoices>();
        choices.buttonGroup = Group(choices.gameObject, "Buttons", ToggleButtonGroup.Axis.Vertical);
        var scroll = Child(choices.gameObject, "Scroll").AddComponent<ScrollRect>();
        // The pool sits under the scroll object. Child gave it a RectTransform, so the content
        // lookup on the next line finds one.
        choices.buttonPool = Pool(choices.buttonGroup, scroll.gameObject);
        scroll.content = choices.buttonPool.GetComponent<RectTransform>();
        scroll.viewport = scroll.GetComponent<RectTransform>();
        choices.scrollHelper = scroll.gameObject.AddComponent<ScrollToSelected>();
        choices.cancelButton = Child(choices.gameObject, "Close").AddComponent<UnityEngine.UI.Button>();
        choices.gameObject.SetActive(false);
        dropdown.choiceView = choices;
        return dropdown;
    }

    // A pool whose inactive template button belongs to the given group, so spawned buttons join it.
    static PrefabPool Pool(ToggleButtonGroup group, GameObject parent = null)
    {
        // With no parent given, the pool sits under the group itself.
        var pool = Child(parent ?? group.gameObject, "Pool").AddComponent<PrefabPool>();
        // The template button is a child of the group, not of the pool. Its copies are
        // instantiated under the pool.
        pool.prefab = Button(group, "Choice").gameObject;
        // Because the template is inactive, it never shows, and Program's Describe skips it.
        pool.prefab.SetActive(false);
        return pool;
    }

    static T View<T>(GameObject go) where T : OpenCloseView
    {
        var view = go.AddComponent<T>();
        var animator = go.GetComponent<Animator>();
        // Unscaled time lets the open and close animations run while Time.timeScale is 0, as when
        // the game is paused.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        // Each state lasts 0.25 s and is picked by the Open bool. Program's Settle runs 30 frames
        // of 1/60 s, which is 0.5 s and enough for one transition.
        animator.AddState("Opened", 0.25f, a => a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        animator.AddState("Closed", 0.25f, a => !a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        // These are the defaults for every menu built here. AlertMenu switches both off after
        // calling View.
        view.activateOnOpen = true;
        view.deactivateOnClose = true;
        return view;
    }

    // buttons: a group of one-shot buttons (each switches itself off again), else a group of toggles.
    static ToggleButtonGroup Group(GameObject parent, string name, ToggleButtonGroup.Axis axis, bool buttons = true)
    {
        // With buttons true, every toggle may be off and all switch off when focus leaves, which
        // makes them behave as one-shot buttons.
        var group = Child(parent, name).AddComponent<ToggleButtonGroup>();
        group.axis = axis;
        group.allowSwitchOff = buttons;
        group.onLoseFocusTurnOffAll = buttons;
        group.groupNavigation = new ToggleButtonGroupNavigation();
        return group;
    }

    static ToggleButton Button(ToggleButtonGroup group, string name, ToggleButton.Behavior behavior = ToggleButton.Behavior.Button)
    {
        // The label text equals the object name, so Program's click command finds the button
        // either way.
        var button = Child(group.gameObject, name, Position(group)).AddComponent<ToggleButton>();
        button.behavior = behavior;
        button.group = group;
        Text(button.gameObject, "Label", name);
        return button;
    }

    // Lays children out in a row or a column, so a group sorts them in the order they were made.
    static Vector3 Position(ToggleButtonGroup group)
    {
        // The index is the child count before the new child is added. For example, the third child
        // gets x 240 in a horizontal group or y -80 in a vertical one.
        int index = group.transform.childCount;
        return group.axis == ToggleButtonGroup.Axis.Horizontal ? new Vector3(120 * index, 0, 0) : new Vector3(0, -40 * index, 0);
    }

    static TMP_Text Text(GameObject parent, string name, string text)
    {
        var field = Child(parent, name).AddComponent<TMP_Text>();
        field.text = text;
        return field;
    }

    static GameObject Prefab(string name)
    {
        var go = GameObject.CreatePrefab(name);
        go.AddComponent<RectTransform>();
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        var go = new GameObject(name);
        // Passing false keeps local values as they are, so the localPosition set just below is
        // relative to the parent.
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<RectTransform>();
        go.transform.localPosition = position;
        return go;
    }
}

// The game's own part of the game scene: the pause key opens the pause menu and waits for it.
public class PauseOnKey : MonoBehaviour
{
    void Update()
    {
        // The isPaused check keeps a further UI/Menu press during the pause from starting another
        // Pause call.
        if (!GalnefenToolbox.I.isPaused && GalnefenInput.I.IsActionTriggered("UI/Menu"))
        {
            Pause();
        }
    }

    async void Pause()
    {
        // The pause menu is obtained first, then awaited until it resolves. Update does not wait
        // for either step.
        var menu = await GalnefenToolbox.I.GetPauseMenu();
        await menu.ResolvePause();
    }
}
