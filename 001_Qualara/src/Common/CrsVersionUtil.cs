using System;

namespace Qualara.Common
{
    public static class CrsVersionUtil
    {
        /// <summary>
        /// The version of the assembly that holds the type, or null when the type is null or its
        /// assembly carries no version (0.0.0.0).
        /// </summary>
        public static Version GetExeVersion(Type type)
        {
            Version version = type?.Assembly.GetName().Version;
            if (version == null || version.Equals(new Version(0, 0, 0, 0)))
                return null;
            return version;
        }
    }
}
