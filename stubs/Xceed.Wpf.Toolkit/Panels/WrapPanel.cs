// Stand-in for Xceed.Wpf.Toolkit.Panels.WrapPanel: lays its children out like WPF's WrapPanel.
namespace Xceed.Wpf.Toolkit.Panels
{
    public class WrapPanel : System.Windows.Controls.WrapPanel
    {
    }
}
