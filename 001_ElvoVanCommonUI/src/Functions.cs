/*
 * Static WPF helpers: one shows a window modally over its blurred owner, another loads a bitmap
 * from an absolute path.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace ElvoVan.Common.UI;

public class Functions
{
    public static void OpenWindow(Window window, Window owner)
    {
        window.Owner = owner;
        SetBlurEffect(owner);
        // ShowDialog blocks until the dialog closes, so the blur is removed only afterwards.
        window.ShowDialog();
        ResetBlurEffect(owner);
    }

    private static void SetBlurEffect(Window window)
    {
        window.Effect = new BlurEffect { Radius = 3 };
    }

    private static void ResetBlurEffect(Window window)
    {
        window.Effect = null;
    }

    public static ImageSource GetImageSource(string path)
    {
        BitmapImage bitmap = new();

        bitmap.BeginInit();

        // A relative path makes this Uri constructor throw.
        bitmap.UriSource = new Uri(path, UriKind.Absolute);

        bitmap.EndInit();

        return bitmap;
    }
}
