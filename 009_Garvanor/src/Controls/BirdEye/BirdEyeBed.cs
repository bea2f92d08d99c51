/*
 * Shows one set of bed map records on a bird's-eye chromosome strip. The constructor keeps the
 * records sorted by left position. CreateTrackModels gives each record a new local id and wraps
 * all of them in a single annotation track. RenderContents draws each record that touches the map
 * span as a small bar beside the base-class axis.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.IO;
using NorveRel;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Plate;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Colors;
using Garvanor.Files;

namespace Garvanor.Controls.BirdEye
{
	public class BirdEyeBed : BirdEyeChromosome
	{
		/// <summary>
		/// These record objects are shared: CreateTrackModels overwrites their GeneNo, and the same
		/// objects feed both the track and the drawing.
		/// </summary>
		private readonly IList<GeneCoords> recordsSorted;
		private readonly string trackName;

		public BirdEyeBed(IMapItem map, ExternalBedMapInfo mapInfo) : base(map)
		{
			trackName = mapInfo.TrackName;
			// The sorted list is a new list, so ids assigned by index later follow ascending left
			// position rather than the input order.
			recordsSorted = mapInfo.Records.OrderBy(x => x.Span.Left).ToList();
		}

		public override string DistanceUnit => "bp";

		public override IList<TrackModel> CreateTrackModels()
		{
			int i = 0;
			// The i-th generated id goes to the i-th sorted record. Each call requests a new batch
			// and replaces the previous GeneNo values.
			foreach (NumId id in ExternalFileManager.GenerateNextLocalIds(recordsSorted.Count))
			{
				recordsSorted[i++].GeneNo = id;
			}

			List<TrackModel> trackModels = new List<TrackModel>();
			// The library default colour is rebuilt from its R, G and B only, so the result is
			// fully opaque.
			Color defaultColor = System.Drawing.Color.FromArgb(AnnotDb.BED_ANNOTATION_DEFAULT_COLOR.R, AnnotDb.BED_ANNOTATION_DEFAULT_COLOR.G, AnnotDb.BED_ANNOTATION_DEFAULT_COLOR.B);
			TrackInfo generatedTrackInfo = new TrackInfo
			{ 
				IsShownFirst = true,
				MapId = Map.MapId,
				MapName = Map.MapName,
				Name = trackName,
				OrderNo = 100,
				TrackId = ExternalFileManager.GenerateNextLocalTrackId(),
				Description = "",
				Style = new TrackStyle { ElementColor = defaultColor }
			};
			AnnotTrackModel trackModel = new AnnotTrackModel(generatedTrackInfo, null);
			AnnotTrackData feature = new AnnotTrackData
				{
					Annots = recordsSorted,
				};
			feature.BuildIndex();
			trackModel.MergeTrackData(feature);
			trackModel.IsLoaded = true;
			trackModels.Add(trackModel);
			return trackModels;
		}

		public override IEnumerable<FileParseMessage> Validate()
		{
			return null;
		}

		protected override void RenderContents(Graphics gr, float xOffset)
		{
			using (IDisposable assets = colorSet.BorrowAssets())
			{
				int offsetX = TranslateScreenRect(ScreenRect).X; 

				foreach (GeneCoords gene in recordsSorted)
				{
					if (MapSpan.Touches(gene.Span))
					{
						int modelTopYInScreenY = ParentControl.ModelToScreenY(gene.Span.Left);
						int modelBottomYInScreenY = ParentControl.ModelToScreenY(gene.Span.Right);

						Pen pen = BLACK_PEN;
						Brush brush = GRAY_BRUSH;

						// A record with no colour keeps the black pen and gray brush. A coloured
						// record is filled with its own colour and outlined in its contrast
						// colour, both taken from the borrowed assets.
						if (gene.Color != System.Drawing.Color.Empty)
						{
							pen = colorSet.GetThinPen(assets, AnnotColorSetGdi.GetContrastColor(gene.Color));
							brush = colorSet.GetSolidBrush(assets, gene.Color);
						}

						// the math for calculating the x position to draw the rectangle is coupled to track position and track width.
						bool isDirReverse = !gene.Span.IsDir;
						float axisHalfWidth = offsetX + xOffset + (isDirReverse ? -7 : +7);
						// The top is the smaller screen Y, so the rectangle is valid whichever end
						// maps higher. The height is clamped to at least one pixel so very short
						// records stay visible.
						gr.DrawFilledRectangle(pen, brush, new Rectangle((int)axisHalfWidth, System.Math.Min(modelTopYInScreenY, modelBottomYInScreenY), BAR_WIDTH, System.Math.Max(1, System.Math.Abs(modelTopYInScreenY - modelBottomYInScreenY))));
					}
				}
			}
		}
	}
}
