/*
 * Drives a time-clock kiosk: it keeps a ticking clock, lets an employee pick entry or exit,
 * identifies them by badge code or by user and password, and records the movement through the
 * attendance repository. The constructor first loads stored settings, then starts the clock
 * (optionally seeded from a time server), and finally calls Init. Init rewrites the app's
 * connection string, checks that the database exists and loads the client's branches. Pantalla
 * selects the screen the UI shows, and the commands the constructor creates either set it or call
 * LoginScreen, ConfigurarScreen or GuardarSettings.
 */
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using RelojChecador.DataAccess.Repository;
using GalaSoft.MvvmLight;
using System;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using RelojChecador.Models;
using System.Data.SqlClient;
using RelojChecador.Logger;
using System.Configuration;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Data;
using GalaSoft.MvvmLight.Messaging;
using Yort.Ntp;
using System.Timers;

namespace RelojChecador.ViewModel
{
    public class RelojChecadorViewModel : ViewModelBase
    {
        /// <summary>
        /// These are assigned only in the non-design branch of the constructor; in design mode they
        /// stay null.
        /// </summary>
        private readonly IEmpleadoAsistenciaRepository _emAsisRepository;
        private readonly ISucursalRepository _sucursalRepository;
        private readonly IEmpleadoRepository _empleadoRepository;
        /// <summary>
        /// Created inline rather than injected; Init reads the current account from it to obtain
        /// ClienteId.
        /// </summary>
        private readonly _ICurrentAccountInfoRepository _repository = new _CurrentAccountInfoRepository();
        private readonly ConfiguracionRepository _configuracionRepository = new ConfiguracionRepository();
        /// <summary>
        /// Replaced by the account's client id once Init reads account info; the branch list and
        /// the employee lookups in Registrar are filtered by it.
        /// </summary>
        private Guid ClienteId = Guid.Empty;
        private Configuracion _configuracion = null;

        public RelayCommand AtrasCommand { get; private set; }
        public RelayCommand EntradaCommand { get; private set; }
        public RelayCommand SalidaCommand { get; private set; }
        public RelayCommand SyncCommand { get; private set; }
        public RelayCommand ConfigurarCommad { get; private set; }
        /// <summary>
        /// Takes the PasswordBox itself as the parameter, so GuardarSettings can read its Password.
        /// </summary>
        public RelayCommand<PasswordBox> GuardarSettingsCmd { get; private set; }
        public RelayCommand ProvisionarBdCmd { get; private set; }
        public RelayCommand AceptarSyncCmd { get; private set; }
        public RelayCommand RevisarGafetCmd { get; private set; }
        private System.Timers.Timer _alertaTimer;

        private DateTime _hora;

        /// <summary>
        /// Read once when the view model is built; StartupViewModel generates AppKey when it is
        /// empty. Registrar passes it to the repository alongside the chosen branch id.
        /// </summary>
        private Guid SucursalDbId = Properties.Settings.Default.AppKey;

        /// <summary>
        /// This is the displayed clock. It is written by the one-second timer and, when enabled, by
        /// the time-server callbacks, and it is copied into HoraChecada at each scan.
        /// </summary>
        public DateTime Hora
        {
            get
            {
                return _hora;
            }

            set
            {
                if (_hora == value)
                {
                    return;
                }

                _hora = value;
                RaisePropertyChanged(nameof(Hora));
            }
        }

        private string _connectionString;

        /// <summary>
        /// Holds only the server name (for example ".\SQLEXPRESS"), not a full connection string;
        /// Init and GuardarSettings place it after "Server=".
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }

            set
            {
                if (_connectionString == value)
                {
                    return;
                }

                _connectionString = value;
                RaisePropertyChanged(nameof(ConnectionString));
            }
        }

        private string _usuarioSql;

        public string UsuarioSql
        {
            get
            {
                return _usuarioSql;
            }

            set
            {
                if (_usuarioSql == value)
                {
                    return;
                }

                _usuarioSql = value;
                RaisePropertyChanged(nameof(UsuarioSql));
            }
        }

        private string _passwordSql;

        public string PasswordSql
        {
            get
            {
                return _passwordSql;
            }

            set
            {
                if (_passwordSql == value)
                {
                    return;
                }

                _passwordSql = value;
                RaisePropertyChanged(nameof(PasswordSql));
            }
        }

        private bool _useNtpServer;

        /// <summary>
        /// Read only in the constructor, so a value saved through GuardarSettings takes effect on
        /// the next start.
        /// </summary>
        public bool UseNtpServer
        {
            get
            {
                return _useNtpServer;
            }

            set
            {
                if (_useNtpServer == value)
                {
                    return;
                }

                _useNtpServer = value;
                RaisePropertyChanged(nameof(UseNtpServer));
            }
        }

        private bool _isTrustedConnection;

        /// <summary>
        /// When true, Windows authentication is used and UsuarioSql and PasswordSql are left out of
        /// every connection string built here.
        /// </summary>
        public bool IsTrustedConnection
        {
            get
            {
                return _isTrustedConnection;
            }

            set
            {
                if (_isTrustedConnection == value)
                {
                    return;
                }

                _isTrustedConnection = value;
                RaisePropertyChanged(nameof(IsTrustedConnection));
            }
        }

        private bool _disableDateTimeChange;

        /// <summary>
        /// Stored in settings and written to the registry policy by PreventUserOverridesKey
        /// whenever settings are saved.
        /// </summary>
        public bool DisableDateTimeChange
        {
            get
            {
                return _disableDateTimeChange;
            }

            set
            {
                if (_disableDateTimeChange == value)
                {
                    return;
                }

                _disableDateTimeChange = value;
                RaisePropertyChanged(nameof(DisableDateTimeChange));
            }
        }

        private int _utc;

        /// <summary>
        /// Whole-hour offset added to time-server replies. For example, a reply of 18:00 with UTC =
        /// -6 becomes 12:00. It is not applied when the local clock is used.
        /// </summary>
        public int UTC
        {
            get
            {
                return _utc;
            }

            set
            {
                if (_utc == value)
                {
                    return;
                }

                _utc = value;
                RaisePropertyChanged(nameof(UTC));
            }
        }

        private ObservableCollection<Sucursal> _sucursales;

        /// <summary>
        /// Filled by Init only when the database exists and account info is found; otherwise it
        /// keeps its previous value, which is null at first.
        /// </summary>
        public ObservableCollection<Sucursal> Sucursales
        {
            get
            {
                return _sucursales;
            }

            set
            {
                if (_sucursales == value)
                {
                    return;
                }

                _sucursales = value;
                RaisePropertyChanged(nameof(Sucursales));
            }
        }


        private Pantallas _pantalla;

        /// <summary>
        /// Commands and Registrar navigate by setting this value.
        /// </summary>
        public Pantallas Pantalla
        {
            get
            {
                return _pantalla;
            }

            set
            {
                if (_pantalla == value)
                {
                    return;
                }

                _pantalla = value;
                RaisePropertyChanged(nameof(Pantalla));
            }
        }

        private string _infoSync;

        public string InfoSync
        {
            get
            {
                return _infoSync;
            }

            set
            {
                if (_infoSync == value)
                {
                    return;
                }

                _infoSync = value;
                RaisePropertyChanged(nameof(InfoSync));
            }
        }

        private DateTime _horaChecada;
        /// <summary>
        /// A snapshot of Hora taken at the start of Registrar, so the recorded time does not move
        /// while the lookups run.
        /// </summary>
        public DateTime HoraChecada
        {
            get
            {
                return _horaChecada;
            }

            set
            {
                if (_horaChecada == value)
                {
                    return;
                }

                _horaChecada = value;
                RaisePropertyChanged(nameof(HoraChecada));
            }
        }

        private bool _esEntradaEmpleado;

        /// <summary>
        /// Set by LoginScreen from the Entrada or Salida command, and read by Registrar to pick
        /// Tipo.Entrada or Tipo.Salida.
        /// </summary>
        public bool EsEntradaEmpleado
        {
            get
            {
                return _esEntradaEmpleado;
            }

            set
            {
                if (_esEntradaEmpleado == value)
                {
                    return;
                }

                _esEntradaEmpleado = value;
                RaisePropertyChanged(nameof(EsEntradaEmpleado));
            }
        }

        private string _codigo;

        public string Codigo
        {
            get
            {
                return _codigo;
            }

            set
            {
                if (_codigo == value)
                {
                    return;
                }

                _codigo = value;
                RaisePropertyChanged(nameof(Codigo));
            }
        }

        private string _usuario;

        /// <summary>
        /// Used only in user-and-password mode, where Registrar's codigo argument is the password.
        /// </summary>
        public string Usuario
        {
            get
            {
                return _usuario;
            }

            set
            {
                if (_usuario == value)
                {
                    return;
                }

                _usuario = value;
                RaisePropertyChanged(nameof(Usuario));
            }
        }

        private string _contrasenia;

        public string Contrasenia
        {
            get
            {
                return _contrasenia;
            }

            set
            {
                if (_contrasenia == value)
                {
                    return;
                }

                _contrasenia = value;
                RaisePropertyChanged(nameof(Contrasenia));
            }
        }


        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isMessageVisible;

        public bool IsMessageVisible
        {
            get { return _isMessageVisible; }
            set
            {
                if (_isMessageVisible == value)
                {
                    return;
                }

                _isMessageVisible = value;
                RaisePropertyChanged(nameof(IsMessageVisible));
            }
        }


        private bool _mostrarHoraSalida;

        public bool MostrarHoraSalida
        {
            get
            {
                return _mostrarHoraSalida;
            }
            set
            {
                if (_mostrarHoraSalida == value)
                {
                    return;
                }

                _mostrarHoraSalida = value;
                RaisePropertyChanged(nameof(MostrarHoraSalida));
            }
        }

        private bool _isRevisionGafetVisible;
        public bool IsRevisionGafetVisible
        {
            get { return _isRevisionGafetVisible; }
            set
            {
                if (_isRevisionGafetVisible == value)
                {
                    return;
                }

                _isRevisionGafetVisible = value;
                RaisePropertyChanged(nameof(IsRevisionGafetVisible));
            }
        }

        private bool _isLoginUsuarioContraseniaEnabled;
        /// <summary>
        /// Chooses the login style. True sends LoginScreen to the user screen and makes Registrar
        /// look up by Usuario and password; false uses the badge code.
        /// </summary>
        public bool IsLoginUsuarioContraseniaEnabled
        {
            get
            {
                return _isLoginUsuarioContraseniaEnabled;
            }
            set
            {
                if (_isLoginUsuarioContraseniaEnabled == value)
                {
                    return;
                }

                _isLoginUsuarioContraseniaEnabled = value;
                RaisePropertyChanged(nameof(IsLoginUsuarioContraseniaEnabled));
            }
        }


        private EmpleadoAsistenciaModel _empleadoAsistencia;

        public EmpleadoAsistenciaModel EmpleadoAsistencia
        {
            get { return _empleadoAsistencia; }
            set
            {
                if (_empleadoAsistencia == value)
                {
                    return;
                }

                _empleadoAsistencia = value;
                RaisePropertyChanged(nameof(EmpleadoAsistencia));
            }
        }

        private EmpleadoModel _empleado;

        public EmpleadoModel Empleado
        {
            get
            {
                return _empleado;
            }

            set
            {
                if (_empleado == value)
                {
                    return;
                }

                _empleado = value;
                RaisePropertyChanged(nameof(Empleado));
            }
        }

        private int _sucursalId;
        /// <summary>
        /// The branch id stored in settings; Init turns it into the Sucursal object by searching
        /// Sucursales.
        /// </summary>
        public int SucursalId
        {
            get
            {
                return _sucursalId;
            }

            set
            {
                if (_sucursalId == value)
                {
                    return;
                }
                else
                {
                    _sucursalId = value;
                    RaisePropertyChanged(nameof(SucursalId));
                }

            }
        }

        private Sucursal _sucursal;

        /// <summary>
        /// The selected branch. Registrar uses its id for each movement, and GuardarSettings stores
        /// that id, or 0 when none is selected.
        /// </summary>
        public Sucursal Sucursal
        {
            get
            {
                return _sucursal;
            }
            set
            {
                if (_sucursal == value)
                {
                    return;
                }

                _sucursal = value;
                RaisePropertyChanged(nameof(Sucursal));
            }
        }


        private string _error;

        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                if (_error == value)
                {
                    return;
                }

                _error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        public RelojChecadorViewModel(
           IEmpleadoAsistenciaRepository emAsisRepository,
           IEmpleadoRepository empleadoRepository,
           ISucursalRepository sucursalRepository)
        {
            // The designer gets sample data only; no settings, timers, repositories or commands
            // are set up.
            if (IsInDesignMode)
            {
                IsBusy = true;
                Hora = DateTime.Now;
                Codigo = "123456781011";
                Empleado = new EmpleadoModel() { Nombre = "Juan", ApellidoPaterno = "Pérez", ApellidoMaterno = "Gómez" };
            }
            else
            {
                // Must run first, because UseNtpServer and UTC decide the clock source below and
                // Init needs the connection settings.
                LoadParameters();

                // The timer and the time server's replies both write Hora; the lock keeps a tick
                // from writing back a time read before a reply.
                var horaLock = new object();

                if (UseNtpServer)
                {
                    try
                    {
                        Yort.Ntp.NtpClient nptpClient = new NtpClient("time.google.com");
                        nptpClient.TimeReceived += ((se, ev) =>
                        {
                            lock (horaLock) { this.Hora = ev.CurrentTime.AddHours(this.UTC); }
                            // Each successful reply is also persisted in the settings as
                            // LastDateTimeChecked.
                            Properties.Settings.Default.LastDateTimeChecked = Hora;
                            Properties.Settings.Default.Save();
                        });
                        // If the request fails, the clock falls back to the machine time.
                        nptpClient.ErrorOccurred += ((se, ev) => { lock (horaLock) { this.Hora = DateTime.Now; } });
                        // The request is asynchronous, so until a reply or an error arrives Hora
                        // keeps its prior value and the timer advances that value.
                        nptpClient.BeginRequestTime();
                    }
                    catch (Exception)
                    {
                        // A failure while creating the client or starting the request also falls
                        // back to local time.
                        this.Hora = DateTime.Now;
                    }
                }
                else
                {
                    this.Hora = DateTime.Now;
                }

                // Advances the shown time by one second per tick instead of rereading a clock, so
                // after a time-server reply the kiosk keeps counting from the corrected time.
                System.Timers.Timer t = new System.Timers.Timer(1000);
                t.Elapsed += ((s, a) => { lock (horaLock) { this.Hora = this.Hora.AddSeconds(1); } });
                t.Start();

                _empleadoRepository = empleadoRepository;
                _emAsisRepository = emAsisRepository;
                _sucursalRepository = sucursalRepository;

                AtrasCommand = new RelayCommand(() =>
                {
                    Pantalla = Pantallas.Movimiento;
                });

                // Entry and exit share LoginScreen; only the direction flag differs.
                EntradaCommand = new RelayCommand(() =>
                {
                    LoginScreen(true);
                });

                SalidaCommand = new RelayCommand(() =>
                {
                    LoginScreen(false);
                });

                ConfigurarCommad = new RelayCommand(ConfigurarScreen);

                GuardarSettingsCmd = new RelayCommand<PasswordBox>(GuardarSettings);

                // Goes to the same screen as AtrasCommand.
                AceptarSyncCmd = new RelayCommand(() =>
                {
                    Pantalla = Pantallas.Movimiento;
                });

                RevisarGafetCmd = new RelayCommand(() =>
                {
                    Pantalla = Pantallas.RevisarGafet;
                });

                // Runs last, after the repositories are assigned, because it queries the branch
                // repository.
                Init();
            }
        }

        /// <summary>
        /// SimpleIoc builds the view model through this marked constructor, so the repositories are
        /// these new instances rather than ones resolved from the container.
        /// </summary>
        [PreferredConstructor]
        public RelojChecadorViewModel() : this(new EmpleadoAsistenciaRepository(),
                                                 new EmpleadoRepository(),
                                                 new SucursalRepository()) { }

        /// <summary>
        /// Points the AppContext connection string in the exe's config file at the configured
        /// server, then uses a one-second probe to check whether the RelojChecador database exists
        /// before touching the repositories. Errors are reported in a message box and never
        /// rethrown, so construction finishes even without a database.
        /// </summary>
        private void Init()
        {
            string error = string.Empty;
            try
            {

                string NewcnnString = string.Empty;

                // Example: server ".\SQLEXPRESS" with a trusted connection gives
                // "Server=.\SQLEXPRESS;Database=RelojChecador;Trusted_Connection=True;Connection
                // Timeout=30;".
                if (IsTrustedConnection)
                    NewcnnString = string.Format("Server={0};Database=RelojChecador;Trusted_Connection=True;Connection Timeout=30;", this.ConnectionString);
                else
                    NewcnnString = string.Format("Server={0};Database=RelojChecador;User ID={1};Password={2};Connection Timeout=30;", this.ConnectionString, this.UsuarioSql, this.PasswordSql);

                Configuration _config;

                // The file is saved so later runs see the new server. If the config has no
                // AppContext entry, the indexer returns null and the assignment throws, which
                // lands in the general catch.
                _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ((ConnectionStringsSection)_config.GetSection("connectionStrings")).ConnectionStrings["AppContext"].ConnectionString = NewcnnString;
                _config.Save();

                // Without the refresh, ConfigurationManager would keep serving the cached section
                // with the old string.
                ConfigurationManager.RefreshSection("connectionStrings");

                var testConnection = string.Empty;

                // Same server and credentials, but with a one-second timeout, so an unreachable
                // server fails fast instead of stalling startup for 30 seconds.
                if (IsTrustedConnection)
                    testConnection = string.Format("Server={0};Database=RelojChecador;Trusted_Connection=True;Connection Timeout=1;", this.ConnectionString);
                else
                    testConnection = string.Format("Server={0};Database=RelojChecador;User ID={1};Password={2};Connection Timeout=1;", this.ConnectionString, this.UsuarioSql, this.PasswordSql);

                int databaseExists;

                using (SqlConnection cnn = new SqlConnection(testConnection))
                {
                    // The count is 1 when the database is listed on the server and 0 otherwise;
                    // the name is passed as a parameter.
                    using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM master.dbo.sysdatabases where name=@database", cnn))
                    {
                        cmd.Parameters.AddWithValue("@database", "RelojChecador");
                        cnn.Open();
                        databaseExists = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }

                // When the database is missing, no branches are loaded and no error is shown.
                if (databaseExists > 0)
                {
                    // Without account info, ClienteId is not changed and no branches load.
                    var currentAccounInfo = _repository.Get();
                    if (currentAccounInfo != null)
                    {
                        ClienteId = currentAccounInfo.ClienteId;
                        var sucursales = _sucursalRepository.GetAll(ClienteId);
                        if (sucursales != null)
                        {
                            Sucursales = new ObservableCollection<Sucursal>(sucursales);
                            // FirstOrDefault leaves Sucursal null when the stored id is 0 or no
                            // longer belongs to this client's branches.
                            Sucursal = Sucursales.Where(p => p.SucursalId == this.SucursalId).FirstOrDefault();
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // A local named instance written as ".\NAME" maps to the Windows service
                // "MSSQL$NAME"; ".\SQLEXPRESS" gives "MSSQL$SQLEXPRESS". Starting it may fail (no
                // rights, unknown service): that is logged, and startup continues.
                try
                {
                    if (!string.IsNullOrEmpty(this.ConnectionString))
                    {
                        // Only server names containing ".\" are treated as local instances; any
                        // other name skips the service step.
                        if (this.ConnectionString.Contains(@".\"))
                        {
                            var instaceName = this.ConnectionString.Substring(2);
                            instaceName = "MSSQL$" + instaceName;

                            using (ServiceController sqlService = new ServiceController(instaceName))
                            {
                                // Only a stopped or stopping service is started. Start does not
                                // wait for it to run, so this startup still reports the SQL error
                                // below.
                                if (sqlService.Status == ServiceControllerStatus.Stopped || sqlService.Status == ServiceControllerStatus.StopPending)
                                {
                                    sqlService.Start();
                                }
                            }
                        }
                    }
                }
                catch (Exception exServicio)
                {
                    Log.WriteErrorLog(exServicio);
                }
                // The SQL error is shown as any other, so the kiosk does not start silently without
                // its branches.
                error = ex.Message;
                MessageBox.Show($"No fue posible establecer la conexión con SQL {error}", "Error de Conexión", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                MessageBox.Show($"No fue posible establecer la conexión con SQL {error}", "Error de Conexión", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }


        /// <summary>
        /// Writes 1 or 0 to the per-user PreventUserOverrides policy value, following
        /// DisableDateTimeChange. GuardarSettings calls it after saving settings, and a failure
        /// such as missing registry rights only shows a message box.
        /// </summary>
        private void PreventUserOverridesKey(bool enablePreventUserOverrides)
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it and its parents if missing.
                using (var rkInternational = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Control Panel\International"))
                {
                    if (enablePreventUserOverrides)
                        rkInternational.SetValue("PreventUserOverrides", 1, RegistryValueKind.DWord);
                    else
                        rkInternational.SetValue("PreventUserOverrides", 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error al deshabilitar el cambio de Fecha y Hora", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Identifies the employee from codigo and, outside testing, records an entry or exit at
        /// HoraChecada through the attendance repository. An empty codigo returns at once, before
        /// HoraChecada is updated. On success Empleado is set and the welcome screen shown. A
        /// lookup miss shows an alert, and a repository result of 0 or less changes nothing on
        /// screen.
        /// </summary>
        public void Registrar(string codigo, bool isTesting = false)
        {
            var sucursalId = Properties.Settings.Default.Sucursal;

            if (string.IsNullOrEmpty(codigo))
                return;

            double id = 0;

            var result = 0;

            // Hora registrada
            HoraChecada = this.Hora;

            // Testing mode only looks up the badge and shows the welcome screen; no movement is
            // recorded, and exceptions are not caught here.
            if (isTesting)
            {
                // A code that is not a number leaves id at 0, and that value is what gets looked
                // up; for example, "123456781011" parses to 123456781011.
                double.TryParse(codigo, out id);
                var empleado = _empleadoRepository.Get_CodigoGafet(id, ClienteId);

                if (empleado == null)
                {
                    ErrorWindow("El trabajador no se encuentra registrado en el sistema");
                    return;
                }
                Empleado = RelojChecador.Models.EmpleadoModel.ToModel(empleado);
                Pantalla = Pantallas.Bienvenida;
                return;
            }
            try
            {
                Empleado empleado = null;

                // In this mode codigo is the password typed next to Usuario.
                if (IsLoginUsuarioContraseniaEnabled)
                    empleado = _empleadoRepository.Get_ByUserPassword(Usuario, codigo, ClienteId);
                else
                {
                    double.TryParse(codigo, out id);
                    empleado = _empleadoRepository.Get_CodigoGafet(id, ClienteId);
                }

                if (empleado == null)
                {
                    ErrorWindow("No se encuentra registrado en el sistema");
                }
                else
                {

                    // The movement type is the Tipo value cast to int, chosen by
                    // EsEntradaEmpleado. When no branch is selected, Sucursal is null and reading
                    // its id throws; like a repository error, that ends in the catch, which asks
                    // for a rescan and logs the exception.
                    result = _emAsisRepository.RegistrarEntradaSalida(empleado, this.Sucursal.SucursalId, this.SucursalDbId, HoraChecada,
                                                                       (int)(EsEntradaEmpleado ? Tipo.Entrada : Tipo.Salida), ClienteId);
                }

                // result stays 0 when the employee was not found, so the alert above is the only
                // feedback in that case.
                if (result > 0)
                {
                    Empleado = RelojChecador.Models.EmpleadoModel.ToModel(empleado);
                    if (Empleado != null || result > 0)
                        Pantalla = Pantallas.Bienvenida;
                }
            }
            catch (Exception ex)
            {
                ErrorWindow("Vuelve a escanear tu gafet");
                Log.WriteErrorLog(ex);
            }
        }

        private void ErrorWindow(string error)
        {
            // The alert is owned by the application's main window; the cast works because every
            // WPF Window is a ContentControl.
            RadWindow.Alert(new DialogParameters
            {
                Content = error,
                Header = "Error",
                Owner = (ContentControl)Application.Current.MainWindow
            });
        }

        private void ConfigurarScreen()
        {
            // The stored SQL password is sent on the messenger under the "PasswordSql" token
            // before the configuration screen is shown. GuardarSettings later takes the password
            // from the PasswordBox passed to it, not from PasswordSql.
            Messenger.Default.Send(PasswordSql, "PasswordSql");
            Pantalla = Pantallas.Configuracion;
        }

        private void LoginScreen(bool esEntrada)
        {
            // Stores the direction for Registrar and shows the login screen that matches the
            // configured mode.
            EsEntradaEmpleado = esEntrada;
            if (IsLoginUsuarioContraseniaEnabled)
                Pantalla = Pantallas.LoginUsuario;
            else
                Pantalla = Pantallas.Login;
        }

        /// <summary>
        /// Saves every configuration field to the user settings before testing the connection, so
        /// the values are kept even when the test fails. After a successful open, it saves the
        /// server again, reruns Init and returns to the movement screen.
        /// </summary>
        private void GuardarSettings(PasswordBox password)
        {

            if (this.Sucursal != null)
                Properties.Settings.Default.Sucursal = Sucursal.SucursalId;
            else
                Properties.Settings.Default.Sucursal = 0;

            Properties.Settings.Default.LoginUsuarioContrasenia = IsLoginUsuarioContraseniaEnabled;
            Properties.Settings.Default.UsuarioSql = UsuarioSql;
            // If the box is empty, the setting becomes empty, while LoadParameters below keeps the
            // previous PasswordSql in memory because it skips empty values.
            Properties.Settings.Default.PasswordSql = password.Password;
            Properties.Settings.Default.ConnectionString = ConnectionString;
            Properties.Settings.Default.DisableDateTimeChange = this.DisableDateTimeChange;
            Properties.Settings.Default.UseNtpServer = this.UseNtpServer;
            Properties.Settings.Default.UTC = this.UTC;
            Properties.Settings.Default.IsTrustedConnection = this.IsTrustedConnection;
            Properties.Settings.Default.Save();
            // Called after Save, so the registry follows the stored flag.
            PreventUserOverridesKey(this.DisableDateTimeChange);
            // Reloads the values just saved. A stored Sucursal of 0 leaves SucursalId unchanged,
            // because LoadParameters copies only ids above 0.
            LoadParameters();

            try
            {
                string NewcnnString = string.Empty;

                if (IsTrustedConnection)
                    NewcnnString = string.Format("Server={0};Database=RelojChecador;Trusted_Connection=True;Connection Timeout=30;", this.ConnectionString);
                else
                    NewcnnString = string.Format("Server={0};Database=RelojChecador;User ID={1};Password={2};Connection Timeout=30;", this.ConnectionString, this.UsuarioSql, this.PasswordSql);

                // Uses the 30-second timeout. If the connection fails to open, only the error box
                // is shown and the screen stays as it is.
                using (SqlConnection connection = new SqlConnection(NewcnnString))
                {
                    connection.Open();
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                        Properties.Settings.Default.ConnectionString = this.ConnectionString;
                        Properties.Settings.Default.Save();
                        // The AppContext string and the branches follow the saved server now.
                        Init();
                        // Shown even when Init has reported its own connection error, because Init
                        // catches every exception.
                        MessageBox.Show("Guardado con éxito", "Configuración", MessageBoxButton.OK, MessageBoxImage.Information);
                        Pantalla = Pantallas.Movimiento;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error de Conexión", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Copies stored settings into the bindable properties. The branch id, server, SQL user and
        /// password are taken only when set (id above 0, string non-empty), so an unset value keeps
        /// whatever the property already held. The flags and UTC are always copied.
        /// </summary>
        private void LoadParameters()
        {
            if (Properties.Settings.Default.Sucursal > 0)
                SucursalId = Properties.Settings.Default.Sucursal;

            if (!string.IsNullOrEmpty(Properties.Settings.Default.ConnectionString))
                ConnectionString = Properties.Settings.Default.ConnectionString;

            this.IsLoginUsuarioContraseniaEnabled = Properties.Settings.Default.LoginUsuarioContrasenia;
            this.DisableDateTimeChange = Properties.Settings.Default.DisableDateTimeChange;
            this.UseNtpServer = Properties.Settings.Default.UseNtpServer;
            this.UTC = Properties.Settings.Default.UTC;
            this.IsTrustedConnection = Properties.Settings.Default.IsTrustedConnection;

            if (!string.IsNullOrEmpty(Properties.Settings.Default.UsuarioSql))
                UsuarioSql = Properties.Settings.Default.UsuarioSql;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.PasswordSql))
                PasswordSql = Properties.Settings.Default.PasswordSql;
        }
    }
}
