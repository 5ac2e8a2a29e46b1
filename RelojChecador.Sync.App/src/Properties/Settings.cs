/*
 * Gives the tray program typed properties over ApplicationSettingsBase's name-keyed store: each
 * getter casts what the indexer returns, and a setting not yet saved yields its attribute text
 * converted to the property type, so FrecuenciaSincronizacion starts as the int 5 and both flags
 * as false.
 */
using System.Configuration;

namespace RelojChecador.Sync.App.Properties
{
    /// <summary>
    /// The tray program's user-scoped settings, saved per user by Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper around the one instance, so Default can be
        /// read and set from more than one thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerBd
        {
            // The key is the property's own name, which is how ApplicationSettingsBase finds each
            // setting; nameof keeps the two matched through a rename.
            get { return (string)this[nameof(ServerBd)]; }
            set { this[nameof(ServerBd)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UsuarioBd
        {
            get { return (string)this[nameof(UsuarioBd)]; }
            set { this[nameof(UsuarioBd)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PasswordBd
        {
            get { return (string)this[nameof(PasswordBd)]; }
            set { this[nameof(PasswordBd)] = value; }
        }

        /// <summary>
        /// AsociarCuentaView copies this value into the linked account's LocalConnectionString when
        /// it saves the account.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionString
        {
            get { return (string)this[nameof(ConnectionString)]; }
            set { this[nameof(ConnectionString)] = value; }
        }

        /// <summary>Minutes between automatic syncs.</summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public int FrecuenciaSincronizacion
        {
            get { return (int)this[nameof(FrecuenciaSincronizacion)]; }
            set { this[nameof(FrecuenciaSincronizacion)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DeshabilitarCambioFechaHora
        {
            get { return (bool)this[nameof(DeshabilitarCambioFechaHora)]; }
            set { this[nameof(DeshabilitarCambioFechaHora)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsTrustedConnection
        {
            get { return (bool)this[nameof(IsTrustedConnection)]; }
            set { this[nameof(IsTrustedConnection)] = value; }
        }
    }
}
