// Stand-in for AvalonEdit's TextArea: the editing surface inside TextEditor, here a WPF TextBox.
// Passed to CompletionWindow and to ICompletionData.Complete (002_MyCAM/src/CodeEditor).
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing;

public class TextArea : TextBox
{
    private readonly TextEditorOptions options;

    internal TextArea(TextEditorOptions options)
    {
        this.options = options;
        Document = new TextDocument(this);
        AcceptsReturn = true;
        AcceptsTab = true;
        TextWrapping = System.Windows.TextWrapping.NoWrap;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        BorderThickness = new System.Windows.Thickness(0);
        Padding = new System.Windows.Thickness(0);
    }

    // Edits the text of this TextArea.
    public TextDocument Document { get; }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && options.ConvertTabsToSpaces && !IsReadOnly)
        {
            SelectedText = new string(' ', options.IndentationSize);
            Select(SelectionStart + SelectionLength, 0);
            e.Handled = true;
            return;
        }
        base.OnPreviewKeyDown(e);
    }
}
