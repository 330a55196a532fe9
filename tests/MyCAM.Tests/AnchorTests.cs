using MyCAM.Optimizers.Anchors;
using Xunit;

namespace MyCAM.Tests;

public class AnchorTests
{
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
}
