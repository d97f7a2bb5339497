using System;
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

        /// <summary>
        /// The links' receive threads are foreground threads that block in Read: the process ends
        /// with the application, their threads included.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Environment.Exit(e.ApplicationExitCode);
        }
    }
}
