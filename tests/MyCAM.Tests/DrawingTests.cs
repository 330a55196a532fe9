/*
 * Writes a minimal DXF holding one closed four-vertex LWPOLYLINE and loads it into C_Drawing. It
 * reads a boolean property of that entity before and after Process in both modes and expects it
 * unchanged. The false mode must yield four G-code entities.
 */
using MyCAM.MyCAD;
using Xunit;

namespace MyCAM.Tests;

public class DrawingTests
{
    [Fact]
    public void ProcessLeavesAClosedOutlineItsOwnDirection()
    {
        // A counter-clockwise 40 by 20 outline, as an imported preform's DXF holds it.
        string file = Path.ChangeExtension(Path.GetTempFileName(), "dxf");
        File.WriteAllText(file, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "LWPOLYLINE", "8", "0", "90", "4", "70", "1",
            "10", "0", "20", "0", "10", "40", "20", "0", "10", "40", "20", "20", "10", "0", "20", "20", "0", "ENDSEC", "0", "EOF", ""));
        C_Drawing drawing = new(file);
        // The handle is taken once, before Process, so both checks look at the same entity.
        IntPtr outline = Lcad.BlockGetFirstEnt(drawing.hBlck);
        bool clockwise = Lcad.PropGetBool(outline, 5308);

        drawing.Process(3, true);
        Assert.Equal(clockwise, Lcad.PropGetBool(outline, 5308));

        drawing.Process(3, false);
        Assert.Equal(clockwise, Lcad.PropGetBool(outline, 5308));
        Assert.Equal(4, drawing.ListOfGCodeEntities.Count);
    }
}
