using System.Globalization;
using ElvoVan.Common.Core;
using Xunit;

namespace MyCAM.Tests;

public class CoreFunctionsTests
{
    [Fact]
    public void RefreshAndFormatNumberWriteWithADotUnderEsAr()
    {
        CultureInfo saved = CultureInfo.CurrentCulture, savedUI = CultureInfo.CurrentUICulture;
        try
        {
            Functions.Refresh("es-AR", ".");

            Assert.Equal("es-AR", CultureInfo.CurrentCulture.Name);
            Assert.Equal(12.5, double.Parse("12.5"));
            Assert.Equal("0.25", 0.25.ToString());
            Assert.Equal("03.50", Functions.FormatNumber(3.5, 2, 2));
            Assert.Equal("7", Functions.FormatNumber(7, 1, 0));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
            CultureInfo.CurrentUICulture = savedUI;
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
