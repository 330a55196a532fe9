// Stand-in for MaterialDesignThemes' PackIcon and PackIconKind: no glyph art, the icon shows the
// name of its Kind. Used by 002_MyCAM/src/Tools/W_Loader.xaml and View/UC_TreeView.xaml.cs.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

// The kinds the program names.
public enum PackIconKind
{
    Broom,
    ChevronDownCircle,
    ChevronUpCircle,
    Delete,
    ViewSplitHorizontal
}

public class PackIcon : TextBlock
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
        new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).Text = e.NewValue.ToString()));

    public PackIcon()
    {
        // The changed callback does not run for the default kind, so its name is set here.
        Text = Kind.ToString();
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
