using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Orth
{

	public struct TrackRelationHeader
	{
		public NumId FromTrackId { get; set; }

		public NumId ToTrackId { get; set; }

		public int Count { get; set; }

		public long HashFrom { get; set; }

		public long HashTo { get; set; }
	}
	
    // Contains a sub-set of connections between two gene tracks
    /// <summary>
    /// Represents a set of connections between two tracks, for the sake of storing them in an FDB file. Since this represents
    /// only a sub-set of all connections between two tracks, a GeneTrackRelationNet instance actually stands in for a list of them.
    /// </summary>
    public class TrackRelationSet : ITrackRelationSet
    {
        public NumId FromTrackId { get; set; }

        public NumId ToTrackId { get; set; }

        private int headerCount;

        public int Count
        {
            // While pairs are held in memory their real count is used. Otherwise the count set
            // from a stored header is used.
            get { return pairs != null && pairs.Count > 0 ? pairs.Count : headerCount; }
            set { headerCount = value; }
        }

        public long HashFrom { get; set; }

        public long HashTo { get; set; }

        public string Analysis { get; set; }

        private readonly ICollection<RelatedFeaturePair> pairs;
        
        public TrackRelationSet()
        {
            pairs = new List<RelatedFeaturePair>();
            headerCount = 0;
            HashFrom = 0L;
            HashTo = 0L;
        }

        public TrackRelationSet(NumId fromTrackId, NumId toTrackId)
            : this()
        {   
            this.FromTrackId = fromTrackId;
            this.ToTrackId = toTrackId;
        }

        /// <returns>False if there was a problem adding the pair. True otherwise.</returns>
        public bool Add(RelatedFeaturePair pair)
        {
            pairs.Add(pair);
            return true;
        }

        /// <summary>
        /// Replaces the hashes with ones computed over every pair held, including pairs added
        /// earlier through Add.
        /// </summary>
        public void Populate(IEnumerable<RelatedFeaturePair> newPairs)
        {
            if (newPairs == null)
                return;
            // Only the in-memory pair count is kept after this, so headerCount matches it.
            pairs.AddRange(newPairs);
            headerCount = pairs.Count;
            ComputeHash();
        }

        /// <summary>
        /// Needs to be called after Add when hashes matter; Add itself never updates them.
        /// </summary>
        public void ComputeHash()
        {
            long hashFrom, hashTo;
            OrthCompression.ComputeHash(pairs, out hashFrom, out hashTo);
            HashFrom = hashFrom;
            HashTo = hashTo;
        }

        /// <summary>
        /// Returns all connected pairs for this set.
        /// </summary>
        public IEnumerable<RelatedFeaturePair> GetConnectedPairs()
        {
            return pairs;
        }

        /// <summary>
        /// Returns all connected pairs for this set, but flipped.
        /// </summary>
        public IEnumerable<RelatedFeaturePair> GetConnectedPairsFlipped()
        {
            foreach (var pair in pairs)
            {
                yield return new RelatedFeaturePair(pair.ToFeatureId, pair.FromFeatureId);
            }
        }

        public IEnumerable<RelatedFeaturePair> GetPairsOnFromTrack(ICollection<NumId> fromFeatureIds)
        {
            return GetPairs(HashFrom, p => p.FromFeatureId, fromFeatureIds);
        }

        public IEnumerable<RelatedFeaturePair> GetPairsOnToTrack(ICollection<NumId> toFeatureIds)
        {
            return GetPairs(HashTo, p => p.ToFeatureId, toFeatureIds);
        }

        private IEnumerable<RelatedFeaturePair> GetPairs(long hash, Func<RelatedFeaturePair, NumId> selector, ICollection<NumId> queryIds)
        {
            if (pairs.Count == 0 || queryIds == null)
                return Enumerable.Empty<RelatedFeaturePair>();
            // HashFrom is checked even when looking up the to-side hash. A zero HashFrom means no
            // hash is available, so the code falls through to a full scan.
            if (HashFrom != 0L)
            {
                // be smart about not querying the full hash when not necessary
                if (queryIds.Count < 256 && pairs.Count < 256 &&
                    !OrthCompression.HashContainsAny(hash, queryIds))
                {
                    return Enumerable.Empty<RelatedFeaturePair>();
                }
            }
            // Evaluated lazily, so changes to pairs before enumeration appear in the result.
            return pairs.Where(p => queryIds.Contains(selector(p)));
        }

        public override string ToString()
        {
            return string.Format("{0} x {1}: {2}", FromTrackId, ToTrackId, pairs.Count);
        }
    }
}
