/*
 * Database context for the tacho tables that reports each save to an optional Service. SaveChanges
 * calls OnSavingChanges, sorts the tracked entries into added, modified and deleted lists, saves,
 * and then passes the lists to OnSavedChanges. Without a service it only saves.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using Selriren.Base.Server;
    
using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Diagnostics;

public partial class TachoDataEntities : DbContext
{
    /// <summary>
    /// Null when the parameterless constructor is used, which turns off both save notifications.
    /// </summary>
    private readonly Service _service;

    public TachoDataEntities (Service service)
    {
        _service = service;
    }

    public override int SaveChanges()
    {
        List<DbEntityEntry> added = new List<DbEntityEntry>();
        List<DbEntityEntry> modified = new List<DbEntityEntry>();
        List<DbEntityEntry> deleted = new List<DbEntityEntry>();

        if (_service != null)
        {
            // Runs before the entries are read, so entities the service adds or changes here are
            // saved and listed too.
            _service.OnSavingChanges(this, EventArgs.Empty);

            // States are read before base.SaveChanges because a successful save resets them to
            // Unchanged or Detached. Unchanged entries go into the modified list, and Detached
            // ones are skipped.
            foreach (DbEntityEntry dbEntityEntry in ChangeTracker.Entries())
            {
                if (dbEntityEntry.State == EntityState.Added)
                {
                    added.Add(dbEntityEntry);
                }
                else if (dbEntityEntry.State == EntityState.Modified ||
                         dbEntityEntry.State == EntityState.Unchanged)
                {
                    modified.Add(dbEntityEntry);
                }
                else if (dbEntityEntry.State == EntityState.Deleted)
                {
                    deleted.Add(dbEntityEntry);
                }
            }
        }

        try
        {
            int result = base.SaveChanges();

            // This call is inside the try, so a failure in OnSavedChanges is also traced and
            // rethrown, even though the rows are already stored.
            _service?.OnSavedChanges(this, new SavedChangesEventArgs(added, modified, deleted));

            return result;
        }
        catch (Exception e)
        {
            // Any save exception, validation and concurrency ones included, is traced here and
            // rethrown, so the caller does not go on as if the data were stored.
            Trace.WriteLine("SaveChanges: " + e.Message);
            Trace.WriteLine(e.InnerException);
            throw;
        }
    }
}

public partial class TachoDataEntities : DbContext
{

    /// <summary>
    /// Reads the TachoDataEntities connection string from configuration and leaves _service null.
    /// </summary>
    public TachoDataEntities ()
        : base("name=TachoDataEntities")
    {
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {

        // Blocks code-first model building, so the model must come from the model metadata given
        // in the connection string.
        throw new UnintentionalCodeFirstException();

    }


    public DbSet<Activity> Activity { get; set; }

    public DbSet<Activity_Data> Activity_Data { get; set; }

    public DbSet<CardDatas> CardDatas { get; set; }

    public DbSet<CardSet> CardSet { get; set; }

    public DbSet<DeviceDatas> DeviceDatas { get; set; }

    public DbSet<DeviceSet> DeviceSet { get; set; }

    public DbSet<DeviceType> DeviceType { get; set; }

    public DbSet<Enterprise> Enterprise { get; set; }

    public DbSet<Event> Event { get; set; }

    public DbSet<Event_Data> Event_Data { get; set; }

    public DbSet<OperatorRole> OperatorRole { get; set; }

    public DbSet<OperatorSet> OperatorSet { get; set; }

    public DbSet<OperatorStatus> OperatorStatus { get; set; }

}

}
