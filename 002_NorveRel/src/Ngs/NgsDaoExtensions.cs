/*
 * Flattens a map of ids to tile collections into a lazy stream of id and tile pairs. Null
 * collections and null tiles are skipped, and a null map returns null rather than an empty stream.
 */
using Qualara.Db;
using NorveRel.SnpModels;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Ngs
{
	public static class NgsDaoExtensions
	{
		public static IEnumerable<KeyValuePair<NumId, SnpTile>> ConvertToStream(this INgsDao dao, IDictionary<NumId, ICollection<SnpTile>> results)
		{
			if (results == null)
				return null;
			return (from a in results.Select((kvp) => new { kvp, list = kvp.Value }).Where((a) => a.list != null).SelectMany((a) => a.list, (a, tile) => new { a, tile }).Where((a) => a.tile != null)
					select new KeyValuePair<NumId, SnpTile>(a.a.kvp.Key, a.tile));
		}
	}
}
