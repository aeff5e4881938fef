/*
 * Defines the app's numeric error codes and maps each to a German title and a longer German
 * description for display. Both lookups are plain switches that start from "Unbekannter Fehler",
 * so any value they do not list, including CM_NULL and CM_OK, gets that generic text. Title and
 * description are separate calls, so a caller that wants both makes two lookups with the same
 * code.
 */
namespace peltanix.Helpers
{
    public static class ErrorCodes
    {
        /// <summary>
        /// Values are fixed numbers, not sequential ones: the failures start at 256, a second block
        /// starts at 513, and gaps such as 266 to 271 are unassigned. Changing a number changes
        /// which name a given integer maps to.
        /// </summary>
        public enum ErrorCode
        {
            CM_NULL = 0,
            CM_OK = 1,
            CM_ERROR_NONETWORK = 256,
            CM_ERROR_WRONGCREDENTIALS = 257,
            CM_ERROR_UNKNOWNERROR = 258,
            CM_ERROR_AUTHCANCELLED = 259,
            CM_ERROR_STORAGE = 260,
            CM_ERROR_SYNCTIMEOUT = 261,
            CM_ERROR_SERVERNOTREACHABLE = 262,
            CM_ERROR_IMAGERESIZE = 263,
            CM_ERROR_AUTHDATUM = 264,
            CM_ERROR_AUTHFAILED = 265,
            CM_ERROR_OPENFILE = 272,
            CM_ERROR_VALIDATION = 273,
            CM_ERROR_EMAILVERSAND = 513, // 512+1
            CM_ERROR_SIGNATURE = 514,
            CM_ERROR_SYNCCONFLICT = 515,
        }

        /// <summary>
        /// Has a case for every CM_ERROR_ member, so a new member needs a case here and in
        /// GetErrorCodeDescription or it shows the generic text; CM_ERROR_UNKNOWNERROR gets its own
        /// title with a trailing ':(' that differs from the default.
        /// </summary>
        public static string GetErrorCodeTitle(ErrorCode error)
        {
            string ret = "Unbekannter Fehler";

            switch (error)
            {
                case ErrorCode.CM_ERROR_NONETWORK: ret = "Keine Internetverbindung"; break;  // 256
                case ErrorCode.CM_ERROR_WRONGCREDENTIALS: ret = "Anmeldung nicht möglich"; break;  // 257
                case ErrorCode.CM_ERROR_UNKNOWNERROR: ret = "Unbekannter Fehler :("; break;  // 258
                case ErrorCode.CM_ERROR_EMAILVERSAND: ret = "Fehler bei der Beleg Freigabe"; break; // 513
                case ErrorCode.CM_ERROR_SIGNATURE: ret = "Fehler beim Speichern der Unterschrift"; break; // 514
                case ErrorCode.CM_ERROR_SYNCCONFLICT: ret = "Ein Datensatz wurde am Server geändert"; break; // 515
                case ErrorCode.CM_ERROR_STORAGE: ret = "Fehler beim Übertragen der Fotos"; break; // 260
                case ErrorCode.CM_ERROR_SYNCTIMEOUT: ret = "Timeout bei der Synchronisation"; break; // 261
                case ErrorCode.CM_ERROR_SERVERNOTREACHABLE: ret = "Server nicht erreichbar"; break; // 262
                case ErrorCode.CM_ERROR_IMAGERESIZE: ret = "Bild zu groß"; break; // 263
                case ErrorCode.CM_ERROR_AUTHDATUM: ret = "Fehler bei der Anmeldung"; break; // 264
                case ErrorCode.CM_ERROR_AUTHFAILED: ret = "Anmeldung fehlgeschlagen"; break; // 265
                case ErrorCode.CM_ERROR_OPENFILE: ret = "Kann Datei nicht öffnen"; break; // 272
                case ErrorCode.CM_ERROR_VALIDATION: ret = "Ein Eingabefeld enthält zuviele Zeichen"; break; // 273
            }
            return ret;
        }

        /// <summary>
        /// Uses the same set of cases as the title lookup; here CM_ERROR_UNKNOWNERROR returns
        /// exactly the default text, so that code and any unlisted code read alike.
        /// </summary>
        public static string GetErrorCodeDescription(ErrorCode error)
        {
            string ret = "Unbekannter Fehler";
            switch (error)
            {
                case ErrorCode.CM_ERROR_NONETWORK: ret = "Bitte überprüfen Sie Ihre Internetverbindung und versuchen Sie es erneut."; break;  // 256
                case ErrorCode.CM_ERROR_WRONGCREDENTIALS: ret = "Benutzername/Passwort falsch."; break;  // 257
                case ErrorCode.CM_ERROR_UNKNOWNERROR: ret = "Unbekannter Fehler"; break;  // 258
                case ErrorCode.CM_ERROR_EMAILVERSAND: ret = "Beleg konnte nicht freigegeben werden, bitte versuchen Sie erneut zu synchronisieren!"; break; // 513
                case ErrorCode.CM_ERROR_SIGNATURE: ret = "Die Unterschrift konnte nicht gespeichert werden!"; break; // 514
                // Uses an embedded \n, as several other texts do, to split the message into lines.
                case ErrorCode.CM_ERROR_SYNCCONFLICT: ret = "Ein Datensatz wurde am Server geändert, die lokalen Daten werden mit den Änderungen vom Server überschrieben!\nBitte starten Sie dazu die Synchronisation erneut!"; break; // 515
                // STORAGE, SYNCTIMEOUT and SERVERNOTREACHABLE share one identical text about a
                // weak connection, so only their titles tell them apart.
                case ErrorCode.CM_ERROR_STORAGE: ret = "Vermutlich ist Ihre Internetverbindung zu schwach oder nicht stabil.\nStarten Sie die Synchronisation bei besserer Verbindung erneut."; break; // 260
                case ErrorCode.CM_ERROR_SYNCTIMEOUT: ret = "Vermutlich ist Ihre Internetverbindung zu schwach oder nicht stabil.\nStarten Sie die Synchronisation bei besserer Verbindung erneut."; break; // 261
                case ErrorCode.CM_ERROR_SERVERNOTREACHABLE: ret = "Vermutlich ist Ihre Internetverbindung zu schwach oder nicht stabil.\nStarten Sie die Synchronisation bei besserer Verbindung erneut."; break; // 262
                case ErrorCode.CM_ERROR_IMAGERESIZE: ret = "Das Bild ist zu groß um in peltanix angezeigt zu werden!\nEs wird aber trotzdem an die Zentrale übermittelt."; break; // 263
                // This text ends in an open 'Fehlercode: ' label with no code value after it.
                case ErrorCode.CM_ERROR_AUTHDATUM: ret = "Wahrscheinlich stimmt das eingestellte Datum auf Ihrem Gerät nicht, bitte überprüfen Sie das Datum in den Einstellungen!\n\nFalls das Problem auch mit korrektem Datum besteht, wenden Sie sich bitte an den Jalvevik Support mit dem Fehlercode: "; break; // 264
                case ErrorCode.CM_ERROR_AUTHFAILED: ret = "Anmeldung nicht möglich, bitte versuchen Sie es später erneut!"; break; // 265
                case ErrorCode.CM_ERROR_OPENFILE: ret = "Die Datei kann nicht geöffnet werden!"; break; // 272
                case ErrorCode.CM_ERROR_VALIDATION: ret = "Überprüfen Sie Ihre Eingabe!"; break; // 273

            }
            return ret;
        }

    }
}
