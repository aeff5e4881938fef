/*
 * Persists the app's user identity, sync state and feature flags in the platform key/value store
 * exposed by Plugin.Settings, as static properties that any part of the app can read or assign.
 * Each property pairs a constant storage key with a default value. Its getter calls
 * GetValueOrDefault on CrossSettings.Current, so a key that was never written yields the default.
 * Its setter calls AddOrUpdateValue to store the new value. The three timestamps are converted to
 * the device's local zone when read, and the sync flags also compare the stored DbVersion with
 * Constants.DbVersion, so DbVersion has to be written alongside the sync timestamps for those
 * flags to report true.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;

namespace peltanix.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The key strings are the identities under which values live in the store. Renaming one
        /// does not move the stored value: the getter then reads a key that was never written and
        /// returns the default.
        /// </summary>
        private const string SettingsKey = "settings_key";

        //Benutzerinfo
        private const string UserFullNameKey = "cmuserfullname";
        private const string UserOidKey = "cmuseroid";

        //Zeitpunkt der letzten Authentifizierung
        private const string LastAuthenticationKey = "cmlastauthenticationDT";
        //Zeitpunkt der letzten Synchronisation
        private const string LastSyncKey = "cmlastsyncDT";
        //Zeitpunkt der letzten Stammdatensynchronistaion
        private const string LastStammSyncKey = "cmlaststammsyncDT";

        //ID des Stores
        private const string StoreGuidKey = "cmstoreguid";

        //Zuletzt verhandenen Belegnotifications
        private const string BelegNotificationsKey = "cmstorebelegnotification";

        //Zuletzt verwendete Tätigkeit bzw. ausgewählter Sachbearbeiter
        private const string LastTaetigkeitKey = "cmstorelasttaetigkeit";
        private const string LastSachbearbeiterKey = "cmstorelastsachb";

        //DB-Version
        private const string DbVersionKey = "cmstoredbversion";

        /// <summary>
        /// Every string setting defaults to the empty string rather than null, so callers reading
        /// an unset value get "" and can test it with string.IsNullOrWhiteSpace, as the Has… flags
        /// below do.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;
        private static readonly string UserFullNameDefault = string.Empty;
        private static readonly string UserOidDefault = string.Empty;

        /// <summary>
        /// Constants.DefaultDate is the "never happened" marker for the timestamps.
        /// HasAuthenticated, HasSynced and HasStammSynced treat only values strictly later than it
        /// as set.
        /// </summary>
        private static readonly DateTime LastAuthenticationDefault = Constants.DefaultDate;
        private static readonly DateTime LastSyncDefault = Constants.DefaultDate;
        private static readonly DateTime LastStammSyncDefault = Constants.DefaultDate;

        private static readonly string StoreGuidDefault = string.Empty;
        private static readonly string BelegNotificationDefault = string.Empty;
        private static readonly string LastTaetigkeitDefault = string.Empty;
        private static readonly string LastSachbearbeiterDefault = string.Empty;

        private static readonly string DbVersionDefault = string.Empty;

        /// <summary>
        /// Resolves CrossSettings.Current on every access instead of caching it, so each property
        /// goes through whatever instance the plugin currently returns.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Plain string passthrough. Assigning any string overwrites the stored value, and an unset
        /// key reads back as "".
        /// </summary>
        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }

        public static string UserFullName
        {
            get
            {
                return AppSettings.GetValueOrDefault(UserFullNameKey, UserFullNameDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(UserFullNameKey, value);
            }
        }

        public static string UserOid
        {
            get
            {
                return AppSettings.GetValueOrDefault(UserOidKey, UserOidDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(UserOidKey, value);
            }
        }

        public static DateTime LastAuthentication
        {
            get
            {
                // TimeZoneInfo.ConvertTime shifts a Utc-kind value into the device's local zone
                // and leaves Local or Unspecified values as they are. For example, a stored 10:00
                // UTC reads back as 12:00 on a device at UTC+2.
                return TimeZoneInfo.ConvertTime(AppSettings.GetValueOrDefault(LastAuthenticationKey, LastAuthenticationDefault), TimeZoneInfo.Local);
            }
            set
            {
                // The value is stored as given, with no conversion. The local-time conversion
                // happens only on read.
                AppSettings.AddOrUpdateValue(LastAuthenticationKey, value);
            }
        }

        public static DateTime LastSync
        {
            get
            {
                // Read the same way as LastAuthentication: the stored value, or
                // Constants.DefaultDate if none, converted to local time.
                return TimeZoneInfo.ConvertTime(AppSettings.GetValueOrDefault(LastSyncKey, LastSyncDefault), TimeZoneInfo.Local);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastSyncKey, value);
            }
        }

        public static DateTime LastStammSync
        {
            get
            {
                // Holds the time of the last master-data sync, separately from LastSync.
                // HasStammSynced depends on this value, not on LastSync.
                return TimeZoneInfo.ConvertTime(AppSettings.GetValueOrDefault(LastStammSyncKey, LastStammSyncDefault), TimeZoneInfo.Local);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastStammSyncKey, value);
            }
        }

        public static string StoreGuid
        {
            get
            {
                // Stored as a string, not a Guid. Nothing here checks its format, and an unset key
                // reads as "".
                return AppSettings.GetValueOrDefault(StoreGuidKey, StoreGuidDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(StoreGuidKey, value);
            }
        }

        public static string BelegNotifications
        {
            get
            {
                // HasBelegNotifications considers this absent when it is empty or whitespace only.
                return AppSettings.GetValueOrDefault(BelegNotificationsKey, BelegNotificationDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(BelegNotificationsKey, value);
            }
        }

        public static string LastTaetigkeit
        {
            get
            {
                // HasLastTaetigkeit reads this value. A stored "   " counts as no last value, the
                // same as "".
                return AppSettings.GetValueOrDefault(LastTaetigkeitKey, LastTaetigkeitDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastTaetigkeitKey, value);
            }
        }

        public static string LastSachbearbeiter
        {
            get
            {
                return AppSettings.GetValueOrDefault(LastSachbearbeiterKey, LastSachbearbeiterDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastSachbearbeiterKey, value);
            }
        }

        /// <summary>
        /// Compares against Constants.DefaultDate, so setting LastAuthentication back to that date
        /// makes this false again.
        /// </summary>
        public static bool HasAuthenticated => LastAuthentication > Constants.DefaultDate;
        /// <summary>
        /// Both conditions must hold. A recent LastSync still gives false whenever the stored
        /// DbVersion string differs from Constants.DbVersion, including the empty default on a
        /// store where DbVersion was never written.
        /// </summary>
        public static bool HasSynced => LastSync > Constants.DefaultDate && DbVersion == Constants.DbVersion;
        /// <summary>
        /// Same rule as HasSynced, but it checks LastStammSync, so the two flags can differ even
        /// though they share the DbVersion check.
        /// </summary>
        public static bool HasStammSynced => LastStammSync > Constants.DefaultDate && DbVersion == Constants.DbVersion;

        /// <summary>
        /// Compared as an exact, case-sensitive string in HasSynced and HasStammSynced. Writing a
        /// value that differs from Constants.DbVersion makes both flags false, whatever the
        /// timestamps say.
        /// </summary>
        public static string DbVersion
        {
            get
            {
                return AppSettings.GetValueOrDefault(DbVersionKey, DbVersionDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(DbVersionKey, value);
            }
        }

        private static readonly string ImagePreviewVersionDefault = string.Empty;
        private const string ImagePreviewVersionKey = "cmstoreimageversion";
        /// <summary>
        /// Only stored and returned here. An unset key reads as "", and any comparison with it is
        /// left to callers.
        /// </summary>
        public static string ImagePreviewVersion
        {
            get
            {
                return AppSettings.GetValueOrDefault(ImagePreviewVersionKey, ImagePreviewVersionDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(ImagePreviewVersionKey, value);
            }
        }


        /// <summary>
        /// Uses IsNullOrWhiteSpace, so a stored value of only spaces or newlines reports false, the
        /// same as an unset key.
        /// </summary>
        public static bool HasBelegNotifications => !string.IsNullOrWhiteSpace(BelegNotifications);
        public static bool HasLastTaetigkeit => !string.IsNullOrWhiteSpace(LastTaetigkeit);

        private const string KeineMailKundeKey = "cmkeinemailkunde";
        private static readonly bool KeineMailKundeDefault = false;
        /// <summary>
        /// Boolean settings default to false, so an unset flag behaves as switched off until a
        /// setter writes true.
        /// </summary>
        public static bool KeineMailKunde
        {
            get
            {
                return AppSettings.GetValueOrDefault(KeineMailKundeKey, KeineMailKundeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeineMailKundeKey, value);
            }
        }

        private const string ArtikelPreiseAmTabletKey = "cmartikelpreiseamtablet";
        private static readonly bool ArtikelPreiseAmTabletDefault = false;
        public static bool ArtikelPreiseAmTablet
        {
            get
            {
                return AppSettings.GetValueOrDefault(ArtikelPreiseAmTabletKey, ArtikelPreiseAmTabletDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(ArtikelPreiseAmTabletKey, value);
            }
        }

        /// <summary>
        /// The key and property here come before their default field. That order is harmless: the
        /// default is read only inside the getter, after the static fields are initialised.
        /// </summary>
        private const string BelegtypenKey = "cmstorebelegtypen";
        public static string Belegtypen
        {
            get
            {
                return AppSettings.GetValueOrDefault(BelegtypenKey, BelegtypenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(BelegtypenKey, value);
            }
        }
        private static readonly string BelegtypenDefault = string.Empty;

        private const string KeineDrivingDirectionsKey = "cmkeinedrivingdirections";
        private static readonly bool KeineDrivingDirectionsDefault = false;
        public static bool KeineDrivingDirections
        {
            get
            {
                return AppSettings.GetValueOrDefault(KeineDrivingDirectionsKey, KeineDrivingDirectionsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeineDrivingDirectionsKey, value);
            }
        }

        private const string KeineWeatherDataKey = "cmkeineweatherdata";
        private static readonly bool KeineWeatherDataDefault = false;
        /// <summary>
        /// Same boolean pattern as the other Keine… flags: false until it is set, and changed only
        /// through this setter.
        /// </summary>
        public static bool KeineWeatherData { 
            get
            {
                return AppSettings.GetValueOrDefault(KeineWeatherDataKey, KeineWeatherDataDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeineWeatherDataKey, value);
            }
        }

        private const string KeineAdresseAendernKey = "cmkeineadresseaendern";
        private static readonly bool KeineAdresseAendernDefault = false;
        /// <summary>
        /// Stored the same way as the other Keine… flags. Writing false explicitly and never
        /// writing it read back identically.
        /// </summary>
        public static bool KeineAdresseAendern
        {
            get
            {
                return AppSettings.GetValueOrDefault(KeineAdresseAendernKey, KeineAdresseAendernDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeineAdresseAendernKey, value);
            }
        }

        private const string KeinePreiseNurGesamtsummeKey = "cmkeinepreisenurgesamtsumme";
        private static readonly bool KeinePreiseNurGesamtsummeDefault = false;
        public static bool KeinePreiseNurGesamtsumme
        {
            get
            {
                return AppSettings.GetValueOrDefault(KeinePreiseNurGesamtsummeKey, KeinePreiseNurGesamtsummeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeinePreiseNurGesamtsummeKey, value);
            }
        }

        /// <summary>
        /// Key used for the stored DsgvoText string.
        /// </summary>
        private const string DsgvoTextKey = "cmdsvgotextkey";
        private static readonly string DsgvoTextDefault = string.Empty;

        /// <summary>
        /// Free text stored as is, with no length limit or validation applied here. An unset key
        /// reads as "".
        /// </summary>
        public static string DsgvoText
        {
            get
            {
                return AppSettings.GetValueOrDefault(DsgvoTextKey, DsgvoTextDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(DsgvoTextKey, value);
            }
        }


        private const string KilometerArtikelnummerKey = "cmkilometerartikelnummer";
        private static readonly string KilometerArtikelnummerDefault = string.Empty;

        /// <summary>
        /// Kept as a string rather than a number, so values such as leading zeros are preserved
        /// exactly as written.
        /// </summary>
        public static string KilometerArtikelnummer
        {
            get
            {
                return AppSettings.GetValueOrDefault(KilometerArtikelnummerKey, KilometerArtikelnummerDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KilometerArtikelnummerKey, value);
            }
        }

        private const string HasDSGVOCheckedKey = "cmhasdsgvochecked";
        private static readonly bool HasDSGVOCheckedDefault = false;

        /// <summary>
        /// Unlike HasAuthenticated or HasSynced, this is a stored boolean rather than one derived
        /// from other settings. It stays true once written until a setter assigns false.
        /// </summary>
        public static bool HasDSGVOChecked
        {
            get
            {
                return AppSettings.GetValueOrDefault(HasDSGVOCheckedKey, HasDSGVOCheckedDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(HasDSGVOCheckedKey, value);
            }
        }

        private const string KeineVonBisZeitNurStundenKey = "cmkeinevonbiszeitnurstunden";
        private static readonly bool KeineVonBisZeitNurStundenDefault = false;

        /// <summary>
        /// Last of the boolean flags. It follows the same read-default-false, write-on-assign
        /// pattern as the others.
        /// </summary>
        public static bool KeineVonBisZeitNurStunden
        {
            get
            {
                return AppSettings.GetValueOrDefault(KeineVonBisZeitNurStundenKey, KeineVonBisZeitNurStundenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KeineVonBisZeitNurStundenKey, value);
            }
        }
    }
}
