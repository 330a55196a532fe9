// Stand-in for AvalonEdit's HighlightingLoader: reads an .xshd syntax definition and checks its root.
// Called by UC_CodeEditor.SetSyntax (002_MyCAM/src/CodeEditor/UC_CodeEditor.xaml.cs).
using System;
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

        return new XshdDefinition();
    }

    private sealed class XshdDefinition : IHighlightingDefinition
    {
    }
}
