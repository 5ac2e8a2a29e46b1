using System;
using System.Windows.Forms;

namespace RelojChecador.Sync.App
{
    static class Program
    {
        /// <summary>
        /// Starts the tray program; the form stays hidden until it is opened from the tray.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new RelojChecador());
        }
    }
}
