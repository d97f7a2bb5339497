// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.TextEditor: a plain editable text box over a
// TextDocument, with an optional line-number gutter. Syntax highlighting is kept, not drawn.
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Gutter", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_LineNumbers", Type = typeof(TextBlock))]
    public class TextEditor : Control
    {
        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register(nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor), new FrameworkPropertyMetadata(false));

        private TextBox m_text_box;
        private ScrollViewer m_gutter;
        private TextBlock m_line_numbers;

        static TextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
        }

        public TextEditor()
        {
            Document = new TextDocument();
            Document.TextChanged += Document_TextChanged;
        }

        public event EventHandler TextChanged;

        /// <summary>
        /// This is get-only here, unlike AvalonEdit, where Document is a settable dependency
        /// property and the editor follows a swapped-in document.
        /// </summary>
        public TextDocument Document { get; }

        /// <summary>
        /// AvalonEdit's setter also puts the caret at the start and clears the document's undo
        /// stack, while this stub only replaces the document text.
        /// </summary>
        public string Text
        {
            get { return Document.Text; }
            set { Document.Text = value; }
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        /// <summary>
        /// This is a plain property here, while in AvalonEdit it is a dependency property that
        /// installs the colorizer.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public void Clear()
        {
            Text = string.Empty;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_text_box != null)
            {
                m_text_box.TextChanged -= TextBox_TextChanged;
                m_text_box.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(TextBox_ScrollChanged));
            }
            m_text_box = GetTemplateChild("PART_TextBox") as TextBox;
            m_gutter = GetTemplateChild("PART_Gutter") as ScrollViewer;
            m_line_numbers = GetTemplateChild("PART_LineNumbers") as TextBlock;
            if (m_text_box != null)
            {
                m_text_box.Text = Document.Text;
                m_text_box.TextChanged += TextBox_TextChanged;
                m_text_box.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(TextBox_ScrollChanged));
            }
            UpdateLineNumbers();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Document.Text = m_text_box.Text;
        }

        // The gutter follows the text box's vertical scrolling.
        private void TextBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            m_gutter?.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            if (m_text_box != null && m_text_box.Text != Document.Text)
                m_text_box.Text = Document.Text;
            UpdateLineNumbers();
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateLineNumbers()
        {
            if (m_line_numbers == null)
                return;
            var numbers = new StringBuilder();
            for (int i = 1; i <= Document.LineCount; i++)
            {
                if (i > 1)
                    numbers.Append('\n');
                numbers.Append(i);
            }
            m_line_numbers.Text = numbers.ToString();
        }
    }
}
