using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Qualara.Common;
using Qualara.IO;
using NorveRel.Config;
using NorveRel.Search.SearchIndex;

namespace EvtaTo.SearchEngine{
    /// <summary>
    /// Handles configuration of the search index.
    /// </summary>
    public class SearchIndexConfig{
        /// <summary>
        /// Token that may be part of the directory specification.
        /// It will be replaced with the actual temp directory of client's machine.
        /// </summary>
        public const string TEMP_TOKEN = "{TEMP}";


        /// <summary>
        /// Name of the SearchResources connection string to the search index.
        /// </summary>
        public const string CONNECTION_NAME = "Default";

        /// <summary>
        /// The directory where the search indexes are to be stored.
        /// </summary>
        public string DataDirectory{
            get { return dataDirectory; }
            protected set { 
                if (value != null){
                    // {TEMP} is replaced with GetTempPath(), which ends in a separator, so
                    // "{TEMP}idx" turns into something like "C:\Temp\idx". A null value leaves the
                    // previous directory as it was.
                    dataDirectory = value.Replace(TEMP_TOKEN, System.IO.Path.GetTempPath());
                }
            }
        }

        /// <summary>
        /// Type of update to be performed on the search index.
        /// </summary>
        public UpdateMode UpdateMode{
            get{ return updateMode; }
            protected set{ updateMode = value; }
        }
      
        /// <summary>
        /// Enable the EE search.
        /// </summary>
        public bool Enabled{
            get{ return enabled; }
            protected set{ enabled = value; }
        }

        // path to the directory where search index is to be stored.
        string dataDirectory = "";

        UpdateMode updateMode;

        bool enabled;

        readonly IErrorLogger logger;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">Logger where the errors are to be logged.</param>
        public SearchIndexConfig(IErrorLogger logger = null){
            this.logger = logger;
            try{
                // A missing section leaves the defaults in place: an empty directory, Enabled
                // false, and UpdateMode at the enum's zero value.
                var confSec = ConfigurationManager
                                .GetSection(SearchEngineConfSection.DEFAULT_SECTION_NAME) as SearchEngineConfSection;
                if (confSec == null){
                    return;
                }
                this.DataDirectory = confSec.IndexDirectory;
                this.UpdateMode = confSec.UpdateMode;
                this.Enabled = confSec.Enabled;                
            } catch (Exception ex){
                if (logger != null){
                    logger.LogError("Error loading search index configuration: "+ex.FullMessage(), ex);
                } else{
                    Trace.TraceError("Error loading search index configuration: {0}\n{1}", ex.FullMessage(),
                                ex.FullStackTrace().FilterStackTrace());
                }
            }
        }

        public static string GetPathToIndexTypeData(string rootPath, SearchIndexType indexType){
            // This is the same layout SearchIndex uses, so Poll finds the very directories the
            // indexes write to.
            return Path.Combine(rootPath, indexType.ToString());
        }
    }
}
