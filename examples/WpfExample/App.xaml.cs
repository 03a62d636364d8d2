using System.Windows;
using Microsoft.Win32;

namespace WpfExample
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // DesignVariationTester keeps its choice under this key and expects the key to exist.
            Registry.CurrentUser.CreateSubKey(@"Software\ObsaDex\WpfExample\1.0").Close();
            base.OnStartup(e);
        }
    }
}
