using MyCAM.Optimizers.Anchors;
using Xunit;

namespace MyCAM.Tests;

public class AnchorTests
{
    private static double Moved(C_Anchor.TypeOfAnchor type, bool rightSide)
    {
        C_Anchor anchor = new();
        anchor.Set(type, 200, 1000, rightSide);
        Assert.Equal(200, anchor.GetPosition(1000, rightSide));
        return anchor.GetPosition(1500, rightSide);
    }

    [Fact]
    public void LengthChangeMovesThePositionByItsAnchor()
    {
        // Left keeps the distance from the profile's left end, Right from its right end; the right
        // side's positions are mirrored. Proportional keeps the fraction (200 of 1000 -> 300 of 1500).
        Assert.Equal(200, Moved(C_Anchor.TypeOfAnchor.Left, false));
        Assert.Equal(700, Moved(C_Anchor.TypeOfAnchor.Left, true));
        Assert.Equal(700, Moved(C_Anchor.TypeOfAnchor.Right, false));
        Assert.Equal(200, Moved(C_Anchor.TypeOfAnchor.Right, true));
        Assert.Equal(300, Moved(C_Anchor.TypeOfAnchor.Proportional, false));
        Assert.Equal(300, Moved(C_Anchor.TypeOfAnchor.Proportional, true));
        Assert.Equal(200, Moved(C_Anchor.TypeOfAnchor.None, true));
    }

    [Fact]
    public void GetPositionStoresTheLengthThatLaterSetsUse()
    {
        C_Anchor anchor = new();
        anchor.Set(C_Anchor.TypeOfAnchor.Right, 200, 1000);
        Assert.Equal(700, anchor.GetPosition(1500, false));

        // No length given: the 1500 stored by GetPosition is used, 100 from the right end.
        anchor.Set(C_Anchor.TypeOfAnchor.Right, 1400);
        Assert.Equal(1500, anchor.Length);
        Assert.Equal(1900, anchor.GetPosition(2000, false));
    }

    [Fact]
    public void GetTypeAndGetIndexMapTheAnchorNames()
    {
        Assert.Equal(C_Anchor.TypeOfAnchor.Proportional, C_Anchor.GetType("Proportional"));
        Assert.Equal(C_Anchor.TypeOfAnchor.None, C_Anchor.GetType("Middle"));
        Assert.Equal(C_Anchor.TypeOfAnchor.None, C_Anchor.GetType("left"));
        Assert.Equal(3, new C_Anchor { Type = C_Anchor.GetType("Proportional") }.GetIndex());
        Assert.Equal(0, new C_Anchor().GetIndex());
    }
}
