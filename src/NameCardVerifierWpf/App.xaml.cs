/*
 * Calls ThemeManager.Initialize before base startup, ahead of the windows that attach to it.
 */
using System.Windows;

namespace NameCardVerifierWpf
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ThemeManager.Initialize();
            base.OnStartup(e);
        }
    }
}
