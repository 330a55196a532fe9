// Stand-in for AvalonEdit's ICompletionData: one entry of a CompletionWindow, implemented by
// MyCAM.CodeEditor.C_CompletionData (002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml.cs).
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion;

public interface ICompletionData
{
    // Typing in the list jumps to the entry whose Text starts with the typed letters.
    string Text { get; }

    // Shown in the list.
    object Content { get; }

    // Shown as the entry's tool tip.
    object Description { get; }

    // Inserts the entry; segment is the text the entry replaces.
    void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
}
