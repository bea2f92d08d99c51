using System.Collections.Specialized;
using Qualara.Common;
using Qualara.Config;
using JetBrains.Annotations;

namespace TorleNex.Config
{
    /// <summary>
    /// Provides the argument from the ClickOnce-deployment URI query.
    /// </summary>
    public class ClickOnceApplicationArgumentsProvider : CommandLineApplicationArgumentsProvider
    {
        /// <summary>
        /// Provides the arguments (name-value pairs) from the ClickOnce-deployment URI query.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [CanBeNull]
        public override NameValueCollection GetApplicationArguments()
        {
            // Take ClickOnce activation arguments if available
            try
            {
                // The activation arguments come from the query string of the URI the app was
                // launched with.
                var uri = GetActivationUri();
                if (uri != null && !string.IsNullOrEmpty(uri.Query))
                {
                    return ArgumentUtils.ParseQueryString(uri.Query);
                }
            } catch {}

            // Capture failed: fall back on base implementation
            return base.GetApplicationArguments();
        }

        /// <summary>
        /// Apart from its caller, so that a runtime without ClickOnce (Mono) fails here, inside the
        /// caller's try, when this method is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static System.Uri GetActivationUri()
        {
            return System.Deployment.Application.ApplicationDeployment.CurrentDeployment?.ActivationUri;
        }
    }
}
