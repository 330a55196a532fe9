// Stand-in for AvalonEdit's TextEditor: a ContentControl that hosts the editing TextBox (TextArea).
// Used by 002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml(.cs) and read
// by the project-macro windows (Text, SelectedText).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit;

public class TextEditor : ContentControl
{
    public TextEditor()
    {
        Options = new TextEditorOptions();
        TextArea = new TextArea(Options);
        FontFamily = new FontFamily("Consolas, Courier New");
        Focusable = false;
        Content = TextArea;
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

    // Kept only: no line-number margin is drawn.
    public bool ShowLineNumbers { get; set; }
}
