/*
 * Tests the static Languages class. Initialize loads the .xml files of a folder and skips other
 * extensions. SetLanguage switches the active language and raises OnChangeLanguage, and
 * GetTranslation looks a text up in the active language. A missing folder is also tested, as are
 * the language files copied beside the test assembly.
 */
using ElvoVan.Translations;
using Xunit;

namespace MyCAM.Tests;

public class LanguagesTests
{
    [Fact]
    public async Task LoadsAFolderSwitchesAndTranslates()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "Français.xml"),
            "<Language Name=\"Français\"><Translation Text=\"Open\" Translated=\"Ouvrir\"/></Language>");
        File.WriteAllText(Path.Combine(folder, "English.xml"), "<Language Name=\"English\"></Language>");
        File.WriteAllText(Path.Combine(folder, "Skipped.txt"), "<Language Name=\"Skipped\"></Language>");

        await Languages.Initialize(folder);
        Assert.Contains("Français", Languages.Names);
        Assert.Contains("English", Languages.Names);
        Assert.DoesNotContain("Skipped", Languages.Names);

        int changes = 0;
        Languages.OnChangeLanguageEventHandler count = () => changes++;
        Languages.OnChangeLanguage += count;
        try
        {
            Languages.SetLanguage("Français");
            Assert.Equal("Ouvrir", Languages.GetTranslation("Open"));
            // A text with no entry comes back as given, and so does any text under the empty
            // English file.
            Assert.Equal("Close", Languages.GetTranslation("Close"));

            Languages.SetLanguage("English");
            Assert.Equal("Open", Languages.GetTranslation("Open"));

            // An unknown name changes nothing and raises no event.
            Languages.SetLanguage("Klingon");
            Assert.Equal("English", Languages.SelectedLanguage);
            // Two changes, one for each name that exists. Klingon raised none.
            Assert.Equal(2, changes);
        }
        finally
        {
            // The event is static, so the counting handler must not outlive this test.
            Languages.OnChangeLanguage -= count;
            Languages.SetLanguage("Español");
        }
    }

    [Fact]
    public async Task TheShippedLanguagesLoadAndTranslate()
    {
        // This relies on a Languages folder in the test output directory.
        await Languages.Initialize(Path.Combine(AppContext.BaseDirectory, "Languages"));

        Languages.SetLanguage("Español");
        Assert.Equal("Abrir proyecto", Languages.GetTranslation("Open project"));
        Assert.Contains("English", Languages.Names);
    }

    [Fact]
    public async Task InitializeFailsOnAMissingFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // ThrowsAsync checks the exact type, so this expects a plain Exception, not a subclass.
        // Its message must name the folder.
        Exception error = await Assert.ThrowsAsync<Exception>(() => Languages.Initialize(folder));

        Assert.Contains(folder, error.Message);
    }
}
