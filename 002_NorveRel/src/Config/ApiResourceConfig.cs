namespace NorveRel.Config {
    /// <summary>
    /// An API server that the web DAOs send their requests to: its URL, and a user name and
    /// password or Windows authentication.
    /// </summary>
    [TypeCode("Api")]
    public class ApiResourceConfig : ResourceConfigImpl, IWebResourceConfig {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseWindowsAuthentication { get; set; }
    }
}
