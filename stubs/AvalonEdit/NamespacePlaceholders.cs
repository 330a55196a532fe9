// Stand-in for AvalonEdit: the program's using directives (002_MyCAM/src/CodeEditor and
// Optimizers/ProjectMacros) name these namespaces, but nothing in them is used. C# has no empty
// namespaces, so each holds the smallest internal placeholder type, only to make it exist.
namespace ICSharpCode.AvalonEdit.Indentation
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ICSharpCode.AvalonEdit.Indentation.CSharp
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ICSharpCode.AvalonEdit.Utils
{
    internal static class NamespacePlaceholder
    {
    }
}
