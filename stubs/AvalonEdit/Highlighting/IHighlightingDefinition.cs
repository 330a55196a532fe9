// Stand-in for AvalonEdit's highlighting types: a definition read from an .xshd file, held by
// TextEditor.SyntaxHighlighting (002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml.cs). Nothing is coloured,
// so a definition has no members.
namespace ICSharpCode.AvalonEdit.Highlighting;

public interface IHighlightingDefinition
{
}

// What HighlightingLoader.Load is given to resolve references to other definitions. References are
// not followed here, so it has no members.
public interface IHighlightingDefinitionReferenceResolver
{
}

public sealed class HighlightingManager : IHighlightingDefinitionReferenceResolver
{
    private HighlightingManager()
    {
    }

    public static HighlightingManager Instance { get; } = new HighlightingManager();
}
