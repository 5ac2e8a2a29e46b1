// Stand-in for Telerik UI for WPF (not served here): RadWindow.Alert and DialogParameters, shown
// as a plain WPF message box.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class DialogParameters
    {
        public object Content { get; set; }
        public object Header { get; set; }
        public ContentControl Owner { get; set; }
    }

    public static class RadWindow
    {
        public static void Alert(DialogParameters dialogParameters)
        {
            var texto = dialogParameters.Content?.ToString() ?? string.Empty;
            var titulo = dialogParameters.Header?.ToString() ?? string.Empty;
            var owner = dialogParameters.Owner as Window;
            if (owner != null)
            {
                MessageBox.Show(owner, texto, titulo);
            }
            else
            {
                MessageBox.Show(texto, titulo);
            }
        }
    }
}
