using System.Threading.Tasks;
using Galnefen;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in runs the scripts: views animate, scenes build, keys reach actions.
[Collection("Engine")]
public class StandInTests
{
    [Fact]
    public void OpenCloseViewOpensThroughItsAnimatorAndTheAwaitGoesOn()
    {
        EngineLoop.Reset();
        var view = new GameObject("View", typeof(OpenCloseView)).GetComponent<OpenCloseView>();
        view.animator.AddState("Opened", 0.25f, a => a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        view.animator.AddState("Closed", 0.25f, a => !a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        bool continued = false;
        async Task OpenThenGoOn() { await view.Open(); continued = true; }

        OpenThenGoOn();
        EngineLoop.Step();
        Assert.True(view.isOpening);
        Assert.True(EngineLoop.RunUntil(() => continued, 120));
        Assert.True(view.isOpen);
    }

    [Fact]
    public void LoadSceneRunsItsBuilderAndInstantiatePointsReferencesAtTheClones()
    {
        EngineLoop.Reset();
        var prefab = GameObject.CreatePrefab("Menu");
        var view = prefab.AddComponent<MainMenuView>();
        view.versionField = new GameObject("Version", typeof(TMPro.TMP_Text)).GetComponent<TMPro.TMP_Text>();
        view.versionField.transform.SetParent(prefab.transform);
        view.versionField.text = "v";
        MainMenuView clone = null;
        SceneManager.Register(1, "Menu", () => clone = Object.Instantiate(view));

        SceneManager.LoadScene("Menu");
        EngineLoop.Step();

        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.NotSame(view, clone);
        Assert.NotSame(view.versionField, clone.versionField);
        Assert.Same(clone.transform, clone.versionField.transform.parent);
        Assert.Equal(BuildData.I.buildVersion, clone.versionField.text);
    }

    [Fact]
    public void AKeyPressedReachesTheActionThatGalnefenInputReads()
    {
        EngineLoop.Reset();
        var go = new GameObject("Input", typeof(PlayerInput));
        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        actions.AddAction("Submit", "<Keyboard>/enter");
        actions.AddAction("Drag", "<Pointer>/press");
        go.GetComponent<PlayerInput>().actions = actions;
        var input = go.AddComponent<GalnefenInput>();
        input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme { name = "Default", confirm = "Submit", navigationType = GalnefenInput.NavigationScheme.NavigationType.Buttons } };
        EngineLoop.Step();

        Keyboard.current.Press("enter");
        EngineLoop.Step();
        Assert.True(input.IsConfirmButtonDown());
        EngineLoop.Step();
        Assert.False(input.IsConfirmButtonDown());
        Assert.True(input.IsActionOn("Submit"));
    }
}
