/*
 * Gives the kiosk typed properties over ApplicationSettingsBase's name-keyed store: each getter
 * casts what the indexer returns, and a setting not yet saved yields its attribute text converted
 * to the property's type, so UTC and Sucursal start at 0, the flags at false, and AppKey and
 * LastDateTimeChecked come back as parsed Guid and DateTime values.
 */
using System;
using System.Configuration;

namespace RelojChecador.Properties
{
    /// <summary>
    /// The kiosk's user-scoped settings, saved per user by Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper around the one instance, so Default can be
        /// read and set from more than one thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string AppVersion
        {
            // The key is the property's own name, which is how ApplicationSettingsBase finds each
            // setting; nameof keeps the two matched through a rename.
            get { return (string)this[nameof(AppVersion)]; }
            set { this[nameof(AppVersion)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid AppKey
        {
            // The unboxing cast holds because ApplicationSettingsBase types each setting by its
            // property, so both the default text and any saved value come back as a Guid, not as a
            // string.
            get { return (Guid)this[nameof(AppKey)]; }
            set { this[nameof(AppKey)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Sucursal
        {
            get { return (int)this[nameof(Sucursal)]; }
            set { this[nameof(Sucursal)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LoginUsuarioContrasenia
        {
            get { return (bool)this[nameof(LoginUsuarioContrasenia)]; }
            set { this[nameof(LoginUsuarioContrasenia)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UsuarioSql
        {
            get { return (string)this[nameof(UsuarioSql)]; }
            set { this[nameof(UsuarioSql)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PasswordSql
        {
            get { return (string)this[nameof(PasswordSql)]; }
            set { this[nameof(PasswordSql)] = value; }
        }

        /// <summary>The SQL Server name (the kiosk builds the connection string from it).</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionString
        {
            get { return (string)this[nameof(ConnectionString)]; }
            set { this[nameof(ConnectionString)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DisableDateTimeChange
        {
            get { return (bool)this[nameof(DisableDateTimeChange)]; }
            set { this[nameof(DisableDateTimeChange)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseNtpServer
        {
            get { return (bool)this[nameof(UseNtpServer)]; }
            set { this[nameof(UseNtpServer)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsTrustedConnection
        {
            get { return (bool)this[nameof(IsTrustedConnection)]; }
            set { this[nameof(IsTrustedConnection)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UTC
        {
            get { return (int)this[nameof(UTC)]; }
            set { this[nameof(UTC)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public DateTime LastDateTimeChecked
        {
            // The default text converts to DateTime.MinValue, midnight of 1 January of year 1,
            // which is earlier than any date the clock can give.
            get { return (DateTime)this[nameof(LastDateTimeChecked)]; }
            set { this[nameof(LastDateTimeChecked)] = value; }
        }
    }
}
