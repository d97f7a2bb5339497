using System.Windows;
using ZenlaRia.Commons;

namespace ZenlaRia
{
    /// <summary>
    /// The application: MyPrismApplication starts it and shows the main window made here.
    /// </summary>
    public partial class App : MyPrismApplication
    {
        protected override Window CreateShell()
        {
            return new MainWindow();
        }
    }
}
