// Stand-in for AvalonEdit's highlighting types: a definition read from an .xshd file, held by
// TextEditor.SyntaxHighlighting (002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml.cs). Nothing is coloured.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting;

public interface IHighlightingDefinition
{
    string Name { get; }
    IReadOnlyList<HighlightingRuleSet> RuleSets { get; }
}

// One RuleSet element of the definition (Name is empty for the main one) with the words of its
// Keywords elements.
public sealed class HighlightingRuleSet
{
    public HighlightingRuleSet(string name, IReadOnlyList<string> keywords)
    {
        Name = name;
        Keywords = keywords;
    }

    public string Name { get; }
    public IReadOnlyList<string> Keywords { get; }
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
