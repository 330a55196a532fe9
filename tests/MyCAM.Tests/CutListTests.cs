/*
 * Exercises the static cut list C_ListOfCuts. Each test starts from an empty list with no
 * selection and counts OnProjectChange raises through Count. Dispose puts the saved bars and
 * selection back and unsubscribes. Bars fills the list, Select picks a cut of a bar, and
 * AssertSelected checks both selected objects by reference. The tests cover change counts, bar
 * Refresh, and moving the selection across bars.
 */
using MyCAM.CuttingAndMilling;
using Xunit;

namespace MyCAM.Tests;

/// <summary>
/// C_ListOfCuts is static: this collection saves it, starts each test empty and puts it back.
/// </summary>
[CollectionDefinition("ListOfCuts")]
public class ListOfCutsCollection;

[Collection("ListOfCuts")]
public class CutListTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this copy is taken before the Clear
    /// below. The spread makes a separate list, so that Clear leaves it intact.
    /// </summary>
    private readonly List<C_Bar> savedBars = [.. C_ListOfCuts.ListOfBars];
    private readonly C_Bar? savedBar = C_ListOfCuts.SelectedBar;
    private readonly C_Cut? savedCut = C_ListOfCuts.SelectedCut;
    /// <summary>
    /// xUnit creates a new instance for each test, so the count starts at zero in every test.
    /// </summary>
    private int changes;

    public CutListTests()
    {
        C_ListOfCuts.ListOfBars.Clear();
        C_ListOfCuts.SelectedBar = null;
        C_ListOfCuts.SelectedCut = null;
        C_ListOfCuts.OnProjectChange += Count;
    }

    public void Dispose()
    {
        // The event is static, so without this a handler from a finished test would go on
        // counting.
        C_ListOfCuts.OnProjectChange -= Count;
        C_ListOfCuts.ListOfBars.Clear();
        C_ListOfCuts.ListOfBars.AddRange(savedBars);
        C_ListOfCuts.SelectedBar = savedBar;
        C_ListOfCuts.SelectedCut = savedCut;
    }

    private void Count() => changes++;

    /// <summary>Bars holding cuts with the given lengths; a negative length marks a cut done.</summary>
    private static C_Bar[] Bars(params double[][] lengths)
    {
        foreach (double[] bar in lengths)
        {
            C_ListOfCuts.ListOfBars.Add(new C_Bar
            {
                ListOfCuts = [.. bar.Select(x => new C_Cut { Length = Math.Abs(x), IsDone = x < 0 })]
            });
        }
        // This returns the whole list, so the bars match the arguments in order only because the
        // constructor left the list empty.
        return [.. C_ListOfCuts.ListOfBars];
    }

    private static void Select(C_Bar bar, int cut) => C_ListOfCuts.ChangeSelection(bar.ListOfCuts[cut], bar);

    private static void AssertSelected(C_Bar bar, int cut)
    {
        Assert.Same(bar, C_ListOfCuts.SelectedBar);
        Assert.Same(bar.ListOfCuts[cut], C_ListOfCuts.SelectedCut);
    }

    [Fact]
    public void AddingAndRemovingBarsAndCutsRaisesOnProjectChange()
    {
        C_ListOfCuts.Add();
        C_ListOfCuts.Add();
        C_Bar first = C_ListOfCuts.ListOfBars[0], second = C_ListOfCuts.ListOfBars[1];
        first.Add();
        first.Add();
        second.Add();
        // Five changes: two bars added and three cuts added, one raise per Add.
        Assert.Equal(5, changes);
        Assert.Equal(400, first.ListOfCuts[1].Length);

        first.Remove();
        Assert.Single(first.ListOfCuts);
        C_Cut kept = first.ListOfCuts[0];
        C_ListOfCuts.Remove(second.ListOfCuts[0]);
        Assert.Empty(second.ListOfCuts);
        Assert.Same(kept, Assert.Single(first.ListOfCuts));
        // Seven: one for the cut removed by first.Remove() and one for C_ListOfCuts.Remove(cut),
        // which finds the bar holding the cut.
        Assert.Equal(7, changes);

        // Nothing to remove: no change is raised.
        second.Remove();
        // Neither this cut nor the bar below is in the list.
        C_ListOfCuts.Remove(new C_Cut());
        C_ListOfCuts.Remove(new C_Bar());
        Assert.Equal(7, changes);

        C_ListOfCuts.Remove(first);
        Assert.Same(second, Assert.Single(C_ListOfCuts.ListOfBars));
        C_ListOfCuts.Remove();
        C_ListOfCuts.Remove();
        Assert.Empty(C_ListOfCuts.ListOfBars);
        // Nine: Remove(first) and the first Remove() each raise once. The second Remove() finds
        // the list empty and raises nothing.
        Assert.Equal(9, changes);
    }

    [Fact]
    public void RefreshMarksABarWhoseCutsExceedItsLength()
    {
        C_Bar bar = new() { ListOfCuts = [new C_Cut { Length = 400 }, new C_Cut { Length = 2600 }] };
        // The asserts imply a bar 7000 long with nothing allowed between cuts: 7000 − 400 − 2600 =
        // 4000.
        bar.Refresh();
        Assert.True(bar.IsOk);
        Assert.Equal(4000, bar.Remnant.Length);
        Assert.True(bar.Remnant.IsRemnant);
        Assert.DoesNotContain(bar.Remnant, bar.ListOfCuts);

        bar.ListOfCuts.Add(new C_Cut { Length = 4000.5 });
        bar.Refresh();
        // 3000 + 4000.5 exceeds the bar, and the remnant keeps the 4000 from the previous Refresh.
        Assert.False(bar.IsOk);
        Assert.Equal(4000, bar.Remnant.Length);

        bar.ListOfCuts[2].Length = 4000;
        bar.Refresh();
        Assert.True(bar.IsOk);
        // 400 + 2600 + 4000 fills the bar exactly, which still counts as fitting.
        Assert.Equal(0, bar.Remnant.Length);
    }

    [Fact]
    public void SelectNextAndPreviousWalkThroughTheCutsOfAllBars()
    {
        C_Bar[] b = Bars([1, 2], [], [3]);

        // With nothing selected, SelectNext takes the first cut. From the last cut of b[0] it
        // skips the empty b[1], and at the very last cut it stays put.
        C_ListOfCuts.SelectNext();
        AssertSelected(b[0], 0);
        C_ListOfCuts.SelectNext();
        AssertSelected(b[0], 1);
        C_ListOfCuts.SelectNext();
        AssertSelected(b[2], 0);
        C_ListOfCuts.SelectNext();
        AssertSelected(b[2], 0);

        C_ListOfCuts.SelectPrevious();
        AssertSelected(b[0], 1);
        C_ListOfCuts.SelectPrevious();
        C_ListOfCuts.SelectPrevious();
        AssertSelected(b[0], 0);

        // With nothing selected, SelectPrevious starts from the last cut.
        C_ListOfCuts.SelectionNull();
        C_ListOfCuts.SelectPrevious();
        AssertSelected(b[2], 0);
    }

    [Fact]
    public void SelectNextOnlyNotDoneSkipsDoneCutsInTheFollowingBars()
    {
        C_Bar[] b = Bars([1, -2], [-3, -4], [-5, 6]);

        Select(b[0], 0);
        // The done cut b[0][1] is still taken, because it is in the same bar. Next, all of b[1]
        // and the done b[2][0] are skipped.
        C_ListOfCuts.SelectNext(true);
        AssertSelected(b[0], 1);
        C_ListOfCuts.SelectNext(true);
        AssertSelected(b[2], 1);
    }

    [Fact]
    public void SelectUpAndDownKeepTheCutIndexOrTakeTheLastCut()
    {
        C_Bar[] b = Bars([1, 2], [3, 4, 5], [6]);

        Select(b[1], 0);
        // Index 0 exists in b[0] and is kept. From index 2, b[0] has only two cuts, so its last
        // cut is taken. In the top bar, up stays put.
        C_ListOfCuts.SelectUp();
        AssertSelected(b[0], 0);
        Select(b[1], 2);
        C_ListOfCuts.SelectUp();
        AssertSelected(b[0], 1);
        C_ListOfCuts.SelectUp();
        AssertSelected(b[0], 1);

        // From b[0][1] down keeps index 1 in b[1]. From there b[2] has one cut, so it is taken. In
        // the last bar, down stays put.
        C_ListOfCuts.SelectDown();
        AssertSelected(b[1], 1);
        C_ListOfCuts.SelectDown();
        AssertSelected(b[2], 0);
        C_ListOfCuts.SelectDown();
        AssertSelected(b[2], 0);

        // With nothing selected, up starts from the last cut and down from the first.
        C_ListOfCuts.SelectionNull();
        C_ListOfCuts.SelectUp();
        AssertSelected(b[2], 0);
        C_ListOfCuts.SelectionNull();
        C_ListOfCuts.SelectDown();
        AssertSelected(b[0], 0);
    }

    [Fact]
    public void SelectUpAndDownSkipBarsWithNoCuts()
    {
        C_Bar[] b = Bars([1, 2], [], [3]);

        Select(b[2], 0);
        C_ListOfCuts.SelectUp();
        AssertSelected(b[0], 0);
        C_ListOfCuts.SelectDown();
        AssertSelected(b[2], 0);
    }

    [Fact]
    public void ChangeSelectionWithoutABarPicksTheBarHoldingTheCut()
    {
        C_Bar[] b = Bars([1], [2, 3]);

        C_ListOfCuts.ChangeSelection(b[1].ListOfCuts[1]);
        AssertSelected(b[1], 1);
        Assert.True(C_ListOfCuts.IsSomethingSelected());
        // One change is raised by the selection itself.
        Assert.Equal(1, changes);

        // A cut held by no bar leaves no bar selected.
        C_ListOfCuts.ChangeSelection(new C_Cut());
        Assert.Null(C_ListOfCuts.SelectedBar);
        Assert.False(C_ListOfCuts.IsSomethingSelected());
    }
}
