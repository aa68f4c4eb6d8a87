using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Selriren.Base.Server;
using Xunit;

namespace TachoDataService.Tests
{
    /// <summary>
    /// A new database made from the shipped TachoData.sql, beside the tests (|DataDirectory|).
    /// </summary>
    public class TestDatabase
    {
        public TestDatabase()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TachoData.sqlite");
            File.Delete(file);
            using (var connection = new SQLiteConnection("data source=" + file))
            using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TachoData.sql")), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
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
            Saved.Add(e);
        }
    }
}
