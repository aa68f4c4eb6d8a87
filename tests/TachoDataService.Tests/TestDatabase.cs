/*
 * Builds the shared database fixture: it recreates the SQLite file from TachoData.sql, seeds the
 * "admini$trator", "demo" and "clerk" operators, and then hosts `Service`. xUnit creates one
 * `TestDatabase` for the whole "Database" collection and disposes it after the collection's last
 * test. `RecordingService` keeps every `SavedChangesEventArgs` it is handed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;

namespace TachoDataService.Tests
{
    /// <summary>
    /// A new database made from the shipped TachoData.sql, beside the tests (|DataDirectory|),
    /// with the operators the tests log in as, and the service hosted at ServiceClient.Address.
    /// </summary>
    public class TestDatabase : IDisposable
    {
        /// <summary>
        /// The shared password of all three seeded operators.
        /// </summary>
        public const string Password = "secret";

        private readonly ServiceHost _host;

        public TachoDataService Service { get; } = new TachoDataService();

        public TestDatabase()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TachoData.sqlite");
            // `File.Delete` does not throw when the file is absent, so every run starts from a
            // fresh file.
            File.Delete(file);
            using (var connection = new SQLiteConnection("data source=" + file))
            using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TachoData.sql")), connection))
            {
                connection.Open();
                // The whole script runs as one command on the new file.
                command.ExecuteNonQuery();
            }

            using (var db = new TachoDataEntities())
            {
                var administrator = db.OperatorRole.Single(r => r.Name == "Administrator").OperatorRoleId;
                var operatorRole = db.OperatorRole.Single(r => r.Name == "Operator").OperatorRoleId;
                // `Single` requires the script to create exactly one operator status.
                var active = db.OperatorStatus.Single().OperatorStatusId;
                var clerks = new Enterprise { Name = "Clerks" };
                db.OperatorSet.Add(new OperatorSet { Login = "admini$trator", Name = "Administrator", Password = Password, OperatorRoleId = administrator, OperatorStatusId = active });
                db.OperatorSet.Add(new OperatorSet { Login = "demo", Name = "Demo", Password = Password, OperatorRoleId = administrator, OperatorStatusId = active });
                var clerk = new OperatorSet { Login = "clerk", Name = "Clerk", Password = Password, OperatorRoleId = operatorRole, OperatorStatusId = active };
                // The new Clerks enterprise is inserted along with the clerk on `SaveChanges`.
                clerk.Enterprise.Add(clerks);
                db.OperatorSet.Add(clerk);
                db.SaveChanges();
            }

            // The host is opened only after seeding, so the first logins find their operators.
            _host = new ServiceHost(Service);
            _host.Open();
        }

        public void Dispose()
        {
            // `Abort` shuts the host down at once, without waiting for open sessions.
            _host.Abort();
        }
    }

    /// <summary>
    /// Tests that need the database (x86-64 only); .ci/run leaves them out elsewhere.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<TestDatabase>
    {
    }

    /// <summary>
    /// Keeps the changes each save hands to the service.
    /// </summary>
    public class RecordingService : Service
    {
        public List<SavedChangesEventArgs> Saved { get; } = new List<SavedChangesEventArgs>();

        public override bool DbAvailable => true;

        public override void OnSavedChanges(object sender, SavedChangesEventArgs e)
        {
            // Events are kept in the order the saves report them.
            Saved.Add(e);
        }
    }
}
