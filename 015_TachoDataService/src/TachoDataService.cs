using Selriren.Base.Server;

namespace TachoDataService
{
    /// <summary>
    /// The tachograph data service: one object shared by the terminals and the data layer.
    /// </summary>
    public class TachoDataService : Service
    {
        public override bool DbAvailable => false;
    }
}
