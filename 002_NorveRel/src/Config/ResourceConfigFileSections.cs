/*
 * Plain settings classes for sections of a resource config file: file size limits, quality
 * qualifiers, QTL types, clustering defaults per view and track, duplicate marker colour,
 * auto-linked tracks, cache limits and OAuth providers. They hold data only, and the few
 * constructors just set defaults.
 */
using System.Collections.Generic;
using NorveRel.Auth;

namespace NorveRel.Config {
    public class FileSizeLimitConfig
    {
        public bool Enabled { get; set; }
        public bool BlockLargeFiles { get; set; }
        
        public string GeneralLocalLimit { get; set; }
        public IDictionary<string,string> ExtensionsLocalLimits { get; set; }

        /// <summary>
        /// Size limits and blocking start disabled, and the limit strings are left null.
        /// </summary>
        public FileSizeLimitConfig() {
            Enabled = false;
            BlockLargeFiles = false;
        }
    }

    public class MapSetQualityConfig
    {
        public string QualifierName { get; set; }
    }

    public class AnnotationQualityConfig
    {
        public string QualifierName { get; set; }
        public IDictionary<string,string> Values { get; set; }
        public bool ShowTrackQualityMarksByDefault { get; set; }
    }

    public class QtlConfig
    {
        public string TypeQualifierName { get; set; }
    }

    public class ClusteringOptionsConfig
    {
        public double Density { get; set; }
        public bool MultiColor { get; set; }

        /// <summary>
        /// Defaults to a density of 0.05 with multiple colours.
        /// </summary>
        public ClusteringOptionsConfig() {
            Density = 0.05;
            MultiColor = true;
        }
    }

    public class TrackClusteringOptionsConfig
    {
        public ClusteringOptionsConfig Markers { get; set; }
        public ClusteringOptionsConfig Genes { get; set; }
    }

    /// <summary>
    /// Nests clustering options per view and then per track kind; each stays null unless set.
    /// </summary>
    public class DefaultClusteringOptionsConfig
    {
        public TrackClusteringOptionsConfig SyntenyMatrix { get; set; }
        public TrackClusteringOptionsConfig MultiMap { get; set; }
    }

    public class DuplicateMarkerConfig
    {
        public string Color { get; set; }
    }

    public class TrackLinkingOptionsConfig
    {
        public IList<string> AutoLinkedTrackNames { get; set; }
    }

    public class SizeLimitedCacheOptionsConfig
    {
        public long   SizeLimit              { get; set; }
        public int ItemsLimitPerDictionary { get; set; }
    }

    public class OAuthConfig
    {
        public IList<OAuth2Provider> Providers { get; set; }
    }
}
