/*
 * Holds the data of one bedgraph track: the low-resolution rectangles for each sign, the overall
 * scale, which signs are present, and lazily created tile and middle-resolution providers.
 * MergeTrackData fills these from a QuantRunTrackData while holding SyncRoot. The providers are
 * built on first use or during a merge. CreateBalloon turns a QuantitativeBalloonDto into a
 * message balloon whose content draws the bars under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Bed;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using Qualara.Common.Axis;
using Qualara.Db;
using Qualara.DataStore;
using Qualara.Threading;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Elements.Balloon;
using Garvanor.Elements.Balloon.RenderableItem;
using Garvanor.IoC;
using Garvanor.Tiles.Bed;

namespace Garvanor.Tracks.Bed
{
	[TrackType(TrackType.Unknown)]
	public class BedGraphTrackModel : TrackModel
	{
		/// <summary>
		/// Nucleotides per pixel at which rendering switches from tiled data (below this value) to
		/// the whole-chromosome low-resolution rectangles (at or above it).
		/// </summary>
		public const int SWAP_SIZE = 8000;

		#region Properties
		/// <summary> Low resolution array. </summary>
		public IEnumerable<IQuantRectangle> LowResMinRanged { get; private set; }
		/// <summary> Low resolution array. </summary>
		public IEnumerable<IQuantRectangle> LowResMaxRanged { get; private set; }

		public NumId QuantRunId { get; private set; }
		public string OriginalMapName { get; set; }

		private BedGraphTileProvider tileProvider;
		public BedGraphTileProvider TileProvider
		{
			// Double-checked creation: the common case returns without locking, and the ??= inside
			// the lock stops two threads from each building a provider.
			get
			{
				if (tileProvider != null) return tileProvider;
				lock (SyncRoot)
				{
					tileProvider ??= new BedGraphTileProvider(this);
				}
				return tileProvider;
			}
			protected internal set { lock (SyncRoot) { tileProvider = value; } }
		}

		private BedGraphMiddleResProvider middleResProvider;
		/// <summary> Provider for reading quantitative data. </summary>
		public BedGraphMiddleResProvider MiddleResProvider
		{
			get
			{
				if (middleResProvider != null) return middleResProvider;
				lock (SyncRoot)
				{
					middleResProvider ??= new BedGraphMiddleResProvider(this);
				}
				return middleResProvider;
			}
			protected internal set { lock (SyncRoot) { middleResProvider = value; } }
		}

		public BedGraphTrackDataSidePresent DataSidePresent { get; private set; }

		/// <summary> Resultant maximum value amongst all of the quants in this bedgraph. </summary>
		public double ChromosomeScale { get; set; }

		public readonly IBedGraphDao BedGraphDao;
		public readonly IBucket PreferredQueueBucket;

		#endregion
		#region Public Functions

		public override void MergeTrackData(ITrackData trackData)
		{
			base.MergeTrackData(trackData);

			// Other track data only goes through the base merge and does not set IsLoaded here.
			if (!(trackData is QuantRunTrackData qrtd)) return;

			if (qrtd.QuantRun != null) QuantRunId = qrtd.QuantRun.QuantRunId;
			if (qrtd.QuantRunPair != null) OriginalMapName = qrtd.QuantRunPair.OriginalMapName;
			// Without high-resolution data, the rectangles, scale and side flags keep their
			// earlier values.
			if (qrtd.HasHighRes)
			{
				lock (SyncRoot)
				{
					// Null rectangle sets become empty lists, so the Any and Max calls below
					// always have something to enumerate.
					LowResMinRanged = qrtd.MinLowResRectangles?.Cast<IQuantRectangle>() ??
						new List<IQuantRectangle>();

					LowResMaxRanged = qrtd.MaxLowResRectangles?.Cast<IQuantRectangle>() ??
						new List<IQuantRectangle>();

					// Calculate highest bar value for labels.
					ChromosomeScale = 0;
					DataSidePresent = BedGraphTrackDataSidePresent.NONE_SIDE_DATA;

					// The scale is the largest absolute value over both sides; negative values -4
					// and -1 with a positive value of 3 give 4, and both side flags are set.
					if (LowResMinRanged != null && LowResMinRanged.Any())
					{
						ChromosomeScale = LowResMinRanged.Max(a => Math.Abs(a.Value));
						DataSidePresent |= BedGraphTrackDataSidePresent.NEGATIVE_SIDE_DATA_PRESENT;
					}

					if (LowResMaxRanged != null && LowResMaxRanged.Any())
					{
						// Considereing cases of both values available in tract and one.
						ChromosomeScale = Math.Max(ChromosomeScale, LowResMaxRanged.Max(a => Math.Abs(a.Value)));
						DataSidePresent |= BedGraphTrackDataSidePresent.POSITIVE_SIDE_DATA_PRESENT;
					}

					// An empty or all-zero track gets a scale of 1 rather than 0.
					if (ChromosomeScale == 0) ChromosomeScale = 1;
					
					// DIRTY: Should never be null.
					tileProvider ??= new BedGraphTileProvider(this);
					middleResProvider ??= new BedGraphMiddleResProvider(this);
				}
			}
			IsLoaded = true;
		}


		public override LandaNor.Balloon.Balloon CreateBalloon(System.Drawing.Point mouseLocation, object dto, LandaNor.Balloon.Balloon currentBalloon)
		{
			// Any other dto, or one without a title, gets the base balloon.
			if (!(dto is QuantitativeBalloonDto localDto) || localDto.Title == null)
			{
				return base.CreateBalloon(mouseLocation, dto, currentBalloon);
			}

			// Copies the view state from the dto so the item can draw the bars inside the balloon.
			var renderableItem = new BedGraphRenderableItem(this)
			{
				DefaultValues = localDto.Values,
				NucRange = localDto.NucRange,
				CursorLocation = mouseLocation,
				IsVertical = localDto.IsVertical,
				DrawingControl = localDto.DrawingControl,
				IsInverted = localDto.IsInverted,
				PixPerNuc = localDto.PixPerNuc,
				ScrollOffSetNucs = localDto.ScrollOffSetNucs,
				StatusControl = localDto.StatusControl
			};

			return mouseLocation.CreateMessageBalloon(new MessageBalloonDto
			{
				Title = localDto.Title,
				Message = null,
				Item = renderableItem
			}, currentBalloon);
		}

		#endregion

		public BedGraphTrackModel(TrackInfo info, MapModel mapModel, IBedGraphDao bedGraphDao, IBucket bucket = null) : base(info, mapModel)
		{
			displayMode = DisplayMode.AUTO;
			TrackType = TrackType.Unknown;
			BedGraphDao = bedGraphDao;
			TrackInfo = info;
			// Without a bucket, the db bucket from Hades is used.
			PreferredQueueBucket = bucket ?? Hades.GetDbBucket();
		}

		[UsedImplicitly]
		public BedGraphTrackModel(TrackInfo info, MapModel mapModel) : this(info, mapModel, Hades.Get<IBedGraphDao>())
		{ }

		#region IDisposable Support
		public override void Dispose()
		{
			base.Dispose();
			// Uses the backing fields, so disposal does not create providers that were never used.
			tileProvider?.Dispose();
			middleResProvider?.Dispose();
		}
		#endregion

	}
}
