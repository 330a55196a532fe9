// Stand-in for AvalonEdit's HighlightingLoader: reads an .xshd syntax definition far enough to keep
// its name and its rule sets with their keywords. Called by UC_CodeEditor.SetSyntax
// (002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd;

public static class HighlightingLoader
{
    public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(reader);

        XElement root = XElement.Load(reader);
        if (root.Name.LocalName != "SyntaxDefinition")
            throw new XmlException("An .xshd file must have a SyntaxDefinition root element, not " + root.Name.LocalName + ".");

        var ruleSets = new List<HighlightingRuleSet>();
        foreach (XElement ruleSet in root.Descendants().Where(e => e.Name.LocalName == "RuleSet"))
        {
            // Only the Keywords directly in this rule set; nested rule sets are read on their own.
            List<string> words = ruleSet.Elements()
                .Where(e => e.Name.LocalName == "Keywords")
                .SelectMany(k => k.Elements().Where(e => e.Name.LocalName == "Word"))
                .Select(w => w.Value.Trim())
                .ToList();
            ruleSets.Add(new HighlightingRuleSet((string?)ruleSet.Attribute("name") ?? string.Empty, words));
        }

        return new XshdDefinition((string?)root.Attribute("name") ?? string.Empty, ruleSets);
    }

    private sealed class XshdDefinition : IHighlightingDefinition
    {
        public XshdDefinition(string name, IReadOnlyList<HighlightingRuleSet> ruleSets)
        {
            Name = name;
            RuleSets = ruleSets;
        }

        public string Name { get; }
        public IReadOnlyList<HighlightingRuleSet> RuleSets { get; }
    }
}
