using System;
using System.Diagnostics;
using System.Windows;

namespace ElvoVan.Common.UI;

public partial class About : Window
{
    public About(string title, string program, string version)
    {
        InitializeComponent();

        Title = title;
        L_Program.Content = program + " - " + version;
        L_Copyright.Content = $"Copyright © ElvoVan {DateTime.Now.Year}.";
    }

    private void Web_Click(object sender, RoutedEventArgs e)
    {
        // Shell execution hands the link to the default browser.
        Process.Start(new ProcessStartInfo("https://www.elvovan.example/") { UseShellExecute = true });
    }
}
