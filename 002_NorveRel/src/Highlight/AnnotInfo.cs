namespace NorveRel.Highlight
{
    using System;
    using Qualara.Db;

    /// <summary>
    /// Represents an CRS annotation object in the UI.
    /// </summary>
    public class AnnotInfo : IItemHighlight, IEquatable<AnnotInfo>
    {
        #region Public Properties

        /// <summary>
        /// Database id of the annotation.
        /// </summary>
        public NumId AnnotId { get; set; }

        /// <summary>
        /// Database id of the map the annotation points to. Null means the annotation does not point to a map.
        /// </summary>
        public NumId? MapId { get; set; }

        /// <summary>
        /// Method to use to display the annotation. Null means the default method should be used.
        /// </summary>
        public readonly string Method;
        #endregion

        #region Construction

        /// <summary>
        /// Leaves Method null, so the default display method applies.
        /// </summary>
        public AnnotInfo()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="annotId">Database id of the annotation.</param>
        /// <param name="mapId">Database id of the map the annotation points to.</param>
        /// <param name="method">Method to use to display the annotation.</param>
        public AnnotInfo(NumId annotId, NumId? mapId = null, string method = null)
        {
            AnnotId = annotId;
            MapId = mapId;
            Method = method;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// The annotation id doubles as the highlight id.
        /// </summary>
        public NumId GlobalId => AnnotId;

        /// <summary>
        /// Identity is the annotation id alone; MapId and Method play no part.
        /// </summary>
        public bool Equals(AnnotInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.AnnotId.Equals(AnnotId);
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

            // An exact type match is required, so a subclass instance is never equal through this
            // overload.
            if (obj.GetType() != typeof(AnnotInfo))
            {
                return false;
            }

            return Equals((AnnotInfo)obj);
        }

        /// <summary>
        /// Hashes the same id that Equals compares, so equal objects share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return AnnotId.GetHashCode();
        }
        #endregion
    }
}
