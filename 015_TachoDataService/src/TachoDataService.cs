using System;
using System.Diagnostics;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace TachoDataService
{
    /// <summary>
    /// The tachograph data service: one object shared by the terminals and the data layer.
    /// </summary>
    public class TachoDataService : Service
    {
        public override bool DbAvailable
        {
            get
            {
                try
                {
                    using (var db = new TachoDataEntities())
                    {
                        db.Database.Connection.Open();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DbAvailable: " + ex.Message);
                    return false;
                }
            }
        }
    }
}
