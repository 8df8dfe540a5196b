/*
 * Gives the rest of the app named, typed access to values that persist between runs, with each
 * static property reading or writing one entry in the key-value store that Plugin.Settings exposes
 * through CrossSettings.Current. Every property pairs a private key constant with a default: the
 * getter returns the stored value, or that default when the key has never been written, and the
 * setter adds or overwrites the entry. There is no cache or in-memory state, so every read goes to
 * the store and sees the latest write under the same key. The properties need no setup or call
 * order beyond the plugin being usable on the running platform.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
    public static class Settings
    {
        /// <summary>
        /// Each key string names one stored entry, so keys must stay distinct: two properties
        /// sharing a key would read and overwrite the same value. Renaming a key string means
        /// entries saved under the old name are no longer found, and the getter falls back to its
        /// default.
        /// </summary>
        private const string SettingsKey = "settings_key";
        /// <summary>
        /// Defaults are only returned, never written, so a fresh install reads GeneralSettings as
        /// an empty string until its setter runs once.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;

        private const string EstadoRegistroKey = "estadoregistro_key";
        private static readonly string EstadoRegistroDefault = string.Empty;

        private const string CorreoUsuarioKey = "correousuario_key";
        private static readonly string CorreoUsuarioDefault = string.Empty;

        private const string UserNameKey = "username_key";
        private static readonly string UserNameDefault = string.Empty;

        private const string PasswordKey = "password_key";
        private static readonly string PasswordDefault = string.Empty;

        private const string TieneInfoGuardadaKey = "tieneinfoguardada_key";
        /// <summary>
        /// A bool default of false means TieneInfoGuardada reads false both when it was never set
        /// and when it was explicitly set to false.
        /// </summary>
        private static readonly bool TieneInfoGuardadaDefault = false;

        private const string UsrRegistradoKey = "usrregistrado_key";
        /// <summary>
        /// UsrRegistrado follows the same rule: false cannot tell "never stored" apart from "stored
        /// as false".
        /// </summary>
        private static readonly bool UsrRegistradoDefault = false;

        private const string IdInvgateKey = "idinvgate_key";
        private static readonly string IdInvgateDefault = string.Empty;

        private const string NombreKey = "nombre_key";
        private static readonly string NombreDefault = string.Empty;

        private const string PaisKey = "pais_key";
        private static readonly string PaisDefault = string.Empty;

        private const string TerritorioKey = "territorio_key";
        private static readonly string TerritorioDefault = string.Empty;

        private const string CiudadKey = "ciudad_key";
        private static readonly string CiudadDefault = string.Empty;

        private const string CentroKey = "centro_key";
        private static readonly string CentroDefault = string.Empty;

        private const string PaisTextoKey = "paistexto_key";
        private static readonly string PaisTextoDefault = string.Empty;

        private const string TerritorioTextoKey = "territoriotexto_key";
        private static readonly string TerritorioTextoDefault = string.Empty;

        private const string CiudadTextoKey = "ciudadtexto_key";
        private static readonly string CiudadTextoDefault = string.Empty;

        private const string CentroTextoKey = "centrotexto_key";
        private static readonly string CentroTextoDefault = string.Empty;

        private const string TelefonoKey = "telefono_key";
        private static readonly string TelefonoDefault = string.Empty;

        private const string CelularKey = "celular_key";
        private static readonly string CelularDefault = string.Empty;

        private const string EmailAlternativoKey = "emailalternativo_key";
        private static readonly string EmailAlternativoDefault = string.Empty;

        private const string UserWsKey = "userws_key";
        private static readonly string UserWsDefault = string.Empty;

        private const string PwdWsKey = "pwdws_key";
        private static readonly string PwdWsDefault = string.Empty;

        private const string UserWsInvgateKey = "userwsinvgate_key";
        private static readonly string UserWsInvgateDefault = string.Empty;

        private const string PwdWsInvgateKey = "pwdwsinvgate_key";
        private static readonly string PwdWsInvgateDefault = string.Empty;

        /// <summary>
        /// An expression-bodied property, so CrossSettings.Current is fetched again on each access
        /// rather than held in a field.
        /// </summary>
        private static Plugin.Settings.Abstractions.ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        #region Setting Constants
        public static string GeneralSettings
        {
            // GetValueOrDefault looks up SettingsKey and hands back SettingsDefault only when no
            // entry exists; a stored empty string and a missing entry both read back as empty.
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            // AddOrUpdateValue inserts the entry on first write and replaces it afterwards;
            // nothing here checks or trims the value.
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }

        public static string EstadoRegistro
        {
            // Reads as an empty string until EstadoRegistro has been assigned.
            get => AppSettings.GetValueOrDefault(EstadoRegistroKey, EstadoRegistroDefault);
            set => AppSettings.AddOrUpdateValue(EstadoRegistroKey, value);
        }

        public static string CorreoUsuario
        {
            get => AppSettings.GetValueOrDefault(CorreoUsuarioKey, CorreoUsuarioDefault);
            set => AppSettings.AddOrUpdateValue(CorreoUsuarioKey, value);
        }

        public static string UserName
        {
            get => AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault);
            set => AppSettings.AddOrUpdateValue(UserNameKey, value);
        }

        public static string Password
        {
            // Returns exactly what the setter last stored under PasswordKey, or an empty string if
            // nothing was stored.
            get => AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault);
            set => AppSettings.AddOrUpdateValue(PasswordKey, value);
        }

        public static bool TieneInfoGuardada
        {
            // The bool overload of GetValueOrDefault is chosen because TieneInfoGuardadaDefault is
            // typed bool, so the value is kept as a bool rather than as text.
            get => AppSettings.GetValueOrDefault(TieneInfoGuardadaKey, TieneInfoGuardadaDefault);
            set => AppSettings.AddOrUpdateValue(TieneInfoGuardadaKey, value);
        }

        public static bool UsrRegistrado
        {
            // Setting UsrRegistrado does not change any other property; related values such as
            // UserName are stored and cleared independently.
            get => AppSettings.GetValueOrDefault(UsrRegistradoKey, UsrRegistradoDefault);
            set => AppSettings.AddOrUpdateValue(UsrRegistradoKey, value);
        }

        public static string IdInvgate
        {
            get => AppSettings.GetValueOrDefault(IdInvgateKey, IdInvgateDefault);
            set => AppSettings.AddOrUpdateValue(IdInvgateKey, value);
        }

        public static string Nombre
        {
            get => AppSettings.GetValueOrDefault(NombreKey, NombreDefault);
            set => AppSettings.AddOrUpdateValue(NombreKey, value);
        }

        public static string Pais
        {
            // Pais and PaisTexto use different keys, so writing one leaves the other as it was;
            // the same holds for Territorio, Ciudad and Centro and their Texto counterparts.
            get => AppSettings.GetValueOrDefault(PaisKey, PaisDefault);
            set => AppSettings.AddOrUpdateValue(PaisKey, value);
        }

        public static string Territorio
        {
            get => AppSettings.GetValueOrDefault(TerritorioKey, TerritorioDefault);
            set => AppSettings.AddOrUpdateValue(TerritorioKey, value);
        }

        public static string Ciudad
        {
            get => AppSettings.GetValueOrDefault(CiudadKey, CiudadDefault);
            set => AppSettings.AddOrUpdateValue(CiudadKey, value);
        }

        public static string Centro
        {
            get => AppSettings.GetValueOrDefault(CentroKey, CentroDefault);
            set => AppSettings.AddOrUpdateValue(CentroKey, value);
        }

        public static string PaisTexto
        {
            // PaisTexto reads as empty even when Pais holds a value, until PaisTexto itself is
            // set.
            get => AppSettings.GetValueOrDefault(PaisTextoKey, PaisTextoDefault);
            set => AppSettings.AddOrUpdateValue(PaisTextoKey, value);
        }

        public static string TerritorioTexto
        {
            // Like the other Texto properties, TerritorioTexto has its own key and default.
            get => AppSettings.GetValueOrDefault(TerritorioTextoKey, TerritorioTextoDefault);
            set => AppSettings.AddOrUpdateValue(TerritorioTextoKey, value);
        }

        public static string CiudadTexto
        {
            get => AppSettings.GetValueOrDefault(CiudadTextoKey, CiudadTextoDefault);
            set => AppSettings.AddOrUpdateValue(CiudadTextoKey, value);
        }

        public static string CentroTexto
        {
            get => AppSettings.GetValueOrDefault(CentroTextoKey, CentroTextoDefault);
            set => AppSettings.AddOrUpdateValue(CentroTextoKey, value);
        }

        public static string Telefono
        {
            // Telefono and Celular are separate entries with separate keys.
            get => AppSettings.GetValueOrDefault(TelefonoKey, TelefonoDefault);
            set => AppSettings.AddOrUpdateValue(TelefonoKey, value);
        }

        public static string Celular
        {
            get => AppSettings.GetValueOrDefault(CelularKey, CelularDefault);
            set => AppSettings.AddOrUpdateValue(CelularKey, value);
        }

        public static string EmailAlternativo
        {
            // Stored independently of CorreoUsuario; setting one does not fill in the other.
            get => AppSettings.GetValueOrDefault(EmailAlternativoKey, EmailAlternativoDefault);
            set => AppSettings.AddOrUpdateValue(EmailAlternativoKey, value);
        }

        public static string UserWs
        {
            // UserWs and PwdWs are two separate entries, so a write to one leaves the other with
            // its old or default value.
            get => AppSettings.GetValueOrDefault(UserWsKey, UserWsDefault);
            set => AppSettings.AddOrUpdateValue(UserWsKey, value);
        }

        public static string PwdWs
        {
            get => AppSettings.GetValueOrDefault(PwdWsKey, PwdWsDefault);
            set => AppSettings.AddOrUpdateValue(PwdWsKey, value);
        }

        /// <summary>
        /// The help-desk API's user and password, kept in settings like UserWs and PwdWs rather
        /// than in the app's code.
        /// </summary>
        public static string UserWsInvgate
        {
            // Reads as an empty string until a value is assigned, the same as the other string
            // properties.
            get => AppSettings.GetValueOrDefault(UserWsInvgateKey, UserWsInvgateDefault);
            set => AppSettings.AddOrUpdateValue(UserWsInvgateKey, value);
        }

        public static string PwdWsInvgate
        {
            // The last pair in the class follows the same pattern: the getter falls back to an
            // empty string and the setter overwrites PwdWsInvgateKey.
            get => AppSettings.GetValueOrDefault(PwdWsInvgateKey, PwdWsInvgateDefault);
            set => AppSettings.AddOrUpdateValue(PwdWsInvgateKey, value);
        }

        #endregion

    }
}
