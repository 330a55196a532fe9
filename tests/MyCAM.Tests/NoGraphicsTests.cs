/*
 * Exercises the graphics-free milling model, where preforms carry named parameters and a tool and
 * sit on a profile of a set length inside milling data. Each test builds fresh objects through the
 * two helpers, so the tests share no state. They check how Update re-places anchored preforms, how
 * clone, remove, get and distribute find a preform by its Index, how parameters are looked up by
 * name, and how deeply Clone copies a preform.
 */
using MyCAM.Classes;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw.Preforms;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using Xunit;

namespace MyCAM.Tests;

public class NoGraphicsTests
{
    /// <summary>
    /// X is used both as the anchor position and as the X parameter, so anchoring starts from where
    /// the preform already sits. The anchor length of 1000 matches the profile length most tests
    /// pass to Data.
    /// </summary>
    private static NG_Preform Preform(int index, double x, C_Anchor.TypeOfAnchor anchor = C_Anchor.TypeOfAnchor.None)
    {
        return new NG_Preform
        {
            Index = index,
            AnchorType = anchor,
            AnchorPosition = x,
            AnchorLength = 1000,
            ListOfParameters = [new Parameter("X", x), new Parameter("Y", 10)],
            myTool = new C_CustomTool(),
        };
    }

    /// <summary>
    /// The preforms are appended in argument order, so a preform's list position follows its place
    /// in the call.
    /// </summary>
    private static NG_MillingData Data(double length, params NG_Preform[] preforms)
    {
        NG_MillingData data = new() { Profile = new NG_Profile { Length = length } };
        data.ListOfPreforms.AddRange(preforms);
        return data;
    }

    [Fact]
    public void UpdatePlacesAnchoredPreformsAlongTheProfile()
    {
        NG_MillingData data = Data(1000, Preform(1, 200, C_Anchor.TypeOfAnchor.Right), Preform(2, 250, C_Anchor.TypeOfAnchor.Proportional));

        // With the profile going from 1000 to 1500, the Right-anchored preform keeps its 800 gap
        // to the end: 1500 - (1000 - 200) = 700. The Proportional one scales: 250 / 1000 * 1500 =
        // 375.
        data.Profile.Length = 1500;
        data.Update();

        Assert.Equal(700, data.GetPreformById(1).GetParameter("X"));
        Assert.Equal(375, data.GetPreformById(2).GetParameter("X"));
    }

    [Fact]
    public void CloneAndRemoveByIdTouchOnlyTheMatchingPreform()
    {
        NG_MillingData data = Data(1000, Preform(1, 200), Preform(2, 400));

        // The clone is appended after the existing preforms and keeps X 200, but its Index is -1,
        // so later lookups by id never find it.
        NG_Preform clone = data.ClonePreformById(1);
        Assert.Equal(3, data.ListOfPreforms.Count);
        Assert.Same(clone, data.ListOfPreforms[2]);
        Assert.Equal(-1, clone.Index);
        Assert.Equal(200, clone.GetParameter("X"));

        // Whatever comes back for an id that matches no preform is not added to the list.
        NG_Preform missing = data.ClonePreformById(9);
        Assert.DoesNotContain(missing, data.ListOfPreforms);
        Assert.Equal(3, data.ListOfPreforms.Count);

        // Removing an id that matches no preform leaves the list unchanged.
        data.RemovePreformById(9);
        Assert.Equal(3, data.ListOfPreforms.Count);
        data.RemovePreformById(2);
        Assert.DoesNotContain(data.ListOfPreforms, x => x.Index == 2);
        Assert.Equal(2, data.ListOfPreforms.Count);

        Assert.Null(data.GetPreformById(9));
    }

    [Fact]
    public void DistributePreformByIdSpreadsCopiesBetweenTheMargins()
    {
        NG_MillingData data = Data(1000, Preform(1, 200), Preform(2, 400));

        // Preform 1 is replaced by the copies while preform 2 stays first. With margin 50 the ends
        // are 50 and 1000 - 50 = 950, and the 900 between them in steps of 300 adds 350 and 650.
        data.DistributePreformById(1, 50, 300);

        // 1000 / 300 gives 3 divisions of the 900 between the margins: ends first, then the inner ones.
        Assert.Equal([400, 50, 950, 350, 650], data.ListOfPreforms.Select(x => x.GetParameter("X")));
        // Every copy has Index -1, so only the preform that was not distributed can still be found
        // by its id.
        Assert.Equal([2, -1, -1, -1, -1], data.ListOfPreforms.Select(x => x.Index));

        // A profile only twice the distance long gets just the two end copies.
        NG_MillingData shortData = Data(600, Preform(1, 200));
        // The end copies are 50 and 600 - 50 = 550.
        shortData.DistributePreformById(1, 50, 300);
        Assert.Equal([50, 550], shortData.ListOfPreforms.Select(x => x.GetParameter("X")));
    }

    [Fact]
    public void ParametersByNameUseTheFirstExactMatchAndIgnoreUnknownNames()
    {
        // Two parameters share the name X, so the test shows which one a lookup or a change
        // reaches.
        NG_Preform preform = new() { ListOfParameters = [new Parameter("X", 1), new Parameter("X", 2)] };

        Assert.Equal(1, preform.GetParameter("X"));
        Assert.Equal(0, preform.GetParameter("Z"));
        // The match is case-sensitive, so "x" misses X and the given default of 7 comes back,
        // where the call without a default gave 0.
        Assert.Equal(7, preform.GetParameter("x", 7));

        preform.ChangeParameter("X", 5);
        // Changing an unknown name adds no parameter: the list still holds two values, and Q then
        // returns the default.
        preform.ChangeParameter("Q", 3);

        Assert.Equal([5, 2], preform.ListOfParameters.Select(x => x.Value));
        Assert.Equal(-1, preform.GetParameter("Q", -1));
    }

    [Fact]
    public void CloneRebuildsParametersLayersToolAndGroupChildren()
    {
        NG_Preform group = Preform(4, 300);
        group.Type = C_Preform.TypeOfPreform.Group;
        group.myTool = new C_CustomTool { Id = 3, RPM = 18000 };
        group.ListOfLayers.Add(new NG_Layer(2, 1, 3));
        group.ListOfPreforms.Add(Preform(5, 20));
        group.YRef = new NG_Reference();
        group.ZRef = new NG_Reference();

        // The clone's X and layer depth are changed afterwards to prove that the original keeps
        // its own parameter and layer objects.
        NG_Preform clone = group.Clone();
        clone.ChangeParameter("X", 999);
        clone.ListOfLayers[0].Depth = 9;

        // The clone loses its id and both references, so it is tied to no Y or Z reference of the
        // original.
        Assert.Equal(-1, clone.Index);
        Assert.Null(clone.YRef);
        Assert.Null(clone.ZRef);
        Assert.Equal(300, group.GetParameter("X"));
        Assert.Equal(2, group.ListOfLayers[0].Depth);
        Assert.NotSame(group.myTool, clone.myTool);
        // The tool is a new object carrying the same Id and RPM.
        Assert.Equal((3, 18000.0), (clone.myTool!.Id, clone.myTool.RPM));
        Assert.NotSame(group.ListOfPreforms[0], clone.ListOfPreforms[0]);
        Assert.Equal(20, clone.ListOfPreforms[0].GetParameter("X"));

        // Only a group carries its children over.
        group.Type = C_Preform.TypeOfPreform.Rectangle;
        Assert.Empty(group.Clone().ListOfPreforms);

        // A preform without a tool gives a copy without one.
        group.myTool = null;
        Assert.Null(group.Clone().myTool);
    }
}
