using System;

namespace Selriren.Base.Server
{
    /// <summary>
    /// One connected client: the operator's login, the client's address and the time (UTC) it
    /// logged in.
    /// </summary>
    public class SessionInfo
    {
        public SessionInfo(string login, string address, DateTime time)
        {
            Login = login;
            Address = address;
            Time = time;
        }

        public string Login { get; }

        public string Address { get; }

        public DateTime Time { get; }
    }
}
