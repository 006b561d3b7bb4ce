/*
 * Drives two scripts through EngineLoop frames: Open on an OpenCloseView, awaited until its
 * animator finishes the open state, and a key press that GalnefenInput reports as the confirm
 * button for one frame and as On after that.
 */
using System.Threading.Tasks;
using Galnefen;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The stand-in runs the scripts: views animate, keys reach actions.
[Collection("Engine")]
public class StandInTests
{
    [Fact]
    public void OpenCloseViewOpensThroughItsAnimatorAndTheAwaitGoesOn()
    {
        EngineLoop.Reset();
        var view = new GameObject("View", typeof(OpenCloseView)).GetComponent<OpenCloseView>();
        // Each state lasts 0.25 s and ends with SignalAnimationComplete; the "Open" bool chooses
        // between the two states.
        view.animator.AddState("Opened", 0.25f, a => a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        view.animator.AddState("Closed", 0.25f, a => !a.GetBool("Open"), ScriptableObject.CreateInstance<SignalAnimationComplete>());
        bool continued = false;
        async Task OpenThenGoOn() { await view.Open(); continued = true; }

        // Open is deliberately not awaited here; the test steps frames and watches continued
        // instead.
        OpenThenGoOn();
        EngineLoop.Step();
        Assert.True(view.isOpening);
        // Up to 120 frames for the open animation to signal completion and the awaiting code to go
        // on.
        Assert.True(EngineLoop.RunUntil(() => continued, 120));
        Assert.True(view.isOpen);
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
        // Here confirm names "Submit" with no "UI/" prefix, matching the action added above.
        input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme { name = "Default", confirm = "Submit", navigationType = GalnefenInput.NavigationScheme.NavigationType.Buttons } };
        EngineLoop.Step();

        Keyboard.current.Press("enter");
        EngineLoop.Step();
        Assert.True(input.IsConfirmButtonDown());
        EngineLoop.Step();
        // One frame after the press, confirm is no longer Down, but the action still reads On.
        Assert.False(input.IsConfirmButtonDown());
        Assert.True(input.IsActionOn("Submit"));
    }
}
