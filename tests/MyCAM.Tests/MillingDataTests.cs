/*
 * Builds hole preforms under one shared scene node and tests the milling order of C_MillingData,
 * both automatic and manual through its Sorting. It also checks how grouped preforms come out in
 * table coordinates, how C_Sort numbers and moves preforms, and how C_FreeSpace counts clamp slots
 * for a span.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.Project;
using MyCAM.Tools;
using Xunit;

namespace MyCAM.Tests;

// C_MillingData is built with a null view: the program makes it only inside C_View's constructor,
// which needs a WPF viewport, and the paths tested here never touch the view.
public class MillingDataTests
{
    private readonly ModelPrs_SceneNode root = new();

    /// <summary>
    /// Every hole is 6 deep at Z 0. A tool is attached only when an Id is given.
    /// </summary>
    private C_Preform Hole(double x, double y = 0, double angle = 0, int? tool = null)
    {
        C_Preform hole = new(root, C_Preform.TypeOfPreform.Hole,
            [new Parameter("Angle", angle), new Parameter("Depth", 6), new Parameter("X", x), new Parameter("Y", y), new Parameter("Z", 0)]);
        if (tool != null)
            hole.myTool = new C_CustomTool { Id = tool.Value };
        return hole;
    }

    [Fact]
    public void GetPreformsOrdersByToolAngleAndXOrByTheManualIndex()
    {
        C_MillingData data = new(null!);
        C_Preform a = Hole(100, tool: 2), b = Hole(200, angle: 90, tool: 1), c = Hole(300, tool: 1), d = Hole(900);
        foreach (C_Preform p in new[] { a, b, c, d })
            data.Insert(p);

        // d, the one hole with no tool, comes first. Tool 1 goes before tool 2. Within tool 1, c
        // at angle 0 precedes b at angle 90, although b's X is smaller.
        Assert.Equal([d, c, b, a], data.GetPreforms());

        data.AutomaticSort = false;
        // The manual order is the insertion order.
        Assert.Equal([a, b, c, d], data.GetPreforms());

        data.Sorting.Move(d, 0);
        data.Remove(b);
        // Removing b from the data also drops it from the manual order.
        Assert.Equal([d, a, c], data.GetPreforms());
    }

    [Fact]
    public void GetPreformsPlacesGroupMembersAtTableCoordinates()
    {
        C_MillingData data = new(null!);
        C_Preform hole = Hole(50);
        C_Preform group = new(root, [Hole(100, 10)]);
        group.Move(1000, 5, 0);
        data.Insert(hole);
        data.Insert(group);
        data.AutomaticSort = false;

        List<C_Preform> preforms = data.GetPreforms();

        // The member keeps its place in the manual order.
        Assert.Equal(hole, preforms[0]);
        C_Preform member = preforms[1];
        // The member at (100, 10) in a group moved by (1000, 5) comes out at (1100, 15).
        Assert.Equal((1100.0, 15.0), (member.GetParameter("X"), member.GetParameter("Y")));
        // The member held by the group keeps its own X.
        Assert.Equal(100, group.ListOfPreforms[0].GetParameter("X"));
        // In the manual order, the group has been replaced by its member.
        Assert.Equal([hole, group.ListOfPreforms[0]], data.Sorting.SortedPreforms);
    }

    [Fact]
    public void SortingNumbersNewPreformsAndKeepsGapsOnRemove()
    {
        C_Sort sort = new();
        C_Preform a = Hole(1), b = Hole(2), c = Hole(3);
        sort.Add(a);
        sort.Add(b);
        sort.Add(c);
        Assert.Equal([0, 1, 2], sort.SortedPreforms.Select(x => x.Index));

        sort.Remove(b);
        // Removing b leaves c at index 2, with a gap at 1.
        Assert.Equal([0, 2], sort.SortedPreforms.Select(x => x.Index));

        C_Preform d = Hole(4);
        sort.Add(d);
        Assert.Equal([a, c, d], sort.SortedPreforms);
        // Adding renumbers the list, so the gap closes.
        Assert.Equal([0, 1, 2], sort.SortedPreforms.Select(x => x.Index));
    }

    [Fact]
    public void SortingMovesStayInsideTheList()
    {
        C_Sort sort = new();
        C_Preform a = Hole(1), b = Hole(2), c = Hole(3);
        foreach (C_Preform p in new[] { a, b, c })
            sort.Add(p);

        sort.Up(a);
        sort.Down(c);
        // Up on the first preform and Down on the last do nothing.
        Assert.Equal([a, b, c], sort.SortedPreforms);

        sort.Up(c);
        Assert.Equal([a, c, b], sort.SortedPreforms);
        sort.Down(a);
        Assert.Equal([c, a, b], sort.SortedPreforms);

        sort.Move(c, 9);
        // A target past the end puts c last, and the indices are renumbered.
        Assert.Equal([a, b, c], sort.SortedPreforms);
        Assert.Equal([0, 1, 2], sort.SortedPreforms.Select(x => x.Index));

        // A preform that is not in the list moves nowhere.
        sort.Down(Hole(4));
        Assert.Equal([a, b, c], sort.SortedPreforms);
    }

    [Fact]
    public void FreeSpaceSlotsCloseOnceTheSpanHoldsItsClamps()
    {
        // Clamps 100 wide fit 3 times in a span of 250 (a clamp may start at Finish).
        C_FreeSpace wide = new(root, 100, 350, 100, 50, 40, -25, 20);
        // Middle is the midpoint of 100 and 350.
        Assert.Equal((3, 225.0), (wide.ClampsQuantity, wide.Middle));
        wide.StartEmpty = false;
        // With room for three clamps, filling the start leaves middle and finish open.
        Assert.Equal((false, true, true), (wide.StartEmpty, wide.MiddleEmpty, wide.FinishEmpty));

        // A span of 50 holds one clamp, so filling any one slot closes all three.
        C_FreeSpace narrow = wide.Clone(100, 150);
        Assert.Equal(1, narrow.ClampsQuantity);
        narrow.MiddleEmpty = false;
        Assert.Equal((false, false, false), (narrow.StartEmpty, narrow.MiddleEmpty, narrow.FinishEmpty));
    }
}
