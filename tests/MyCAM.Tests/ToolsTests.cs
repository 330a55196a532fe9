/*
 * Covers the tool catalog. Create rebuilds a parameter list to suit a tool type, GetTools filters
 * the catalog for a preform type and its sizes, a spindle tool sizes its box, a custom tool
 * follows the catalog entry that has its Id, and DeleteExistent frees a loader slot. The tests
 * build their tools into the static catalog through Tool.
 */
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.Draw.Spindle;
using MyCAM.Tools;
using Xunit;

namespace MyCAM.Tests;

/// <summary>
/// C_Tools.ListOfTools is static: each test starts from an empty list and the old one is put back.
/// </summary>
public class ToolsTests : IDisposable
{
    private readonly List<C_Tool> saved = [.. C_Tools.ListOfTools];

    public ToolsTests() => C_Tools.ListOfTools.Clear();

    public void Dispose()
    {
        C_Tools.ListOfTools.Clear();
        C_Tools.ListOfTools.AddRange(saved);
    }

    private static C_Tool Tool(int id, C_Tool.TypeOfTool type, string name, double value)
    {
        // The parameters are built for the type from an empty list, and then one value is set. The
        // tool is added to the catalog so GetTools and custom tools can find it.
        C_Tool tool = new() { Id = id, Name = $"T{id}", Type = type, ListOfParameters = C_Tool.Create(type, []) };
        tool.ChangeParameter(name, value);
        C_Tools.ListOfTools.Add(tool);
        return tool;
    }

    private static int[] Ids(C_Preform.TypeOfPreform type, params (string Name, double Value)[] parameters)
    {
        return [.. C_Tools.GetTools(type, [.. parameters.Select(p => new Parameter(p.Name, p.Value))]).Select(t => t.Id)];
    }

    [Fact]
    public void ChangingTheToolTypeRebuildsItsParametersKeepingTheValues()
    {
        // A new tool is a mill with defaults; the tool window then changes type on the same list.
        C_Tool tool = new(true);

        // Reading through the tool after the list has been rebuilt shows that existing values such
        // as Length 70 and ToolHolder 69 survive a type change, while a newly added CutLength
        // reads 0.
        List<Parameter> list = C_Tool.Create(C_Tool.TypeOfTool.Drilling, tool.ListOfParameters);
        Assert.Equal(["ToolHolder", "Diameter", "Length"], list.Select(p => p.Name));
        Assert.Equal(70, tool.GetParameter("Length"));

        C_Tool.Create(C_Tool.TypeOfTool.MillingDisk, list);
        Assert.Equal(["ToolHolder", "Diameter", "Length", "CutDiameter", "CutLength"], list.Select(p => p.Name));
        Assert.Equal(69, tool.GetParameter("ToolHolder"));
        Assert.Equal(0, tool.GetParameter("CutLength"));

        C_Tool.Create(C_Tool.TypeOfTool.Milling, list);
        Assert.Equal(["ToolHolder", "Diameter", "Length", "CutLength"], list.Select(p => p.Name));
    }

    [Fact]
    public void GetToolsPicksTheToolsThatFitTheOperation()
    {
        Tool(1, C_Tool.TypeOfTool.Milling, "Diameter", 6);
        Tool(2, C_Tool.TypeOfTool.Milling, "Diameter", 10);
        Tool(3, C_Tool.TypeOfTool.Drilling, "Diameter", 5);
        Tool(4, C_Tool.TypeOfTool.MillingDisk, "CutLength", 20);
        Tool(5, C_Tool.TypeOfTool.MillingDisk, "CutLength", 40);

        // A hole takes the two mills and the drill but no disk. A circle of 8 takes only the 6
        // mill, while a slot of 10 takes the 10 mill as well. A rectangle is limited by its
        // smaller side, since 10 by 6 and 6 by 10 both give only the 6 mill. Side milling 30 deep
        // takes only disk 4, with CutLength 20. An imported shape takes only the mills.
        Assert.Equal([1, 2, 3], Ids(C_Preform.TypeOfPreform.Hole));
        Assert.Equal([1], Ids(C_Preform.TypeOfPreform.Circle, ("Diameter", 8)));
        Assert.Equal([1, 2], Ids(C_Preform.TypeOfPreform.Slot, ("Diameter", 10)));
        Assert.Equal([1], Ids(C_Preform.TypeOfPreform.KeySlot, ("MaDiameter", 12), ("MiDiameter", 6)));
        Assert.Equal([1], Ids(C_Preform.TypeOfPreform.Rectangle, ("Width", 10), ("Height", 6)));
        Assert.Equal([1], Ids(C_Preform.TypeOfPreform.Rectangle, ("Width", 6), ("Height", 10)));
        Assert.Equal([1, 2], Ids(C_Preform.TypeOfPreform.Rectangle, ("Width", 12), ("Height", 10)));
        Assert.Equal([4], Ids(C_Preform.TypeOfPreform.SideMilling, ("Depth", 30)));
        Assert.Equal([1, 2], Ids(C_Preform.TypeOfPreform.Imported));
    }

    [Fact]
    public void AMillsBoxReachesFromItsCutToTheTopOfItsShank()
    {
        C_Tool tool = Tool(1, C_Tool.TypeOfTool.Milling, "Length", 50);
        tool.ChangeParameter("CutLength", 20);

        C_SpindleTool spindleTool = new(new cadex.ModelPrs_SceneNode(), tool);

        // With Length 50 and CutLength 20, the box spans 50 in Z, not 70.
        Assert.Equal(50, spindleTool.myBox.ZRange(), 6);
    }

    [Fact]
    public void CustomToolCopiesAndFollowsTheCatalogToolWithItsId()
    {
        Tool(3, C_Tool.TypeOfTool.Milling, "Diameter", 6).LoaderId = 2;
        Tool(7, C_Tool.TypeOfTool.Drilling, "Diameter", 5).LoaderId = 4;
        // This constructor sets no Id, and with ids 3 and 7 already in the catalog the new tool
        // gets 8.
        C_Tool tool = new("Mill 8", C_Tool.TypeOfTool.Milling, 18000, 1200, 300, true, true, 40, false, 0, []);
        Assert.Equal(8, tool.Id);
        C_Tools.ListOfTools.Add(tool);

        // The custom tool looks its catalog tool up by Id on each read: changing its own RPM
        // leaves the catalog's 18000 alone, and once the catalog entry is removed Tool is null.
        C_CustomTool custom = new(8);
        Assert.Same(tool, custom.Tool);

        custom.RPM = 9000;
        Assert.Equal(18000, custom.Tool.RPM);
        C_Tools.ListOfTools.Remove(tool);
        Assert.Null(custom.Tool);

        // Freeing a loader slot takes only that slot's tool out of the loader.
        C_Tools.DeleteExistent(4);
        Assert.Equal([true, false], C_Tools.ListOfTools.Select(t => t.IsInLoader));
    }
}
