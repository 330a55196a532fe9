// Stand-in for AvalonEdit's TextDocument and ISegment: the document of a TextArea, edited in place.
// C_CompletionData.Complete (002_MyCAM/src/CodeEditor) calls Replace(segment, text).
using System;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document;

public interface ISegment
{
    int Offset { get; }
    int Length { get; }
}

internal sealed class TextSegment : ISegment
{
    public TextSegment(int offset, int length)
    {
        Offset = offset;
        Length = length;
    }

    public int Offset { get; }
    public int Length { get; }
}

public sealed class TextDocument
{
    private readonly TextBox textBox;

    internal TextDocument(TextBox textBox)
    {
        this.textBox = textBox;
    }

    // Replaces the segment's text through the text box's selection, so the edit can be undone,
    // and leaves the caret just after the new text.
    public void Replace(ISegment segment, string text)
    {
        ArgumentNullException.ThrowIfNull(segment);
        if (segment.Offset < 0 || segment.Length < 0 || segment.Offset + segment.Length > textBox.Text.Length)
            throw new ArgumentOutOfRangeException(nameof(segment), "The segment lies outside the document.");

        textBox.Select(segment.Offset, segment.Length);
        textBox.SelectedText = text ?? string.Empty;
        textBox.Select(segment.Offset + textBox.SelectionLength, 0);
    }
}
