namespace NorveRel.Highlight
{
    using System;
    using Qualara.Db;

    /// <summary>
    /// Highlight entry for a marker mapping; its identity is MappingId only.
    /// </summary>
    public class MappingInfo : IItemHighlight, IEquatable<MappingInfo>
    {
        /// <summary>
        /// Database id of the mapping.
        /// </summary>
        public NumId MappingId { get; set; }

        public MappingInfo()
        {
        }

        public MappingInfo(NumId mappingId)
        {
            this.MappingId = mappingId;
        }

        public NumId GlobalId => MappingId;

        public bool Equals(MappingInfo other)
        {
            return other != null && other.MappingId.Equals(MappingId);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == typeof(MappingInfo) && Equals((MappingInfo)obj);
        }

        public override int GetHashCode()
        {
            return MappingId.GetHashCode();
        }
    }
}
