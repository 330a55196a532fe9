// Stand-in for AvalonEdit: maps the editor's XAML namespace to ICSharpCode.AvalonEdit, as used by
// 002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml (xmlns:avalonEdit).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
