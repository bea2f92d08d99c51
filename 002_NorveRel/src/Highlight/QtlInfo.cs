using System;
using Qualara.Db;

namespace NorveRel.Highlight
{
    /// <summary>
    /// Highlight entry for one mapping of a QTL; its identity is the QTL id and the mapping id
    /// together, since one QTL can have several mappings.
    /// </summary>
    public class QtlInfo : IItemHighlight, IEquatable<QtlInfo>
    {
        public NumId QtlId { get; set; }

        public NumId MappingId { get; set; }

        public QtlInfo()
        {
        }

        public QtlInfo(NumId qtlId, NumId mappingId)
        {
            QtlId = qtlId;
            MappingId = mappingId;
        }

        public NumId GlobalId => QtlId;

        public bool Equals(QtlInfo other)
        {
            return other != null && other.QtlId.Equals(QtlId) && other.MappingId.Equals(MappingId);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == typeof(QtlInfo) && Equals((QtlInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (QtlId.GetHashCode() * 397) ^ MappingId.GetHashCode();
            }
        }
    }
}
