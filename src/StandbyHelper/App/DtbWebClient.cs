using System.Net;

namespace zaltania.StandbyHelper.App
{
    /// <summary>
    /// A WebClient that logs in to the SageTV server with the user name and password, when a user
    /// name is given.
    /// </summary>
    public class DtbWebClient : WebClient
    {
        public DtbWebClient(string user, string password)
        {
            if (!string.IsNullOrEmpty(user))
                Credentials = new NetworkCredential(user, password);
        }
    }
}
