// Stand-in for AvalonEdit's CompletionWindow and CompletionList: a window under the caret listing
// completion entries; double click or Enter inserts the selected one, Escape or leaving the window
// closes it. Used by UC_CodeEditor.ShowCompletionWindow (002_MyCAM/src/CodeEditor).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion;

/// <summary>
/// In this stub the list is itself a ListBox, and typing only jumps to a matching entry;
/// AvalonEdit's CompletionList is a control that holds a ListBox and filters its entries by the
/// typed text.
/// </summary>
public class CompletionList : ListBox
{
    public CompletionList()
    {
        ItemsSource = CompletionData;
        DisplayMemberPath = nameof(ICompletionData.Content);
        TextSearch.SetTextPath(this, nameof(ICompletionData.Text));

        var itemStyle = new Style(typeof(ListBoxItem));
        itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding(nameof(ICompletionData.Description))));
        ItemContainerStyle = itemStyle;
    }

    public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();
}

public class CompletionWindow : Window
{
    private readonly TextArea textArea;
    /// <summary>
    /// In this stub the start offset is fixed and private; AvalonEdit exposes StartOffset and
    /// EndOffset as settable properties.
    /// </summary>
    private readonly int startOffset;
    private bool closing;

    public CompletionWindow(TextArea textArea)
    {
        ArgumentNullException.ThrowIfNull(textArea);
        this.textArea = textArea;
        // The entry is inserted where the caret is (after any selection) when the window opens.
        startOffset = textArea.SelectionStart + textArea.SelectionLength;

        CompletionList = new CompletionList();
        // The list shows the window's colours.
        CompletionList.SetBinding(BackgroundProperty, new Binding(nameof(Background)) { Source = this });
        CompletionList.SetBinding(ForegroundProperty, new Binding(nameof(Foreground)) { Source = this });
        CompletionList.MouseDoubleClick += (sender, e) =>
        {
            if (e.OriginalSource is DependencyObject clicked && ItemsControl.ContainerFromElement(CompletionList, clicked) is ListBoxItem)
                RequestInsertion(e);
        };
        Content = CompletionList;

        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        SizeToContent = SizeToContent.Height;
        MaxHeight = 300;
        Owner = GetWindow(textArea);
        PlaceBelowCaret();

        PreviewKeyDown += OnListKeyDown;
        Deactivated += (sender, e) =>
        {
            if (!closing)
                Close();
        };
        Loaded += (sender, e) => SelectFirstEntry();
    }

    public CompletionList CompletionList { get; }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        closing = !e.Cancel;
    }

    private void PlaceBelowCaret()
    {
        PresentationSource? source = PresentationSource.FromVisual(textArea);
        if (source?.CompositionTarget == null)
            return;

        Rect caret = textArea.GetRectFromCharacterIndex(startOffset);
        if (caret.IsEmpty)
            return;

        Point screen = source.CompositionTarget.TransformFromDevice.Transform(textArea.PointToScreen(caret.BottomLeft));
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = screen.X;
        Top = screen.Y;
    }

    private void SelectFirstEntry()
    {
        if (CompletionList.Items.Count == 0)
        {
            CompletionList.Focus();
            return;
        }
        CompletionList.SelectedIndex = 0;
        if (CompletionList.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem first)
            first.Focus();
        else
            CompletionList.Focus();
    }

    private void OnListKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RequestInsertion(e);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
        }
    }

    private void RequestInsertion(EventArgs e)
    {
        if (CompletionList.SelectedItem is not ICompletionData entry)
            return;

        int caret = textArea.SelectionStart + textArea.SelectionLength;
        entry.Complete(textArea, new TextSegment(startOffset, Math.Max(0, caret - startOffset)), e);
        Close();
        textArea.Focus();
    }
}
