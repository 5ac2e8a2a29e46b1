/*
 * Runs as a tray application that regularly synchronizes a local SQL Server database with a cloud
 * database for the linked account. It also keeps a hidden preferences window for the connection,
 * the account link and a log grid. The constructor loads settings into the controls and
 * connString, probes the SQL connection and loads the account. It then wires a BackgroundWorker
 * that runs four Synchronize calls, and a Windows Forms timer that starts the worker whenever it
 * is idle. Code that may run on the worker reaches controls through Invoke or EnHiloDeInterfaz.
 * _allowVisible and _allowClose turn showing and closing into hiding until the user asks
 * otherwise.
 */
using RelojChecador.DataAccess.Entities;
using System;
using System.Windows.Forms;
using RelojChecador.DataAccess.Repository;
using System.ComponentModel;
using RelojChecador.Sync.App.Views;
using RelojChecador.TrayApp;
using System.Data.SqlClient;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Collections.Generic;
using RelojChecador.SyncFramework;
using System.Configuration;
using Microsoft.Synchronization;
using RelojChecador.DataAccess.IRepository;

namespace RelojChecador.Sync.App
{
    /// <summary>
    /// The connection string, the loaded account and the sync worker are fields read and written
    /// both on the UI thread and inside DoWork, so any change to them must keep control access
    /// marshalled to the UI thread.
    /// </summary>
    public class RelojChecador : Form
    {
        /// <summary>
        /// One worker serves every sync trigger (timer tick, tray menu, Sincronizar button). Each
        /// trigger checks IsBusy first because RunWorkerAsync throws while a run is still in
        /// progress.
        /// </summary>
        private BackgroundWorker _bwSync = new BackgroundWorker();
        /// <summary>
        /// Set by GetCurrentAccount from the local database. Null means no account was found, and
        /// DoWork then reloads settings and the account before deciding whether to sync. If the
        /// lookup throws, the previous value is kept.
        /// </summary>
        private _CurrentAccountInfo _currentAccount;
        /// <summary>
        /// Reads the account from the local database using a connection string passed per call, and
        /// deletes it by id when the account is unlinked.
        /// </summary>
        private _ICurrentAccountInfoRepository _repository = new _CurrentAccountInfoRepository();
        /// <summary>
        /// A new instance is created for every sync run in DoWork; provisioning builds its own
        /// local instance instead of using this field.
        /// </summary>
        private SqlSync SqlSync;
        /// <summary>
        /// Local database connection string, filled from the saved settings or from CNX.txt by
        /// LoadSettingsToLocalVariables and passed to CheckSqlStatus and the repository. An empty
        /// value means no connection is configured.
        /// </summary>
        private string connString = string.Empty;
        /// <summary>
        /// The constructor replaces this timer and sets its interval once from the saved frequency;
        /// saving a new frequency in guardarConnButton_Click leaves the interval of the running
        /// timer unchanged.
        /// </summary>
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private ContextMenu trayMenu;
        /// <summary>
        /// Name passed to Utils for the plain-text copy of the connection string, read only when
        /// the saved settings hold no string.
        /// </summary>
        private const string CNX_FILE_NAME = "CNX.txt";
        /// <summary>
        /// Stays false until Configuración in the tray menu or a double-click on the tray icon sets
        /// it; until then SetVisibleCore turns every show into a hide.
        /// </summary>
        private bool _allowVisible;
        /// <summary>
        /// Set only by OnExit; while it is false, OnFormClosing turns every close into a hide.
        /// </summary>
        private bool _allowClose;
        #region Components
        /// <summary>
        /// Holds the tray icon, which is created into this container, so Dispose releases the icon
        /// together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private NotifyIcon trayIcon;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button sincronizarButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label cuentaLabel;
        private System.Windows.Forms.Button asociarCuentaButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button aceptarButton;
        private System.Windows.Forms.Button desvincularCuentaButton;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button guardarConnButton;
        private System.Windows.Forms.Button clearGridViewButton;
        private System.Windows.Forms.DataGridView eventosGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn Evento;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox txtUsuario;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtContraseña;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtServidor;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnProvisionar;
        private System.Windows.Forms.Button btnCrearDB;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.NumericUpDown frecuenciaValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox deshabilitarCambioFechaHoraCheckBox;
        private System.Windows.Forms.CheckBox IsTrustedConnectionCheckBox;
        private System.Windows.Forms.Label lblVersionApp;
        #endregion
        /// <summary>
        /// The order matters: InitializeComponent must create the controls before anything writes
        /// to them, and the settings must load before CheckSqlStatus and GetCurrentAccount because
        /// both read connString.
        /// </summary>
        public RelojChecador()
        {
            InitializeComponent();
            // If any step here throws, the remaining steps, including the worker and timer wiring,
            // are skipped and the exception text becomes a grid row instead.
            try
            {
                //Se obtiene la versión de la aplicación.
                System.Diagnostics.FileVersionInfo appInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                lblVersionApp.Text = appInfo.FileVersion;
                //Icono para la barra de notificaciones
                trayIcon.Icon = new System.Drawing.Icon(this.GetType(), "icono-relojchecador-512x512px.ico");
                // Attach a context menu.
                trayMenu = new System.Windows.Forms.ContextMenu();
                // Configuración shows the window, Sincronizar starts the worker when it is idle,
                // and Salir is the only path that lets the form actually close.
                trayMenu.MenuItems.Add("Configuración", OnConfig);
                trayMenu.MenuItems.Add("Sincronizar", OnSync);
                trayMenu.MenuItems.Add("Salir", OnExit);
                trayIcon.ContextMenu = trayMenu;
                //Obtiene los datos del archivo config y los carga a las variables locales
                LoadSettingsToLocalVariables();
                //VAlida el estado de la conexión SQL
                CheckSqlStatus(connString);
                //Busca la conexión actual
                GetCurrentAccount();

                // Allows the CancelAsync call made in OnExit; without this flag that call would
                // throw.
                this._bwSync.WorkerSupportsCancellation = true;
                // Runs when DoWork ends, whether normally or through its catch, and re-enables the
                // three buttons that sincronizarButton_Click or DoWork disabled. The worker is
                // started from the UI thread, so this normally takes the direct branch.
                this._bwSync.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, a) =>
                 {
                     if (this.InvokeRequired)
                     {
                         this.Invoke(new Action(() =>
                         {
                             eventosGridView.Rows.Add(DateTime.Now, "Sincronización finalizada.");
                             sincronizarButton.Enabled = true;
                             clearGridViewButton.Enabled = true;
                             desvincularCuentaButton.Enabled = true;
                         }));
                     }
                     else
                     {
                         eventosGridView.Rows.Add(DateTime.Now, "Sincronización finalizada.");
                         sincronizarButton.Enabled = true;
                         clearGridViewButton.Enabled = true;
                         desvincularCuentaButton.Enabled = true;
                     }
                 });
                // Runs on a thread-pool thread, so every control update goes through Invoke.
                // Buttons are disabled here for the timer and tray triggers; the Sincronizar
                // button disables them itself before starting.
                this._bwSync.DoWork += new DoWorkEventHandler((s, a) =>
                 {
                     try
                     {
                         if (this.InvokeRequired)
                         {
                             this.Invoke(new Action(() =>
                              {
                                  sincronizarButton.Enabled = false;
                                  clearGridViewButton.Enabled = false;
                                  desvincularCuentaButton.Enabled = false;
                              }));
                         }

                         // Repeats the start-up sequence when no account is loaded, for example
                         // when the database was unreachable at start-up or the connection was
                         // configured later, in the same order as the constructor.
                         if (_currentAccount == null)
                         {
                             //Obtiene los datos del archivo config y los carga a las variables locales
                             LoadSettingsToLocalVariables();
                             //Valida el estado de la conexión SQL
                             CheckSqlStatus(connString);
                             //Busca la conexión actual
                             GetCurrentAccount();
                         }

                         // A second check rather than an else, so an account found by the reload
                         // just above is synchronized in this same run.
                         if (_currentAccount != null)
                         {
                             // The cloud side comes from the application's config file and the
                             // local side from connString, which LoadConnStringToAppConfig also
                             // writes into the AppContext entry.
                             string cloudString = ConfigurationManager.ConnectionStrings["Azure"].ConnectionString;
                             string localString = connString;

                             string baseDownloadMsg = string.Empty;
                             string downloadMsg = string.Empty;
                             string downloadFreqMsg = string.Empty;
                             string uploadMsg = string.Empty;

                             // The four scopes run in a fixed order: the base download with no
                             // client id, then the client's download and frequent-download scopes,
                             // and last the client's upload. Each call returns a message string;
                             // an exception in any call skips the rest and lands in the catch
                             // below.
                             SqlSync = new SqlSync(cloudString, localString);
                             baseDownloadMsg = SqlSync.Synchronize(SqlSync.BaseDownloadScopeVersion_1_0, null, SyncDirectionOrder.Download);
                             downloadMsg = SqlSync.Synchronize(SqlSync.DownloadScopeVersion_1_0, _currentAccount.ClienteId, SyncDirectionOrder.Download);
                             downloadFreqMsg = SqlSync.Synchronize(SqlSync.DownloadFrequentlyScopeVersion_1_0, _currentAccount.ClienteId, SyncDirectionOrder.Download);
                             uploadMsg = SqlSync.Synchronize(SqlSync.UploadScopeVersion_1_0, _currentAccount.ClienteId, SyncDirectionOrder.Upload);

                             // Messages are added only after all four calls finish, one Invoke
                             // each, so the grid lists them in scope order with nearly the same
                             // timestamp.
                             if (this.InvokeRequired)
                             {
                                 this.Invoke(new Action(() =>
                                 {
                                     eventosGridView.Rows.Add(DateTime.Now, baseDownloadMsg);
                                 }));

                                 this.Invoke(new Action(() =>
                                 {
                                     eventosGridView.Rows.Add(DateTime.Now, downloadMsg);
                                 }));

                                 this.Invoke(new Action(() =>
                                 {
                                     eventosGridView.Rows.Add(DateTime.Now, downloadFreqMsg);
                                 }));

                                 this.Invoke(new Action(() =>
                                 {
                                     eventosGridView.Rows.Add(DateTime.Now, uploadMsg);
                                 }));
                             }
                             else
                             {
                                 eventosGridView.Rows.Add(DateTime.Now, baseDownloadMsg);
                                 eventosGridView.Rows.Add(DateTime.Now, downloadMsg);
                                 eventosGridView.Rows.Add(DateTime.Now, downloadFreqMsg);
                                 eventosGridView.Rows.Add(DateTime.Now, uploadMsg);
                             }
                         }
                         else
                         {
                             // Still no account after the reload, so the run ends with only this
                             // message and no synchronization.
                             if (this.InvokeRequired)
                             {
                                 this.Invoke(new Action(() =>
                                 {
                                     eventosGridView.Rows.Add(DateTime.Now, "No se tienen ninguna cuenta asociada.");
                                 }));
                             }
                             else
                             {
                                 eventosGridView.Rows.Add(DateTime.Now, "No se tienen ninguna cuenta asociada.");
                             }
                         }
                     }
                     catch (Exception ex)
                     {
                         // Any failure in the run is logged with its full text; RunWorkerCompleted
                         // still fires afterwards and re-enables the buttons.
                         this.Invoke(new Action(() => { eventosGridView.Rows.Add(DateTime.Now, ex.ToString()); }));
                     }
                 });
                _timer = new System.Windows.Forms.Timer();
                // The setting is in minutes; for example 5 gives TimeSpan(0, 5, 0), that is 300000
                // ms. The first tick, and so the first automatic sync, comes one full interval
                // after start-up.
                _timer.Interval = (int)new TimeSpan(0, Properties.Settings.Default.FrecuenciaSincronizacion, 0).TotalMilliseconds;//Minutos * segundos * miliSegundos
                _timer.Tick += new EventHandler((s, a) =>
                {
                    // A tick that arrives while a run is still in progress is skipped, not queued.
                    if (!this._bwSync.IsBusy)
                    {
                        this._bwSync.RunWorkerAsync();
                    }
                });
                // Windows Forms timer ticks run on the UI thread, as do the tray menu and button
                // handlers, so the IsBusy check and the start cannot interleave between triggers.
                _timer.Start();
            }
            catch (Exception ex)
            {
                // Runs on the UI thread; the grid exists because InitializeComponent ran before
                // the try.
                eventosGridView.Rows.Add(DateTime.Now, ex.ToString());
            }
        }

        #region Events
        private void asociarCuentaButton_Click(object sender, EventArgs e)
        {
            SetCurrentAccount();
        }

        private void desvincularCuentaButton_Click(object sender, EventArgs e)
        {
            // The second button (No) is the default, so pressing Enter keeps the account linked.
            if (MessageBox.Show("¿Estás seguro que deseas desvincular la cuenta asignada?", "Desvincular cuenta", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                DesvincularCuenta();
            }
        }

        /// <summary>
        /// Removes the linked account and reloads it, so the label asks for one again.
        /// </summary>
        private void DesvincularCuenta()
        {
            // With no account loaded nothing is deleted, and only the reload below runs to refresh
            // the label and buttons.
            if (_currentAccount != null)
            {
                // Run off the UI thread: waiting here for a continuation posted to it would block.
                var id = _currentAccount._CurrentAccountInfoId;
                // If the delete fails, Wait throws an AggregateException that leaves this method,
                // and the reload below does not run.
                System.Threading.Tasks.Task.Run(() => _repository.DeleteAsync(id)).Wait();
            }
            // Reloads from the database, so the label and buttons show whether the delete actually
            // removed the account.
            GetCurrentAccount();
        }

        /// <summary>
        /// Tray menu trigger; unlike the Sincronizar button it does not disable any buttons itself
        /// and leaves that to DoWork.
        /// </summary>
        private void OnSync(object sender, EventArgs e)
        {
            if (!this._bwSync.IsBusy)
            {
                this._bwSync.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Both buttons are hidden first so neither stays visible if the lookup throws. From the
        /// worker, the lookup stays there and the label and buttons change on the UI thread.
        /// </summary>
        private void GetCurrentAccount()
        {
            try
            {
                EnHiloDeInterfaz(() =>
                {
                    asociarCuentaButton.Visible = false;
                    desvincularCuentaButton.Visible = false;
                });

                // Runs on the calling thread, so when called from DoWork the database read stays
                // off the UI thread. If it throws, _currentAccount keeps its previous value and
                // both buttons stay hidden.
                _currentAccount = _repository.Get(connString);
                
                if (_currentAccount != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new Action(() =>
                            {
                                cuentaLabel.Text = _currentAccount.Email;
                                asociarCuentaButton.Visible = false;
                                desvincularCuentaButton.Visible = true;
                            }));
                    }
                    else
                    {
                        cuentaLabel.Text = _currentAccount.Email;
                        asociarCuentaButton.Visible = false;
                        desvincularCuentaButton.Visible = true;
                    }
                }
                else
                {
                    // No account: show the prompt and the link button only.
                    EnHiloDeInterfaz(() =>
                    {
                        cuentaLabel.Text = "Presione el botón para vincular una cuenta";
                        asociarCuentaButton.Visible = true;
                        desvincularCuentaButton.Visible = false;
                    });
                }
            }
            catch (Exception ex)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() => { eventosGridView.Rows.Add(DateTime.Now, ex.ToString()); }));
                }
                else
                {
                    eventosGridView.Rows.Add(DateTime.Now, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the linking dialog modally. The FormClosed handler reloads the account however the
        /// dialog was closed, so the label is updated whether linking succeeded or was cancelled.
        /// </summary>
        private void SetCurrentAccount()
        {
            try
            {
                var asociarCuentaView = new AsociarCuentaView();
                asociarCuentaView.FormClosed += new FormClosedEventHandler((s, a) =>
                {
                    this.GetCurrentAccount();
                });
                asociarCuentaView.StartPosition = FormStartPosition.CenterParent;
                asociarCuentaView.ShowDialog(this);
            }
            catch (Exception ex)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() => { eventosGridView.Rows.Add(DateTime.Now, "Error al asociar la cuenta: " + ex.ToString()); }));
                }
                else
                {
                    eventosGridView.Rows.Add(DateTime.Now, "Error al asociar la cuenta: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// OnFormClosing turns this close into a hide unless OnExit has already allowed closing.
        /// </summary>
        private void aceptarButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disables the buttons at once on the UI thread; RunWorkerCompleted enables them again
        /// when the run ends.
        /// </summary>
        private void sincronizarButton_Click(object sender, EventArgs e)
        {
            if (!this._bwSync.IsBusy)
            {
                this._bwSync.RunWorkerAsync();
                sincronizarButton.Enabled = false;
                clearGridViewButton.Enabled = false;
                desvincularCuentaButton.Enabled = false;
            }
        }

        /// <summary>
        /// Forces the form hidden on every show until _allowVisible is set. The handle is still
        /// created because, while a control has no handle, InvokeRequired returns false and Invoke
        /// throws, and the worker's control updates depend on both.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!_allowVisible)
            {
                value = false;
                if (!this.IsHandleCreated) this.CreateHandle();
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Cancelling and hiding keeps the form, worker and timer alive after the user closes the
        /// window; only after OnExit sets _allowClose does the close go through.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_allowClose)
            {
                this.Hide();
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        private void OnConfig(object sender, EventArgs e)
        {
            // Must be set before Show, otherwise SetVisibleCore turns the show into a hide.
            _allowVisible = true;
            this.Show();
        }

        /// <summary>
        /// Requests cancellation, allows closing and stops the timer so that no new run starts,
        /// then removes the tray icon before Application.Exit closes the form, which OnFormClosing
        /// now lets through.
        /// </summary>
        private void OnExit(object sender, EventArgs e)
        {
            if (_bwSync.IsBusy)
            {
                _bwSync.CancelAsync();
            }
            _allowClose = true;
            _timer.Stop();
            // Out of the tray first: under Mono the icon's finalizer fails once X11 is shut down.
            trayIcon.Visible = false;
            Application.Exit();
        }

        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Same effect as Configuración in the tray menu.
            _allowVisible = true;
            this.Show();
        }

        /// <summary>
        /// Minimizing hides the window; it comes back only through the tray icon double-click or
        /// the tray menu.
        /// </summary>
        private void RelojChecador_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Opens and closes a connection only as a probe, and skips an empty string. A SqlException
        /// leads to an attempt to start a local SQL Server service; any other exception is only
        /// logged. Nothing is returned, so callers carry on whatever the result.
        /// </summary>
        private void CheckSqlStatus(string connString)
        {
            try
            {
                if (!string.IsNullOrEmpty(connString))
                {
                    using (SqlConnection connection = new SqlConnection(connString))
                    {
                        connection.Open();
                    }
                }
            }
            catch (SqlException ex)
            {
                EnHiloDeInterfaz(() => eventosGridView.Rows.Add(DateTime.Now, ex.ToString()));
                // The first two characters are dropped to get the instance name. For example
                // ".\SQLEXPRESS" gives the service "MSSQL$SQLEXPRESS". The service is started only
                // if it is stopped or stopping. Starting it may throw, for lack of rights or an
                // unknown service, and that is caught below.
                try
                {
                    // The service name comes from the saved ServerBd setting, not from the
                    // connection string that failed, and a server name without ".\" skips the
                    // service step entirely.
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.ServerBd) && Properties.Settings.Default.ServerBd.Contains(".\\"))
                    {
                        var serverConectionNameService = Properties.Settings.Default.ServerBd.Substring(2);
                        serverConectionNameService = "MSSQL$" + serverConectionNameService;
                        using (ServiceController sc = new ServiceController(serverConectionNameService))
                        {
                            if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                            {
                                // Start only requests the start and does not wait for the service
                                // to be running, so later steps in the same run may still fail to
                                // connect.
                                sc.Start();

                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new Action(() => { eventosGridView.Rows.Add(DateTime.Now, "Se inicio correctamente el servicio de la base de datos"); }));
                                }
                                else
                                {
                                    eventosGridView.Rows.Add(DateTime.Now, "Se inicio correctamente el servicio de la base de datos");
                                }
                            }
                        }
                    }
                }
                catch (Exception exServicio)
                {
                    EnHiloDeInterfaz(() => eventosGridView.Rows.Add(DateTime.Now, exServicio.ToString()));
                }
            }
            catch (Exception ex)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() => { eventosGridView.Rows.Add(DateTime.Now, ex.ToString()); }));
                }
                else
                {
                    eventosGridView.Rows.Add(DateTime.Now, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the action on the UI thread, which owns the controls: through Invoke from the
        /// worker, directly otherwise (also before the window handle exists).
        /// </summary>
        private void EnHiloDeInterfaz(Action accion)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(accion);
            }
            else
            {
                accion();
            }
        }

        /// <summary>
        /// Copies the saved settings into the configuration controls and connString on the UI
        /// thread, then picks the connection source: the saved ConnectionString, else the contents
        /// of CNX.txt, else none. With none, the link button is shown with a prompt to configure
        /// the connection.
        /// </summary>
        private void LoadSettingsToLocalVariables()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    txtServidor.Text = Properties.Settings.Default.ServerBd;
                    txtUsuario.Text = Properties.Settings.Default.UsuarioBd;
                    txtContraseña.Text = Properties.Settings.Default.PasswordBd;
                    // Value throws if the saved frequency is outside the control's range of 1 to
                    // 100 (Minimum set to 1 in the designer, Maximum left at its default).
                    frecuenciaValue.Value = Properties.Settings.Default.FrecuenciaSincronizacion;
                    deshabilitarCambioFechaHoraCheckBox.Checked = Properties.Settings.Default.DeshabilitarCambioFechaHora;
                    IsTrustedConnectionCheckBox.Checked = Properties.Settings.Default.IsTrustedConnection;
                    // Invoke runs the delegate synchronously, so connString already holds the new
                    // value when the checks below run.
                    connString = Properties.Settings.Default.ConnectionString;
                }));
            }
            else
            {
                txtServidor.Text = Properties.Settings.Default.ServerBd;
                txtUsuario.Text = Properties.Settings.Default.UsuarioBd;
                txtContraseña.Text = Properties.Settings.Default.PasswordBd;
                frecuenciaValue.Value = Properties.Settings.Default.FrecuenciaSincronizacion;
                deshabilitarCambioFechaHoraCheckBox.Checked = Properties.Settings.Default.DeshabilitarCambioFechaHora;
                IsTrustedConnectionCheckBox.Checked = Properties.Settings.Default.IsTrustedConnection;
                connString = Properties.Settings.Default.ConnectionString;
            }

            if (!string.IsNullOrEmpty(connString))
            {
                // Either source is copied into the AppContext entry of the executable's config so
                // that it matches connString.
                LoadConnStringToAppConfig(connString);
            }
            else
            {
                // CNX.txt is read only when the settings hold no string; a string read from it is
                // not written back into the settings.
                if (Utils.CheckFileExists(CNX_FILE_NAME))
                {
                    connString = Utils.ReadFile(CNX_FILE_NAME);

                    LoadConnStringToAppConfig(connString);
                }
                else
                {
                    if (string.IsNullOrEmpty(connString))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Action(() =>
                            {
                                // GetCurrentAccount, which runs next in both the constructor and
                                // DoWork, hides both buttons before its lookup and then sets them
                                // again.
                                asociarCuentaButton.Visible = true;
                                desvincularCuentaButton.Visible = false;

                                eventosGridView.Rows.Add(DateTime.Now, "Configure la cadena de conexión para continuar");
                            }));
                        }
                        else
                        {
                            asociarCuentaButton.Visible = true;
                            desvincularCuentaButton.Visible = false;

                            eventosGridView.Rows.Add(DateTime.Now, "Configure la cadena de conexión para continuar");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the string into the AppContext connection string of the executable's own config
        /// file and saves it. RefreshSection makes later ConfigurationManager reads in this process
        /// see the new value rather than the cached one. A missing AppContext entry leads to a
        /// NullReferenceException.
        /// </summary>
        private void LoadConnStringToAppConfig(string connectionString)
        {
            // Open App.Config of executable
            System.Configuration.Configuration config =
                    ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringsSection section = (ConnectionStringsSection)config.GetSection("connectionStrings");
            section.ConnectionStrings["AppContext"].ConnectionString = connectionString;
            config.Save();
            ConfigurationManager.RefreshSection("connectionStrings");

            if (this.InvokeRequired)
            {
                // Both buttons are hidden; GetCurrentAccount later shows whichever one fits the
                // account state.
                this.Invoke(new Action(() => { asociarCuentaButton.Visible = false; desvincularCuentaButton.Visible = false; }));
            }
            else
            {
                asociarCuentaButton.Visible = false; desvincularCuentaButton.Visible = false;
            }
        }

        /// <summary>
        /// Método que permite habilitar y deshabilitar los cambios de Fecha y Hora del usuario actual
        /// <para></para>
        /// Para habilitarlo es necesario reinicar el sistema, para que surta efecto.
        /// </summary>
        /// <param name="enablePreventUserOverrides">True: para habilitar el método o false para dehabilitarlo.</param>
        private void DeshabilitarCambioFechaHora(bool enablePreventUserOverrides)
        {
            try
            {
                string preventUserOverrides = "PreventUserOverrides";

                /* Si la llave "HKEY_CURRENT_USER\SOFTWARE\Policies\Microsoft\Control Panel\International" no existe,
                 * entonces la creamos.
                 */
                RegistryKey myKeyReg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Control Panel\International", true);

                // OpenSubKey returns null when the key is missing; CreateSubKey then creates it,
                // along with any missing parent keys, and opens it writable.
                if (myKeyReg == null)
                {
                    myKeyReg = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Control Panel\International");

                    if (enablePreventUserOverrides)
                    {
                        myKeyReg.SetValue(preventUserOverrides, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        myKeyReg.SetValue(preventUserOverrides, 0, RegistryValueKind.DWord);
                    }

                    // Both branches write the same value and close the key; they differ only in
                    // how the key was obtained.
                    myKeyReg.Close();
                }
                else
                {
                    if (enablePreventUserOverrides)
                    {
                        myKeyReg.SetValue(preventUserOverrides, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        myKeyReg.SetValue(preventUserOverrides, 0, RegistryValueKind.DWord);
                    }

                    myKeyReg.Close();
                }

                // Shown after every successful save, checked or not, because
                // guardarConnButton_Click calls this method each time.
                MessageBox.Show("Es necesario reinicar el equipo para que los cambios surtan efecto", "Cambio de Fecha y Hora", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Registry failures, such as lacking rights on the key, show only the message; the
                // settings and CNX.txt were already saved before this method runs.
                MessageBox.Show(ex.Message, "Deshabilitar cambio de Fecha y Hora");
            }
        }

        /// <summary>
        /// Builds the connection string from the form, always for the RelojChecador catalog, opens
        /// it as a test, and saves only if that succeeds. With Windows authentication the user and
        /// password boxes stay out of the string but are still saved to settings.
        /// </summary>
        private void guardarConnButton_Click(object sender, EventArgs e)
        {
            var sb = new SqlConnectionStringBuilder();

            sb.DataSource = txtServidor.Text;
            sb.InitialCatalog = "RelojChecador";
            if (IsTrustedConnectionCheckBox.Checked)
            {
                sb.IntegratedSecurity = true;
            }
            else
            {
                sb.UserID = txtUsuario.Text;
                sb.Password = txtContraseña.Text;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(sb.ToString()))
                {
                    // Open throws on failure, which jumps to the catch and saves nothing; the
                    // State check is the success path.
                    connection.Open();

                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();

                        Properties.Settings.Default.ServerBd = txtServidor.Text;
                        Properties.Settings.Default.UsuarioBd = txtUsuario.Text;
                        Properties.Settings.Default.PasswordBd = txtContraseña.Text;
                        // This saved string is what LoadSettingsToLocalVariables reads next time.
                        // It is not copied into connString or the app config here, so the running
                        // session keeps its old string until the settings are loaded again.
                        Properties.Settings.Default.ConnectionString = sb.ToString();
                        Properties.Settings.Default.FrecuenciaSincronizacion = (int)frecuenciaValue.Value;
                        Properties.Settings.Default.DeshabilitarCambioFechaHora = deshabilitarCambioFechaHoraCheckBox.Checked;
                        Properties.Settings.Default.IsTrustedConnection = IsTrustedConnectionCheckBox.Checked;
                        Properties.Settings.Default.Save();

                        //Escribiendo la conexión en el archivo fisíco de CNX.
                        Utils.WriteToFile(CNX_FILE_NAME, sb.ToString());

                        // The registry policy follows the box: 1 when checked, 0 when unchecked.
                        DeshabilitarCambioFechaHora(deshabilitarCambioFechaHoraCheckBox.Checked);

                        MessageBox.Show("Guardado con éxito", "Guardado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error de Conexión");
            }
        }

        private void clearGridViewButton_Click(object sender, EventArgs e)
        {
            eventosGridView.Rows.Clear();
        }

        /// <summary>
        /// The button is disabled while provisioning runs on the UI thread and is enabled again on
        /// every exit: no account, finished, or exception.
        /// </summary>
        private void btnProvisionar_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("¿Está seguro que desea provisionar?", "Provisionar", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                try
                {
                    this.btnProvisionar.Enabled = false;

                    // A linked account is required because the client scopes are built from its
                    // ClienteId.
                    if (_currentAccount == null)
                    {
                        MessageBox.Show("No existe ninguna cuenta vinculada.");
                        this.btnProvisionar.Enabled = true;
                        return;
                    }

                    string cloudString = ConfigurationManager.ConnectionStrings["Azure"].ConnectionString;
                    // Uses the saved setting rather than connString, so a string that exists only
                    // in CNX.txt is not used here.
                    string localString = Properties.Settings.Default.ConnectionString;

                    var sqlSync = new SqlSync(cloudString, localString);
                    // The order matters: scope templates first, then the client's scopes from
                    // those templates, then the local scopes for the same client. Each step
                    // reports a failure by its result, and the next ones are not run.
                    var provisionado = sqlSync.CreateScopeTemplates() == 1
                        && sqlSync.CreateScopesForClientId(_currentAccount.ClienteId)
                        && sqlSync.CreateLocalScopes(_currentAccount.ClienteId) == 1;

                    this.btnProvisionar.Enabled = true;

                    MessageBox.Show(provisionado ? "Se ha provisionado correctamente" : "No fue posible provisionar");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ha ocurrido el siguiente error: " + ex.Message);
                    this.btnProvisionar.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Uses the same builder as the save button. Unlike that button, the frequency and
        /// date-time options are not saved and CNX.txt is not written.
        /// </summary>
        private void btnCrearDB_Click(object sender, EventArgs e)
        {
            var sb = new SqlConnectionStringBuilder();

            sb.DataSource = txtServidor.Text;
            sb.InitialCatalog = "RelojChecador";
            if (IsTrustedConnectionCheckBox.Checked)
            {
                sb.IntegratedSecurity = true;
            }
            else
            {
                sb.UserID = txtUsuario.Text;
                sb.Password = txtContraseña.Text;
            }

            try
            {                
                // The success message and the saved settings below require only that this call
                // returns without throwing.
                var currentAccount = _repository.Get(sb.ToString());

                Properties.Settings.Default.ServerBd = txtServidor.Text;
                Properties.Settings.Default.UsuarioBd = txtUsuario.Text;
                Properties.Settings.Default.PasswordBd = txtContraseña.Text;
                Properties.Settings.Default.ConnectionString = sb.ToString();
                Properties.Settings.Default.IsTrustedConnection = IsTrustedConnectionCheckBox.Checked;
                Properties.Settings.Default.Save();

                MessageBox.Show("La base de datos ha sido creada con éxito.", "Reloj Checador", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer container, and with it the tray icon, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tray icon is visible from creation, desvincularCuentaButton starts hidden, and the
        /// frequency box starts at its minimum of 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RelojChecador));
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.eventosGridView = new System.Windows.Forms.DataGridView();
            this.Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Evento = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clearGridViewButton = new System.Windows.Forms.Button();
            this.sincronizarButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cuentaLabel = new System.Windows.Forms.Label();
            this.asociarCuentaButton = new System.Windows.Forms.Button();
            this.desvincularCuentaButton = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.deshabilitarCambioFechaHoraCheckBox = new System.Windows.Forms.CheckBox();
            this.frecuenciaValue = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.btnProvisionar = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.IsTrustedConnectionCheckBox = new System.Windows.Forms.CheckBox();
            this.btnCrearDB = new System.Windows.Forms.Button();
            this.txtUsuario = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtContraseña = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtServidor = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.guardarConnButton = new System.Windows.Forms.Button();
            this.aceptarButton = new System.Windows.Forms.Button();
            this.lblVersionApp = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eventosGridView)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frecuenciaValue)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayIcon
            // 
            this.trayIcon.Text = "Reloj Checador Sync App";
            this.trayIcon.Visible = true;
            this.trayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseDoubleClick);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(521, 428);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(513, 402);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.eventosGridView);
            this.groupBox3.Controls.Add(this.clearGridViewButton);
            this.groupBox3.Controls.Add(this.sincronizarButton);
            this.groupBox3.Location = new System.Drawing.Point(6, 72);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(501, 324);
            this.groupBox3.TabIndex = 21;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Estado de la sicronización";
            // 
            // eventosGridView
            // 
            this.eventosGridView.AllowUserToAddRows = false;
            this.eventosGridView.AllowUserToDeleteRows = false;
            this.eventosGridView.AllowUserToOrderColumns = true;
            this.eventosGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eventosGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.eventosGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Fecha,
            this.Evento});
            this.eventosGridView.Location = new System.Drawing.Point(7, 20);
            this.eventosGridView.Name = "eventosGridView";
            this.eventosGridView.ReadOnly = true;
            this.eventosGridView.Size = new System.Drawing.Size(488, 269);
            this.eventosGridView.TabIndex = 21;
            // 
            // Fecha
            // 
            this.Fecha.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Fecha.HeaderText = "Fecha";
            this.Fecha.Name = "Fecha";
            this.Fecha.ReadOnly = true;
            this.Fecha.Width = 62;
            // 
            // Evento
            // 
            this.Evento.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Evento.HeaderText = "Evento";
            this.Evento.Name = "Evento";
            this.Evento.ReadOnly = true;
            // 
            // clearGridViewButton
            // 
            this.clearGridViewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.clearGridViewButton.Location = new System.Drawing.Point(6, 295);
            this.clearGridViewButton.Name = "clearGridViewButton";
            this.clearGridViewButton.Size = new System.Drawing.Size(94, 23);
            this.clearGridViewButton.TabIndex = 20;
            this.clearGridViewButton.Text = "Limpiar";
            this.clearGridViewButton.UseVisualStyleBackColor = true;
            this.clearGridViewButton.Click += new System.EventHandler(this.clearGridViewButton_Click);
            // 
            // sincronizarButton
            // 
            this.sincronizarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sincronizarButton.Location = new System.Drawing.Point(401, 295);
            this.sincronizarButton.Name = "sincronizarButton";
            this.sincronizarButton.Size = new System.Drawing.Size(94, 23);
            this.sincronizarButton.TabIndex = 19;
            this.sincronizarButton.Text = "Sincronizar";
            this.sincronizarButton.UseVisualStyleBackColor = true;
            this.sincronizarButton.Click += new System.EventHandler(this.sincronizarButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.cuentaLabel);
            this.groupBox1.Controls.Add(this.asociarCuentaButton);
            this.groupBox1.Controls.Add(this.desvincularCuentaButton);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(501, 60);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Vinculación de cuenta";
            // 
            // cuentaLabel
            // 
            this.cuentaLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cuentaLabel.Location = new System.Drawing.Point(9, 22);
            this.cuentaLabel.Name = "cuentaLabel";
            this.cuentaLabel.Size = new System.Drawing.Size(350, 18);
            this.cuentaLabel.TabIndex = 14;
            this.cuentaLabel.Text = "N/A";
            // 
            // asociarCuentaButton
            // 
            this.asociarCuentaButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.asociarCuentaButton.Location = new System.Drawing.Point(401, 22);
            this.asociarCuentaButton.Name = "asociarCuentaButton";
            this.asociarCuentaButton.Size = new System.Drawing.Size(94, 23);
            this.asociarCuentaButton.TabIndex = 13;
            this.asociarCuentaButton.Text = "Asociar Cuenta";
            this.asociarCuentaButton.UseVisualStyleBackColor = true;
            this.asociarCuentaButton.Click += new System.EventHandler(this.asociarCuentaButton_Click);
            // 
            // desvincularCuentaButton
            // 
            this.desvincularCuentaButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.desvincularCuentaButton.Location = new System.Drawing.Point(365, 22);
            this.desvincularCuentaButton.Name = "desvincularCuentaButton";
            this.desvincularCuentaButton.Size = new System.Drawing.Size(130, 23);
            this.desvincularCuentaButton.TabIndex = 15;
            this.desvincularCuentaButton.Text = "Desvincular cuenta";
            this.desvincularCuentaButton.UseVisualStyleBackColor = true;
            this.desvincularCuentaButton.Visible = false;
            this.desvincularCuentaButton.Click += new System.EventHandler(this.desvincularCuentaButton_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Controls.Add(this.btnProvisionar);
            this.tabPage2.Controls.Add(this.groupBox4);
            this.tabPage2.Controls.Add(this.guardarConnButton);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(513, 402);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Configuración";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.deshabilitarCambioFechaHoraCheckBox);
            this.groupBox2.Controls.Add(this.frecuenciaValue);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(6, 161);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(501, 98);
            this.groupBox2.TabIndex = 37;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Sincronización";
            // 
            // deshabilitarCambioFechaHoraCheckBox
            // 
            this.deshabilitarCambioFechaHoraCheckBox.AutoSize = true;
            this.deshabilitarCambioFechaHoraCheckBox.Location = new System.Drawing.Point(9, 55);
            this.deshabilitarCambioFechaHoraCheckBox.Name = "deshabilitarCambioFechaHoraCheckBox";
            this.deshabilitarCambioFechaHoraCheckBox.Size = new System.Drawing.Size(242, 17);
            this.deshabilitarCambioFechaHoraCheckBox.TabIndex = 23;
            this.deshabilitarCambioFechaHoraCheckBox.Tag = "";
            this.deshabilitarCambioFechaHoraCheckBox.Text = "Prevenir el cambio de hora y fecha del equipo";
            this.deshabilitarCambioFechaHoraCheckBox.UseVisualStyleBackColor = true;
            // 
            // frecuenciaValue
            // 
            this.frecuenciaValue.Location = new System.Drawing.Point(214, 29);
            this.frecuenciaValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.frecuenciaValue.Name = "frecuenciaValue";
            this.frecuenciaValue.Size = new System.Drawing.Size(81, 20);
            this.frecuenciaValue.TabIndex = 21;
            this.frecuenciaValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(202, 13);
            this.label2.TabIndex = 20;
            this.label2.Text = "Frecuencia de sincronización en minutos:";
            // 
            // btnProvisionar
            // 
            this.btnProvisionar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProvisionar.Location = new System.Drawing.Point(6, 373);
            this.btnProvisionar.Name = "btnProvisionar";
            this.btnProvisionar.Size = new System.Drawing.Size(75, 23);
            this.btnProvisionar.TabIndex = 36;
            this.btnProvisionar.Text = "Provisionar";
            this.btnProvisionar.UseVisualStyleBackColor = true;
            this.btnProvisionar.Click += new System.EventHandler(this.btnProvisionar_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.IsTrustedConnectionCheckBox);
            this.groupBox4.Controls.Add(this.btnCrearDB);
            this.groupBox4.Controls.Add(this.txtUsuario);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.txtContraseña);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.txtServidor);
            this.groupBox4.Controls.Add(this.label9);
            this.groupBox4.Location = new System.Drawing.Point(6, 6);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(498, 149);
            this.groupBox4.TabIndex = 35;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Datos de conexión";
            // 
            // IsTrustedConnectionCheckBox
            // 
            this.IsTrustedConnectionCheckBox.AutoSize = true;
            this.IsTrustedConnectionCheckBox.Location = new System.Drawing.Point(18, 116);
            this.IsTrustedConnectionCheckBox.Name = "IsTrustedConnectionCheckBox";
            this.IsTrustedConnectionCheckBox.Size = new System.Drawing.Size(297, 17);
            this.IsTrustedConnectionCheckBox.TabIndex = 39;
            this.IsTrustedConnectionCheckBox.Tag = "";
            this.IsTrustedConnectionCheckBox.Text = "Utilizar cuenta de Windows para conectar a servidor SQL";
            this.IsTrustedConnectionCheckBox.UseVisualStyleBackColor = true;
            // 
            // btnCrearDB
            // 
            this.btnCrearDB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCrearDB.Location = new System.Drawing.Point(359, 37);
            this.btnCrearDB.Name = "btnCrearDB";
            this.btnCrearDB.Size = new System.Drawing.Size(116, 52);
            this.btnCrearDB.TabIndex = 37;
            this.btnCrearDB.Text = "Crear Base de Datos ";
            this.btnCrearDB.UseVisualStyleBackColor = true;
            this.btnCrearDB.Click += new System.EventHandler(this.btnCrearDB_Click);
            // 
            // txtUsuario
            // 
            this.txtUsuario.Location = new System.Drawing.Point(78, 54);
            this.txtUsuario.MaxLength = 200;
            this.txtUsuario.Name = "txtUsuario";
            this.txtUsuario.PasswordChar = '*';
            this.txtUsuario.Size = new System.Drawing.Size(245, 20);
            this.txtUsuario.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "Usuario:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtContraseña
            // 
            this.txtContraseña.Location = new System.Drawing.Point(78, 84);
            this.txtContraseña.MaxLength = 200;
            this.txtContraseña.Name = "txtContraseña";
            this.txtContraseña.PasswordChar = '*';
            this.txtContraseña.Size = new System.Drawing.Size(245, 20);
            this.txtContraseña.TabIndex = 2;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(15, 87);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(64, 13);
            this.label10.TabIndex = 36;
            this.label10.Text = "Contraseña:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtServidor
            // 
            this.txtServidor.Location = new System.Drawing.Point(78, 24);
            this.txtServidor.MaxLength = 200;
            this.txtServidor.Name = "txtServidor";
            this.txtServidor.Size = new System.Drawing.Size(245, 20);
            this.txtServidor.TabIndex = 0;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(15, 27);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(49, 13);
            this.label9.TabIndex = 34;
            this.label9.Text = "Servidor:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // guardarConnButton
            // 
            this.guardarConnButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.guardarConnButton.Location = new System.Drawing.Point(429, 373);
            this.guardarConnButton.Name = "guardarConnButton";
            this.guardarConnButton.Size = new System.Drawing.Size(75, 23);
            this.guardarConnButton.TabIndex = 0;
            this.guardarConnButton.Text = "Guardar";
            this.guardarConnButton.UseVisualStyleBackColor = true;
            this.guardarConnButton.Click += new System.EventHandler(this.guardarConnButton_Click);
            // 
            // aceptarButton
            // 
            this.aceptarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.aceptarButton.Location = new System.Drawing.Point(454, 446);
            this.aceptarButton.Name = "aceptarButton";
            this.aceptarButton.Size = new System.Drawing.Size(75, 23);
            this.aceptarButton.TabIndex = 1;
            this.aceptarButton.Text = "Aceptar";
            this.aceptarButton.UseVisualStyleBackColor = true;
            this.aceptarButton.Click += new System.EventHandler(this.aceptarButton_Click);
            // 
            // lblVersionApp
            // 
            this.lblVersionApp.AutoSize = true;
            this.lblVersionApp.Location = new System.Drawing.Point(19, 451);
            this.lblVersionApp.Name = "lblVersionApp";
            this.lblVersionApp.Size = new System.Drawing.Size(0, 13);
            this.lblVersionApp.TabIndex = 2;
            // 
            // RelojChecador
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(545, 481);
            this.Controls.Add(this.lblVersionApp);
            this.Controls.Add(this.aceptarButton);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RelojChecador";
            this.Text = "Preferencias - SRV Reloj Checador Sync App";
            this.Resize += new System.EventHandler(this.RelojChecador_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eventosGridView)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frecuenciaValue)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
