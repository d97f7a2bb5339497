// Stand-in for Prism.DryIoc.PrismApplication (Prism.Wpf): an Application that registers
// types, creates the shell window and shows it as the main window on startup.
using System.Windows;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            RegisterTypes(new ContainerRegistry());
            Window shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        // The registry handed to RegisterTypes; the program registers nothing in it.
        private sealed class ContainerRegistry : IContainerRegistry
        {
        }
    }
}
