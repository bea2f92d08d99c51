/*
 * Models a synteny track. The constructor sets flat display, takes PlateStore and TreeStore from
 * Hades and creates its own details provider. Merged SyntenyTrackData replaces the Syntenys list
 * under SyncRoot. Balloon text for a synteny element combines the target map names from the
 * provider with the target span.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using EvvoLia.Annotation;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using NorveRel.Tree;
using LandaNor.Balloon;
using Garvanor.Elements;
using Garvanor.IoC;

namespace Garvanor.Tracks
{
	[TrackType(TrackType.SYNTENY_TRACK)]
	public class SyntenyTrackModel : TrackModel
	{
		public readonly SyntenyMapDetailsProvider SyntenyMapDataProvider;

		public PlateStore PlateStore { get; set; }
		public TreeStore TreeStore { get; set; }
		public IList<TrackRibbonList> Syntenys { get; private set; }

		public SyntenyTrackModel(TrackInfo info)
			: this(info, null)
		{
		}

		public SyntenyTrackModel(TrackInfo info, MapModel mapModel)
			: base(info, mapModel)
		{
			displayMode = DisplayMode.FLAT;

			TrackType = TrackType.SYNTENY_TRACK;

			PlateStore = Hades.Get<PlateStore>();
			TreeStore = Hades.Get<TreeStore>();

			SyntenyMapDataProvider = new SyntenyMapDetailsProvider();
		}

		public TrackInfo LoadTrackInfo(NumId trackId)
		{
			return PlateStore?.LoadTrackInfo(trackId);
		}

		/// <summary>
		/// Track data of any other ITrackData type is ignored without error.
		/// </summary>
		public override void MergeTrackData(ITrackData trackData)
		{
			if (trackData is SyntenyTrackData syntenyData)
			{
				MergeSyntenyData(syntenyData);
			}
		}

		public void MergeSyntenyData(SyntenyTrackData syntenyData)
		{
			lock (SyncRoot)
			{
				// Data that carries a NucRange leaves Syntenys as it was; only data without one
				// replaces the whole list.
				if (syntenyData.NucRange == null)
				{
					Syntenys = syntenyData.Syntenys;
				}
				// Unknown (null) while Syntenys has never been set, i.e. the first merge carried a NucRange.
				ElementCount = Syntenys?.Count;
			}
		}

		/// <summary>
		/// Pairs a connector ribbon with the track and map it leads to; all three fields are fixed
		/// at construction.
		/// </summary>
		public struct SyntenyInfo
		{
			public readonly TrackConnectorRibbon Ribbon;
			public readonly NumId ToTrackId;
			public readonly NumId ToMapId;

			public SyntenyInfo(TrackConnectorRibbon ribbon, NumId toTrackId, NumId toMapId)
			{
				Ribbon = ribbon;
				ToTrackId = toTrackId;
				ToMapId = toMapId;
			}
		}

		#region Balloon

		/// <summary>
		/// On the first call for a target map the provider usually has nothing cached, so the text
		/// holds only the span line. After MapDataReady fires, a repeat call adds the map set and
		/// map names above it. Always returns true.
		/// </summary>
		public bool TrySetBalloonMessage(SyntenyElement synteny, out StringBuilder sb)
		{
			sb = new StringBuilder();

			var mapDetails = SyntenyMapDataProvider.GetMapDetails(synteny.ToMapId);
			if (mapDetails != null)
			{
				var mapSetName = mapDetails.MapSetName;
				if (!string.IsNullOrEmpty(mapSetName))
				{
					sb.AppendLine(mapSetName);
				}

				var mapName = mapDetails.MapName;
				if (!string.IsNullOrEmpty(mapName))
				{
					sb.AppendLine(mapName);
				}
			}

			// Start and End are shown one higher, with group separators: a span from 0 to 999
			// prints as 1 -> 1,000 under a culture that groups with commas.
			sb.AppendLine(string.Format("{0:N0} -> {1:N0}", synteny.ToSpan.Start + 1, synteny.ToSpan.End + 1));

			return true;
		}

		public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
		{
			return CreateBalloon(mouseLocation, dto, currentBalloon, null, null, null);
		}

		public Balloon CreateBalloon(Point mouseLocation, object dto,
			Balloon currentBalloon, IList<GeneCoords> genes, IList<Brush> customBrushes, IList<Pen> customPens)
		{
			return null;
		}

		#endregion
	}
}
