using System.Windows;
using RelojChecador.Helpers;
using RelojChecador.ViewModel;

namespace RelojChecador
{
    /// <summary>
    /// Kiosk start: a splash while the first-run settings of StartupViewModel and the main
    /// window's view model load, then the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Splasher.Splash = new Window { Title = "Reloj Checador", Content = "Cargando...", Width = 300, Height = 120, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            Splasher.ShowSplash();
            var locator = (ViewModelLocator)Resources["Locator"];
            // Building StartupViewModel stores AppVersion and AppKey on the first run.
            var startup = locator.Startup;
            // The splash was the first window, so the main window is named explicitly.
            MainWindow = new MainWindow();
            MainWindow.Show();
            Splasher.CloseSplash();
        }
    }
}
