/*
 * Drives Unity UI and view components through EngineLoop frames and checks their visible state.
 * ContextuallyActive undoes or keeps an activation based on platform flags, and ScrollToSelected
 * animates a ScrollRect toward an item. ResourceBarView eases its percent toward a resource's
 * fraction while ResourceLabelView updates its text at once. VoHelp3D builds cubic Bezier paths.
 * Each engine test resets the loop first so state from another test does not leak in.
 */
using System.Collections.Generic;
using Galnefen;
using Galnefen.GameDesign.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Views that show state: flags that hide objects, a resource bar and label, and 3D paths.
[Collection("Engine")]
public class ViewTests
{
    [Fact]
    public void AnObjectNeedingDesktopAndMobileIsHiddenOnDesktopAndShownOnceMobileToo()
    {
        EngineLoop.Reset();
        new GameObject("Platform").AddComponent<PlatformController>();
        // One step lets the PlatformController publish the platform before the flagged object is
        // enabled.
        EngineLoop.Step();
        Assert.True(PlatformState.isDesktop);
        var go = new GameObject("Shown");
        go.SetActive(false);
        var ca = go.AddComponent<ContextuallyActive>();
        ca.platformContext = ContextuallyActive.PlatformContext.Desktop | ContextuallyActive.PlatformContext.Mobile;
        ca.platformConditions = ContextuallyActive.ConditionMode.And;
        try
        {
            Application.isMobilePlatform = false;
            go.SetActive(true);
            // With And, desktop alone does not satisfy Desktop|Mobile, so the activation is
            // undone.
            Assert.False(go.activeSelf);

            Application.isMobilePlatform = true;
            go.SetActive(true);
            Assert.True(go.activeSelf);

            ca.activeMode = ContextuallyActive.ActivateMode.DeactivateInContext;
            go.SetActive(false);
            go.SetActive(true);
            // DeactivateInContext inverts the rule, so now that both flags hold, enabling turns
            // the object off.
            Assert.False(go.activeSelf);
        }
        finally { Application.isMobilePlatform = false; }
    }

    [Fact]
    public void AScrollMovesTowardTheChildAndADeactivationMidwayGivesDraggingBack()
    {
        EngineLoop.Reset();
        var go = new GameObject("Scroll", typeof(RectTransform));
        go.SetActive(false);
        var view = go.GetComponent<RectTransform>();
        // A 300-high viewport over 800-high content leaves room to scroll. The item sits below the
        // visible area, so the scroll has to move down from the top.
        view.sizeDelta = new Vector2(100, 300);
        var scroll = go.AddComponent<ScrollRect>();
        scroll.viewport = view;
        scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
        scroll.content.SetParent(view);
        scroll.content.sizeDelta = new Vector2(100, 800);
        var item = new GameObject("Item", typeof(RectTransform)).GetComponent<RectTransform>();
        item.SetParent(scroll.content);
        item.sizeDelta = new Vector2(100, 100);
        item.anchoredPosition = new Vector2(0, -500);
        var scroller = go.AddComponent<ScrollToSelected>();
        go.SetActive(true);

        scroller.ScrollTo(item);
        EngineLoop.Run(5);
        Assert.InRange(scroll.verticalNormalizedPosition, 0.4f, 0.99f);
        // The ScrollRect is disabled while the scroll animation runs. Reactivating the object
        // re-enables it, so dragging works again.
        Assert.False(scroll.enabled);

        go.SetActive(false);
        go.SetActive(true);
        Assert.True(scroll.enabled);
    }

    [Fact]
    public void ABarFillsTowardTheNewAmountOverFramesAndItsLabelShowsCommas()
    {
        EngineLoop.Reset();
        var bar = new GameObject("Bar").AddComponent<ResourceBarView>();
        bar.percentBar = new GameObject("Fill", typeof(RectTransform)).GetComponent<RectTransform>();
        bar.colorTargets = new Image[0];
        bar.gainAnimation = new ResourceBarView.ChangeAnimation { duration = 1f, colorCurve = new Gradient() };
        bar.loseAnimation = bar.gainAnimation;
        var label = new GameObject("Label").AddComponent<ResourceLabelView>();
        label.label = label.gameObject.AddComponent<TMP_Text>();
        label.format = "{value}/{max}";
        // The test expects "1,500/2000", so the max of 2000 is shown without a comma while the
        // value gets one.
        label.addCommas = true;
        bar.label = label;
        var r = new Resource(0, 2000);
        bar.SetResource(r);
        Assert.Equal(0f, bar.percent);
        Assert.Equal("0/2000", label.label.text);

        r.Gain(1500);
        // The label changes on the gain itself, before any frame runs.
        Assert.Equal("1,500/2000", label.label.text);
        EngineLoop.Run(10);
        // 1500 of 2000 is 0.75. After ten frames the bar is between 0 and that target.
        Assert.InRange(bar.percent, 0.0001f, 0.74f);
        EngineLoop.Run(60);
        Assert.Equal(0.75f, bar.percent, 3);

        // A flash cutting off a gain still ends at the resource's fraction.
        bar.flashAnimation = bar.gainAnimation;
        // The resource is now full at 2000 of 2000, so the bar must reach 1 after the flash.
        r.Gain(500);
        EngineLoop.Run(10);
        bar.Flash();
        EngineLoop.Run(70);
        Assert.Equal(1f, bar.percent, 3);

        // A resource set while the bar is disabled is listened to once, from the enable.
        bar.gameObject.SetActive(false);
        var r2 = new Resource(5, 10);
        bar.SetResource(r2);
        bar.gameObject.SetActive(true);
        Assert.Single(r2.onGain.GetInvocationList(), d => d.Target == bar);
        // 5 of 10 gives 0.5, and the bar shows it right after enabling, without running frames.
        Assert.Equal(0.5f, bar.percent, 3);
    }

    [Fact]
    public void ABezierPathPassesThroughEachSegmentsEndPoints()
    {
        var pts = new List<Vector3> {
            new Vector3(0, 0, 0), new Vector3(1, 5, 0), new Vector3(3, 5, 0), new Vector3(4, 0, 0),
            new Vector3(5, -5, 2), new Vector3(7, -5, 2), new Vector3(8, 0, 1) };
        // Seven points form two cubic segments that share pts[3]. With four steps per segment that
        // gives 4 × 2 + 1 = 9 points, where path[4] ends segment one and path[8] ends segment two.
        var path = VoHelp3D.GetBezierPath(pts, 4);
        Assert.Equal(9, path.Count);
        Assert.Equal(pts[0], path[0]);
        Assert.True((path[4] - pts[3]).magnitude < 1e-4f);
        Assert.True((path[8] - pts[6]).magnitude < 1e-4f);
        // At t = 0.5 the cubic weights are 1/8, 3/8, 3/8 and 1/8. That gives x = (0 + 3 + 9 + 4) /
        // 8 = 2 and y = (15 + 15) / 8 = 3.75.
        Assert.True((VoHelp3D.EvalBezier(0.5f, pts[0], pts[1], pts[2], pts[3]) - new Vector3(2f, 3.75f, 0f)).magnitude < 1e-4f);
    }
}
