/*
 * Abstract base for track data: subclasses supply count and high-resolution state, while
 * BuildIndex, Compress and Decompress default to doing nothing.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel;


namespace NorveRel.Plate
{
    public abstract class TrackData : ITrackData, IDiskCacheCompatible
    {
        public abstract bool HasHighRes { get; }
        public abstract int? ElementCount { get; }

        public virtual Interval NucRange { get; set; }

        /// <summary>
        /// Returns a new NumId of 0 unless overridden.
        /// </summary>
        public virtual NumId MapSetId
        {
            get { return new NumId(0); }
        }

        public virtual void BuildIndex()
        {
        }

        public virtual void Compress()
        {
        }
        
        public virtual void Decompress()
        {
        }

        /// <summary>
        /// Shallow copy; referenced lists are shared with the original.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
