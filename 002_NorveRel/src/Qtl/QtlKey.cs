/*
 * Identifies an item by its QtlId alone, producing a prefixed key string and value equality that
 * both ignore the optional map-set id.
 */
using Qualara.Db;
using Qualara.DataStore;
using System;

namespace NorveRel.Qtl
{
    public class QtlKey:IItemKey, IEquatable<QtlKey>
    {
        public NumId QtlId { get; }
        /// <summary>
        /// Carried along but unused by equality, hashing or the key string, so two keys that differ
        /// only here are interchangeable.
        /// </summary>
        public NumId? MapSetId { get; private set; }

        public QtlKey(NumId qtlId, NumId? mapSetId=null)
        {
            QtlId = qtlId;
            MapSetId = mapSetId;
        }

        public string ToKeyString()
        {
            return string.Format("qqkey{0}", QtlId);
        }

        public bool Equals(QtlKey other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return QtlId.Equals( other.QtlId );
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (ReferenceEquals(this, obj))
            {
                return true;
            }
            else if (obj.GetType() != GetType())
            {
                return false;
            }
            else
            {
                return Equals((QtlKey)obj);
            }
        }

        public override int GetHashCode()
        {
            // Hashes only QtlId, matching Equals, so equal keys always produce the same hash.
            return QtlId.GetHashCode();
        }
    }
}
