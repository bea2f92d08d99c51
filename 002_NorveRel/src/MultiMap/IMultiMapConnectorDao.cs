using System.Collections.Generic;

using Qualara.Common;
using Qualara.Db;

using NorveRel.Orth;
using NorveRel.Plate.Link;
using NorveRel.Synteny;

using JetBrains.Annotations;

namespace NorveRel.MultiMap {

	/// <summary>
	/// The result is marked CanBeNull, so callers must handle null as well as an empty collection.
	/// </summary>
	public interface IMultiMapConnectorDao : IDao {
		/// <summary>
		/// Queries the database for connectors for these track pairings
		/// </summary>
		/// <param name="linePairs"> </param>
		/// <param name="multiMapConfig"> </param>
		/// <param name="allowLegacy">if true, includes legacy tracks in output, otherwise only non-legacy. Legacy means ortholog tracks.</param>
		/// <returns></returns>
		[CanBeNull] ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> LoadCompressedLineConnectors(ICollection<VarietyLinePair> linePairs, [CanBeNull] IMultiMapControllerConfig multiMapConfig, bool allowLegacy);
		
		/// <summary>
		/// The returned matrix depends on the direction of the maps, fromMapId to toMapId.
		/// </summary>
		TrackIdLinkMatrix GetAllowedTrackLinks(NumId fromMapId, NumId toMapId);

		IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId);
	}

}
