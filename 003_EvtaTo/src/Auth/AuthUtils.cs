using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EvtaTo.Auth
{
    public static class AuthUtils
    {
        /// <summary>
        /// Accepts a certificate that is valid, or whose only fault is that its chain ends in a
        /// root that this machine does not trust (a self-signed server certificate). A name
        /// mismatch, a missing certificate or any other chain fault is refused.
        /// </summary>
        public static bool ValidateSelfSignedCertificate(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            if (certificate == null || chain == null || sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors)
                return false;
            return chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.NoError || s.Status == X509ChainStatusFlags.UntrustedRoot);
        }
    }
}
