/*
 * Runs the Lua main.lua scripts of the Processor and Import folders through MoonSharp against the
 * static list of bars, with each file dialog replaced by a callback that returns a path in a
 * temporary folder. xUnit does not run tests of the ListOfCuts collection in parallel, so classes
 * in that collection do not change the shared list at the same time. Each test starts from an
 * empty list, and Dispose puts the old bars back and deletes the folder.
 */
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.Input;
using MyCAM.Output;
using MyCAM.Settings;
using MyCAM.Tools;
using Xunit;

namespace MyCAM.Tests;

/// <summary>
/// The list of cuts half of the Processor and Import scripts, run as C_OutputListOfCuts.Generate and
/// C_InputListOfCuts.Run set them up. Those two cannot be called here: they register Parameter and
/// C_Preform (WPF members) and read C_AppSettings.Current (a WPF timer), so AppSettings is left out.
/// </summary>
[Collection("ListOfCuts")]
public class ScriptsTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this copy captures the bars before
    /// the constructor clears them.
    /// </summary>
    private readonly List<C_Bar> saved = [.. C_ListOfCuts.ListOfBars];
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public ScriptsTests() => C_ListOfCuts.ListOfBars.Clear();

    public void Dispose()
    {
        C_ListOfCuts.ListOfBars.Clear();
        C_ListOfCuts.ListOfBars.AddRange(saved);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Walks up from the test output folder until it finds the folder holding MyCAM.sln. If no such
    /// folder exists, dir ends up null and FullName throws.
    /// </summary>
    private static string ScriptFile(string part)
    {
        DirectoryInfo? dir = new(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MyCAM.sln")))
            dir = dir.Parent;
        return Path.Combine(dir!.FullName, "002_MyCAM", "ProgramData", part, "src", "main.lua");
    }

    /// <summary>
    /// Every type the scripts touch is registered with UserData so that MoonSharp can expose its
    /// members. ListOfBars is the same list object, so the script's changes show up in C# directly.
    /// The paths get a trailing backslash, and the three ToScript calls add the settings as
    /// globals.
    /// </summary>
    private static Script NewScript(object myMethods)
    {
        Type[] types = [myMethods.GetType(), typeof(C_Bar), typeof(C_Cut), typeof(NG_MillingData), typeof(NG_Profile),
            typeof(NG_Preform), typeof(NG_Reference), typeof(C_GObject), typeof(C_CustomTool), typeof(C_Tool), typeof(C_Layer),
            typeof(C_Clamp), typeof(cadex.ModelData_Box), typeof(cadex.ModelData_Point), typeof(Draw.C_Draw),
            typeof(MyCAD.C_Drawing), typeof(C_AppSettings), typeof(C_ProfileTemplate), typeof(List<C_Bar>), typeof(List<C_Cut>),
            typeof(List<NG_Preform>), typeof(C_Preform.TypeOfPreform)];
        foreach (Type type in types)
            UserData.RegisterType(type);

        Script script = new();
        script.Globals["ListOfBars"] = C_ListOfCuts.ListOfBars;
        script.Globals["myMethods"] = myMethods;
        script.Globals["PathProcessor"] = C_Program.PathProcessor + @"\";
        script.Globals["PathImport"] = C_Program.PathImport + @"\";
        script.Globals["PathMacros"] = C_Program.PathMacros + @"\";
        C_MachineSettings.ToScript(script);
        C_ClampSettings.ToScript(script);
        C_ProfilesSettings.ToScript(script);
        return script;
    }

    /// <summary>The Processor's list of cuts, with SaveFileDialog (a WPF dialog) answering with a file.</summary>
    private void WriteWithProcessor(string file)
    {
        // The myMethods instance only gets its type registered. The script then sees a plain table
        // holding nothing but SaveFileDialog, and the callback ignores its arguments and returns
        // the file.
        Script script = NewScript(new myMethods());
        Table dialog = new(script);
        dialog["SaveFileDialog"] = DynValue.NewCallback((_, _) => DynValue.NewString(file));
        script.Globals["myMethods"] = dialog;
        script.DoFile(ScriptFile("Processor"));
    }

    /// <summary>The Import's list of cuts, with OpenFileDialog (a WPF dialog) answering with a file and the
    /// other calls going to the program's methods.</summary>
    private static int ReadWithImport(string file)
    {
        int changes = 0;
        // Counts how many times the import raises OnProjectChange. The handler is removed in
        // finally so the static event stops counting for later tests.
        C_ListOfCuts.OnProjectChangeEventHandler count = () => changes++;
        C_ListOfCuts.OnProjectChange += count;
        try
        {
            Script script = NewScript(new myMethodsListOfCuts());
            Table dialog = new(script);
            dialog["OpenFileDialog"] = DynValue.NewCallback((_, _) => DynValue.NewString(file));
            // The metatable answers any key the table lacks with a function that drops the table
            // passed by Lua's colon call and forwards the rest to the real object. A call
            // myMethods:K(a, b) thus becomes m[K](m, a, b), while OpenFileDialog is answered by
            // the table itself.
            dialog.MetaTable = script.DoString(
                "local m = myMethods return { __index = function(_, k) return function(_, ...) return m[k](m, ...) end end }").Table;
            script.Globals["myMethods"] = dialog;
            script.DoFile(ScriptFile("Import"));
        }
        finally
        {
            C_ListOfCuts.OnProjectChange -= count;
        }
        return changes;
    }

    private static string Describe(C_Cut cut) => $"{cut.Code} {cut.Length} {cut.LeftAng} {cut.RightAng}";

    [Fact]
    public void ImportReadsBarsAndCutsAndSkipsLinesThatDoNotFit()
    {
        string file = Path.Combine(folder, "cuts.csv");
        // The blank line, the line lacking a right angle, the bar number "x" and the bar length
        // "long" are all dropped. The B1 line without a quantity still gives one cut, and the last
        // line adds A2 to bar 1 through the bar number.
        File.WriteAllLines(file, [
            "bar;profile;bar length;cut code;cut length;angle left;angle right;quantity",
            "1;P-100;6500;A1;1200.5;45;90;2",
            "",
            "2;P-200;6000;B1;800;90;45",
            "3;P-300;6000;B2;800;90",
            "x;P-300;6000;B3;800;90;90",
            "4;P-300;long;B4;800;90;90",
            "1;P-100;6500;A2;4500;90;90",
        ]);

        // The whole import raises OnProjectChange once, not once per bar or cut.
        Assert.Equal(1, ReadWithImport(file));

        List<C_Bar> bars = C_ListOfCuts.ListOfBars;
        Assert.Equal(["P-100 6500", "P-200 6000"], bars.Select(b => $"{b.Profile} {b.Length}"));
        Assert.Equal(["A1 1200.5 45 90", "A1 1200.5 45 90", "A2 4500 90 90"], bars[0].ListOfCuts.Select(Describe));
        Assert.Equal(["B1 800 90 45"], bars[1].ListOfCuts.Select(Describe));
        // A quantity of 2 gives two separate cut objects rather than one object listed twice.
        Assert.NotSame(bars[0].ListOfCuts[0], bars[0].ListOfCuts[1]);
        // Bar 1's cuts add up to 2 × 1200.5 + 4500 = 6901, more than its 6500, and the bar is not
        // OK. Bar 2's single 800 cut leaves a remnant of 5200.
        Assert.False(bars[0].IsOk);
        Assert.Equal(5200, bars[1].Remnant.Length);
    }

    [Fact]
    public void ProcessorWritesOneLineACutThatImportReadsBack()
    {
        // Angles left unset come out as 90 in the file below.
        C_ListOfCuts.ListOfBars.AddRange([
            new C_Bar { Profile = "P-100", Length = 6500, ListOfCuts = [
                new C_Cut { Code = "A1", Length = 1200.25, LeftAng = 45 }, new C_Cut { Code = "A2", Length = 300 }] },
            new C_Bar { Profile = "P-200", Length = 6000, ListOfCuts = [new C_Cut { Code = "B1", Length = 800, RightAng = 135 }] },
        ]);
        string file = Path.Combine(folder, "out.csv");

        WriteWithProcessor(file);

        // One line per cut with three decimals, numbered bars and no quantity column.
        Assert.Equal([
            "bar;profile;bar length;cut code;cut length;angle left;angle right",
            "1;P-100;6500.000;A1;1200.250;45.000;90.000",
            "1;P-100;6500.000;A2;300.000;90.000;90.000",
            "2;P-200;6000.000;B1;800.000;90.000;135.000",
        ], File.ReadAllLines(file));

        // The same bars and cuts are written out and read back, so the import is checked as the
        // exact reverse of the processor's output.
        List<string> written = [.. C_ListOfCuts.ListOfBars.SelectMany(b => b.ListOfCuts.Select(c => $"{b.Profile} {b.Length} {Describe(c)}"))];
        C_ListOfCuts.ListOfBars.Clear();
        ReadWithImport(file);
        Assert.Equal(written, C_ListOfCuts.ListOfBars.SelectMany(b => b.ListOfCuts.Select(c => $"{b.Profile} {b.Length} {Describe(c)}")));
        Assert.Equal(2, C_ListOfCuts.ListOfBars.Count);
    }
}
