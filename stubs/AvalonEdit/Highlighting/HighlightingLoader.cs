// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader: reads
// an .xshd file's SyntaxDefinition keyword words into a definition.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        // The resolver would serve references to other definitions; the stand-in reads none.
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "SyntaxDefinition")
                throw new XmlException("Expected a SyntaxDefinition element, found '" + reader.LocalName + "'.");

            var words = new List<string>();
            using (XmlReader definition = reader.ReadSubtree())
            {
                definition.Read();
                while (!definition.EOF)
                {
                    if (definition.NodeType == XmlNodeType.Element && definition.LocalName == "Word")
                        words.Add(definition.ReadElementContentAsString().Trim());
                    else
                        definition.Read();
                }
            }
            // Colors, rule sets, spans and the name attribute are dropped here, unlike AvalonEdit,
            // which builds all of them into the definition.
            return new XshdHighlightingDefinition(words);
        }

        private sealed class XshdHighlightingDefinition : IHighlightingDefinition
        {
            public XshdHighlightingDefinition(List<string> keywords)
            {
                Keywords = keywords.AsReadOnly();
            }

            public IReadOnlyList<string> Keywords { get; }
        }
    }
}
