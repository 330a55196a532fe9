using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace ElvoVan.Common.Core;

public static class Functions
{
    public static void OpenFile(string filename)
    {
        // UseShellExecute hands the file to the program the system associates with it.
        Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
    }

    public static bool IsFileLocked(string filePath)
    {
        try
        {
            using (new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            return false;
        }
        catch (IOException) when (File.Exists(filePath))
        {
            // The file is there but cannot be opened exclusively: another process holds it.
            return true;
        }
    }

    /// <summary>
    /// Sets the culture, with the given decimal separator, for parsing and formatting numbers: on
    /// the current thread and as the default of every thread, which a thread falls back to once
    /// an async caller's own change is undone.
    /// </summary>
    public static void Refresh(string culture, string decimalSeparator)
    {
        CultureInfo cultureInfo = new(culture);
        cultureInfo.NumberFormat.NumberDecimalSeparator = decimalSeparator;
        Thread.CurrentThread.CurrentCulture = cultureInfo;
        Thread.CurrentThread.CurrentUICulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
    }

    public static string FormatNumber(double value, int integerPlace, int decimalPlace)
    {
        string format = new string('0', integerPlace);
        if (decimalPlace > 0)
        {
            format += "." + new string('0', decimalPlace);
        }
        return value.ToString(format);
    }
}
