/*
 * Sends cache-flush requests to the backend and defines the contracts those requests and their
 * replies travel in. WebManageCacheDao.FlushCache chooses between two routed request types:
 * FlushMapSet for one map set, or FlushAll for everything. It hands the chosen request to the
 * inherited Send, which returns a response typed to that request. Both flush responses inherit
 * ManageCacheResponse, so a caller reads status, per-key statistics, hit/miss counts and memory
 * figures through one shape.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Db;
using EvtaTo.Cache;
using EvtaTo.Rest;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.Admin
{
    /// <summary>
    /// The backend API allowing the user to control the web cache.
    /// </summary>
    [UsedImplicitly]
    public class WebManageCacheDao : QualaraWebDao
    {
        /// <summary>
        /// Flush the cache associated with a given map set ID. This or a more granular method can/should
        /// be called whenever the map set is "dirtied" (a new map set may also warrant a cache flush).
        /// </summary>
        /// <returns>The response of the cache flush request.</returns>
        public ManageCacheResponse FlushCache(NumId mapSetId)
        {
            // Any ID for which IsValid is false does not fail the call; it widens the request into
            // a flush of the entire cache.
            if (mapSetId.IsValid)
            {
                // Only MapSetId is set, so PreserveStatistics and PreserveGenomeDna keep their
                // default of false.
                return Send<FlushMapSetResponse, FlushMapSet>(new FlushMapSet { MapSetId = mapSetId });
            }

            // PreserveStatistics is left false here as well.
            return Send<FlushAllResponse, FlushAll>(new FlushAll());
        }
    }

    #region Response CacheKeyStats and HitMissCount

    /// <summary>
    /// Shared base of FlushAllResponse and FlushMapSetResponse. Each Order value fixes a member's
    /// position in the serialized contract. Members marked IsRequired = false may be absent from a
    /// payload without failing deserialization.
    /// </summary>
    [DataContract]
    public class ManageCacheResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public IList<CacheKeyStats> KeyStats { get; set; }
        [DataMember(Order = 3, IsRequired = false)]
        public CacheKeyStats TotalHitsMisses { get; set; }
        [DataMember(Order = 4, IsRequired = false)]
        [ApiMember(Description = @"The ""Private Bytes"" value for the current process.")]
        public long UsedMemoryBytes { get; set; }
        [DataMember(Order = 5, IsRequired = false)]
        [ApiMember(Description = "Lists the presence or absence of DB tables and columns")]
        public CacheSchemaStats CacheSchemaStats { get; set; }
        [DataMember(Order = 6, IsRequired = false)]
        [ApiMember(Description = "If the disk cache is present, lists its statistics")]
        public DiskBackedCacheStats DiskBackedCacheStats { get; set; }

        /// <summary>
        /// Three hit/miss tallies follow, one each for the SNP tile, coverage tile and bed graph
        /// caches, held apart from the per-key list and the TotalHitsMisses figure.
        /// </summary>
        [DataMember(Order = 7, IsRequired = false)]
        public HitMissCount SnpTileCacheHitsMisses { get; set; }

        [DataMember(Order = 8, IsRequired = false)]
        public HitMissCount CoverageTileCacheHitsMisses { get; set; }

        [DataMember(Order = 9, IsRequired = false)]
        public HitMissCount BedGraphCacheHitsMisses { get; set; }

        [DataMember(Order = 10, IsRequired = false)]
        public int KeyCount { get; set; }

        [DataMember(Order = 11, IsRequired = false)]
        public long ProcessMemoryUsageBytes { get; set; }

        [DataMember(Order = 12, IsRequired = false)]
        public long ProcessPeakMemoryUsageBytes { get; set; }

    }

    [DataContract]
    public class HitMissCount
    {
        [DataMember(Order = 1)]
        [System.ComponentModel.Description("The number of hits")]
        public int HitCount { get; set; }
        [DataMember(Order = 2)]
        [System.ComponentModel.Description("The number of misses")]
        public int MissCount { get; set; }

        /// <summary>
        /// Chains to the two-argument constructor, so an instance built without arguments starts at
        /// zero hits and zero misses.
        /// </summary>
        public HitMissCount(): this(0, 0)
        {
        }

        public HitMissCount(int hitCount, int missCount)
        {
            HitCount = hitCount;
            MissCount = missCount;
        }

        public override string ToString()
        {
            // For example, HitCount 3 and MissCount 1 give "3 hits, 1 misses"; the wording is not
            // adjusted for singular counts.
            return string.Format("{0} hits, {1} misses", HitCount, MissCount);
        }
    }
    #endregion

    #region FlushAll

    [Api("Flushes the entire cache.")]
    [Route("/cache/flush")]
    [DataContract]
    public class FlushAll
    {
        [DataMember(Order = 1, IsRequired = false)]
        [ApiMember(Description = "If true, preserves hit/miss statistics. Default is false.", IsRequired = false)]
        public bool PreserveStatistics { get; set; }

        public override string ToString()
        {
            // Yields just the type name, "FlushAll"; the PreserveStatistics flag is not included.
            return this.GetType().Name;
        }
    }

    /// <summary>
    /// Response to a FlushAll request.
    /// </summary>
    [DataContract]
    public class FlushAllResponse : ManageCacheResponse
    {
    }
    #endregion FlushAll

    #region FlushMapSet

    [Api("Flushes all data related to the given map set.")]
    [Route("/cache/flush/mapset/{MapSetId}")]
    [DataContract]
    public class FlushMapSet
    {
        /// <summary>
        /// Bound from the {MapSetId} segment when the request arrives through its route.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        [ApiMember(Description = "If true, preserves hit/miss statistics. Default is false.", IsRequired = false)]
        public bool PreserveStatistics { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        [ApiMember(Description = "If true, preserves any cached genome DNA. Default is false.", IsRequired = false)]
        public bool PreserveGenomeDna { get; set; }

        public override string ToString()
        {
            // Produces "FlushMapSet:MapSetId=" followed by the ID's own string form; the two
            // preservation flags are left out.
            return this.GetType().Name + ":MapSetId=" + MapSetId.ToString();
        }
    }

    /// <summary>
    /// Response to a FlushMapSet request.
    /// </summary>
    [DataContract]
    public class FlushMapSetResponse: ManageCacheResponse
    {
    }
    #endregion

    #region Performance

    /// <summary>
    /// Carries no parameters; its response holds only a ResponseStatus.
    /// </summary>
    [Api("Loads performance metrics accrued since the last restart.")]
    [Route("/performance")]
    [DataContract]
    public class ReportPerformance
    {

    }

    [DataContract]
    public class ReportPerformanceResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion
}
