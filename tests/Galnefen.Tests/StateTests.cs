/*
 * Exercises SerializableState through the three small state classes below, which form a root,
 * stats and leaf tree that dotted keys walk one field at a time. The tests cover named and dotted
 * reads and writes, replacing child states, and rebuilding the concrete type from JSON. They also
 * cover the dirty and clean events, and what happens on an unknown key, a wrong value type,
 * malformed JSON and an empty string. The Engine collection keeps these tests from running in
 * parallel with other tests in that collection.
 */
using System;
using Galnefen;
using UnityEngine;
using Xunit;

namespace LogicTests;

[Serializable] public class LeafState : SerializableState { public string label = "leaf"; }
/// <summary>
/// The leaf is created up front, so a fresh or empty-JSON root can still resolve "stats.leaf.label"
/// to "leaf".
/// </summary>
[Serializable] public class StatsState : SerializableState { public int level; public LeafState leaf = new LeafState(); }
[Serializable]
public class RootState : SerializableState
{
    public int coins;
    /// <summary>
    /// The 0.5 default is what the empty-JSON case expects to survive.
    /// </summary>
    public float volume = 0.5f;
    public bool muted;
    public string title;
    public StatsState stats = new StatsState();
}

[Collection("Engine")]
public class StateTests
{
    // Job 15: values by key and dotted key, child states, and the JSON round trip by type.
    [Fact]
    public void KeysDottedKeysAndChildStatesSurviveJsonRoundTrip()
    {
        var state = new RootState();
        state.SetInt("coins", 42);
        state.SetFloat("volume", 0.25f);
        state.SetBool("muted", true);
        state.SetString("title", "Hero");
        state.SetState("stats", new StatsState { level = 7 });
        // The child returned by GetState is the one the root holds, so this write is visible
        // through the dotted key below.
        state.GetState("stats").SetValue("leaf", new LeafState { label = "deep" });

        Assert.Equal(7, state.GetInt("stats.level"));
        Assert.Equal("deep", state.GetString("stats.leaf.label"));

        // Passing the type lets the base-typed result be a RootState.
        var loaded = SerializableState.FromJson(state.ToJson(), typeof(RootState));

        var root = Assert.IsType<RootState>(loaded);
        Assert.Equal(42, root.GetInt("coins"));
        Assert.Equal(0.25f, root.GetFloat("volume"));
        Assert.True(root.GetBool("muted"));
        Assert.Equal("Hero", root.GetString("title"));
        Assert.Equal(7, root.GetInt("stats.level"));
        Assert.Equal("deep", root.GetString("stats.leaf.label"));
    }

    [Fact]
    public void EveryDirtyAssignmentRaisesItsEventAndTheFlagIsNotSaved()
    {
        var state = new RootState();
        int dirty = 0, clean = 0;
        state.onDirty += () => dirty++;
        state.onClean += () => clean++;

        state.isDirty = true;
        state.isDirty = true;
        // Each true assignment fires onDirty, even when the flag is already set. A false
        // assignment fires onClean.
        Assert.Equal((2, 0), (dirty, clean));
        state.isDirty = false;
        Assert.Equal((2, 1), (dirty, clean));

        state.isDirty = true;
        string json = state.ToJson(false);
        Assert.DoesNotContain("isDirty", json, StringComparison.OrdinalIgnoreCase);
        Assert.False(SerializableState.FromJson<RootState>(json).isDirty);
    }

    [Fact]
    public void BadSetsAreLoggedAndBadJsonGivesNullWhileEmptyGivesDefaults()
    {
        EngineLoop.Reset();
        var state = new RootState { coins = 3 };
        var logs = TestLog.Capture(() =>
        {
            state.SetValue("missing", 1);
            state.SetValue("coins", "three");
            Assert.Null(SerializableState.FromJson<RootState>("{ not json"));
        });
        // Three errors: the unknown key, the string given to an int field, and the unparsable
        // JSON. The failed sets leave coins at 3.
        Assert.Equal(3, logs.FindAll(l => l.type == LogType.Error).Count);
        Assert.Equal(3, state.coins);
        // A typed getter on a field of another type throws instead of logging.
        Assert.Throws<InvalidCastException>(() => state.GetInt("volume"));

        var fresh = Assert.IsType<RootState>(SerializableState.FromJson("", typeof(RootState)));
        Assert.Equal(0.5f, fresh.volume);
        Assert.Equal("leaf", fresh.GetString("stats.leaf.label"));
    }
}
