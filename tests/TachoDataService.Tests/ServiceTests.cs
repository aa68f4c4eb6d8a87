/*
 * Drives the hosted service end to end through `ServiceClient` instances that log in as the
 * operators `TestDatabase` seeds, all with `TestDatabase.Password`. All tests share one database
 * through the "Database" collection, so rows a test adds stay for later tests; each test therefore
 * uses card numbers, device numbers, enterprise names and logins of its own, while "Clerks" is
 * only read. Some tests open a view with a `Get…View` call and then read the `ViewChanges` the
 * service pushes to that client, draining them with `ReceiveUntil`. Results are checked through
 * the service's answers or straight in the database through `TachoDataEntities`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;

namespace TachoDataService.Tests
{
    /// <summary>
    /// xUnit gives every test in the "Database" collection the same `TestDatabase` instance and
    /// does not run them in parallel; the trait lets a run filter these tests out.
    /// </summary>
    [Collection("Database"), Trait("Category", "Database")]
    public class ServiceTests
    {
        /// <summary>
        /// The shared fixture, whose `Service` is the instance the host serves; its `Sessions` list
        /// is read directly.
        /// </summary>
        private readonly TestDatabase _database;

        public ServiceTests(TestDatabase database)
        {
            _database = database;
        }

        private static ServiceClient Administrator() => new ServiceClient("admini$trator", TestDatabase.Password);

        /// <summary>
        /// Reads the database directly rather than through the service; `Single` throws unless
        /// exactly one enterprise has the name, so each test's enterprise names must stay unique.
        /// </summary>
        private static int EnterpriseId(string name)
        {
            using (var db = new TachoDataEntities())
            {
                return db.Enterprise.Single(e => e.Name == name).EnterpriseId;
            }
        }

        /// <summary>The next change the client is sent that matches, and the ones before it.</summary>
        private static List<ViewChanges> ReceiveUntil(ServiceClient client, Func<ViewChanges, bool> match)
        {
            var received = new List<ViewChanges>();
            ViewChanges changes;
            // Each `TryTake` waits up to 60 seconds afresh, so a steady stream of non-matching
            // changes keeps the loop going; only 60 seconds with nothing sent ends in
            // `TimeoutException`.
            while (client.Changes.TryTake(out changes, TimeSpan.FromSeconds(60)))
            {
                received.Add(changes);
                if (match(changes))
                {
                    // The matching change is always the last item, which is why callers take
                    // `.Last()` for it.
                    return received;
                }
            }
            throw new TimeoutException();
        }

        [Fact]
        public void DeviceTypesAndDevicesAreAddedChangedListedAndDeleted()
        {
            using (var client = Administrator())
            {
                var service = client.Service;
                service.AddDeviceType("Type A", "first");
                // Adding a type gives back no id, so the id is found by listing the types and
                // picking the one with the new name.
                var type = service.GetDeviceTypeView(null).DeviceTypes.Single(t => t.Name == "Type A");
                service.UpdateDeviceType(type.Id, "Type A", "changed");
                Assert.Equal("changed", service.GetDeviceTypeView(null).DeviceTypes.Single(t => t.Id == type.Id).Description);

                // `Result` is true when the add succeeded; a second add with a taken number gives
                // false, as `CardAndDeviceNumbersAreNotTakenTwice` checks.
                Assert.True(service.AddDevice("DEV-A", "unit", type.Id, "+7", "a@b", null, null, "A").Result);
                var device = service.GetDeviceView(null, null).Devices.Single(d => d.DeviceNumber == "DEV-A");
                // The row carries its device type as a nested object, here resolved to the type's
                // name.
                Assert.Equal("Type A", device.DeviceType.Name);
                Assert.True(service.UpdateDevice(device.Id, "DEV-A", type.Id, "changed unit", null, null, "+7", "a@b", null, "A").Result);
                Assert.Equal("changed unit", service.GetDeviceView(null, null).Devices.Single(d => d.Id == device.Id).Description);

                // The device, which refers to the type, is deleted before the type.
                Assert.True(service.DeleteDevice(device.Id));
                Assert.True(service.DeleteDeviceType(type.Id));
                Assert.DoesNotContain(service.GetDeviceView(null, null).Devices, d => d.DeviceNumber == "DEV-A");
                Assert.DoesNotContain(service.GetDeviceTypeView(null).DeviceTypes, t => t.Name == "Type A");
            }
        }

        [Fact]
        public void EnterprisesAndCardsAreAddedChangedListedAndDeleted()
        {
            using (var client = Administrator())
            {
                var service = client.Service;
                service.AddEnterprise("Haulier", "trucks", "Street 1", "+7", "h@b", "", "123");
                // The new enterprise is found by its name, which must be unique among the
                // enterprises this client can list.
                var enterprise = service.GetEnterpriseView(null, null).Enterprises.Single(e => e.Name == "Haulier");
                service.UpdateEnterprise(enterprise.Id, "Haulier Ltd", "trucks", "Street 1", "+7", "h@b", "", "123");
                Assert.Contains(service.GetEnterpriseView(null, null).Enterprises, e => e.Name == "Haulier Ltd");

                Assert.True(service.AddCard("CARD-A", "driver", "+7", "c@b", null, enterprise.Id).Result);
                // The card is looked up in a view filtered to the enterprise it was added to.
                var card = service.GetCardView(enterprise.Id, null).Cards.Single(c => c.CardNumber == "CARD-A");
                // The card's linked enterprise shows the rename made before the card was added.
                Assert.Equal("Haulier Ltd", card.Enterprises.Single().Name);
                Assert.True(service.UpdateCard(card.Id, "CARD-A", "changed", null, null, "+7", "c@b", null).Result);
                Assert.Equal("changed", service.GetCardView(null, null).Cards.Single(c => c.Id == card.Id).Description);

                // The card, linked to the enterprise, is deleted before the enterprise.
                Assert.True(service.DeleteCard(card.Id));
                Assert.True(service.DeleteEnterprise(enterprise.Id));
                Assert.DoesNotContain(service.GetCardView(null, null).Cards, c => c.CardNumber == "CARD-A");
                Assert.DoesNotContain(service.GetEnterpriseView(null, null).Enterprises, e => e.Name == "Haulier Ltd");
            }
        }

        [Fact]
        public void OperatorsAreAddedWithAnImageChangedListedAndDeleted()
        {
            using (var client = Administrator())
            {
                var service = client.Service;
                var view = service.GetOperatorView(null);
                // Arbitrary bytes; `GetOperatorImage` must hand back exactly these.
                var image = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
                var clerks = EnterpriseId("Clerks");
                Assert.True(service.AddNewOperator("driver-lead", "Lead", "", "pw", new[] { clerks }, 1, 2, "+7", "l@b", image));
                // The same login a second time is refused with false, and the first operator stays
                // as it was.
                Assert.False(service.AddNewOperator("driver-lead", "Twice", "", "pw", new int[0], 1, 2, "", "", null));

                // Passes the id of the view opened above instead of null.
                var row = service.GetOperatorView(view.ViewId).Operators.Single(o => o.Login == "driver-lead");
                Assert.Equal(image, service.GetOperatorImage(row.Id));
                Assert.Equal(new[] { clerks }, service.GetOperatorInfo(row.Id).EnterpriseIds);
                // With null, `GetOperatorInfo` describes the calling operator.
                Assert.Equal("admini$trator", service.GetOperatorInfo(null).Login);

                // No listed operator carries a password, and neither does a single operator's
                // info.
                Assert.All(service.GetOperatorView(null).Operators, o => Assert.Null(o.Password));
                Assert.Null(service.GetOperatorInfo(row.Id).Password);

                // Without a password the stored one is kept.
                Assert.True(service.UpdateOperator(row.Id, "driver-lead", "Lead driver", "", null, new int[0], 1, 2, "", "", image));
                Assert.Equal("Lead driver", service.GetOperatorInfo(row.Id).Name);
                // Logging in with the original "pw" proves the update with a null password left
                // the stored one in place.
                using (var lead = new ServiceClient("driver-lead", "pw"))
                {
                    Assert.Equal("driver-lead", lead.Service.GetOperatorInfo(null).Login);
                }
                Assert.True(service.DeleteOperator(row.Id));
                Assert.DoesNotContain(service.GetOperatorView(null).Operators, o => o.Login == "driver-lead");
            }
        }

        [Fact]
        public void HelpAndAboutAreShippedDocuments()
        {
            using (var client = Administrator())
            {
                // Help and about come back as raw bytes, decoded here as UTF-8.
                Assert.Contains("<html", Encoding.UTF8.GetString(client.Service.GetHelp()));
                Assert.Contains("TachoDataService", Encoding.UTF8.GetString(client.Service.GetAbout()));
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (var client = new ServiceClient("admini$trator", "wrong"))
            {
                // The right login with a wrong password is refused with a `FaultException` of any
                // kind, before anything is written.
                Assert.ThrowsAny<FaultException>(() => client.Service.AddDeviceType("Intruder", ""));
            }
            // An unknown login is refused even for a call that writes nothing.
            using (var client = new ServiceClient("nobody", TestDatabase.Password))
            {
                Assert.ThrowsAny<FaultException>(() => client.Service.GetHelp());
            }
            using (var db = new TachoDataEntities())
            {
                // Checked in the database itself, since a refused call may have left no answer to
                // inspect.
                Assert.False(db.DeviceType.Any(t => t.Name == "Intruder"));
            }
        }

        [Fact]
        public void DemoIsRefusedEveryChange()
        {
            // "demo" is seeded with the Administrator role, yet every change it asks for must be
            // refused.
            using (var client = new ServiceClient("demo", TestDatabase.Password))
            {
                var service = client.Service;
                var clerks = EnterpriseId("Clerks");
                // These two calls return nothing to check; the database queries below show they
                // wrote nothing.
                service.AddDeviceType("Demo type", "");
                service.AddEnterprise("Demo Ltd", "", "", "", "", "", "");
                Assert.False(service.AddCard("DEMO-CARD", "", "", "", null, clerks).Result);
                Assert.False(service.AddDevice("DEMO-VU", "", 1, "", "", null, clerks, "").Result);
                Assert.False(service.AddNewOperator("demo-made", "", "", "pw", new int[0], 1, 1, "", "", null));
                Assert.False(service.DeleteEnterprise(clerks));
            }
            using (var db = new TachoDataEntities())
            {
                Assert.False(db.DeviceType.Any(t => t.Name == "Demo type"));
                Assert.False(db.Enterprise.Any(e => e.Name == "Demo Ltd"));
                Assert.False(db.CardSet.Any(c => c.CardNumber == "DEMO-CARD"));
                Assert.False(db.DeviceSet.Any(d => d.DeviceNumber == "DEMO-VU"));
                Assert.False(db.OperatorSet.Any(o => o.Login == "demo-made"));
            }
        }

        [Fact]
        public void AddedDevicesAndCardsReachAnotherClientsOpenViewsWithTheirEnterprise()
        {
            var clerks = EnterpriseId("Clerks");
            using (var watcher = Administrator())
            using (var client = Administrator())
            {
                // The watcher opens a device view and a card view for Clerks, so the service has
                // views of both kinds to send added rows to.
                var view = watcher.Service.GetDeviceView(clerks, null);
                var cardView = watcher.Service.GetCardView(clerks, null);
                Assert.True(client.Service.AddDevice("DEV-SEEN", "", 1, "", "", null, clerks, "").Result);

                // The device added by the other client reaches the watcher as a change to its open
                // device view.
                var changes = ReceiveUntil(watcher, c => c.AddedRows.Count > 0).Last();
                Assert.Equal(view.ViewId, changes.ViewId);
                var device = changes.AddedRows.OfType<DeviceRowData>().Single();
                Assert.Equal("DEV-SEEN", device.DeviceNumber);
                // `EnterpriseRight` is true because the watcher may see rows of the enterprise the
                // device was added to.
                Assert.True(device.EnterpriseRight);

                Assert.True(client.Service.AddCard("CARD-SEEN", "", "", "", null, clerks).Result);
                // The card added next reaches the card view, and the card row brings its
                // enterprise's name with it.
                changes = ReceiveUntil(watcher, c => c.AddedRows.Count > 0).Last();
                Assert.Equal(cardView.ViewId, changes.ViewId);
                var card = changes.AddedRows.OfType<CardRowData>().Single();
                Assert.True(card.EnterpriseRight);
                Assert.Equal("Clerks", card.Enterprises.Single().Name);
            }
        }

        [Fact]
        public void SessionsListTheConnectedOperators()
        {
            using (var watcher = Administrator())
            {
                // Opening an operator view makes the watcher receive the operator rows that change
                // when a session starts or ends.
                watcher.Service.GetOperatorView(null);
                using (var clerk = new ServiceClient("clerk", TestDatabase.Password))
                {
                    // Any call opens the clerk's session; by the time it returns, the service
                    // lists the session with a loopback address and port.
                    clerk.Service.GetHelp();
                    Assert.Contains(_database.Service.Sessions, s => s.Login == "clerk" && s.Address.StartsWith("127.0.0.1:"));
                    ViewChanges started;
                    // The watcher's next change is taken to be the clerk's row with its sessions
                    // filled in.
                    Assert.True(watcher.Changes.TryTake(out started, TimeSpan.FromSeconds(60)));
                    Assert.False(string.IsNullOrEmpty(started.ModifiedRows.OfType<OperatorRowData>().Single(o => o.Login == "clerk").Sessions));
                }

                ViewChanges ended;
                // Disposing the clerk ends the session; the next change shows the clerk with no
                // sessions, and the service lists none.
                Assert.True(watcher.Changes.TryTake(out ended, TimeSpan.FromSeconds(60)));
                Assert.DoesNotContain(_database.Service.Sessions, s => s.Login == "clerk");
                Assert.DoesNotContain(ended.ModifiedRows.OfType<OperatorRowData>(), o => o.Login == "clerk" && !string.IsNullOrEmpty(o.Sessions));
            }
        }

        [Fact]
        public void OperatorsOtherThanTheAdministratorSeeOnlyTheirEnterprises()
        {
            using (var client = Administrator())
            {
                // "Others" is an enterprise the clerk is not linked to; the administrator adds
                // rows to both it and Clerks.
                client.Service.AddEnterprise("Others", "", "", "", "", "", "");
                Assert.True(client.Service.AddCard("CARD-CLERKS", "", "", "", null, EnterpriseId("Clerks")).Result);
                Assert.True(client.Service.AddCard("CARD-OTHERS", "", "", "", null, EnterpriseId("Others")).Result);
                Assert.True(client.Service.AddDevice("DEV-OTHERS", "", 1, "", "", null, EnterpriseId("Others"), "").Result);
                // The administrator sees rows of every enterprise, including those the clerk must
                // not see.
                Assert.Contains(client.Service.GetCardView(null, null).Cards, c => c.CardNumber == "CARD-OTHERS");
            }
            using (var clerk = new ServiceClient("clerk", TestDatabase.Password))
            {
                var cards = clerk.Service.GetCardView(null, null).Cards.Select(c => c.CardNumber).ToList();
                Assert.Contains("CARD-CLERKS", cards);
                Assert.DoesNotContain("CARD-OTHERS", cards);
                Assert.DoesNotContain(clerk.Service.GetDeviceView(null, null).Devices, d => d.DeviceNumber == "DEV-OTHERS");
                // Exact sequences: the clerk lists only its own enterprise and only itself among
                // operators.
                Assert.Equal(new[] { "Clerks" }, clerk.Service.GetEnterpriseView(null, null).Enterprises.Select(e => e.Name));
                Assert.Equal(new[] { "clerk" }, clerk.Service.GetOperatorView(null).Operators.Select(o => o.Login));
            }
        }

        [Fact]
        public void OperatorsOtherThanTheAdministratorAreSentNoOtherOperatorsOrEnterprisesAdded()
        {
            var clerks = EnterpriseId("Clerks");
            using (var clerk = new ServiceClient("clerk", TestDatabase.Password))
            using (var client = Administrator())
            {
                // The clerk opens operator, enterprise and card views, so any row sent to it would
                // show up among its changes.
                clerk.Service.GetOperatorView(null);
                clerk.Service.GetEnterpriseView(null, null);
                var cardView = clerk.Service.GetCardView(clerks, null);
                Assert.True(client.Service.AddNewOperator("not-a-clerk", "", "", "pw", new int[0], 1, 2, "", "", null));
                client.Service.AddEnterprise("Not the clerks'", "", "", "", "", "", "");
                // The clerk's own enterprise gets a card: the clerk is sent it after the changes above.
                Assert.True(client.Service.AddCard("CARD-CLERK-SEES", "", "", "", null, clerks).Result);

                // Changes are drained up to the first one that adds a row to the clerk's card
                // view.
                var received = ReceiveUntil(clerk, c => c.ViewId == cardView.ViewId && c.AddedRows.Count > 0);
                Assert.Equal("CARD-CLERK-SEES", received.Last().AddedRows.OfType<CardRowData>().Single().CardNumber);
                // Every change before that one added no rows, so neither the new operator nor the
                // new enterprise reached the clerk.
                Assert.All(received.Take(received.Count - 1), c => Assert.Empty(c.AddedRows));
            }
        }

        [Fact]
        public void AnEnterpriseRenamedReachesEachOfItsOperators()
        {
            using (var client = Administrator())
            {
                // The enterprise is added and its id read back by name, so the two new operators
                // can be linked to it.
                client.Service.AddEnterprise("Pair", "", "", "", "", "", "");
                var pair = EnterpriseId("Pair");
                Assert.True(client.Service.AddNewOperator("pair-a", "Pair A", "", "pw", new[] { pair }, 1, 2, "", "", null));
                Assert.True(client.Service.AddNewOperator("pair-b", "Pair B", "", "pw", new[] { pair }, 1, 2, "", "", null));
                // The watcher's first call comes after the setup: a client's channel left unopened
                // while another one opens hangs under Mono.
                using (var watcher = Administrator())
                {
                    // Opening the operator view makes the rename reach the watcher as changed
                    // operator rows.
                    watcher.Service.GetOperatorView(null);
                    client.Service.UpdateEnterprise(pair, "Pair Ltd", "", "", "", "", "", "");

                    // The enterprise's maker, admini$trator, is linked to it too.
                    var renamed = ReceiveUntil(watcher, c => c.ModifiedRows.OfType<OperatorRowData>().Any(o => o.EnterpriseNames.Contains("Pair Ltd")))
                        .Last().ModifiedRows.OfType<OperatorRowData>().Where(o => o.EnterpriseNames.Contains("Pair Ltd"));
                    // Sorted, since the order of the rows in the change is not relied on.
                    Assert.Equal(new[] { "admini$trator", "pair-a", "pair-b" }, renamed.Select(o => o.Login).OrderBy(l => l));
                }
            }
        }

        [Fact]
        public void EnterpriseChangesNeedTheAdministratorRole()
        {
            var clerks = EnterpriseId("Clerks");
            using (var clerk = new ServiceClient("clerk", TestDatabase.Password))
            {
                // These calls return nothing; the database check below shows they changed nothing.
                clerk.Service.AddEnterprise("Clerk made", "", "", "", "", "", "");
                clerk.Service.UpdateEnterprise(clerks, "Renamed", "", "", "", "", "", "");
                // Without the administrator role, deleting an enterprise and adding an operator
                // both give false.
                Assert.False(clerk.Service.DeleteEnterprise(clerks));
                Assert.False(clerk.Service.AddNewOperator("clerk-made", "", "", "pw", new int[0], 1, 1, "", "", null));
            }
            using (var db = new TachoDataEntities())
            {
                Assert.False(db.Enterprise.Any(e => e.Name == "Clerk made" || e.Name == "Renamed"));
                Assert.False(db.OperatorSet.Any(o => o.Login == "clerk-made"));
            }
        }

        [Fact]
        public void CardAndDeviceNumbersAreNotTakenTwice()
        {
            using (var client = Administrator())
            {
                var service = client.Service;
                var clerks = EnterpriseId("Clerks");
                Assert.True(service.AddCard("CARD-ONCE", "", "", "", null, clerks).Result);
                Assert.True(service.AddCard("CARD-OTHER", "", "", "", null, clerks).Result);
                // The taken number is refused with false, not an exception.
                Assert.False(service.AddCard("CARD-ONCE", "", "", "", null, clerks).Result);
                var other = service.GetCardView(null, null).Cards.Single(c => c.CardNumber == "CARD-OTHER");
                // Changing another card's number to one already taken is refused too.
                Assert.False(service.UpdateCard(other.Id, "CARD-ONCE", "", null, null, "", "", null).Result);

                Assert.True(service.AddDevice("DEV-ONCE", "", 1, "", "", null, clerks, "").Result);
                Assert.False(service.AddDevice("DEV-ONCE", "", 1, "", "", null, clerks, "").Result);
            }
            using (var db = new TachoDataEntities())
            {
                // Each number ends up on exactly one row.
                Assert.Equal(1, db.CardSet.Count(c => c.CardNumber == "CARD-ONCE"));
                Assert.Equal(1, db.DeviceSet.Count(d => d.DeviceNumber == "DEV-ONCE"));
            }
        }
    }
}
