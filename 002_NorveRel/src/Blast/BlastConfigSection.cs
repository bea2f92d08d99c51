/*
 * Reads the BLAST settings section of the application configuration: plain attributes give
 * folders, URLs, limits and flags, and four nested key/value collections hold parameter strings
 * for each BLAST program. Callers reach a collection through a named program property or the
 * BlastProgram indexer, then index the returned BlastParameters by SpeedSensitivity to read or
 * replace one parameter string, keyed by the enum member's name.
 */
using System.Configuration;

namespace NorveRel.Blast
{
    public class BlastConfigSection : ConfigurationSection
    {
        // general
        [ConfigurationProperty("BlastDbFolder")]
        public string BlastDbFolder
        {
            // Each getter casts what the configuration system holds under the attribute's key,
            // already converted to the property's declared type, so the key string in the
            // attribute, the getter and the setter must stay identical.
            get { return (string)this["BlastDbFolder"]; }
            set { this["BlastDbFolder"] = value; }
        }

        [ConfigurationProperty("TimeoutMinutes")]
        [DefaultSettingValue("30")]
        public int TimeoutMinutes
        {
            get { return (int)this["TimeoutMinutes"]; }
            set { this["TimeoutMinutes"] = value; }
        }

        [ConfigurationProperty("MaxFileSize")]
        public string MaxFileSize
        {
            get { return (string)this["MaxFileSize"]; }
            set { this["MaxFileSize"] = value; }
        }

        [ConfigurationProperty("BlastURL")]
        public string BlastURL
        {
            get { return (string)this["BlastURL"]; }
            set { this["BlastURL"] = value; }
        }

        [ConfigurationProperty("ProgramDirectory")]
        public string ProgramDirectory
        {
            get { return (string)this["ProgramDirectory"]; }
            set { this["ProgramDirectory"] = value; }
        }

        [ConfigurationProperty("TempDirectory")]
        public string TempDirectory
        {
            get { return (string)this["TempDirectory"]; }
            set { this["TempDirectory"] = value; }
        }

        [ConfigurationProperty("NumThreads")]
        public int NumThreads
        {
            get { return (int)this["NumThreads"]; }
            set { this["NumThreads"] = value; }
        }

        /// <summary>
        /// With DefaultValue false, a section that omits this attribute, or MultipleSubjects below,
        /// reads as false.
        /// </summary>
        [ConfigurationProperty("IsPlusVersion", DefaultValue = false)]
        public bool IsPlusVersion
        {
            get { return (bool)this["IsPlusVersion"]; }
            set { this["IsPlusVersion"] = value; }
        }

        [ConfigurationProperty("MultipleSubjects", DefaultValue = false)]
        public bool MultipleSubjects
        {
            get { return (bool)this["MultipleSubjects"]; }
            set { this["MultipleSubjects"] = value; }
        }

        [ConfigurationProperty("WebApiUrl")]
        public string WebApiUrl
        {
            get { return (string)this["WebApiUrl"]; }
            set { this["WebApiUrl"] = value; }
        }

        [ConfigurationProperty("LengthWarning")]
        public string LengthWarning
        {
            get { return (string)this["LengthWarning"]; }
            set { this["LengthWarning"] = value; }
        }

        /// <summary>
        /// As with TimeoutMinutes, DefaultSettingValue is not what the configuration system uses
        /// when the value is missing; the DefaultValue of 100 is.
        /// </summary>
        [ConfigurationProperty("MaxMapsInTree", DefaultValue = 100)]
        [DefaultSettingValue("100")]
        public int MaxMapsInTree
        {
            get { return (int)this["MaxMapsInTree"]; }
            set { this["MaxMapsInTree"] = value; }
        }

        // BLAST PARAMETER CATEGORIES
        [ConfigurationProperty("BlastP")]
        public BlastParameters BlastP => (BlastParameters)this["BlastP"];

        [ConfigurationProperty("BlastX")]
        public BlastParameters BlastX => (BlastParameters)this["BlastX"];

        [ConfigurationProperty("BlastN")]
        public BlastParameters BlastN => (BlastParameters)this["BlastN"];

        [ConfigurationProperty("TBlastN")]
        public BlastParameters TBlastN => (BlastParameters)this["TBlastN"];

        /// <summary>
        /// Looks up the nested collection by the enum member's name, so it resolves only for
        /// members named exactly BlastP, BlastX, BlastN or TBlastN, matching the keys declared
        /// above.
        /// </summary>
        public BlastParameters this[BlastProgram program] => (BlastParameters)this[program.ToString()];
    }

    /// <summary>
    /// Parameter strings for one BLAST program, stored as key/value entries whose keys are
    /// SpeedSensitivity member names.
    /// </summary>
    public class BlastParameters : KeyValueConfigurationCollection
    {
        public string this[SpeedSensitivity speed]
        {
            get
            {
                var element = this[speed.ToString()];
                // The base string indexer gives null for a missing key, so an unset speed yields
                // null here instead of throwing.
                return element?.Value;
            }
            // Add on an existing key appends to its value, so any existing entry is removed first.
            set { Remove(speed.ToString()); Add(speed.ToString(), value); }
        }
    }
}
