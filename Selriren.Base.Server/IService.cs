namespace Selriren.Base.Server
{
    /// <summary>
    /// The base of the services' contracts; each service's contract declares its own operations.
    /// </summary>
    public interface IService
    {
    }
}
