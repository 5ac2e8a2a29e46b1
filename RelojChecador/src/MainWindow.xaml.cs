using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using RelojChecador.ViewModel;

namespace RelojChecador
{
    /// <summary>
    /// Main kiosk window; its content follows Pantalla. The screens hand what was typed to
    /// Registrar, and the settings screen gets its password through the "PasswordSql" message.
    /// </summary>
    public partial class MainWindow : Window
    {
        private string _passwordSql;

        public MainWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<string>(this, "PasswordSql", p => _passwordSql = p);
        }

        private RelojChecadorViewModel ViewModel => (RelojChecadorViewModel)DataContext;

        private void Codigo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewModel.Registrar(((TextBox)sender).Text);
                // The next scan starts from an empty box.
                ViewModel.Codigo = string.Empty;
            }
        }

        private void RevisarGafet_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewModel.Registrar(((TextBox)sender).Text, isTesting: true);
                ViewModel.Codigo = string.Empty;
            }
        }

        private void LoginUsuario_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Registrar(((PasswordBox)((Button)sender).Tag).Password);
            // Registrar reads Usuario, so it is cleared only after the call.
            ViewModel.Usuario = string.Empty;
        }

        private void Focus_Loaded(object sender, RoutedEventArgs e)
        {
            ((UIElement)sender).Focus();
        }

        private void PasswordSql_Loaded(object sender, RoutedEventArgs e)
        {
            ((PasswordBox)sender).Password = _passwordSql ?? string.Empty;
        }
    }
}
