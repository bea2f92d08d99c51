using System;
using Qualara.Config;

namespace EvtaTo.Config
{
    /// <summary>
    /// Credentials of an API server: its base URL, with a user name and password or Windows
    /// authentication. Polling has the server echo a line and reports how long that took.
    /// </summary>
    public class ApiConnectionCredentials : ConnectionCredentials
    {
        public ApiConnectionCredentials(string name, string label, string baseUrl, bool useWindowsAuthentication)
            : this(name, label, null, null, baseUrl, useWindowsAuthentication)
        {
        }

        public ApiConnectionCredentials(string name, string label, string userName, string password, string baseUrl,
                                        bool useWindowsAuthentication)
            : base(name, label, baseUrl)
        {
            UserName = userName;
            Password = password;
            UseWindowsAuthentication = useWindowsAuthentication;
            Kind = API_KIND;
        }

        public string BaseUrl => ConnectionString;

        public bool UseWindowsAuthentication { get; }

        public override long Poll()
        {
            try
            {
                return QualaraWebDao.GetEchoResponseFromApiServer(BaseUrl, UseWindowsAuthentication);
            }
            catch (Exception)
            {
                return CONNECTION_FAILED;
            }
        }
    }
}
