/*
 * Marker queries implementing IMarkerDao by delegating to the chain of IMarkerDao instances held
 * by the ChainedDao base. Every method captures its arguments in a lambda, passes it with
 * PrimaryOnly to Execute and returns whatever that yields. No method here keeps state of its own,
 * and the choice of which dao runs is left to the base class.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Marker
{
	public class ChainedMarkerDao : ChainedDao<IMarkerDao>, IMarkerDao
	{
		public ChainedMarkerDao( params IMarkerDao[] daos )
			: base( daos )
		{

		}

		/// <summary>
		/// The default infoToLoad of All is applied here and then forwarded explicitly, so the
		/// chained dao gets All even if its own default differs.
		/// </summary>
		public MarkerDetails PopulateMarkerDetails( MarkerDetails markerDetails, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All )
		{
			return Execute( d => d.PopulateMarkerDetails( markerDetails, infoToLoad ), PrimaryOnly );
		}

		public MarkerLocationInfo GetMarkerLocationInfo( NumId markerId )
		{
			return Execute( d => d.GetMarkerLocationInfo( markerId ), PrimaryOnly );
		}

		public IList<RelatedAnnotation> GetRelatedAnnotations( NumId markerId )
		{
			return Execute( d => d.GetRelatedAnnotations( markerId ), PrimaryOnly );
		}

		public IList<MarkerSequence> GetMarkerSequences( NumId markerId )
		{
			return Execute( d => d.GetMarkerSequences( markerId ), PrimaryOnly );
		}

		/// <summary>
		/// status is forwarded as given, including null when the caller omits it.
		/// </summary>
		public IList<MarkerDetailsRow> GetMarkerDetailsRow( IList<string> names, ICancellableTask status = null )
		{
			return Execute( d => d.GetMarkerDetailsRow( names, status ), PrimaryOnly );
		}

		public IDictionary<NumId, MarkerCoordinatesInfo> GetMarkerCoordinates( NumId mapId, ICollection<NumId> markerIds )
		{
			return Execute( d => d.GetMarkerCoordinates( mapId, markerIds ), PrimaryOnly );
		}

		public IDictionary<NumId, ICollection<NumId>> GetMapIdsWithMarkers( ICollection<NumId> markerIds )
		{
			return Execute( d => d.GetMapIdsWithMarkers( markerIds ), PrimaryOnly );
		}

		public TrackMarkerInfo GetTrackMarkerInfo( NumId trackId, TrackMarkerInfoOptions options )
		{
			return Execute( d => d.GetTrackMarkerInfo( trackId, options ), PrimaryOnly );
		}

		/// <summary>
		/// mapRange is passed on as is; this wrapper does not clip or validate the interval.
		/// </summary>
		public DenseBpMarkerTile LoadDenseBpMarkerTile( NumId trackId, Interval mapRange )
		{
			return Execute( d => d.LoadDenseBpMarkerTile( trackId, mapRange ), PrimaryOnly );
		}

		public NumId GetMarkerId( NumId mappingId )
		{
			return Execute( d => d.GetMarkerId( mappingId ), PrimaryOnly );
		}

		public IList<NumId> GetMarkersOfType( List<NumId> markerIds, string markerType )
		{
			return Execute( d => d.GetMarkersOfType( markerIds, markerType ), PrimaryOnly );
		}

		/// <summary>
		/// NotNull is only a hint for tools; the list is forwarded with no check here.
		/// </summary>
		public IList<NumId> GetMarkersWithQualifiers( [NotNull] List<NumId> markerIds, string qualName )
		{
			return Execute(d => d.GetMarkersWithQualifiers(markerIds, qualName), PrimaryOnly);
		}

		public IEnumerable<MapMapping> GetMainTracksForMapSet( NumId mapSetId )
		{
			return Execute( d => d.GetMainTracksForMapSet( mapSetId ), PrimaryOnly );
		}

		public IList<string> GetMarkerQualifierNamesForMapSet( NumId mapSetId )
		{
			return Execute( d => d.GetMarkerQualifierNamesForMapSet( mapSetId ), PrimaryOnly );
		}

		public IList<string> GetMapSetMarkerTypes( NumId mapSetId )
		{
			return Execute( d => d.GetMapSetMarkerTypes( mapSetId ), PrimaryOnly );
		}

		public string GetGiemsaStainFromMarkerId( NumId markerId )
		{
			return Execute( d => d.GetGiemsaStainFromMarkerId( markerId ), PrimaryOnly );
		}

		/// <summary>
		/// All six arguments, including the nullable mapId and sourceOrganismId filters and the
		/// infoToLoad default of All, are forwarded in the same order.
		/// </summary>
		public IDictionary<string, MarkerDetails> FindMarkersByName( IList<string> names, bool searchAliases, NumId? mapId, NumId? sourceOrganismId, bool lookThroughAllmarkers, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All )
		{
			return Execute( d => d.FindMarkersByName( names, searchAliases, mapId, sourceOrganismId, lookThroughAllmarkers, infoToLoad ), PrimaryOnly );
		}
	}
}
