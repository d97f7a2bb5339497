// Stands in for the maker's ZuesControls library: the progress bar, message box and close
// command that the progress views use. Plain WPF controls.
using System.Windows.Controls;
using System.Windows.Input;

namespace ZuesControls.Controls
{
    public class ZSProgressBar : ProgressBar
    {
    }

    public class ZSMessage : ContentControl
    {
    }

    public static class ZSCommands
    {
        public static RoutedCommand CloseProgressBarCommand { get; } =
            new RoutedCommand("CloseProgressBar", typeof(ZSCommands));
    }
}
