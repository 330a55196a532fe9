// Stand-in for AvalonEdit's TextEditor: a ContentControl that hosts the editing TextBox (TextArea)
// beside a line-number margin. Used by 002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml(.cs) and read
// by the project-macro windows (Text, SelectedText).
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit;

public class TextEditor : ContentControl
{
    private readonly Border lineNumberMargin;
    private readonly TextBlock lineNumbers;
    private readonly TranslateTransform lineNumbersOffset = new TranslateTransform();
    private int lineCount;

    public TextEditor()
    {
        Options = new TextEditorOptions();
        TextArea = new TextArea(Options);
        FontFamily = new FontFamily("Consolas, Courier New");
        Focusable = false;

        // The margin lists the document's lines and follows the text box's vertical scrolling.
        lineNumbers = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            Foreground = Brushes.Gray,
            RenderTransform = lineNumbersOffset
        };
        lineNumberMargin = new Border
        {
            Child = lineNumbers,
            ClipToBounds = true,
            Padding = new Thickness(4, 0, 6, 0),
            Visibility = Visibility.Collapsed
        };
        DockPanel.SetDock(lineNumberMargin, Dock.Left);

        var panel = new DockPanel();
        panel.Children.Add(lineNumberMargin);
        panel.Children.Add(TextArea);
        Content = panel;

        TextArea.TextChanged += (sender, e) => UpdateLineNumbers();
        AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((sender, e) => lineNumbersOffset.Y = -e.VerticalOffset));
        UpdateLineNumbers();
    }

    public TextArea TextArea { get; }
    public TextEditorOptions Options { get; }

    // Held for the caller; nothing is coloured.
    public IHighlightingDefinition? SyntaxHighlighting { get; set; }

    public string Text
    {
        get => TextArea.Text;
        set => TextArea.Text = value;
    }

    public string SelectedText
    {
        get => TextArea.SelectedText;
        set => TextArea.SelectedText = value;
    }

    public int SelectionStart => TextArea.SelectionStart;
    public int SelectionLength => TextArea.SelectionLength;

    public void Select(int start, int length)
    {
        TextArea.Select(start, length);
    }

    public bool WordWrap
    {
        get => TextArea.TextWrapping != TextWrapping.NoWrap;
        set
        {
            TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
            TextArea.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
        }
    }

    // Numbers count document lines, so they line up with the text while WordWrap is off.
    public bool ShowLineNumbers
    {
        get => lineNumberMargin.Visibility == Visibility.Visible;
        set => lineNumberMargin.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateLineNumbers()
    {
        string text = TextArea.Text;
        int count = 1;
        foreach (char c in text)
        {
            if (c == '\n')
                count++;
        }
        if (count == lineCount)
            return;

        lineCount = count;
        var numbers = new StringBuilder();
        for (int i = 1; i <= count; i++)
        {
            if (i > 1)
                numbers.Append('\n');
            numbers.Append(i);
        }
        lineNumbers.Text = numbers.ToString();
    }
}
