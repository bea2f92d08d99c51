using Qualara.Common;
using Qualara.Config;
using Qualara.OGNL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Deployment.Application;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace TorleNex.Config
{
    /// <summary>
    /// Provides access to the config file of the application (e.g. App.exe.config).
    /// Uses .NET's ConfigurationManager.OpenMappedExeConfiguration() to load the config file.
    /// Supports reading of <see cref="SingleValueSection">SingleValueSections</see>.
    /// </summary>
    public class AppConfigProvider : FileConfigurationProvider<Configuration>
    {
        private static readonly IList<IPropertyAccessor> ACCESSORS;

        static AppConfigProvider()
        {
            // The section group accessor is listed first so that it answers for
            // ConfigurationSectionGroup parents before any default accessor is asked.
            ACCESSORS = new List<IPropertyAccessor>
            {
                // Must come before DefaultAccessors
                new SectionGroupPropertyAccessor()
            };
            foreach (var accessor in ObjectAccessor.GetDefaultAccessors())
            {
                ACCESSORS.Add(accessor);
            }
            // OGNL is assigned only here, after the accessor list is complete, so every path
            // lookup sees the same ordered list.
            OGNL = new ObjectAccessor(ACCESSORS);
        }

        protected class SectionGroupPropertyAccessor : IPropertyAccessor
        {
            /// <summary>
            /// Nested groups are looked up before sections of the same name, and a section is tried
            /// only when no group was found. Returns null when the parent is not a section group or
            /// the name is absent.
            /// </summary>
            public object GetChild(object parent, string propertyName, bool lenient)
            {
                var sectionGroup = parent as ConfigurationSectionGroup;
                if (sectionGroup == null)
                {
                    return null;
                }

                object value = null;
                try
                {
                    if (HasKey(sectionGroup.SectionGroups.Keys, propertyName))
                    {
                        value = sectionGroup.SectionGroups[propertyName];
                    }
                }
                catch (Exception e)
                {
                    // In lenient mode a read failure is traced and treated as a missing key, and
                    // the section lookup still runs.
                    if (lenient)
                    {
                        Trace.TraceWarning("Could not read section {0}: {1}", propertyName, e);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (value == null)
                {
                    try
                    {
                        if (HasKey(sectionGroup.Sections.Keys, propertyName))
                        {
                            value = sectionGroup.Sections[propertyName];
                        }

                        // Return value from SingleValueSection
                        if (value != null && value is SingleValueSection)
                        {
                            // A SingleValueSection yields its string Value rather than the section
                            // object, so paths end at plain values.
                            value = ((SingleValueSection) value).Value;
                        }
                    }
                    catch (Exception e)
                    {
                        if (lenient)
                        {
                            Trace.TraceWarning("Could not read group {0}: {1}", propertyName, e);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                return value;
            }

            /// <summary>
            /// Same as "<see cref="parent"/>.PropertyName = <see cref="value"/>;", but only for <see cref="ConfigurationSection">ConfigurationSections</see>
            /// that are instances of <see cref="SingleValueSection"/>. The section's <see cref="SingleValueSection.Value"/> property will
            /// then be set to <see cref="value"/>.ToString().
            /// </summary>
            public bool SetChild(object parent, string propertyName, object value)
            {
                // Returns false, never throwing, for any parent that is not a group, for a name
                // that is not a SingleValueSection, or when the lookup throws.
                var sectionGroup = parent as ConfigurationSectionGroup;
                if (sectionGroup == null)
                {
                    return false;
                }
                try
                {
                    var section = sectionGroup.Sections[propertyName];
                    if (section is SingleValueSection)
                    {
                        ((SingleValueSection) section).Value = value != null ? value.ToString() : null;
                        return true;
                    }
                }
                catch
                {
                }
                return false;
            }

            /// <summary>
            /// Checks and cast the keys of the section group.
            /// </summary>
            private static bool HasKey(System.Collections.IEnumerable keys, string keyName)
            {
                // keys is not IEnumerable<string>, but IEnumerable<Object> in the case of Mono
                return keys.Cast<object>().Any(key => key.ToString().Equals(keyName));
            }
        }

        private static readonly ObjectAccessor OGNL;

        /// <summary>
        /// Cached after the first read. Because null means "not computed", the lookup repeats only
        /// if both the deployment and the fallback yield null.
        /// </summary>
        [CanBeNull] private static string _appPath;

        /// <summary>
        /// Returns the application's directory if it is running via ClickOnce; otherwise, the application path
        /// from <see cref="QualaraUtil.GetExePath"/> is provided.
        /// </summary>
        public static string AppPath
        {
            get
            {
                if (_appPath == null)
                {
                    // For a network-deployed app this is the update or activation location, so a
                    // web address gives its LocalPath.
                    var deployment = GetDeploymentUri();
                    if (deployment != null)
                    {
                        _appPath = deployment.LocalPath;
                    }
                    // Fall back on executable path
                    if (_appPath == null)
                    {
                        _appPath = QualaraUtil.GetExePath();
                    }
                }
                return _appPath;
            }
        }

        /// <summary>
        /// Cached like _appPath. Without a deployment URI this falls back to AppPath, so it may
        /// hold a file path rather than a URL.
        /// </summary>
        [CanBeNull] private static string _appUrl;

        /// <summary>
        /// Returns the application's URL if it is running via ClickOnce; otherwise, the application path
        /// from <see cref="QualaraUtil.GetExePath"/> is provided.
        /// </summary>
        public static string AppURL
        {
            get
            {
                if (_appUrl == null)
                {
                    var deployment = GetDeploymentUri();
                    if (deployment != null)
                    {
                        _appUrl = deployment.AbsoluteUri;
                    }
                    // Fall back on executable path
                    if (_appUrl == null)
                    {
                        _appUrl = AppPath;
                    }
                }
                return _appUrl;
            }
        }

        [CanBeNull]
        private static Uri GetDeploymentUri()
        {
            // UpdateLocation is preferred over ActivationUri. The result is null when the app is
            // not network-deployed or when querying the deployment throws.
            Uri dir = null;
            try
            {
                dir = GetClickOnceUri();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Could not determine app deployment; ignoring it. Error message was {0}.", e.Message);
            }
            return dir;
        }

        /// <summary>
        /// Apart from its caller, so that a runtime without ClickOnce (Mono) fails here, inside the
        /// caller's try, when this method is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Uri GetClickOnceUri()
        {
            Uri dir = null;
            if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment != null)
            {
                var deployment = ApplicationDeployment.CurrentDeployment;
                if (deployment.UpdateLocation != null)
                {
                    dir = deployment.UpdateLocation;
                }
                else if (deployment.ActivationUri != null)
                {
                    dir = deployment.ActivationUri;
                }
            }
            return dir;
        }

        /// <summary>
        /// Creates an instance with a specified config file, or <code>null</code> if a default config file should be used.
        /// </summary>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">If configuration was attempted
        /// in an unsuitable environment, e.g. from a Windows-service.</exception>
        public AppConfigProvider(string fileName) : base(fileName)
        {
        }


        /// <summary>
        /// Creates an instance with default config file name of the calling executable, suffixed <c>.exe.config</c>.
        /// </summary>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">If configuration was attempted
        /// in an unsuitable environment, e.g. from a Windows-service.</exception>
        public AppConfigProvider() : this(null)
        {
            // ChangeExtension replaces the existing extension, so for example "C:\App\App.exe"
            // becomes "C:\App\App.exe.config".
            FileName = System.IO.Path.ChangeExtension(AppPath, ".exe.config");
        }

        protected override Configuration LoadFile(string fileName)
        {
            // Try to load from roaming dir for a portable installation. This enables e.g. a portable Qualara installation to use the config
            // from the user's roaming app data dir, so that the existing user setting isn't lost.
            var roamingConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming).FilePath;
            var localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            var appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            var configMap = new ExeConfigurationFileMap
            {
                MachineConfigFilename = ConfigurationManager.OpenMachineConfiguration().FilePath,
                RoamingUserConfigFilename = !string.IsNullOrEmpty(roamingConfig) ? roamingConfig : localConfig,
                LocalUserConfigFilename = localConfig,
                ExeConfigFilename = fileName,
            };
            Configuration config = null;
            try
            {
                config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
            }
            catch (Exception e)
            {
                Trace.TraceError("Error reading {0}: {1}\n{2}", fileName, e, e.StackTrace);
            }

            // A file that loads but has no sections is also treated as unreadable and replaced
            // with the per-user config of the running executable.
            if (config == null || config.Sections.Count < 1)
            {
                Trace.TraceError("Could not read {0}, falling back on baked-in config", fileName);
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            return config;
        }

        public override bool Save()
        {
            if (FileConfiguration == null)
            {
                return false;
            }
            // Minimal mode writes only the settings that changed, not every inherited value.
            FileConfiguration.Save(ConfigurationSaveMode.Minimal);
            return true;
        }

        protected override object DoGet(string path, bool lenient = true)
        {
            // Lookups start at the root section group, so the first segment of a path names a
            // top-level group or section.
            return FileConfiguration != null ? OGNL.Get(FileConfiguration.RootSectionGroup, path, lenient) : null;
        }

        protected override bool DoSet(string path, [CanBeNull] object value)
        {
            return FileConfiguration != null && OGNL.Set(FileConfiguration.RootSectionGroup, path, value);
        }

        protected override Configuration LoadFile(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }
    }
}
