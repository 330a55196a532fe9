// Stand-in for AvalonEdit's TextEditorOptions: the options UC_CodeEditor.LoadFile sets.
namespace ICSharpCode.AvalonEdit;

public class TextEditorOptions
{
    // Kept only: nothing is drawn for spaces, tabs or the current line.
    public bool ShowSpaces { get; set; }
    public bool ShowTabs { get; set; }
    public bool HighlightCurrentLine { get; set; }

    // Used by TextArea: with ConvertTabsToSpaces, the Tab key inserts IndentationSize spaces.
    public bool ConvertTabsToSpaces { get; set; }
    public int IndentationSize { get; set; } = 4;
}
