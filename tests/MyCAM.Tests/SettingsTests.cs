/*
 * Each settings test swaps a class's static Current for one deserialized from JSON that also holds
 * extra keys. It runs that class's ToScript on a new MoonSharp script, reads the resulting globals
 * back through a Lua expression and restores the saved settings in finally. The last test checks
 * InRange on both sides of its bounds.
 */
using System.Text.Json;
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.Settings;
using Xunit;

namespace MyCAM.Tests;

public class SettingsTests
{
    /// <summary>
    /// Evaluates expression after ToScript has filled the globals, and returns the result as a
    /// string.
    /// </summary>
    private static string Lua(Action<Script> toScript, string expression)
    {
        Script script = new();
        toScript(script);
        return script.DoString("return " + expression).CastToString();
    }

    [Fact]
    public void MachineSettingsReachAScriptWithTheirExtraNumbersAndBooleans()
    {
        C_MachineSettings saved = C_MachineSettings.Current;
        try
        {
            // Spare, HasLoader and Label are extra keys. The number and the boolean reach the
            // script as globals, but the string Label stays nil. YSure is missing from the JSON
            // and still reads 200.
            C_MachineSettings.Current = JsonSerializer.Deserialize<C_MachineSettings>("""
                { "OffsetX": 1, "OffsetY": 2, "OffsetZ": 3, "OffsetProfileY": 4, "OffsetProfileZ": 5,
                  "LengthTable": 6000, "ZSure": 150, "Spare": 12.5, "HasLoader": true, "Label": "A" }
                """)!;

            Assert.Equal("1 2 3 4 5 6000 200 150", Lua(C_MachineSettings.ToScript,
                "table.concat({OffsetX, OffsetY, OffsetZ, OffsetProfileY, OffsetProfileZ, LengthTable, YSure, ZSure}, ' ')"));
            Assert.Equal("number 12.5 boolean true nil", Lua(C_MachineSettings.ToScript,
                "type(Spare) .. ' ' .. Spare .. ' ' .. type(HasLoader) .. ' ' .. tostring(HasLoader) .. ' ' .. type(Label)"));
        }
        finally
        {
            C_MachineSettings.Current = saved;
        }
    }

    [Fact]
    public void ClampSettingsReachAScriptWithTheirExtraNumbersAndBooleans()
    {
        C_ClampSettings saved = C_ClampSettings.Current;
        try
        {
            // Gap and Pneumatic are extra keys. They arrive as a number and a boolean, and false
            // is kept rather than dropped.
            C_ClampSettings.Current = JsonSerializer.Deserialize<C_ClampSettings>("""
                { "ClampsQuantity": 6, "OffsetClamps": 15, "FinishTable1": 2900, "StartTable2": 3100,
                  "Gap": 0.5, "Pneumatic": false }
                """)!;

            Assert.Equal("6 15 2900 3100", Lua(C_ClampSettings.ToScript,
                "table.concat({ClampsQuantity, OffsetClamps, FinishTable1, StartTable2}, ' ')"));
            Assert.Equal("number 0.5 boolean false", Lua(C_ClampSettings.ToScript,
                "type(Gap) .. ' ' .. Gap .. ' ' .. type(Pneumatic) .. ' ' .. tostring(Pneumatic)"));
        }
        finally
        {
            C_ClampSettings.Current = saved;
        }
    }

    [Fact]
    public void ProfilesSettingsReachAScriptAsAListOfTemplates()
    {
        C_ProfilesSettings saved = C_ProfilesSettings.Current;
        try
        {
            // Each template sets only some fields. The Lua list is 1-based, so ListOfProfiles[1]
            // is the first template, and # gives the count of 2.
            C_ProfilesSettings.Current = JsonSerializer.Deserialize<C_ProfilesSettings>("""
                { "ListOfProfiles": [ { "Code": "A.dxf", "ClampY": 70 },
                                      { "Code": "B.dxf", "ClampZ": 40, "IsClampRotated": true } ] }
                """)!;
            // The program registers the template type before handing the list to a script.
            UserData.RegisterType<C_ProfileTemplate>();

            Assert.Equal("2 A.dxf 70 B.dxf 40 true", Lua(C_ProfilesSettings.ToScript,
                "#ListOfProfiles .. ' ' .. ListOfProfiles[1].Code .. ' ' .. ListOfProfiles[1].ClampY .. ' ' .. "
                + "ListOfProfiles[2].Code .. ' ' .. ListOfProfiles[2].ClampZ .. ' ' .. tostring(ListOfProfiles[2].IsClampRotated)"));
        }
        finally
        {
            C_ProfilesSettings.Current = saved;
        }
    }

    [Fact]
    public void InRangeExcludesBothBounds()
    {
        // Around 10 with a tolerance of 0.5, 9.75 and 10.25 are inside, while 9.5 and 10.5 sit
        // exactly on the bounds and count as outside.
        Assert.True(10.25.InRange(10, 0.5));
        Assert.True(9.75.InRange(10, 0.5));
        Assert.False(10.5.InRange(10, 0.5));
        Assert.False(9.5.InRange(10, 0.5));
    }
}
