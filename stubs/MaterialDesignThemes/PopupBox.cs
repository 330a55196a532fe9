// Stand-in for MaterialDesignThemes' PopupBox: a toggle button that opens a popup showing the
// control's Content. Used by 002_MyCAM/src/CuttingAndMilling/UC_Bar.xaml(.cs) and UC_ListOfCuts.xaml.cs
// (IsPopupOpen, Opened, Closed).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf;

public class PopupBox : ContentControl
{
    private const string ToggleName = "PART_Toggle";

    public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
        nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

    public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
        nameof(Opened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupBox));

    public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
        nameof(Closed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupBox));

    private static readonly ControlTemplate PopupBoxTemplate = CreateTemplate();
    private ToggleButton? toggle;

    public PopupBox()
    {
        // A local value, so a Style's Template setter cannot replace it, unlike the library, whose
        // themed style supplies the template.
        Template = PopupBoxTemplate;
    }

    public bool IsPopupOpen
    {
        get => (bool)GetValue(IsPopupOpenProperty);
        set => SetValue(IsPopupOpenProperty, value);
    }

    public event RoutedEventHandler Opened
    {
        add => AddHandler(OpenedEvent, value);
        remove => RemoveHandler(OpenedEvent, value);
    }

    public event RoutedEventHandler Closed
    {
        add => AddHandler(ClosedEvent, value);
        remove => RemoveHandler(ClosedEvent, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        toggle = GetTemplateChild(ToggleName) as ToggleButton;
    }

    private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (PopupBox)d;
        bool open = (bool)e.NewValue;
        // While open, a click on the toggle only closes the popup (by clicking outside it) instead
        // of reopening it at once.
        if (box.toggle != null)
            box.toggle.IsHitTestVisible = !open;
        box.RaiseEvent(new RoutedEventArgs(open ? OpenedEvent : ClosedEvent, box));
    }

    // Grid { ToggleButton, Popup { Border { ContentPresenter } } }, with the toggle and the popup
    // bound both ways to IsPopupOpen. The popup closes when the user clicks outside it.
    private static ControlTemplate CreateTemplate()
    {
        var toggle = new FrameworkElementFactory(typeof(ToggleButton), ToggleName);
        toggle.SetValue(ContentProperty, "\u22EE");
        toggle.SetBinding(ToggleButton.IsCheckedProperty, OpenBinding());

        var border = new FrameworkElementFactory(typeof(Border));
        border.SetResourceReference(Border.BackgroundProperty, SystemColors.WindowBrushKey);
        border.SetResourceReference(Border.BorderBrushProperty, SystemColors.ActiveBorderBrushKey);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

        var popup = new FrameworkElementFactory(typeof(Popup));
        // Always closes on an outside click; the library's PopupBox has its own StaysOpen
        // property, absent here.
        popup.SetValue(Popup.StaysOpenProperty, false);
        popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
        popup.SetBinding(Popup.IsOpenProperty, OpenBinding());
        popup.AppendChild(border);

        var grid = new FrameworkElementFactory(typeof(Grid));
        grid.AppendChild(toggle);
        grid.AppendChild(popup);

        return new ControlTemplate(typeof(PopupBox)) { VisualTree = grid };
    }

    private static Binding OpenBinding()
    {
        return new Binding(nameof(IsPopupOpen))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Mode = BindingMode.TwoWay
        };
    }
}
