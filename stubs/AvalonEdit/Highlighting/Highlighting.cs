// Stand-in for AvalonEdit's highlighting registry (ICSharpCode.AvalonEdit.Highlighting):
// definitions are kept and found by file extension; nothing is coloured on screen.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
    }

    // What HighlightingLoader.Load takes to resolve references to other definitions.
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<string, IHighlightingDefinition> m_by_extension = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This instance starts empty, unlike AvalonEdit's, which comes with its built-in
        /// definitions.
        /// </summary>
        public static HighlightingManager Instance { get; } = new HighlightingManager();

        private HighlightingManager()
        {
        }

        /// <summary>
        /// The name is ignored here, while AvalonEdit also stores the definition under it for
        /// lookup by name.
        /// </summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            if (highlighting == null)
                throw new ArgumentNullException(nameof(highlighting));
            lock (m_lock)
            {
                if (extensions != null)
                {
                    foreach (string extension in extensions)
                        m_by_extension[extension] = highlighting;
                }
            }
        }

        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            lock (m_lock)
                return extension != null && m_by_extension.TryGetValue(extension, out var definition) ? definition : null;
        }
    }
}
