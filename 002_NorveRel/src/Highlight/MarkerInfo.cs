namespace NorveRel.Highlight
{
    using System;
    using Qualara.Common;
    using Qualara.Db;

    /// <summary>
    /// Highlight entry for a marker; its identity is MarkerId only.
    /// </summary>
    public class MarkerInfo : IItemHighlight, IEquatable<MarkerInfo>
    {
        #region Public Properties
        /// <summary>
        /// Database id of the marker.
        /// </summary>
        public NumId MarkerId { get; set; }

        /// <summary>
        /// Database id of the mapping the marker belongs to. Null means the marker does not belong to a mapping.
        /// </summary>
        public NumId? MappingId { get; set; }

        /// <summary>
        /// Location of the marker.
        /// </summary>
        public IntervalD Location { get; set; }

        /// <summary>
        /// Database id of the track the marker belongs to or null if the marker does not belong to a track.
        /// </summary>
        public NumId? TrackId { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Every nullable id stays null, which means no mapping and no track.
        /// </summary>
        public MarkerInfo()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="markerId">Database id of the marker.</param>
        public MarkerInfo(NumId markerId)
        {
            this.MarkerId = markerId;
        }
        #endregion

        #region Public Methods

        public NumId GlobalId => MarkerId;

        /// <summary>
        /// Location, MappingId and TrackId are not compared.
        /// </summary>
        public virtual bool Equals(MarkerInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.MarkerId.Equals(MarkerId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so a subclass instance never equals a MarkerInfo through this
            // path, even though Equals(MarkerInfo) is virtual.
            if (obj.GetType() != typeof(MarkerInfo))
            {
                return false;
            }

            return Equals((MarkerInfo)obj);
        }

        /// <summary>
        /// Hashes the same id that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return MarkerId.GetHashCode();
        }
        #endregion
    }
}
