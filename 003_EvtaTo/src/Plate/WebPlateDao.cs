/*
 * Acts as the web client for plate data. Each method fills a request DTO and passes it to the
 * inherited Send, then returns one member of the typed response. RefinePlateData narrows a
 * LoadPlate request to what the cached PlateData lacks, then merges the server reply with the
 * cached data. The two ribbon calls receive a raw stream, decode it with SyntenyCodec, and return
 * an empty list when no stream comes back.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using NorveRel.QuantModels;
using NorveRel.Synteny;
using NorveRel.Tree;
using JetBrains.Annotations;

namespace EvtaTo.Plate
{
	[UsedImplicitly]
	public class WebPlateDao : QualaraWebDao, IPlateDao
	{
		/// <summary>
		/// Starts from a request for everything asked. It then reduces RequiredItems to the missing
		/// flags and TrackIds to the tracks that must be fetched. optionalItems is passed through
		/// unchanged.
		/// </summary>
		public PlateData RefinePlateData(PlateData oldData, IList<NumId> trackIds, LoadPlateOptions requiredItems, LoadPlateOptions optionalItems, Interval nucRange,
			ICancellableTask status)
		{
			var request = new LoadPlate
			{
				MapId = oldData.MapItem.MapId,
				TrackIds = trackIds,
				RequiredItems = requiredItems,
				OptionalItems = optionalItems,
				NucRange = nucRange
			};
			// Starts empty and collects the required flags that still need a server call. If it
			// stays 0 and no track has to be fetched, the cached data is simply cloned.
			LoadPlateOptions newRequired = 0;

			// Map metadata is requested again only when IsValidMapItem rejects the cached map
			// item.
			if((requiredItems & LoadPlateOptions.MapMetadata) != 0)
				if(!this.IsValidMapItem(oldData.MapItem))
					newRequired |= LoadPlateOptions.MapMetadata;

			if((requiredItems & LoadPlateOptions.TrackMetadata) != 0)
			{
				if(oldData.TrackItems == null || oldData.TrackItems.Count == 0)
					newRequired |= LoadPlateOptions.TrackMetadata;
			}

			if((requiredItems & LoadPlateOptions.GroupMetaData) != 0)
			{
				if(oldData.Groups == null || oldData.Groups.Count == 0)
					newRequired |= LoadPlateOptions.GroupMetaData;
			}

			// A null trackIds leaves request.TrackIds null. Example: for tracks {A, B} with
			// high-res required, where A is cached with high-res data and B is not cached, only B
			// is requested.
			if(trackIds != null)
			{
				var idsToLoad = new HashSet<NumId>();
				foreach(NumId trackId in trackIds)
				{
					ITrackData oldTrackData;
					bool loadTrack = false;
					if(oldData.TrackData != null && oldData.TrackData.TryGetValue(trackId, out oldTrackData))
					{
						// A cached track is fetched again only when high-res data is required and
						// the cached copy lacks it.
						if((requiredItems & LoadPlateOptions.HighResTracks) != 0 && !oldTrackData.HasHighRes)
						{
							loadTrack = true;
							newRequired |= LoadPlateOptions.HighResTracks;
						}
					}
					else
					{
						// An uncached track always has to be fetched; HighResTracks is kept only if
						// the caller asked for it.
						loadTrack = true;
						newRequired |= requiredItems & LoadPlateOptions.HighResTracks;
					}
					if(loadTrack)
						idsToLoad.Add(trackId);
				}
				// The HashSet drops duplicate ids, so each track is requested at most once.
				request.TrackIds = idsToLoad.CastList<NumId>();
			}

			// If no flag is missing and no track needs loading, the server is not called and a
			// clone of the cached data is returned. This also covers an empty TrackIds list when
			// every requested track is already cached.
			if(newRequired == 0 && (request.TrackIds == null || request.TrackIds.Count == 0))
				return (PlateData) oldData.Clone();

			request.RequiredItems = newRequired;
			PlateData newData = Send<LoadPlateResponse, LoadPlate>(request).PlateData;

			// The reply replaces the cached pieces it carries. Any piece it leaves invalid or
			// empty falls back to the cached value, and Groups falls back to an empty dictionary
			// when both are missing.
			if(!this.IsValidMapItem(newData.MapItem))
				newData.MapItem = oldData.MapItem;

			if(newData.TrackItems == null || newData.TrackItems.Count == 0)
				newData.TrackItems = oldData.TrackItems;

			if(newData.Groups == null || newData.Groups.Count == 0)
				newData.Groups = oldData.Groups ?? new Dictionary<NumId, GroupInfo>();

			if(newData.TrackData != null)
			{
				if(oldData.TrackData != null)
				{
					// Cached tracks absent from the reply are copied back. A returned track
					// without high-res data is replaced by the cached one only when high-res was
					// required or optional and the cached track has it.
					LoadPlateOptions allItems = requiredItems | optionalItems;
					foreach(var kvp in oldData.TrackData)
					{
						ITrackData oldTrack = kvp.Value, newTrack;
						if(newData.TrackData.TryGetValue(kvp.Key, out newTrack))
						{
							bool updateTrack = false;
							if((allItems & LoadPlateOptions.HighResTracks) > 0 &&
								!newTrack.HasHighRes && oldTrack.HasHighRes)
							{
								newTrack = oldTrack;
								updateTrack = true;
							}
							if(updateTrack)
								newData.TrackData[kvp.Key] = newTrack;
						}
						else
							newData.TrackData[kvp.Key] = oldTrack;
					}
				}

				// If we request HighRes and we receive a non-null track, we know it was
				// successfully loaded (either eager loaded or from memory cache)
				foreach(ITrackData trackData in newData.TrackData.Values)
				{
					// Every track is decompressed after the merge. Histogram tracks are also
					// marked HighResLoaded when high-res was part of this call's narrowed
					// RequiredItems.
					trackData.Decompress();
					// ReSharper disable once UseMethodIsInstanceOf
					var hist = trackData as HistogramTrackData;
					if(hist != null && ((newRequired & LoadPlateOptions.HighResTracks) != 0))
						hist.HighResLoaded = true;
				}
			}
			else
				newData.TrackData = oldData.TrackData;

			// When track metadata was asked for, TrackItems is never left null: an empty list
			// stands in.
			if(((requiredItems | optionalItems) & LoadPlateOptions.TrackMetadata) > 0
				&& newData.TrackItems == null)
			{
				newData.TrackItems = new List<TrackInfo>();
			}

			return newData;
		}

		/// <summary>
		/// The QTL ids are copied into a list for the request. The result only says whether the
		/// track contains any of them.
		/// </summary>
		public bool TrackHasQtls(NumId trackId, ICollection<NumId> qtls)
		{
			var request = new CheckQtlMembership { TrackId = trackId, QtlIds = qtls.CastList<NumId>() };
			return Send<CheckQtlMembershipResponse, CheckQtlMembership>(request).AnyMembers;
		}

		public ICollection<NumId> GetConnectedMarkerIds(NumId fromTrackId, NumId toTrackId)
		{
			var request = new GetConnectedMarkerIds
			{
				FromTrackId = fromTrackId,
				ToTrackId = toTrackId
			};
			return Send<GetConnectedMarkerIdsResponse, GetConnectedMarkerIds>(request).ConnectedMarkerIds;
		}

		/// <summary>
		/// TestOnly asks the server only whether connected markers exist, and the result is read
		/// from Any instead of the id collection.
		/// </summary>
		public bool AnyConnectedMarkerIds(NumId fromTrackId, NumId toTrackId)
		{
			var request = new GetConnectedMarkerIds
			{
				FromTrackId = fromTrackId,
				ToTrackId = toTrackId,
				TestOnly = true
			};
			return Send<GetConnectedMarkerIdsResponse, GetConnectedMarkerIds>(request).Any;
		}

		public ICollection<MarkerAnnotLink> GetLinkedMarkers(NumId annotMapId, NumId geneticTrackId)
		{
			var request = new GetLinkedMarkers
			{
				AnnotMapId = annotMapId,
				MarkerTrackId = geneticTrackId
			};
			return Send<GetLinkedMarkersResponse, GetLinkedMarkers>(request).Results;
		}

		/// <summary>
		/// Like AnyConnectedMarkerIds, TestOnly asks only whether links exist and reads Any.
		/// GetAnnotToMarkerConnectorsForTracks sends the same request with TestOnly false to get
		/// the links themselves.
		/// </summary>
		public bool AnyAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId markerTrackId)
		{
			var request = new GetLinkedMarkers
			{
				AnnotTrackId = annotTrackId,
				MarkerTrackId = markerTrackId,
				TestOnly = true
			};
			return Send<GetLinkedMarkersResponse, GetLinkedMarkers>(request).Any;
		}

		public ICollection<MarkerAnnotLink> GetAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId geneticTrackId)
		{
			var request = new GetLinkedMarkers
			{
				AnnotTrackId = annotTrackId,
				MarkerTrackId = geneticTrackId,
				TestOnly = false
			};
			return Send<GetLinkedMarkersResponse, GetLinkedMarkers>(request).Results;
		}

		public bool AnyLinkedAnnots(NumId fromTrackId, NumId toTrackId)
		{
			var request = new AnyLinkedAnnots { FromTrackId = fromTrackId, ToTrackId = toTrackId };
			return Send<AnyLinkedAnnotsResponse, AnyLinkedAnnots>(request).Any;
		}

		public AnnotAnnotLinkResult GetLinkedAnnotsForTracks(NumId fromTrackId, NumId toTrackId)
		{
			var request = new GetLinkedAnnots { FromTrackId = fromTrackId, ToTrackId = toTrackId };
			return Send<GetLinkedAnnotsResponse, GetLinkedAnnots>(request).Result;
		}

		public IList<TrackRibbonList> GetTrackConnectors(NumId fromMapId, NumId toMapId)
		{
			var request = new GetTrackConnectors { FromMapId = fromMapId, ToMapId = toMapId };
			// The using block disposes the response stream once the ribbons are decoded, and a
			// null stream gives an empty list.
			using(Stream response = Send<Stream, GetTrackConnectors>(request))
			{
				if(response == null)
					return new List<TrackRibbonList>();
				return SyntenyCodec.ReadRibbons(response);
			}
		}

		public TrackConnectorRibbonDetails UpdateTrackConnectorDetails(NumId trackRibbonId, TrackConnectorRibbonDetails details)
		{
			var request = new UpdateTrackConnectorDetails { TrackConnectorId = trackRibbonId, Details = details };
			TrackConnectorRibbonDetails response = Send<UpdateTrackConnectorDetailsResponse, UpdateTrackConnectorDetails>(request).Details;
			return response;
		}

		public TrackIdLinkMatrix GetAllowedLinks(NumId fromMapId, NumId toMapId)
		{
			return null;
		}

		public IList<TrackRibbonList> LoadSyntenyTrack(NumId fromTrackId)
		{
			var request = new LoadSyntenyTrack { TrackId = fromTrackId };
			// Same pattern as GetTrackConnectors, but keyed by a single track id: the stream is
			// disposed after decoding, and a null stream gives an empty list.
			using(Stream response = Send<Stream, LoadSyntenyTrack>(request))
			{
				if(response == null)
					return new List<TrackRibbonList>();
				return SyntenyCodec.ReadRibbons(response);
			}
		}
	}
}
