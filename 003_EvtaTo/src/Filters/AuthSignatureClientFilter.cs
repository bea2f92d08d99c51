using System;
using System.Net;
using System.Security;
using EvtaTo.Auth;

namespace EvtaTo.Filters
{
    /// <summary>
    /// Signs requests with the secret of the API user provided by UserResolver.
    /// </summary>
    public class AuthSignatureClientFilter
    {
        public IUserResolver UserResolver { get; set; }
        public Qualara.Common.IClock Clock { get; set; }

        public AuthSignatureClientFilter()
        {
            Clock = new Qualara.Common.SystemClock();
        }

        /// <summary>
        /// Gets username/password from UserResolver based on given username and adds signature to the request headers.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="username">name of the user as exists in UserTable</param>
        /// <param name="timestamp"></param>
        /// <exception cref="System.Security.SecurityException">Username not found or user is disabled.</exception>
        public void SignRequest(HttpWebRequest request, string username, DateTime timestamp)
        {
            if (string.IsNullOrEmpty(username))
            {
                // An empty name is rejected with the same exception type as a missing user.
                throw new SecurityException("Username is null");
            }

            //find user
            IApiUser user = UserResolver.GetApiUser(username);
            if (user == null)
            {
                throw new SecurityException(string.Format("User {0} not found", username));
            }

            if (!user.IsEnabled)
            {
                throw new SecurityException(string.Format("User {0} has been disabled", username));
            }

            //create and add auth tokens to request header
            ApiSignature.SetDateTime(request, timestamp);
            string token = ApiSignature.CreateToken(request, user.Secret);
            // The headers are added, not replaced, so signing the same request twice gives
            // duplicate headers.
            request.Headers.Add(ApiCustomHttpHeaders.UserName, user.Name);
            request.Headers.Add(ApiCustomHttpHeaders.Signature, token);
        }


        /// <summary>
        /// Gets username/password from UserResolver based on given username and adds signature to the request headers.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="username">name of the user as exists in UserTable</param>
        /// <exception cref="System.Security.SecurityException">Username not found or user is disabled.</exception>
        public void SignRequest(HttpWebRequest request, string username)
        {
            // Without an explicit time, the injectable Clock supplies the UTC time, which lets
            // tests pin the timestamp.
            SignRequest(request, username, Clock.UtcNow);
        }
    }
}
