using ElvoVan.Translations;
using Xunit;

namespace MyCAM.Tests;

public class LanguagesTests
{
    /// <summary>
    /// Languages.Initialize is async void: this context lets a test wait for it and see what it
    /// threw.
    /// </summary>
    private sealed class AsyncVoidContext : SynchronizationContext
    {
        private readonly ManualResetEventSlim done = new();
        private Exception? error;

        public override void Post(SendOrPostCallback d, object? state)
        {
            try { d(state); } catch (Exception ex) { error = ex; }
        }

        public override void OperationCompleted() => done.Set();

        public static Exception? Run(Action action)
        {
            AsyncVoidContext context = new();
            SynchronizationContext? saved = Current;
            SetSynchronizationContext(context);
            try { action(); } finally { SetSynchronizationContext(saved); }
            Assert.True(context.done.Wait(TimeSpan.FromSeconds(10)));
            return context.error;
        }
    }

    [Fact]
    public void LoadsAFolderSwitchesAndTranslates()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "Français.xml"),
            "<Language Name=\"Français\"><Translation Text=\"Open\" Translated=\"Ouvrir\"/></Language>");
        File.WriteAllText(Path.Combine(folder, "English.xml"), "<Language Name=\"English\"></Language>");
        File.WriteAllText(Path.Combine(folder, "Skipped.txt"), "<Language Name=\"Skipped\"></Language>");

        Assert.Null(AsyncVoidContext.Run(() => Languages.Initialize(folder)));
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
            Assert.Equal("Close", Languages.GetTranslation("Close"));

            Languages.SetLanguage("English");
            Assert.Equal("Open", Languages.GetTranslation("Open"));

            // An unknown name changes nothing and raises no event.
            Languages.SetLanguage("Klingon");
            Assert.Equal("English", Languages.SelectedLanguage);
            Assert.Equal(2, changes);
        }
        finally
        {
            Languages.OnChangeLanguage -= count;
            Languages.SetLanguage("Español");
        }
    }

    [Fact]
    public void TheShippedLanguagesLoadAndTranslate()
    {
        Assert.Null(AsyncVoidContext.Run(() => Languages.Initialize(Path.Combine(AppContext.BaseDirectory, "Languages"))));

        Languages.SetLanguage("Español");
        Assert.Equal("Abrir proyecto", Languages.GetTranslation("Open project"));
        Assert.Contains("English", Languages.Names);
    }

    [Fact]
    public void InitializeFailsOnAMissingFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        Exception? error = AsyncVoidContext.Run(() => Languages.Initialize(folder));

        Assert.NotNull(error);
        Assert.Contains(folder, error.Message);
    }
}
