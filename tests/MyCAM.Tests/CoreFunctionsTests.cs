using System.Globalization;
using ElvoVan.Common.Core;
using Xunit;

namespace MyCAM.Tests;

/// <summary>
/// Refresh sets the culture of every thread: no other test runs meanwhile.
/// </summary>
[CollectionDefinition("Culture", DisableParallelization = true)]
public class CultureCollection;

[Collection("Culture")]
public class CoreFunctionsTests
{
    [Fact]
    public void RefreshAndFormatNumberWriteWithADotUnderEsAr()
    {
        CultureInfo saved = CultureInfo.CurrentCulture, savedUI = CultureInfo.CurrentUICulture;
        CultureInfo? savedDefault = CultureInfo.DefaultThreadCurrentCulture, savedDefaultUI = CultureInfo.DefaultThreadCurrentUICulture;
        try
        {
            Functions.Refresh("es-AR", ".");

            Assert.Equal("es-AR", CultureInfo.CurrentCulture.Name);
            Assert.Equal(12.5, double.Parse("12.5"));
            Assert.Equal("0.25", 0.25.ToString());
            Assert.Equal("03.50", Functions.FormatNumber(3.5, 2, 2));
            Assert.Equal("7", Functions.FormatNumber(7, 1, 0));

            // The main window calls Refresh in its async Loaded handler, whose own culture change
            // is undone when it first awaits; the UI thread then parses with the default culture.
            static async Task Loaded()
            {
                Functions.Refresh("es-AR", ".");
                await Task.Yield();
            }
            string name = "";
            Thread thread = new(() =>
            {
                _ = Loaded();
                name = CultureInfo.CurrentCulture.Name;
            });
            thread.UnsafeStart();
            thread.Join();
            Assert.Equal("es-AR", name);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
            CultureInfo.CurrentUICulture = savedUI;
            CultureInfo.DefaultThreadCurrentCulture = savedDefault;
            CultureInfo.DefaultThreadCurrentUICulture = savedDefaultUI;
        }
    }

    [Fact]
    public void IsFileLockedWhileAnotherStreamHoldsTheFile()
    {
        string file = Path.GetTempFileName();

        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            Assert.True(Functions.IsFileLocked(file));
        }
        Assert.False(Functions.IsFileLocked(file));
    }
}
