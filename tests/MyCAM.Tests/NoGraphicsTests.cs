using MyCAM.Classes;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using Xunit;

namespace MyCAM.Tests;

public class NoGraphicsTests
{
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

    [Fact]
    public void UpdatePlacesAnchoredPreformsAlongTheProfile()
    {
        NG_MillingData data = new() { Profile = new NG_Profile { Length = 1000 } };
        data.ListOfPreforms.Add(Preform(1, 200, C_Anchor.TypeOfAnchor.Right));
        data.ListOfPreforms.Add(Preform(2, 250, C_Anchor.TypeOfAnchor.Proportional));

        data.Profile.Length = 1500;
        data.Update();

        Assert.Equal(700, data.GetPreformById(1).GetParameter("X"));
        Assert.Equal(375, data.GetPreformById(2).GetParameter("X"));
    }
}
