/*
 * Tests Resource, an integer amount kept between zero and a max, by its return values, its amount
 * and the events each call raises. Events subscribes to every event and records their names in
 * firing order. Take returns the order as one string and clears it, so each check sees only the
 * events of the calls since the last Take. The record of the last event is kept too, so a test can
 * read the start, change and result amounts.
 */
using System.Collections.Generic;
using Galnefen.GameDesign.Resources;
using Xunit;

namespace LogicTests;

public class ResourceTests
{
    // Records every event of a resource by name, in order; the last record kept for checks.
    class Events : List<string>
    {
        /// <summary>
        /// Overwritten by each event that passes a change record; onChangeMax passes only the old
        /// and new max, so it leaves this alone.
        /// </summary>
        public ResourceChangeRecord last;

        public Events(Resource r)
        {
            r.onFirstGain += c => Add("first", c);
            r.onGain += c => Add("gain", c);
            r.onLose += c => Add("lose", c);
            r.onChangeAmount += c => Add("change", c);
            r.onBecomeMax += c => Add("max", c);
            r.onBecomeZero += c => Add("zero", c);
            r.onPushedMax += c => Add("pushMax", c);
            r.onPushedZero += c => Add("pushZero", c);
            r.onChangeMax += (o, n) => Add("setMax " + o + ">" + n);
        }

        void Add(string name, ResourceChangeRecord c) { Add(name); last = c; }

        /// <summary>
        /// Clearing here is what keeps each assertion limited to the events raised after the
        /// previous Take or Clear.
        /// </summary>
        public string Take() { string s = string.Join(",", this); Clear(); return s; }
    }

    // Job 16: gain and lose against the max and zero bounds, with their events and records.
    [Fact]
    public void GainAndLoseClampAtTheBoundsAndRaiseEventsInOrder()
    {
        var r = new Resource(8, 10);
        var ev = new Events(r);

        // 8 + 5 = 13 is cut to the max of 10. The gain still reports success, and pushMax fires
        // because the request went past the bound.
        Assert.True(r.Gain(5));
        Assert.Equal(10, r.amount);
        Assert.Equal("gain,change,max,pushMax", ev.Take());
        // The record keeps the requested 5, not the 2 that was actually added.
        Assert.Equal((8, 5, 10), (ev.last.startAmount, ev.last.changeAmount, ev.last.resultAmount));

        // At the max, a gain changes nothing and returns false, but pushMax still fires on its
        // own.
        Assert.False(r.Gain());
        Assert.Equal("pushMax", ev.Take());

        // 10 - 13 is cut to 0; changeAmount holds the signed request, -13.
        Assert.True(r.Lose(13));
        Assert.Equal(0, r.amount);
        Assert.Equal("lose,change,zero,pushZero", ev.Take());
        Assert.Equal((10, -13, 0), (ev.last.startAmount, ev.last.changeAmount, ev.last.resultAmount));

        Assert.False(r.Lose());
        Assert.Equal("pushZero", ev.Take());

        Assert.True(r.Gain(2));
        // "first" fires before "gain" when the amount rises from zero.
        Assert.Equal("first,gain,change", ev.Take());
        Assert.True(r.LoseAll());
        // A second LoseAll at zero returns false and raises no events, not even pushZero; the
        // string below holds only the first LoseAll and the Gain.
        Assert.False(r.LoseAll());
        Assert.True(r.Gain());
        Assert.Equal("lose,change,zero,first,gain,change", ev.Take());
    }

    [Fact]
    public void PastMaxAndNegativeFlagsLiftTheBounds()
    {
        // With both flags set, 8 + 5 = 13 stays above the max of 10, and 13 - 20 = -7 stays below
        // zero.
        var r = new Resource(8, 10, canGoPastMax: true, canGoNegative: true);
        Assert.True(r.Gain(5));
        Assert.Equal(13, r.amount);
        Assert.False(r.isAtMax);
        Assert.True(r.Lose(20));
        Assert.Equal(-7, r.amount);
        // At -7 even a cost of 1 can't be afforded.
        Assert.False(r.CanAfford(1));

        // The amount -7 is set to 9, above the new max of 5, and FillToMax leaves it at 9 instead
        // of lowering it to 5.
        r.SetMax(5);
        r.SetAmount(9);
        r.FillToMax();
        Assert.Equal(9, r.amount);
    }

    [Fact]
    public void SetAmountClampsAndRaisesChangeBeforeGainOrLose()
    {
        var r = new Resource(0, 10);
        var ev = new Events(r);

        r.SetAmount(4);
        // SetAmount raises "change" before "gain", and rising from zero here raises no "first".
        Assert.Equal("change,gain", ev.Take());
        // Setting the amount it already has raises nothing.
        r.SetAmount(4);
        Assert.Empty(ev);

        // -4 is cut to 0; unlike Lose, no pushZero fires.
        r.SetAmount(-4);
        Assert.Equal(0, r.amount);
        Assert.Equal("change,lose,zero", ev.Take());
        // changeAmount is the difference actually applied, 4 to 0 = -4, and below 0 to 10 = 10,
        // not the difference to the requested 30.
        Assert.Equal(-4, ev.last.changeAmount);

        r.SetAmount(30);
        Assert.Equal(10, r.amount);
        Assert.Equal("change,gain,max", ev.Take());
        Assert.Equal(10, ev.last.changeAmount);
    }

    [Fact]
    public void MaxChangesMoveTheAmountByTheirBehaviourBeforeChangeMax()
    {
        var r = new Resource(12, 20);
        var ev = new Events(r);

        // With the default behaviour, lowering the max from 20 to 10 pulls the amount of 12 down
        // to 10; the amount events come before setMax.
        r.SetMax(10);
        Assert.Equal(10, r.amount);
        Assert.Equal("change,lose,max,setMax 20>10", ev.Take());

        // Setting the max to its current value raises nothing, whatever the behaviour.
        r.SetMax(10, ResourceMaxBehaviour.FillToMax);
        Assert.Empty(ev);

        r.SetAmount(5);
        ev.Clear();
        // GainDifference adds the 5 the max grew by, 5 to 10, and raises "gain" before "change",
        // the reverse of SetAmount.
        r.SetMax(15, ResourceMaxBehaviour.GainDifference);
        Assert.Equal(10, r.amount);
        Assert.Equal("gain,change,setMax 10>15", ev.Take());

        // Lowering the max to 8 still cuts the amount of 10 down to 8.
        r.SetMax(8, ResourceMaxBehaviour.GainDifference);
        Assert.Equal(8, r.amount);
        ev.Clear();

        // FillToMax raises the amount to the new max, 8 to 12.
        r.SetMax(12, ResourceMaxBehaviour.FillToMax);
        Assert.Equal(12, r.amount);
        Assert.Equal("change,gain,max,setMax 8>12", ev.Take());

        // GainMax raises the max by 3 and leaves the amount at 12; LoseMax takes 20 from 15, the
        // max stops at 0, and the amount follows it down.
        r.GainMax(3);
        Assert.Equal((12, 15), (r.amount, r.max));
        r.LoseMax(20);
        Assert.Equal((0, 0), (r.amount, r.max));

        var unbounded = new Resource(5, 10);
        // A max of -1 is stored as it is and leaves the amount of 5 alone.
        unbounded.SetMax(-1);
        Assert.Equal((5, -1), (unbounded.amount, unbounded.max));
    }
}
