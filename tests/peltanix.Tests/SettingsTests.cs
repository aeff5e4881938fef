/*
 * Sets Settings properties and checks what they and BelegtypHelper read back. The order-type list
 * falls back to three built-in types, HasSynced needs both a sync time and the current DbVersion,
 * LastSync survives a UTC round trip, and blank notification text counts as none.
 */
using System;
using peltanix.Helpers;
using Xunit;

namespace peltanix.Tests
{
    public class SettingsTests : AppDataTest
    {
        [Fact]
        public void Belegtypen_FallBackToDefaultsUnlessTheServerListHoldsTypes()
        {
            // Text that is not JSON gives the three built-in types, in this order.
            Settings.Belegtypen = "kein json";
            Assert.Equal(new[] { "AGBT", "AUFTR", "LIEFS" }, BelegtypHelper.GetBelegtypen().ConvertAll(b => b.Typ));
            // An empty array is treated like unreadable text, so the three defaults come back.
            Settings.Belegtypen = "[]";
            Assert.Equal(3, BelegtypHelper.GetBelegtypen().Count);

            // Once the stored list holds a type, it replaces the defaults, so a label that is not
            // in it, such as "Angebot", gives null.
            Settings.Belegtypen = "[{\"Typ\":\"REP\",\"Bezeichnung\":\"Reparatur\",\"MitPreisen\":false}]";
            Assert.Equal("REP", BelegtypHelper.GetBelegtypByBezeichnung("Reparatur").Typ);
            Assert.Null(BelegtypHelper.GetBelegtypByBezeichnung("Angebot"));
        }

        [Fact]
        public void HasSynced_NeedsASyncTimeAndTheCurrentDbVersion()
        {
            // The test starts with nothing synced.
            Assert.False(Settings.HasSynced);
            Settings.LastSync = DateTime.Now;
            // A sync time alone is not enough: the stored DbVersion must also equal
            // Constants.DbVersion.
            Assert.False(Settings.HasSynced);
            Settings.DbVersion = Constants.DbVersion;
            Assert.True(Settings.HasSynced);
            // Any other stored version makes HasSynced false again, even with LastSync set.
            Settings.DbVersion = "alt";
            Assert.False(Settings.HasSynced);
        }

        [Fact]
        public void LastSync_StoredInUtcReadsBackAsLocalTime()
        {
            var utc = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            Settings.LastSync = utc;
            Assert.Equal(utc.ToLocalTime(), Settings.LastSync);
            // Kind is checked on its own because DateTime equality compares ticks and ignores
            // Kind.
            Assert.Equal(DateTimeKind.Local, Settings.LastSync.Kind);
        }

        [Fact]
        public void BelegNotifications_BlankCountsAsNone()
        {
            // Whitespace-only text counts as empty.
            Settings.BelegNotifications = "  ";
            Assert.False(Settings.HasBelegNotifications);
            Settings.BelegNotifications = "b1|";
            Assert.True(Settings.HasBelegNotifications);
        }
    }
}
