using System;
using System.Configuration;
using System.IO;
using Qualara.Common;
using Qualara.IO;
using NorveRel.Config;
using NorveRel.Search.SearchIndex;
using JetBrains.Annotations;

namespace EvtaTo.SearchEngine
{
    /// <summary>
    /// Object that represents configuration area with the basic settings
    /// about a Search Engine and its data, if it is not provided by
    /// AppSettingsProvider (IConnectionGroupManager).
    /// </summary>
    [UsedImplicitly]
    public class SearchEngineConfSection:ConfigurationSection{
        /// <summary>
        /// Default name of the configuration section.
        /// </summary>
        public const string DEFAULT_SECTION_NAME = "SearchEngineSettings";
        /// <summary>
        /// Shows if we should enable EE search database.
        /// </summary>
        [ConfigurationProperty("Enabled", DefaultValue = false, IsRequired = false)]
        public bool Enabled{
            // Unboxing cast; the section supplies DefaultValue false when the attribute is absent,
            // so this never reads null.
            get{ return (bool)this["Enabled"]; }
            set{ this["Enabled"] = value; }
        }

        /// <summary>
        /// The way how to update index directory.
        /// </summary>
        [ConfigurationProperty("UpdateMode", DefaultValue = UpdateMode.OVERWRITE,IsRequired = false)]
        public UpdateMode UpdateMode{
            // When UpdateMode is not set in the config file, it comes back as Full, which makes
            // adding documents rebuild the index.
            get{ return (UpdateMode)this["UpdateMode"]; }
            set{ this["UpdateMode"] = value; }
        }

        /// <summary>
        /// After the static import of all SNP2 organism data,
        /// it should be set to true
        /// </summary>
        [ConfigurationProperty("OverwriteByUpdate", DefaultValue = false, IsRequired = false)]
        public bool OverwriteByUpdate{
            get{ return (bool)this["OverwriteByUpdate"]; }
            set{ this["OverwriteByUpdate"] = value; }
        }

        /// <summary>
        /// Directory where the Lucene stores search indices
        /// </summary>
        [ConfigurationProperty("IndexDirectory", DefaultValue = "search_index/", IsRequired = false)]
        public string IndexDirectory{
            // The path is returned as written. SearchIndexConfig swaps in the temp directory for
            // {TEMP}; this getter does not.
            get{ return (string)this["IndexDirectory"]; }
            set{ this["IndexDirectory"] = value; }
        }
    }
}
