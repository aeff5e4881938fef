/*
 * Exercises PeltanixManager against the device-local store with no backend started: each test
 * saves entities through the manager and reads them back through its getters. The tests check how
 * saving a work time rebuilds its Info text, that deleting a work time also removes its
 * allowances, and which entry counts as an employee's last work time of the day.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using peltanix.Helpers;
using Xunit;

namespace peltanix.Tests
{
    /// <summary>
    /// PeltanixManager over the device's own store, without a backend.
    /// </summary>
    public class LocalStoreTests : AppDataTest
    {
        private readonly PeltanixManager _manager;

        /// <summary>
        /// The user id is set before the manager is built; keep that order if more setup is added.
        /// </summary>
        public LocalStoreTests()
        {
            Settings.UserOid = "oid-local";
            _manager = new PeltanixManager();
        }

        [Fact]
        public async Task SaveArbeitszeit_RebuildsInfoFromOrderOrGeschaeftsfall()
        {
            var beleg = new Beleg { Betreff = "Heizung tauschen", ReName1 = "Huber" };
            await _manager.SaveBelegAsync(beleg);
            // Saving assigns the Id that the first work time below refers to.
            Assert.NotNull(beleg.Id);

            // Three cases: imBeleg has both an order and a business case and gets the order's
            // Betreff and ReName1 joined by a space; ohneBeleg has only the business case and gets
            // "Geschäftsfall: " plus its id; unbekannt points at an order that does not exist and
            // has no business case, so its old Info stays.
            var imBeleg = new Arbeitszeit { BelegId = beleg.Id, GeschaeftsfallId = "GF-1", Info = "alt" };
            var ohneBeleg = new Arbeitszeit { GeschaeftsfallId = "GF-1", Info = "alt" };
            var unbekannt = new Arbeitszeit { BelegId = "fehlt", Info = "alt" };
            await _manager.SaveArbeitszeitAsync(imBeleg);
            await _manager.SaveArbeitszeitAsync(ohneBeleg);
            await _manager.SaveArbeitszeitAsync(unbekannt);

            // Entries are matched by Id, so SaveArbeitszeitAsync must fill in each work time's Id.
            var stored = await _manager.GetArbeitszeitenAsync();
            Assert.Equal("Heizung tauschen Huber", stored.Single(a => a.Id == imBeleg.Id).Info);
            Assert.Equal("Geschäftsfall: GF-1", stored.Single(a => a.Id == ohneBeleg.Id).Info);
            Assert.Equal("alt", stored.Single(a => a.Id == unbekannt.Id).Info);
        }

        [Fact]
        public async Task DeleteArbeitszeit_DeletesItsZulagenFirst()
        {
            var az = new Arbeitszeit { MitarbeiterId = "M1" };
            var other = new Arbeitszeit { MitarbeiterId = "M1" };
            await _manager.SaveArbeitszeitAsync(az);
            await _manager.SaveArbeitszeitAsync(other);
            await _manager.SaveZulageAsync(new Zulage { ArbeitszeitId = az.Id, ZulageVorlageId = "Z1" });
            await _manager.SaveZulageAsync(new Zulage { ArbeitszeitId = az.Id, ZulageVorlageId = "Z2" });
            await _manager.SaveZulageAsync(new Zulage { ArbeitszeitId = other.Id, ZulageVorlageId = "Z1" });

            await _manager.DeleteArbeitszeitAsync(az);

            // Only az's two allowances may go; the one on other must stay, and az itself must be
            // gone from the list.
            Assert.Empty(await _manager.GetZulagenByArbeitszeitIdAsync(az.Id));
            Assert.Single(await _manager.GetZulagenByArbeitszeitIdAsync(other.Id));
            Assert.DoesNotContain(await _manager.GetArbeitszeitenAsync(), a => a.Id == az.Id);
        }

        [Fact]
        public async Task GetLastArbeitszeit_PicksTodaysLastEndedTimeOfTheEmployee()
        {
            var today = DateTime.Today;
            // For M1, "frueh" ends at 9:00 and "spaet" at 11:00, while "laeuft" has no end; M2
            // ends later, at 12:00, but belongs to someone else, so M1's answer is "spaet".
            await _manager.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "M1", Von = today.AddHours(7), Bis = today.AddHours(9), Notiz = "frueh" });
            await _manager.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "M1", Von = today.AddHours(9), Bis = today.AddHours(11), Notiz = "spaet" });
            await _manager.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "M1", Von = today.AddHours(12), Notiz = "laeuft" });
            await _manager.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "M2", Von = today.AddHours(11), Bis = today.AddHours(12), Notiz = "anderer" });
            await _manager.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "M3", Von = today.AddDays(-1).AddHours(8), Bis = today.AddDays(-1).AddHours(10), Notiz = "gestern" });

            Assert.Equal("spaet", (await _manager.GetLastArbeitszeitAsync("M1")).Notiz);
            // M3 only worked yesterday, so there is no last work time for today.
            Assert.Null(await _manager.GetLastArbeitszeitAsync("M3"));
        }
    }
}
