using System.Windows;
using RelojChecador.ViewModel;

namespace RelojChecador
{
    /// <summary>
    /// Kiosk start: the first-run settings of StartupViewModel, then the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var locator = (ViewModelLocator)Resources["Locator"];
            // Building StartupViewModel stores AppVersion and AppKey on the first run.
            var startup = locator.Startup;
            new MainWindow().Show();
        }
    }
}
