/*
 * Shows QTL mappings from external QTL files on one chromosome strip. The constructor flattens the
 * QTLs of every map info into one list sorted by span start. CreateTrackModels stamps each QTL
 * with a new local id and builds one QTL track per map info around that info's own model, so the
 * ids land on the same objects the tracks hold. RenderContents draws each QTL that touches the map
 * span just right of the axis.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Garvanor.Files;

namespace Garvanor.Controls.BirdEye
{
	public class BirdEyeQtls : BirdEyeChromosome
	{
		private static readonly Pen ITEM_PEN = Pens.Black;
		private static readonly Brush ITEM_BRUSH = Brushes.Black;

		private readonly IList<QtlMappingModel> qtlMappings;
		/// <summary>
		/// Kept because CreateTrackModels enumerates the map infos a second time.
		/// </summary>
		private IEnumerable<ExternalQtlMapInfo> qtlMapInfos;

		public BirdEyeQtls(IMapItem map, IEnumerable<ExternalQtlMapInfo> qtlMapInfos) : base(map)
		{
			this.qtlMapInfos = qtlMapInfos;
			this.qtlMappings = qtlMapInfos.SelectMany((ExternalQtlMapInfo qtlMapInfo) => qtlMapInfo.QtlMapModel.Qtls).OrderBy(mapping => mapping.Span.Start).ToList();
		}

		public override string DistanceUnit => null;

		public override IList<TrackModel> CreateTrackModels()
		{
			int i = 0;
			// The i-th generated id goes to the i-th QTL in start order. Each call replaces the
			// previous MappingId values.
			foreach (NumId id in ExternalFileManager.GenerateNextLocalIds(qtlMappings.Count))
			{
				qtlMappings[i++].MappingId = id;
			}

			List<TrackModel> trackModels = new List<TrackModel>();
			foreach (ExternalQtlMapInfo qtlMapInfo in qtlMapInfos)
			{
				TrackInfo generatedTrackInfo = new TrackInfo
				{
					IsShownFirst = true,
					MapId = Map.MapId,
					MapName = Map.MapName,
					Name = qtlMapInfo.TrackName,
					OrderNo = 100,
					TrackId = ExternalFileManager.GenerateNextLocalTrackId(),
					Description = "",
					Style = null
				};

				trackModels.Add(new QtlTrackModel(generatedTrackInfo, null)
				{
					QtlMapModel = qtlMapInfo.QtlMapModel,
					Studies = qtlMapInfo.Studies,
					QualifiersLinks = qtlMapInfo.QualifiersLinks,
					IsLoaded = true,
				});
			}
			return trackModels;
		}

		public override IEnumerable<FileParseMessage> Validate()
		{
			return null;
		}

		protected override void RenderContents(Graphics gr, float xOffset)
		{
			// Items start two pixels right of the axis's left edge and are six pixels wide.
			int itemX = (int)(TranslateScreenRect(ScreenRect).X + xOffset + 2);
			int barWidth = 6;
			foreach (QtlMappingModel qtlMappingModel in qtlMappings)
			{
				// Unlike markers, QTLs are drawn when their maximum span only partly overlaps the
				// map.
				if (MapSpan.Touches(qtlMappingModel.MaxSpan))
				{
					int pixelY1 = ParentControl.ModelToScreenY(qtlMappingModel.MaxSpan.Start);
					int pixelY2 = ParentControl.ModelToScreenY(qtlMappingModel.MaxSpan.End);

					// Spans under three pixels tall are drawn as a horizontal tick at the start
					// row. This also covers a span whose end maps above its start, since the
					// difference is then negative.
					if ((pixelY2 - pixelY1) < 3)
					{
						gr.DrawLine(ITEM_PEN, itemX, pixelY1, itemX + barWidth, pixelY1);
					}
					else
					{
						Rectangle rect = new Rectangle(itemX, pixelY1, barWidth, pixelY2 - pixelY1);
						GuiGraphicsExtensions.RenderQtl(gr, rect, rect, true, false, qtlMappingModel, ITEM_BRUSH, ITEM_PEN, false);
					}
				}
			}
		}
	}
}
