using System;
using System.Deployment.Application;

namespace Qualara.Common
{
    /// <summary>
    /// Where a ClickOnce-deployed program was started from; null when it was not deployed so.
    /// </summary>
    public static class ClickOnceDeploymentUtil
    {
        public static Uri GetDeploymentUri()
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
                return null;
            var deployment = ApplicationDeployment.CurrentDeployment;
            return deployment.ActivationUri ?? deployment.UpdateLocation;
        }
    }
}
