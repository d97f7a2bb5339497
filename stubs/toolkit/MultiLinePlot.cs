// Stands in for the maker's toolkit curve window (MultiLinePlot): a plain window that plots nothing.
using System.ComponentModel;
using System.Windows;

namespace toolkit
{
    public class MultiLinePlot : Window
    {
        private bool m_closing;

        public MultiLinePlot()
        {
            Title = "Curves";
            Width = 640;
            Height = 400;
        }

        // The program makes this window once and shows it again and again: the user's close only
        // hides it, and the program's own Close really closes it.
        public new void Close()
        {
            m_closing = true;
            base.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!m_closing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
