/*
 * Key pairing an organism id with an optional genome version, whose Equals and GetHashCode compare
 * both fields so it can serve as a dictionary or set key. Equals(object) only accepts objects
 * whose runtime type is exactly QualifierLinkKey.
 */
using Qualara.Db;

namespace NorveRel
{
	internal class QualifierLinkKey
	{
		internal readonly NumId OrganismId;
		internal readonly int? GenomeVersion;

		public QualifierLinkKey(NumId organismId, int? genomeVersion)
		{
			OrganismId = organismId;
			GenomeVersion = genomeVersion;
		}

		public bool Equals(QualifierLinkKey other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return other.OrganismId.Equals(OrganismId) && other.GenomeVersion.Equals(GenomeVersion);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != typeof(QualifierLinkKey)) return false;
			return Equals((QualifierLinkKey)obj);
		}

		public override int GetHashCode()
		{
			// A null version hashes like version 0; that only causes a collision, since Equals
			// still tells the two keys apart.
			return (OrganismId.GetHashCode()*397) ^ (GenomeVersion.HasValue ? GenomeVersion.Value : 0);
		}
	}
}
