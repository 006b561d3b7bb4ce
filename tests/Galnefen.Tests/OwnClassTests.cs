/*
 * Each test builds game objects, calls a class the way its own callers do, and checks the state
 * that call leaves behind. The engine-bound tests start with EngineLoop.Reset so objects and
 * static state from an earlier test are gone. The Engine collection stops xUnit from running them
 * in parallel with other tests that share the same engine state. The gizmo test needs no reset: it
 * only clears TextGizmo.data.
 */
using System.Collections.Generic;
using Galnefen;
using UnityEngine;
using Xunit;

// The own classes the first commit calls but did not hold, reached from their callers.
[Collection("Engine")]
public class OwnClassTests
{
    [Fact]
    public void ACategoryFindsItsStateInTheSettingsTheControllerMadeWhenItWoke()
    {
        EngineLoop.Reset();
        // The resolution is set before the Settings object is created, because the graphics state
        // checked below holds 1280 by 720 windowed.
        Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
        new GameObject("Settings", typeof(SettingsController));
        var category = new GameObject("Graphics").AddComponent<SettingsCategoryController>();
        category.categoryKey = "graphics";

        // SetupState picks the entry for categoryKey out of the controller's shared state; for
        // "graphics" that entry is a GraphicsSettingsState.
        category.SetupState(SettingsController.I.state);

        var graphics = Assert.IsType<GraphicsSettingsState>(category.categoryState);
        Assert.Equal((1280, 720, (int)DisplayMode.Windowed), (graphics.GetInt("resolutionX"), graphics.GetInt("resolutionY"), graphics.GetInt("displayMode")));
        // An unknown key leaves categoryState null, with no exception.
        category.categoryKey = "nothing";
        category.SetupState(SettingsController.I.state);
        Assert.Null(category.categoryState);
    }

    [Fact]
    public void QuitIsRecordedThroughThePlatformController()
    {
        EngineLoop.Reset();
        var platform = new GameObject("Platform").AddComponent<PlatformController>();
        platform.Quit();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void APoolReusesWhatWasDespawnedBeforeMakingMore()
    {
        EngineLoop.Reset();
        var pool = new GameObject("Pool").AddComponent<PrefabPool>();
        // The prefab carries a ToggleButton so that Spawn<ToggleButton> finds that component on
        // every copy it makes.
        pool.prefab = GameObject.CreatePrefab("Item");
        pool.prefab.AddComponent<ToggleButton>();

        var first = pool.Spawn<ToggleButton>();
        var second = pool.Spawn<ToggleButton>();
        pool.DespawnAll();
        Assert.False(first.gameObject.activeSelf || second.gameObject.activeSelf);
        // After DespawnAll, both copies are inactive, so this Spawn must hand back one of them
        // rather than make a third.
        var again = pool.Spawn<ToggleButton>();

        Assert.NotSame(first, second);
        Assert.True(again == first || again == second);
        Assert.True(again.gameObject.activeSelf);
        // Two children means no new copy was made; the reused one is at child index 1, the last of
        // the two.
        Assert.Equal(2, pool.transform.childCount);
        Assert.Same(again.transform, pool.transform.GetChild(1));
    }

    [Fact]
    public void AConcaveOutlineBecomesTrianglesThatCoverItExactly()
    {
        EngineLoop.Reset();
        // An L: area 3, with a reflex corner at (1,1).
        var outline = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
        var generator = MeshGenerator.CreateGenerator(new GameObject("Shape"), outline, null);

        var mesh = generator.meshFilter.sharedMesh;
        // Six vertices means the outline's points are used as they are; a six-sided outline needs
        // 6 - 2 = 4 triangles.
        Assert.Equal(6, mesh.vertices.Length);
        Assert.Equal(4 * 3, mesh.triangles.Length);
        float total = 0f;
        for (int t = 0; t < mesh.triangles.Length; t += 3)
        {
            Vector3 a = mesh.vertices[mesh.triangles[t]], b = mesh.vertices[mesh.triangles[t + 1]], c = mesh.vertices[mesh.triangles[t + 2]];
            // The 2D cross product is twice the signed area, e.g. (0,0),(2,0),(2,1) gives 2*1 -
            // 2*0 = 2, so area 1.
            float doubled = (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
            Assert.True(System.Math.Abs(doubled) > 1e-4f, "no flat triangle");
            total += System.Math.Abs(doubled) / 2f;
        }
        // The L is a 2 by 1 bar plus a 1 by 1 square, 3 in all; the sum is compared to three
        // decimal places.
        Assert.Equal(3f, total, 3);
    }

    [Fact]
    public void DrawTextRecordsTheLabelInTheGizmoColour()
    {
        // Clearing the static list lets Assert.Single see only the label drawn here.
        TextGizmo.data = null;
        // The colour is set before DrawText because the label is checked against the gizmo colour
        // at the time of the call.
        Gizmos.color = new Color(1, 0, 0, 1);
        TextGizmo.DrawText("spawn", new Vector3(1, 2, 3), 20);

        var label = Assert.Single(TextGizmo.data);
        Assert.Equal(("spawn", 20, new Vector3(1, 2, 3), new Color(1, 0, 0, 1)), (label.text, label.size, label.position, label.color));
    }
}
