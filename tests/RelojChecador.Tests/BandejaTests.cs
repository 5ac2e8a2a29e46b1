/*
 * Drives the tray form through its own private handlers by reflection and checks what its window,
 * labels, buttons and event grid show. Each test builds a fresh form with Iniciar, which creates
 * the local database first and then writes the settings the form starts from. Campo reads private
 * fields, Llamar invokes private handlers, and Eventos lists the grid's messages. Esperar keeps
 * the message loop running while it polls, so changes the form makes through that loop can show
 * before the test asserts. Tests that link an account or change the config file undo that in
 * finally blocks.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.Repository;
using RelojChecador.Sync.App.Views;
using RelojChecador.SyncFramework;
using Xunit;
using Ajustes = RelojChecador.Sync.App.Properties.Settings;
using Bandeja = RelojChecador.Sync.App.RelojChecador;
using Contexto = RelojChecador.DataAccess.AppContext;

namespace RelojChecador.Tests
{
    /// <summary>
    /// The tray program's jobs that open no modal message box, through the form's own code (its
    /// private handlers are reached by reflection, as the tray menu and buttons call them). Needs
    /// a display (test.sh starts Xvfb when there is none).
    /// </summary>
    [Collection("Base de datos")]
    public class BandejaTests
    {
        /// <summary>
        /// GetField finds only non-public instance fields, so a renamed or public control makes it
        /// return null and the call throws NullReferenceException instead of a clear failure.
        /// </summary>
        private static T Campo<T>(Bandeja form, string nombre) =>
            (T)typeof(Bandeja).GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// The handler gets the object itself as sender and EventArgs.Empty, fitting the (object,
        /// EventArgs) event-handler shape. A public method is not found, and one with another
        /// parameter count makes Invoke throw.
        /// </summary>
        private static void Llamar(object objeto, string metodo) =>
            objeto.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(objeto, new object[] { objeto, EventArgs.Empty });

        /// <summary>
        /// Leaves out the grid's blank new-row placeholder and takes the second cell of each row,
        /// so an empty grid gives an empty array. Convert.ToString turns a null cell into an empty
        /// string.
        /// </summary>
        private static string[] Eventos(Bandeja form) =>
            Campo<DataGridView>(form, "eventosGridView").Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[1].Value)).ToArray();

        /// <summary>Pumps the form's messages until the condition holds.</summary>
        private static void Esperar(Func<bool> condicion, int segundos = 30)
        {
            // The condition is checked once more after the loop, so the assertion reports its
            // state at the deadline. With the default 30 seconds and 20 ms sleeps, the loop polls
            // about 1,500 times at most.
            var limite = DateTime.Now.AddSeconds(segundos);
            while (!condicion() && DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condicion());
        }

        /// <summary>
        /// The settings are written before new Bandeja(), and
        /// Inicio_OcultoConAjustesYCuentaPorVincular checks that the form shows them. A null cadena
        /// falls back to Datos.Cadena.
        /// </summary>
        private static Bandeja Iniciar(string servidor = "localhost,14330", string cadena = null)
        {
            // The local database exists before the program starts, as after Crear Base de Datos.
            using (var db = new Contexto())
            {
                // With force set to false, Entity Framework runs the initializer only once per
                // context type in the process, so later tests reuse the same database.
                db.Database.Initialize(false);
            }
            Ajustes.Default.ServerBd = servidor;
            Ajustes.Default.UsuarioBd = "sa";
            Ajustes.Default.PasswordBd = "RelojChecador.2026";
            Ajustes.Default.ConnectionString = cadena ?? Datos.Cadena;
            Ajustes.Default.FrecuenciaSincronizacion = 30;
            return new Bandeja();
        }

        [Fact]
        public void Inicio_OcultoConAjustesYCuentaPorVincular()
        {
            using (var form = Iniciar())
            {
                Assert.False(form.Visible);
                Assert.Equal("localhost,14330", Campo<TextBox>(form, "txtServidor").Text);
                Assert.Equal("sa", Campo<TextBox>(form, "txtUsuario").Text);
                // NumericUpDown.Value is a decimal, so the literal 30 is widened and the
                // comparison is between two decimals.
                Assert.Equal(30, Campo<NumericUpDown>(form, "frecuenciaValue").Value);
                Assert.Equal("Presione el botón para vincular una cuenta", Campo<Label>(form, "cuentaLabel").Text);
                Assert.Empty(Eventos(form));
            }
        }

        [Fact]
        public void Ventana_SeMuestraYSeOcultaSinCerrarse()
        {
            using (var form = Iniciar())
            {
                Llamar(form, "OnConfig");
                Esperar(() => form.Visible);

                // Showing and hiding take effect through the message loop, which is why each step
                // waits with Esperar instead of asserting at once.
                Llamar(form, "aceptarButton_Click");
                Esperar(() => !form.Visible);
                Assert.False(form.IsDisposed);

                // Closing the window hides it too (minimizing needs a window manager, which
                // Xvfb lacks).
                Llamar(form, "OnConfig");
                Esperar(() => form.Visible);
                form.Close();
                Esperar(() => !form.Visible);
            }
        }

        [Fact]
        public void AsociarCuenta_ElDialogoGuardaYLaEtiquetaMuestraElCorreo()
        {
            var clienteId = Guid.NewGuid();
            using (var form = Iniciar())
            {
                // Llamar returns only once the dialog has closed, since the assertions right after
                // it already expect the saved account. A Windows Forms timer still ticks inside
                // the dialog's message loop, so the timer finds the dialog, fills it and clicks
                // its accept button.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, a) =>
                {
                    var dialogo = Application.OpenForms.OfType<AsociarCuentaView>().FirstOrDefault();
                    // Ticks that come before the dialog is visible just return, so polling goes on
                    // every 100 ms. Stop comes before the fields are filled, so a slow click
                    // cannot make a second tick fill the dialog again.
                    if (dialogo == null || !dialogo.Visible) return;
                    timer.Stop();
                    dialogo.Controls["txtEmail"].Text = "kiosko@example.com";
                    dialogo.Controls["txtClienteId"].Text = clienteId.ToString();
                    ((Button)dialogo.Controls["aceptarButton"]).PerformClick();
                };
                timer.Start();
                try
                {
                    Llamar(form, "asociarCuentaButton_Click");

                    Assert.Equal("kiosko@example.com", Campo<Label>(form, "cuentaLabel").Text);
                    // Reading the account back by connection string checks that it reached the
                    // local database, not only the label.
                    Assert.Equal(clienteId, new _CurrentAccountInfoRepository().Get(Datos.Cadena).ClienteId);
                }
                finally
                {
                    // The linked account is removed even when an assertion failed, so later tests
                    // start with no account, as Sincronizar_SinCuentaLoAvisa needs. Task.Run keeps
                    // the async delete's awaits off this thread's Windows Forms context, which the
                    // blocking Wait holds.
                    var cuenta = new _CurrentAccountInfoRepository().Get();
                    if (cuenta != null) Task.Run(() => new _CurrentAccountInfoRepository().DeleteAsync(cuenta._CurrentAccountInfoId)).Wait();
                }
            }
        }

        [Fact]
        public void Sincronizar_SinCuentaLoAvisa()
        {
            using (var form = Iniciar())
            {
                Llamar(form, "OnConfig");
                Llamar(form, "OnSync");

                // The wait stops at the closing message, and then the exact sequence is checked:
                // with no account the sync reports that and still finishes.
                Esperar(() => Eventos(form).Contains("Sincronización finalizada."));
                Assert.Equal(new[] { "No se tienen ninguna cuenta asociada.", "Sincronización finalizada." }, Eventos(form));
                // The worker's account lookup leaves the way to link one.
                Assert.True(Campo<Button>(form, "asociarCuentaButton").Visible);
            }
        }

        [Fact]
        public void Sincronizar_ConElServidorCaido_RegistraLosErroresYTermina()
        {
            // A local named instance whose server refuses the login; starting its service fails
            // too (no rights on Windows, not implemented under Mono). Controls touched off the UI
            // thread throw, as under a debugger.
            var buena = Datos.Cadena;
            // The same connection string with a wrong password, so the server refuses the login.
            var cadena = new SqlConnectionStringBuilder(buena) { Password = "mala" }.ToString();
            // This flag is static and shared by every control in the process, so it is set back to
            // false in the finally block.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var form = Iniciar(@".\SQLEXPRESS", cadena))
                {
                    Llamar(form, "OnConfig");
                    Llamar(form, "OnSync");

                    Esperar(() => Eventos(form).Contains("Sincronización finalizada."));
                    // A cross-thread control access throws InvalidOperationException while the
                    // flag is on, so none may be logged, while the refused login must show up as a
                    // SqlException.
                    Assert.Contains(Eventos(form), e => e.StartsWith("System.Data.SqlClient.SqlException"));
                    Assert.DoesNotContain(Eventos(form), e => e.StartsWith("System.InvalidOperationException"));
                }
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // The program copied the failing string into this assembly's config file.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Without this, later tests would read the config file and connect with the wrong
                // password.
                config.ConnectionStrings.ConnectionStrings["AppContext"].ConnectionString = buena;
                config.Save();
            }
        }

        [Fact]
        public void Sincronizar_LosCuatroAmbitosConSusConteosYLimpiar()
        {
            // A client and a branch are seeded in the cloud database, and an account for that
            // client is saved locally. Then the sync scopes are provisioned on both sides before
            // the form opens, so the form finds everything ready at start.
            var nube = ConfigurationManager.ConnectionStrings["Azure"].ConnectionString;
            var clienteId = Guid.NewGuid();
            using (var db = new Contexto(nube))
            {
                db.Clientes.Add(new Cliente { ClienteId = clienteId, Nombre = "Bandeja" });
                db.Sucursales.Add(new Sucursal { Nombre = "Matriz", ClienteId = clienteId });
                db.SaveChanges();
            }
            var cuentas = new _CurrentAccountInfoRepository();
            var cuentaId = Task.Run(() => cuentas.SaveAsync(new _CurrentAccountInfo { Email = "sync@example.com", ClienteId = clienteId })).Result;
            try
            {
                var sync = new SqlSync(nube, Datos.Cadena);
                sync.CreateScopeTemplates();
                sync.CreateScopesForClientId(clienteId);
                sync.CreateLocalScopes(clienteId);
                using (var form = Iniciar())
                {
                    // The label shows the account that was saved before the form was created.
                    Assert.Equal("sync@example.com", Campo<Label>(form, "cuentaLabel").Text);

                    Llamar(form, "OnSync");
                    Esperar(() => Eventos(form).Contains("Sincronización finalizada."));
                    var eventos = Eventos(form);

                    // Four scope lines come before the closing message that the wait found. The
                    // two download lines for the client each report exactly one row.
                    Assert.Equal(5, eventos.Length);
                    Assert.EndsWith(" CommonDownloadScope", eventos[0]);
                    Assert.StartsWith("Sincronizados 1 registros el ", eventos[1]);
                    Assert.EndsWith(clienteId + "_DownloadScope", eventos[1]);
                    Assert.StartsWith("Sincronizados 1 registros el ", eventos[2]);
                    // The upload sends every local punch, whatever other tests left in this database.
                    Assert.StartsWith("Sincronizados ", eventos[3]);
                    Assert.EndsWith(clienteId + "_UploadScope", eventos[3]);
                    // Once the sync has finished, the sync button is enabled again.
                    Assert.True(Campo<Button>(form, "sincronizarButton").Enabled);

                    // Clearing the grid leaves no rows but the new-row placeholder, which Eventos
                    // leaves out.
                    Llamar(form, "clearGridViewButton_Click");
                    Assert.Empty(Eventos(form));
                }
            }
            finally
            {
                Task.Run(() => cuentas.DeleteAsync(cuentaId)).Wait();
            }
        }
    }
}
