/*
 * Builds one self-contained HTML page for a document view model by string concatenation. The page
 * has a title, the document type and number, the customer address and any technician remark for
 * finished documents. Then come a material table, a table of billable work times and the net and
 * gross grand totals. Three switches decide whether price columns, table totals and grand totals
 * appear: no prices at all, total only, and the full-day fixed-price mode. Text fields go through
 * Encode before they are inserted.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace peltanix
{
    public class HtmlHelper
    {
        /// <summary>
        /// HTML-escapes the ToString form of any value. A null value gives null, and string
        /// concatenation then treats that as empty text.
        /// </summary>
        private static string Encode(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString());
        }
        /// <summary>
        /// Returns an empty string when beleg is null. Otherwise it returns a complete document
        /// from doctype to closing html tag.
        /// </summary>
        public static string GetHtmlFromBeleg(BelegViewModel beleg)
        {
            string html = "";
            if (beleg != null)
            {
                // Set when any work time, billable or not, has Stunden == 99, the full-day marker.
                // In that mode every price column, table total and grand total is left out.
                bool nurZeitMitFixpreis = false;

                var fixpreisAz = beleg.Arbeitszeiten.Where(a => a.Stunden == 99).ToList();
                if (fixpreisAz.Count > 0)
                {
                    nurZeitMitFixpreis = true;
                }

                // All currency amounts are formatted with "C" in this culture. Quantities and
                // hours use ToString() with the current culture.
                CultureInfo formatInfo = new CultureInfo("de-AT");

                html = "<!doctype html>";
                html += "<html lang=de>";
                html += "<head>";
                html += "<style>";
                html += "table, td, th { border: 1px solid grey; }";
                html += "</style>";
                html += "<title>peltanix</title>";
                html += "</head>";
                html += "<body>";
                html += "<font face=\"verdana\">";
                html += "<p>";
                html += "<font color=#3E78B3><h2>" + Encode(beleg.Betreff) + "</font><br>";
                html += "</h2>";
                html += "</p>";

                html += "<p><b>";
                html += Encode(beleg.Belegtyp);

                if (!String.IsNullOrEmpty(beleg.Bearbeitungsnummer))
                {
                    html += " Nr. " + Encode(beleg.Bearbeitungsnummer);
                }

                if (!String.IsNullOrEmpty(beleg.GeschaeftsfallId))
                {
                    html += "<br>Geschäftsfall: " + Encode(beleg.GeschaeftsfallId);
                }

                html += "</b></p>";

                html += "<p>";
                // Inserted without Encode, so this property is expected to hold ready-made HTML
                // markup.
                html += beleg.KundenadresseHTML + "<br>";
                html += "</p>";

                // The remark section only appears for finished documents that have a remark.
                if (beleg.Abgeschlossen && !String.IsNullOrEmpty(beleg.BemerkungMonteur))
                {
                    html += "<p><h3>";
                    html += "<font color=#3E78B3><b>Durchgeführte Arbeiten:</b></font></h3>";
                    html += Encode(beleg.BemerkungMonteur) + "<br><br>";
                    html += "</p>";
                }

                // Running material sums for the grand total at the end. They only grow while
                // prices are enabled and fixed-price mode is off.
                double brutto = 0;
                double netto = 0;

                // Materialzeilen
                if (beleg.Belegzeilen.Count > 0)
                {
                    html += "<font color=#3E78B3><h3>Material</h3></font>";
                    html += "<table width=90% cellspacing=0>";
                    html += "<col width=20%>";
                    html += "<col width=50%>";
                    html += "<col width=15%>";
                    html += "<col width=15%>";
                    html += "<tr>";
                    html += "<th>Menge</th>";
                    html += "<th align=left>Material</th>";

                    // Header, row cells and total row each repeat the same three checks. Changing
                    // one check means changing all the places, or the columns stop lining up with
                    // the header.
                    if (!beleg.KeinePreise)
                    {
                        if (!nurZeitMitFixpreis)
                        {
                            if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                            {
                                html += "<th align=right>Netto</th>";
                                html += "<th align=right>Brutto</th>";
                            }
                        }
                    }

                    html += "</tr>";

                    foreach (var zeile in beleg.Belegzeilen)
                    {
                        html += "<tr><td align=center>";
                        // Long-text rows are pure description lines: quantity, unit and price
                        // cells stay empty, but the cells are still written so the row keeps its
                        // column count.
                        if (!zeile.IstLangtext)
                        {
                            html += zeile.Menge.ToString() + " " + Encode(zeile.Einheit);
                        }
                        html += "</td>";

                        html += "<td>" + Encode(zeile.Bezeichnung) + "</td>";

                        // The sums below still grow when only the total is wanted
                        // (KeinePreiseNurGesamtsumme). The columns are hidden, but the grand total
                        // at the end still counts the material.
                        if (!beleg.KeinePreise)
                        {
                            if (!nurZeitMitFixpreis)
                            {
                                if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                                {
                                    html += "<td align=right>";
                                    if (!zeile.IstLangtext)
                                    {
                                        html += zeile.ZeilensummeVKN.ToString("C", formatInfo);
                                    }
                                    html += "</td>";

                                    html += "<td align=right>";
                                    if (!zeile.IstLangtext)
                                    {
                                        html += zeile.ZeilensummeVKB.ToString("C", formatInfo);
                                    }
                                    html += "</td>";
                                }
                                brutto += zeile.ZeilensummeVKB;
                                netto += zeile.ZeilensummeVKN;
                            }
                        }
                    }

                    if (!beleg.KeinePreise)
                    {
                        if (!nurZeitMitFixpreis)
                        {
                            if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                            {
                                // This total row uses the document's stored GesamtVKN/GesamtVKB,
                                // not the netto/brutto summed in the loop. Only the grand total
                                // below uses the loop sums.
                                html += "<tr><td>&nbsp;</td><td><b>Gesamt:</b></td><td align=right><b>" + beleg.GesamtVKN.ToString("C", formatInfo) + "</b></td><td align=right><b>" + beleg.GesamtVKB.ToString("C", formatInfo) + "</b></td></tr>";
                            }
                        }
                    }
                    html += "</table><br><br>";
                }

                // Arbeitszeit
                double bruttoMonteur = 0;
                double nettoMonteur = 0;

                // Only billable work times go into the table and the sums; non-billable entries
                // are dropped here.
                var azList = beleg.Arbeitszeiten.Where(a => !a.NichtVerrechenbar).ToList();

                if (azList.Count > 0)
                {
                    html += "<font color=#3E78B3><h3>Arbeit</h3></font>";
                    html += "<table width=90% cellspacing=0>";
                    html += "<col width=20%>";
                    html += "<col width=50%>";
                    html += "<col width=15%>";
                    html += "<col width=15%>";
                    html += "<tr>";
                    html += "<th>Menge</th>";
                    html += "<th align=left>Bezeichnung</th>";

                    if (!beleg.KeinePreise)
                    {
                        if (!nurZeitMitFixpreis)
                        {
                            if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                            {
                                html += "<th align=right>Netto</th>";
                                html += "<th align=right>Brutto</th>";
                            }
                        }
                    }

                    html += "</tr>";

                    foreach (var az in azList)
                    {
                        // Normal entries show their hours. Full-day entries (99) show the date
                        // from Von instead, so Von must have a value for them, or .Value throws.
                        if (az.Stunden != 99)
                        {
                            html += "<tr><td align=center>" + az.Stunden.ToString() + " h</td>";
                        }
                        else
                        {
                            html += "<tr><td align=center>" + az.Von.Value.ToString("dd.MM.yyyy") + " ganztägig</td>";
                        }

                        html += "<td>" + Encode(az.Bezeichnung) + "</td>";

                        if (!beleg.KeinePreise)
                        {
                            if (!nurZeitMitFixpreis)
                            {
                                if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                                {
                                    // Line price is the hourly rate times Stunden. In fixed-price
                                    // mode these cells are never written, so the 99 never reaches
                                    // a shown price.
                                    html += "<td align=right>" + (az.VKN * az.Stunden).ToString("C", formatInfo) + "</td>";
                                    html += "<td align=right>" + (az.VKB * az.Stunden).ToString("C", formatInfo) + "</td>";
                                }
                            }
                        }
                        // Work sums grow for every billable row whatever the price switches say.
                        // They only matter when the grand total is printed.
                        bruttoMonteur += (az.VKB * az.Stunden);
                        nettoMonteur += (az.VKN * az.Stunden);
                    }

                    if (!beleg.KeinePreise)
                    {
                        if (!nurZeitMitFixpreis)
                        {
                            if (!beleg.Beleg.KeinePreiseNurGesamtsumme)
                            {
                                html += "<tr><td>&nbsp;</td><td><b>Gesamt:</b></td><td align=right><b>" + nettoMonteur.ToString("C", formatInfo) + "</b></td><td align=right><b>" + bruttoMonteur.ToString("C", formatInfo) + "</b></td></tr>";
                            }
                        }
                    }
                    html += "</table><br><br>";
                }

                // Grand totals add work and material. Example: materials net 10 and 20, plus 2 h
                // at VKN 50, gives Gesamtsumme Netto 130. They are shown whenever prices are on
                // and fixed-price mode is off, even in total-only mode.
                if (!beleg.KeinePreise)
                {
                    if (!nurZeitMitFixpreis)
                    {
                        html += "<font color=#3E78B3>Gesamtsumme Netto: " + (nettoMonteur + netto).ToString("C", formatInfo) + "</font>";
                        html += "<font color=#3E78B3><h3>Gesamtsumme Brutto: " + (bruttoMonteur + brutto).ToString("C", formatInfo) + "</h3></font>";
                    }
                }
                html += "</font>";
                html += "</body>";
                html += "</html>";
            }
            return html;
        }
    }
}
