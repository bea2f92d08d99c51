namespace Qualara.Config
{
    public static class DbCredentialsManagerExtensions
    {
        /// <summary>
        /// The credentials under the key that a read-only connection would use.
        /// </summary>
        public static ConnectionCredentials GetDbConnectionCredentials(this IDbCredentialsManager manager, string key)
        {
            return manager.GetDbConnectionCredentials(key, true);
        }
    }
}
