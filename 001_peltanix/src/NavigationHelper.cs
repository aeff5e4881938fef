/*
 * Drives the start page and the document lists. It builds the start-page tiles, filters and sorts
 * the view model's document list for the tapped tile, and computes the number shown on each tile.
 * Tiles are matched to a filter by comparing Bezeichnung with the static label strings, so the
 * labels, filters and counts must stay in step. The class also sends alerts by publishing a
 * DisplayAlertMessage under "ShowAlert" with Application.Current as sender, and prompts a sync
 * after 48 hours without one.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace peltanix
{
    public class NavigationHelper
    {
        /// <summary>
        /// These labels are both shown text and the keys that FilterBelegeByStartPageItem and
        /// GetItemCount compare against. Changing a label here changes both sides together.
        /// </summary>
        private static string alleAuftraege = "Alle Belege";
        private static string heute = "Heute";
        private static string dieseWoche = "Diese Woche";
        private static string naechsteWoche = "Nächste Woche";
        private static string spaeter = "Später / Ohne Termin";
        private static string deleted = "Abgeschlossene Belege";
        /// <summary>
        /// Has no branch in the filter or count methods. Choosing this tile leaves
        /// FilteredBelegListe as it was, and its count is an empty string.
        /// </summary>
        public static string zeiterfassung = "Zeiterfassung";

        /// <summary>
        /// Returns the seven tiles in fixed display order, each with its label and image name.
        /// Count is not set here and is filled by RefreshItemCounts.
        /// </summary>
        public static ObservableCollection<StartPageItem> GetStartPageItems(MainViewModel vm)
        {         
            var items = new List<StartPageItem>() ;

            var item = new StartPageItem();
            item.Bezeichnung = heute;
            item.Image = "Heute.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = dieseWoche;
            item.Image = "dw.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = naechsteWoche;
            item.Image = "nw.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = spaeter;
            item.Image = "calendar.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = alleAuftraege;
            item.Image = "Beleg.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = deleted;
            item.Image = "beleg_abgeschlossen.png";
            items.Add(item);

            item = new StartPageItem();
            item.Bezeichnung = zeiterfassung;
            item.Image = "clock2.png";
            items.Add(item);

            return new ObservableCollection<StartPageItem>(items);
        }

        /// <summary>
        /// Replaces vm.FilteredBelegListe with a new collection for the chosen tile. A null item or
        /// an unknown label leaves the list unchanged.
        /// </summary>
        public static void FilterBelegeByStartPageItem(StartPageItem item, MainViewModel vm)
        {
            if (item != null)
            {
                if (item.Bezeichnung == heute)
                {
                    // Today also includes every overdue document: any date up to and including
                    // today. Documents without a date are excluded. Sorting, the same for all date
                    // tiles: open before finished, then by closing date descending with null
                    // treated as latest (so first), then by appointment date ascending with null
                    // last.
                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.BelegListe.Where(b => b.Termindatum.HasValue && b.Termindatum.Value.Date <= DateTime.Now.Date).OrderBy(b => b.Abgeschlossen).ThenByDescending(b => (b.AbschlussDatum == null ? DateTime.MaxValue : b.AbschlussDatum)).ThenBy(b => (b.Termindatum == null ? DateTime.MaxValue : b.Termindatum)).ToList());
                }

                if (item.Bezeichnung == dieseWoche)
                {
                    // DayOfWeek counts Sunday as 0. Example, Wednesday (3): 1 − 3 = −2 gives the
                    // Monday two days back, and 0 − 3 + 7 = 4 gives the Sunday four days ahead.
                    // Only the .Date part is compared, so the time of day of Now does not matter.
                    var counter = (int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek;
                    var monday = DateTime.Now.AddDays(counter);

                    counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7);

                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.BelegListe.Where(b => b.Termindatum.HasValue && (b.Termindatum.HasValue && ((b.Termindatum.Value.Date >= monday.Date) && (b.Termindatum.Value.Date <= sunday.Date)))).OrderBy(b => b.Abgeschlossen).ThenByDescending(b => (b.AbschlussDatum == null ? DateTime.MaxValue : b.AbschlussDatum)).ThenBy(b => (b.Termindatum == null ? DateTime.MaxValue : b.Termindatum)).ToList());
                }

                if (item.Bezeichnung == naechsteWoche)
                {
                    var counter = (int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek;
                    // Next week is the same Monday–Sunday window moved forward by 7 days.
                    var monday = DateTime.Now.AddDays(counter + 7);

                    counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7 + 7);

                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.BelegListe.Where(b => b.Termindatum.HasValue && (b.Termindatum.HasValue && ((b.Termindatum.Value.Date >= monday.Date) && (b.Termindatum.Value.Date <= sunday.Date)))).OrderBy(b => b.Abgeschlossen).ThenByDescending(b => (b.AbschlussDatum == null ? DateTime.MaxValue : b.AbschlussDatum)).ThenBy(b => (b.Termindatum == null ? DateTime.MaxValue : b.Termindatum)).ToList());
                }

                if (item.Bezeichnung == spaeter)
                {
                    // Later means anything after the Sunday that ends next week, plus every
                    // document with no appointment date.
                    var counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7 + 7);

                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.BelegListe.Where(b => ((b.Termindatum.HasValue && (b.Termindatum.HasValue && b.Termindatum.Value.Date > sunday.Date))) || (!b.Termindatum.HasValue)).OrderBy(b => b.Abgeschlossen).ThenByDescending(b => (b.AbschlussDatum == null ? DateTime.MaxValue : b.AbschlussDatum)).ThenBy(b => (b.Termindatum == null ? DateTime.MaxValue : b.Termindatum)).ToList());
                }

                if (item.Bezeichnung == alleAuftraege)
                {
                    // All documents from BelegListe, with only the shared sort order applied.
                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.BelegListe.OrderBy(b => b.Abgeschlossen).ThenByDescending(b => (b.AbschlussDatum == null ? DateTime.MaxValue : b.AbschlussDatum)).ThenBy(b => (b.Termindatum == null ? DateTime.MaxValue : b.Termindatum)).ToList());
                }

                if (item.Bezeichnung == deleted)
                {
                    // Finished documents come from a separate list and are copied in their stored
                    // order, without sorting.
                    vm.FilteredBelegListe = new ObservableCollection<BelegViewModel>(vm.DeletedBelegListe);
                }
            }
            
        }

        /// <summary>
        /// Writes a fresh count string into each tile of vm.StartPageItems. Call it again after
        /// BelegListe or DeletedBelegListe change, since the counts are not updated on their own.
        /// </summary>
        public static void RefreshItemCounts(MainViewModel vm)
        {
            foreach (var item in vm.StartPageItems)
            {
                item.Count = GetItemCount(item, vm);
            }
        }

        /// <summary>
        /// Uses the same conditions as FilterBelegeByStartPageItem but returns only the number of
        /// matches as text. A change to a filter must be copied here, or tile numbers and list
        /// contents differ.
        /// </summary>
        public static string GetItemCount(StartPageItem item, MainViewModel vm)
        {
            if (item != null)
            {
                if (item.Bezeichnung == heute)
                {
                    return vm.BelegListe.Where(b => b.Termindatum.HasValue && b.Termindatum.Value.Date <= DateTime.Now.Date).ToList().Count.ToString();
                }

                if (item.Bezeichnung == dieseWoche)
                {
                    var counter = (int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek;
                    var monday = DateTime.Now.AddDays(counter);

                    counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7);

                    return vm.BelegListe.Where(b => b.Termindatum.HasValue && (b.Termindatum.HasValue && ((b.Termindatum.Value.Date >= monday.Date) && (b.Termindatum.Value.Date <= sunday.Date)))).ToList().Count.ToString();
                }

                if (item.Bezeichnung == naechsteWoche)
                {
                    var counter = (int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek;
                    var monday = DateTime.Now.AddDays(counter + 7);

                    counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7 + 7);

                    return vm.BelegListe.Where(b => b.Termindatum.HasValue && (b.Termindatum.HasValue && ((b.Termindatum.Value.Date >= monday.Date) && (b.Termindatum.Value.Date <= sunday.Date)))).ToList().Count.ToString();
                }

                if (item.Bezeichnung == spaeter)
                {
                    var counter = (int)DayOfWeek.Sunday - (int)DateTime.Now.DayOfWeek;
                    var sunday = DateTime.Now.AddDays(counter + 7 + 7);

                    return vm.BelegListe.Where(b => ((b.Termindatum.HasValue && (b.Termindatum.HasValue && b.Termindatum.Value.Date > sunday.Date))) || (!b.Termindatum.HasValue)).ToList().Count.ToString();
                }

                if (item.Bezeichnung == alleAuftraege)
                {
                    return vm.BelegListe.Count.ToString();
                }

                if (item.Bezeichnung == deleted)
                {
                    return vm.DeletedBelegListe.Count.ToString();
                }
            }

            // Returned for a null item and for labels without a count, such as the time-entry
            // tile.
            return String.Empty;
        }

        /// <summary>
        /// The compiler fills functionName with the calling member's name when the argument is left
        /// out. The title always comes from the error code.
        /// </summary>
        public static void ShowExceptionMessage(Helpers.ErrorCodes.ErrorCode error, Exception ex, [CallerMemberName] string functionName = "")
        {
            var message = new DisplayAlertMessage();
            message.Title = Helpers.ErrorCodes.GetErrorCodeTitle(error);

            // For these four codes the text adds the calling function, the exception type and its
            // message, so ex must be non-null for them.
            switch (error)
            {
                //Allgemein
                case Helpers.ErrorCodes.ErrorCode.CM_ERROR_UNKNOWNERROR:
                //Beleg versenden
                case Helpers.ErrorCodes.ErrorCode.CM_ERROR_EMAILVERSAND:
                //Signaturfehler
                case Helpers.ErrorCodes.ErrorCode.CM_ERROR_SIGNATURE:
                //Öffnen von Dokumenten
                case Helpers.ErrorCodes.ErrorCode.CM_ERROR_OPENFILE:
                    message.Message = Helpers.ErrorCodes.GetErrorCodeDescription(error) + " in " + functionName + ":\n" + ex.GetType().ToString() + ": " + ex.Message;
                    break;
                // All other codes show only the code's description, and ex is not read.
                default:
                    message.Message = Helpers.ErrorCodes.GetErrorCodeDescription(error);
                    break;
            }

            // The alert is only published here. Showing it and running any callbacks is up to
            // whatever subscribes to "ShowAlert".
            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        /// <summary>
        /// Each Show… method below builds a fixed title and text and publishes it the same way.
        /// Cancel stays at its default "OK".
        /// </summary>
        public static void ShowDSGVOMessage()
        {
            var message = new DisplayAlertMessage()
            {
                Title = "Datenschutz",
                Message = "Um der europäischen Datenschutzverordnung (DSGVO) zu entsprechen muss dieses Gerät geeignet (Passcode etc.) geschützt werden!"
            };

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowBeginnEndeFehlerMessage()
        {
            var message = new DisplayAlertMessage();
            message.Title = "Das Ende einer Arbeitszeit kann nicht vor deren Beginn liegen!";
            message.Message = "Bitte korrigieren Sie Ihre Eingabe.";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowKeinMitarbeiterMessage()
        {
            var message = new DisplayAlertMessage();
            message.Title = "Kein Mitarbeiter ausgewählt!";
            message.Message = "Bitte wählen Sie einen Mitarbeiter aus!";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowKeinMitarbeiterVerfügbarMessage()
        {
            var message = new DisplayAlertMessage();
            message.Title = "Kein Mitarbeiter verfügbar!";
            message.Message = "Es ist kein aktiver Mitarbeiter vorhanden.\nPrüfen Sie die Stammdaten in der Zentrale!";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowKeineTaetigkeitMessage()
        {
            var message = new DisplayAlertMessage();
            message.Title = "Keine Tätigkeit ausgewählt!";
            message.Message = "Bitte wählen Sie eine Tätigkeit aus!";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowArbeitszeitAbgeschlossenMessage()
        {
            var message = new DisplayAlertMessage();

            message.Title = "Diese Arbeitszeit wurde bereits abgeschlossen";
            message.Message = "Der Beleg, in dem diese Arbeitszeit enthalten ist, wurde bereits abgeschlossen.\nDie Arbeitszeit kann daher nicht mehr bearbeitet werden.";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowArbeitszeitImportedMessage()
        {
            var message = new DisplayAlertMessage();

            message.Title = "Bearbeiten oder Löschen der Arbeitszeit nicht mehr möglich!";
            message.Message = "Der Zeiteintrag wurde bereits in der Zentrale importiert und kann deshalb nicht mehr bearbeitet oder gelöscht werden.";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowLocationNeededMessage()
        {
            var message = new DisplayAlertMessage();

            message.Title = "Zugriff auf die aktuelle Position benötigt";
            message.Message = "Um die Fahrtzeit und -strecke zu den Zielorten zu ermitteln benötigt peltanix Zugriff auf Ihre aktuelle Position!";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowLocationNotFoundMessage()
        {
            var message = new DisplayAlertMessage();

            message.Title = "Die Adresse kann nicht gefunden werden";
            message.Message = "Die Karten App kann die gesuchte Adressse nicht finden.";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        public static void ShowPhoneNotAvailableMessage()
        {
            var message = new DisplayAlertMessage();

            message.Title = "Keine Telefon gefunden";
            message.Message = "Ihr Gerät scheint über keine Telefonfunktion zu verfügen.";

            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
        }

        /// <summary>
        /// Checks only run after login and at least one earlier sync, while online and while no
        /// refresh is running. Otherwise nothing is sent.
        /// </summary>
        public static void CheckForSync(MainViewModel vm)
        {
            if ((Helpers.Settings.HasAuthenticated) && (Helpers.Settings.HasSynced))
            {
                if ((vm.IsConnected) && (!vm.IsRefreshing))
                {
                    var lastSync = Helpers.Settings.LastSync;
                    // Elapsed time since the stored last sync time, measured with local
                    // DateTime.Now.
                    var duration = DateTime.Now - lastSync;

                    //seit mehr als 48 Stunden nicht mehr synchronisiert
                    if (duration.TotalHours > 48)
                    {
                        var message = new DisplayAlertMessage();
                        message.Title = "Synchronisation starten!";
                        // Days are cut to whole days: 50 hours gives TotalDays ≈ 2.08, so the text
                        // says 2.
                        message.Message = "Sie haben seit mehr als " + ((int)duration.TotalDays).ToString() + " Tagen nicht mehr synchronisiert.\n\nBitte starten Sie jetzt die Synchronisation!";

                        MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", message);
                    }
                }
            }
        }
    }
}
