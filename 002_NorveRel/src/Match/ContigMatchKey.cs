/*
 * Cache key for contig match results, reduced to one string built from map set id, contig name,
 * criterion and optional start and end positions; equality and hashing use only that string.
 */
using System;
using Qualara.DataStore;
using Qualara.Db;

namespace NorveRel.Match
{
	public struct ContigMatchKey : IItemKey, IEquatable<ContigMatchKey>
	{
		readonly string key;

		public ContigMatchKey( NumId mapSetId, string contigName, MatchCriteria criterion,
			double? startPos, double? endPos )
		{
			// The R format writes each double so it parses back to the same value, so 1.0000000001
			// and 1.0 give different keys.
			key = string.Format( "[MS {0}, CTG {1}, CR {2}, SP {3}, EP {4}]",
							mapSetId,
							contigName,
							criterion,
							startPos == null ? "null" : startPos.Value.ToString( "R" ),
							endPos == null ? "null" : endPos.Value.ToString( "R" ) );
		}

		public string ToKeyString( )
		{
			return key;
		}

		public bool Equals( ContigMatchKey other )
		{
			return string.Equals( key, other.key );
		}

		public override bool Equals( object obj )
		{
			if ( obj == null )
				return false;
			return obj is ContigMatchKey && Equals( ( ContigMatchKey )obj );
		}

		public override int GetHashCode( )
		{
			return key == null ? 0 : key.GetHashCode( );
		}
	}
}
