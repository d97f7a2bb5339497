// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.Document.TextDocument and DocumentLine:
// the editor's text, split into lines at CR LF, LF or CR.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument
    {
        private string m_text = string.Empty;
        private List<DocumentLine> m_lines;

        public event EventHandler TextChanged;

        public string Text
        {
            get { return m_text; }
            set
            {
                value ??= string.Empty;
                if (value == m_text)
                    return;
                m_text = value;
                m_lines = null;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // An empty text has one (empty) line; a text ending in a line break has an empty last line.
        public int LineCount => Lines.Count;

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > Lines.Count)
                throw new ArgumentOutOfRangeException(nameof(number), number, "Line numbers go from 1 to " + Lines.Count + ".");
            return Lines[number - 1];
        }

        // The text of the line without its line break.
        public string GetText(DocumentLine line)
        {
            if (line == null)
                throw new ArgumentNullException(nameof(line));
            return m_text.Substring(line.Offset, line.Length);
        }

        private List<DocumentLine> Lines => m_lines ??= SplitLines(m_text);

        private static List<DocumentLine> SplitLines(string text)
        {
            var lines = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\r' && c != '\n')
                    continue;
                lines.Add(new DocumentLine(start, i - start));
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                start = i + 1;
            }
            lines.Add(new DocumentLine(start, text.Length - start));
            return lines;
        }
    }

    public sealed class DocumentLine
    {
        internal DocumentLine(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        // Offset of the line's first character in the document.
        public int Offset { get; }

        // Length of the line without its line break.
        public int Length { get; }
    }
}
