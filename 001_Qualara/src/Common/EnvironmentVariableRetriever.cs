/*
 * Collects host details into a dictionary keyed by the public constants: the operating system,
 * physical memory, .NET version, the current culture's display name and, optionally, an
 * application version. Each SystemInfo probe sits in its own try block. A probe that throws leaves
 * only its key absent, and the other keys are still filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Qualara.Common {
    public class EnvironmentVariableRetriever : IEnvironmentVariableRetriever {
        public const string OS_VERSION = "OS_VERSION";
        public const string PHYSICAL_MEMORY = "PHYSICAL_MEMORY";
        public const string OS_LANGUAGE = "OS_LANGUAGE";
        public const string DOT_NET_VERSION = "DOTNET_VERSION";
        public const string DB_CONNECTION_STRING = "DB_CONNECTION";
        public const string APP_VERSION = "APP_VERSION";
        public Dictionary<string, string> RetrieveEnvironmentVariables(string exeVersion = null) {
            Dictionary<string, string> envVars = new Dictionary<string, string>();
            try {
                envVars[OS_VERSION] = SystemInfo.GetOperatingSystem();
            } catch (Exception) {}
            try {
                envVars[PHYSICAL_MEMORY] = SystemInfo.GetTotalPhysicalMemoryText();
            } catch (Exception) {}
            try {
                envVars[DOT_NET_VERSION] = SystemInfo.GetDotNetFrameworkVersion();
            } catch (Exception) {}
            envVars[OS_LANGUAGE] = CultureInfo.CurrentCulture.DisplayName;
            // APP_VERSION is added only when a non-empty version is passed in.
            if(!string.IsNullOrEmpty(exeVersion)) {
                envVars[APP_VERSION] = exeVersion;
            }
            return envVars;
        }
    }
}
