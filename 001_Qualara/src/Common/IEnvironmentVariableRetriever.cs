/*
 * Returns environment variables as name-value pairs, optionally given an executable version
 * string.
 */
using System.Collections.Generic;
using System.Management;

namespace Qualara.Common
{
    public interface IEnvironmentVariableRetriever
    {
        Dictionary<string, string> RetrieveEnvironmentVariables(string exeVersion = null);
    }
}
