/*
 * Saves a settings document into a temporary folder set as the opened macro, then checks that it
 * is written to disk unchanged and parsed into Current. Item values and options come back as plain
 * values that Convert can read. Clean(false) empties both the opened macro and the parsed data.
 */
using MyCAM.Optimizers.ProjectMacros;
using Xunit;

namespace MyCAM.Tests;

public class ProjectMacrosTests
{
    [Fact]
    public void SavedSettingsAreReadBackAsPlainValuesAndCleanForgetsThem()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string json = """
            {
              "Data": [
                { "Name": "Margin", "Type": "NUMBER", "Value": 25.5, "Options": [10, 25.5] },
                { "Name": "Mirror", "Type": "BOOL", "Value": true, "Options": null },
                { "Name": "Code", "Type": "TEXT", "Value": "A1", "Options": ["A1", "B2"] }
              ]
            }
            """;
        // OpenedMacro is static, and Save writes Settings.json into that folder, so it has to be
        // set before Save.
        C_ProjectMacrosManager.OpenedMacro = folder;
        try
        {
            Assert.True(C_ProjectMacrosSettings.Save(json));

            Assert.Equal(json, File.ReadAllText(Path.Combine(folder, "Settings.json")));
            List<C_ProjectMacrosSettingsItem> data = C_ProjectMacrosSettings.Current.Data;
            Assert.Equal(["Margin", "Mirror", "Code"], data.Select(x => x.Name));
            // The settings form converts values and options with Convert and ToString.
            Assert.Equal(25.5, Convert.ToDouble(data[0].Value));
            Assert.Equal([10.0, 25.5], data[0].Options!.Select(Convert.ToDouble));
            // A BOOL item's Value reads back as a boolean, and a null Options stays null.
            Assert.Equal(true, data[1].Value);
            Assert.Null(data[1].Options);
            Assert.Equal("B2", Convert.ToString(data[2].Options![1]));

            C_ProjectMacrosManager.Clean(false);
            Assert.Equal(string.Empty, C_ProjectMacrosManager.OpenedMacro);
            Assert.Empty(C_ProjectMacrosSettings.Current.Data);
        }
        finally
        {
            // Cleaning in finally resets the static macro state even when an assertion fails.
            C_ProjectMacrosManager.Clean(false);
        }
    }
}
