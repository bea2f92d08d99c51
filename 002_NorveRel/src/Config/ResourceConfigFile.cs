using System.Collections.Generic;

namespace NorveRel.Config
{
    public class ResourceConfigGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// This is effectively a way to organize the otherwise confusing list of connections.
        /// It is best if this is defined as a List or array so that we can access based on a 
        /// numeric index.
        /// </summary>
        public IList<IResourceConfig> Connections { get; set; }

        /// <summary>
        /// This is a list of features in this group.  If defined, it overrides any default features
        /// even if defined as an empty list.  If null, then no extra information is added and the
        /// default features are the defaults defined in the ResourceConfigFile
        /// </summary>
        public IList<FeatureConfig> Features { get; set; }

        /// <summary>
        /// Connections starts empty, while Features stays null so that the file's DefaultFeatures
        /// apply until a group sets its own list.
        /// </summary>
        public ResourceConfigGroup()
        {
            Connections = new List<IResourceConfig>();
        }
    }

    /// <summary>
    /// Every member has a setter and the constructor assigns nothing, so any section the file
    /// leaves out stays null or zero.
    /// </summary>
    public class ResourceConfigFile
    {
        // This is a comment in the config file, ignored
        public string Comments { get; set; }

        // If > 0, then this is the number of minutes between auto-polls of the resources to test for their
        // level of availability.
        public int PollIntervalMinutes { get; set; }

        /// <summary>
        /// Groups stays null when the file has none, so callers must check for null before using
        /// it.
        /// </summary>
        public IList<ResourceConfigGroup> Groups { get; set; }

        // This is set of features allowed when resources don't override or don't
        // provide features.  
        public IList<FeatureConfig> DefaultFeatures { get; set; }

        public FileSizeLimitConfig FileSizeLimit { get; set; }

        public MapSetQualityConfig MapSetQuality { get; set; }
        public AnnotationQualityConfig AnnotationQuality { get; set; }
        public QtlConfig QtlConfig { get; set; }

        public DefaultClusteringOptionsConfig DefaultClusteringOptions { get; set; }
        public TrackLinkingOptionsConfig TrackLinkingOptions { get; set; }

        public SizeLimitedCacheOptionsConfig SizeLimitedCacheOptions { get; set; }
        public DuplicateMarkerConfig DuplicateMarkers { get; set; }

        public OAuthConfig OAuth { get; set; }

        public ResourceConfigFile()
        {
        }
    }
}
