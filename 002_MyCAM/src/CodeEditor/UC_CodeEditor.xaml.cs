/*
 * A WPF user control that wraps an AvalonEdit text editor. It loads a file, picks Lua or JSON
 * highlighting from embedded definitions by file extension, and shows a completion popup filled
 * with C_CompletionData entries. It can also insert text at the caret. When a completion entry is
 * chosen, it replaces the typed segment with its Text.
 */
using System;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace MyCAM.CodeEditor
{
    /// <summary>
    /// Completion entry whose displayed content is its own text; it has no image, and every entry
    /// has priority 0.
    /// </summary>
    public class C_CompletionData : ICompletionData
    {
        public C_CompletionData(string text, string description)
        {
            Text = text;
            Description = description;
        }

        public string Text { get; private set; }
        public object Content => Text;
        public object Description { get; private set; }
        public System.Windows.Media.ImageSource Image => null;
        public double Priority => 0;

        /// <summary>
        /// The completion window calls this on selection; completionSegment is the span it tracks,
        /// and that span is overwritten with Text.
        /// </summary>
        public void Complete(ICSharpCode.AvalonEdit.Editing.TextArea textArea, ICSharpCode.AvalonEdit.Document.ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }
    }

    public partial class UC_CodeEditor : UserControl
    {
        public UC_CodeEditor()
        {
            InitializeComponent();

            // Loads only if FileName already names an existing file at this point; the registered
            // default of an empty string fails this check.
            if (File.Exists(FileName))
                LoadFile(FileName);

        }

        private CompletionWindow _completionWindow;
        /// <summary>
        /// Registered as a dependency property so that FileName can be set from XAML or through a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(nameof(FileName), typeof(string), typeof(UC_CodeEditor), new PropertyMetadata(""));
        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        /// <summary>
        /// Sets FileName first so the highlighting follows this file's extension. Then it reads the
        /// whole file as text and sets the editor options: tabs become three spaces, line numbers
        /// and the current line are shown, and lines do not wrap.
        /// </summary>
        public void LoadFile(string filename)
        {
            FileName = filename;
            SetSyntax(Path.GetExtension(FileName));

            myTextEditor.Text = File.ReadAllText(FileName);
            myTextEditor.Options.ShowSpaces = false;
            myTextEditor.Options.ShowTabs = false;
            myTextEditor.Options.HighlightCurrentLine = true;
            myTextEditor.Options.ConvertTabsToSpaces = true;
            myTextEditor.Options.IndentationSize = 3;

            myTextEditor.WordWrap = false;
            myTextEditor.ShowLineNumbers = true;
        }

        /// <summary>
        /// Only .lua and .json have definitions; any other extension returns before the lookup and
        /// the previous highlighting stays.
        /// </summary>
        private void SetSyntax(string extension)
        {
            string resource = "";
            switch (extension.ToLower())
            {
                case ".lua":
                    resource = "MyCAM.CodeEditor.Lua.xshd";
                    break;
                case ".json":
                    resource = "MyCAM.CodeEditor.Json.xshd";
                    break;
                default:
                    return;
            }

            var assembly = Assembly.GetExecutingAssembly();
            // A resource name with no embedded match gives a null stream and leaves the current
            // highlighting unchanged.
            using (Stream? stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream != null)
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        myTextEditor.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                    }
                }
            }
        }

        /// <summary>
        /// Each call builds a new window over the editor's text area holding the given options; the
        /// Closed handler clears the field once the window is dismissed.
        /// </summary>
        public void ShowCompletionWindow(C_CompletionData[] completionOptions)
        {
            _completionWindow = new CompletionWindow(myTextEditor.TextArea);
            _completionWindow.Width = 250;
            _completionWindow.FontSize = 14;

            _completionWindow.Background = Brushes.DimGray;
            _completionWindow.Foreground = Brushes.White;

            var data = _completionWindow.CompletionList.CompletionData;
            foreach (var option in completionOptions)
                data.Add(option);

            _completionWindow.Show();
            _completionWindow.Closed += (o, args) => _completionWindow = null;
        }


        /// <summary>
        /// Replaces the selection, or inserts at the caret when nothing is selected. It then
        /// collapses the selection to its end, so the caret lands just after the inserted text.
        /// </summary>
        public void AddTextAtCurrentPosition(string content)
        {
            myTextEditor.SelectedText = content;
            myTextEditor.Select(myTextEditor.SelectionStart + myTextEditor.SelectionLength, 0);
        }
    }
}
