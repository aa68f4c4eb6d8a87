/*
 * Integration tests that run Entity Framework against the real tacho database. One test saves an
 * enterprise with a card, a device and an operator, then reads the links back through a fresh
 * context. Another points the data directory at a missing folder and checks that the service
 * reports the database as unavailable. The last two check what a context built with a
 * RecordingService hands to it when a save succeeds or fails, by reading its Saved list
 * afterwards. The first test relies on reference rows already present in the database.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;

namespace TachoDataService.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so these tests, which share one
    /// database and change the process-wide DataDirectory, run one after another; the trait lets a
    /// test run include or exclude database tests.
    /// </summary>
    [Collection("Database"), Trait("Category", "Database")]
    public class DatabaseTests
    {
        [Fact]
        public void SavedEntityWithItsLinksIsReadBackByANewContext()
        {
            // Stops the test with a plain cause when the database cannot be reached, before any
            // entity work starts.
            Assert.True(new TachoDataService().DbAvailable);
            int enterpriseId;
            using (var db = new TachoDataEntities(new RecordingService()))
            {
                var enterprise = db.Enterprise.Create();
                enterprise.Name = "Links";
                enterprise.CardSet.Add(new CardSet { CardNumber = "LINK-CARD" });
                // Single throws unless exactly one device type is named SolvaTec, and the same
                // holds for the Administrator role below, so each of these seed rows must exist
                // once.
                enterprise.DeviceSet.Add(new DeviceSet { DeviceNumber = "LINK-VU", DeviceTypeId = db.DeviceType.Single(t => t.Name == "SolvaTec").DeviceTypeId });
                enterprise.OperatorSet.Add(new OperatorSet { Login = "link-operator", OperatorRoleId = db.OperatorRole.Single(r => r.Name == "Administrator").OperatorRoleId, OperatorStatusId = db.OperatorStatus.First().OperatorStatusId });
                db.Enterprise.Add(enterprise);
                // Four rows and their three links.
                Assert.Equal(7, db.SaveChanges());
                // The key is read after SaveChanges, once the saved entity carries its stored key.
                enterpriseId = enterprise.EnterpriseId;
            }

            // A second context without a service starts with nothing loaded, so every value
            // checked below comes from the database.
            using (var db = new TachoDataEntities())
            {
                var enterprise = db.Enterprise.Find(enterpriseId);
                Assert.Equal("LINK-CARD", enterprise.CardSet.Single().CardNumber);
                Assert.Equal("LINK-VU", enterprise.DeviceSet.Single().DeviceNumber);
                Assert.Equal("SolvaTec", enterprise.DeviceSet.Single().DeviceType.Name);
                Assert.Equal("Administrator", enterprise.OperatorSet.Single().OperatorRole.Name);
                // Enterprise is a collection on the card side, so the link is also checked in the
                // other direction, from the card back to its single enterprise.
                Assert.Equal(enterpriseId, db.CardSet.Single(c => c.CardNumber == "LINK-CARD").Enterprise.Single().EnterpriseId);
            }
        }

        [Fact]
        public void DatabaseIsUnavailableWhenItsFileIsMissing()
        {
            var dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory");
            // A fresh GUID folder under the temp path that is never created, so no database file
            // exists under the substituted directory.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetTempPath() + Guid.NewGuid() + Path.DirectorySeparatorChar);
            try
            {
                Assert.False(new TachoDataService().DbAvailable);
            }
            finally
            {
                // Restored in finally because DataDirectory is shared by the whole process, and
                // later tests need the real location even when the assertion fails.
                AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            }
        }

        [Fact]
        public void SaveHandsTheAddedModifiedAndDeletedEntriesToTheService()
        {
            var service = new RecordingService();
            int kept, dropped;
            using (var db = new TachoDataEntities(service))
            {
                var keptType = db.DeviceType.Add(new DeviceType { Name = "kept" });
                var droppedType = db.DeviceType.Add(new DeviceType { Name = "dropped" });
                db.SaveChanges();
                kept = keptType.DeviceTypeId;
                dropped = droppedType.DeviceTypeId;
            }
            using (var db = new TachoDataEntities(service))
            {
                db.DeviceType.Find(kept).Description = "changed";
                db.DeviceType.Remove(db.DeviceType.Find(dropped));
                db.DeviceType.Add(new DeviceType { Name = "added" });
                // One modified, one deleted and one added row give 3 affected entries.
                Assert.Equal(3, db.SaveChanges());
            }

            // Last() picks the second context's save, which came after the first context's save on
            // the same service.
            var saved = service.Saved.Last();
            Assert.Equal("added", saved.AddedRows.Select(r => r.Entity).OfType<DeviceType>().Single().Name);
            Assert.Equal("changed", saved.ModifiedRows.Select(r => r.Entity).OfType<DeviceType>().Single().Description);
            // The deleted entry still carries its entity with its key, so it is matched by
            // DeviceTypeId.
            Assert.Equal(dropped, saved.DeletedRows.Select(r => r.Entity).OfType<DeviceType>().Single().DeviceTypeId);
        }

        [Fact]
        public void FailingSaveThrowsAndTellsTheServiceNothing()
        {
            var service = new RecordingService();
            using (var db = new TachoDataEntities(service))
            {
                // No device type has this id, so the foreign key refuses the row.
                db.DeviceSet.Add(new DeviceSet { DeviceNumber = "NO-TYPE", DeviceTypeId = -1 });
                // ThrowsAny also accepts exception types derived from DbUpdateException.
                Assert.ThrowsAny<DbUpdateException>(() => db.SaveChanges());
            }
            // Only successful saves reach the service, so the refused save leaves Saved empty.
            Assert.Empty(service.Saved);
        }
    }
}
