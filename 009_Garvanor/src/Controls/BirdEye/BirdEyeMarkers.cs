/*
 * Shows the marker mappings of one or more external marker files on a single chromosome strip. The
 * constructor flattens all mappings into one list sorted by descending length, and drawing,
 * validation, colouring and track building all walk that list. CreateTrackModels groups mappings
 * by trimmed, lower-cased track name and gives each mapping a local id. It builds annotation
 * tracks with strand histograms when IsBiDirectional is set, and generic bp tracks otherwise.
 * AutoColorMarkers writes colours directly into the shared Mapping objects, cycling a palette
 * separately for each track name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.IO;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Plate;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Files;

namespace Garvanor.Controls.BirdEye
{
	public class BirdEyeMarkers : BirdEyeChromosome
	{
		/// <summary>
		/// Number of histogram bins that span the whole map length in bidirectional tracks.
		/// </summary>
		public const int ANNOT_BIN_COUNT = 1000;
		private class MarkersForTrack
		{
			public SortedList<double, MarkerIntervalModel> Markers { get; }

			public MarkersForTrack()
			{
				// The comparer never reports equality, so markers with the same left position are
				// all kept instead of Add throwing on a duplicate key. As a result, key lookups
				// cannot find entries; here the list is only added to and enumerated.
				Markers = new SortedList<double, MarkerIntervalModel>(new DuplicateKeyComparer<double>());
			}

			// handles duplicate keys without throwing an exception
			private class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : IComparable
			{
				public int Compare(TKey x, TKey y)
				{
					int rc = x.CompareTo(y);
					if (rc == 0)
						return 1;   // Handle equality as beeing greater
					return rc;
				}
			}

			public MarkerIntervalModel AddNewMarker(Mapping mapping, bool decreasePositions, NumId id)
			{
				MarkerIntervalModel model = new MarkerIntervalModel(id, mapping.StartPos, mapping.EndPos, 0) { Name = mapping.MappingName };
				// On bp maps both ends move down by one, matching Shift. For example, file
				// positions 101..200 become 100..199.
				if (decreasePositions)
				{
					model.Start--;
					model.End--;
				}
				// Entries are keyed by the model's Left after the shift, so Values enumerate in
				// ascending left order.
				Markers.Add(model.Left, model);
				// The colour is copied only when the mapping has one; otherwise the model's colour
				// is left untouched.
				if (mapping.Color != null)
				{
					model.Color = mapping.Color.Value;
				}

				return model;
			}
		}

		private IList<Mapping> mappings;
		/// <summary>
		/// Cast is lazy, so this field is a deferred view over the list passed to the constructor.
		/// </summary>
		private readonly IEnumerable<ExternalMarkerMapInfo> mappingInfos;

		[DefaultValue(false)]
		public bool IsBiDirectional { get; set; } = false;
		[CanBeNull]
		public TrackStyle MarkerTrackStyle { get; set; }

		private bool _autoColorMarkers;

		public bool AutoColorMarkers
		{
			get
			{
				return _autoColorMarkers;
			}
			set
			{
				if (_autoColorMarkers != value)
				{
					_autoColorMarkers = value;
					if (_autoColorMarkers)
					{
						// Switching on recolours every mapping. Switching off sets every mapping
						// colour to null, including colours read from the files, so switching on
						// and off again does not bring those back.
						AutoAssignColorsToMarkers(DefaultMarkerColors);
					}
					else
					{
						ClearColors();
					}
					Invalidate();
				}
			}
		}

		private readonly IList<Color> DefaultMarkerColors = new List<Color>
		{
			Color.Green,
			Color.Yellow,
			Color.Cyan,
			Color.Purple,
			Color.Blue,
			Color.Red,
			Color.Orange,
			Color.Brown,
			Color.Magenta
		};

		public BirdEyeMarkers(IMapItem map, IList<ExternalMapInfo> mappingMatches) : base(map)
		{
			mappingInfos = mappingMatches.Cast<ExternalMarkerMapInfo>();
			mappings = mappingInfos.SelectMany((ExternalMarkerMapInfo externalMap) => externalMap.Mappings).ToList();
			// Sorts by absolute length regardless of direction, longest first, so shorter mappings
			// are drawn over longer ones in RenderContents. List.Sort is unstable, so mappings of
			// equal length have no fixed order.
			mappings.Sort((Mapping mapping, Mapping mapping1) =>
				{
					double span = Math.Abs(mapping.EndPos - mapping.StartPos);
					double span1 = Math.Abs(mapping1.EndPos - mapping1.StartPos);
					return span.CompareTo(span1) * -1;
				});
		}

		public override string DistanceUnit => null;

		/// <summary>
		/// A bp map's span is 0-based and the file's positions 1-based: they move down by one
		/// against it, as the tracks' markers do (AddNewMarker).
		/// </summary>
		private double Shift => Map.DistanceUnit == "bp" ? 1 : 0;

		protected override void RenderContents(Graphics gr, float xOffset)
		{
			int offsetX = TranslateScreenRect(ScreenRect).X;
			using (IDisposable assets = colorSet.BorrowAssets())
			{
				foreach (Mapping mapping in mappings)
				{
					// A mapping is drawn only when both of its shifted ends lie inside the span;
					// the bed strip, by contrast, draws anything that touches. The mappings
					// skipped here are exactly the ones Validate reports.
					if (MapSpan.Contains(mapping.StartPos - Shift) && MapSpan.Contains(mapping.EndPos - Shift))
					{
						int modelTopYInScreenY = ParentControl.ModelToScreenY(mapping.StartPos - Shift);
						int modelBottomYInScreenY = ParentControl.ModelToScreenY(mapping.EndPos - Shift);

						Pen pen = BLACK_PEN;
						Brush brush = GRAY_BRUSH;

						if (mapping.Color.HasValue)
						{
							// A coloured mapping is outlined in a darker shade of its fill.
							pen = colorSet.GetThinPen(assets, GenericBpTrack.GetDarkerColorForElement(mapping.Color.Value));
							brush = colorSet.GetSolidBrush(assets, mapping.Color.Value);
						}

						if (IsBiDirectional)
						{
							// the math for calculating the x position to draw the rectangle is coupled to track position and track width.
							bool isDirReverse = mapping.StartPos > mapping.EndPos;
							float axisHalfWidth = offsetX + xOffset + (isDirReverse ? -7 : +7);
							gr.DrawFilledRectangle(pen, brush, new Rectangle((int)axisHalfWidth, Math.Min(modelTopYInScreenY, modelBottomYInScreenY), BAR_WIDTH, Math.Max(1, Math.Abs(modelTopYInScreenY - modelBottomYInScreenY))));
						}
						else
						{
							// In single-direction mode the bar is four pixels wider than the axis
							// and extends 2 pixels past it on each side.
							gr.DrawFilledRectangle(pen, brush, new Rectangle((int)(offsetX + xOffset - 2), Math.Min(modelTopYInScreenY, modelBottomYInScreenY), BAR_WIDTH + 4, Math.Max(1, Math.Abs(modelTopYInScreenY - modelBottomYInScreenY))));
						}
					}
				}
			}
		}

		public override IEnumerable<FileParseMessage> Validate()
		{
			// This query is lazy. Each mapping with either shifted end outside the span yields one
			// warning with its source line number, and the message shows the unshifted positions.
			return mappings.Where(mapping => !MapSpan.Contains(mapping.StartPos - Shift) || !MapSpan.Contains(mapping.EndPos - Shift))
				.Select(mapping => new FileParseMessage(mapping.LineNo, ErrorSeverity.Warning, "Feature \"{0}\" at {1}..{2} falls outside of map \"{3}\"", mapping.MappingName, mapping.StartPos, mapping.EndPos, mapping.MapName));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static string TrackNameFromMapping(Mapping mapping) =>
			mapping.TrackName?.Trim().ToLowerInvariant() ?? "";

		public override IList<TrackModel> CreateTrackModels()
		{
			List<TrackModel> trackModels = new List<TrackModel>();
			// Same rule as Shift: bp maps are treated as 0-based against 1-based file positions.
			bool decreasePositions = Map.DistanceUnit == "bp";

			// group annotations on track
			Dictionary<string, MarkersForTrack> mapsForTracks = new Dictionary<string, MarkersForTrack>();

			// One id per mapping is requested up front, and ids are taken in the same order the
			// mappings are walked.
			using (IEnumerator<NumId> idEnumerator = ExternalFileManager.GenerateNextLocalIds(mappings.Count).GetEnumerator())
			{
				foreach (Mapping mapping in mappings)
				{
					string trackName = TrackNameFromMapping(mapping);
					if (!mapsForTracks.TryGetValue(trackName, out MarkersForTrack mapsOfTrack))
					{
						mapsOfTrack = new MarkersForTrack();
						mapsForTracks[trackName] = mapsOfTrack;
					}

					idEnumerator.MoveNext();
					MarkerIntervalModel model = mapsOfTrack.AddNewMarker(mapping, decreasePositions, idEnumerator.Current);
				}
			}

			// A single style instance is shared by every generated track. An explicit
			// MarkerTrackStyle takes precedence; otherwise bidirectional tracks get light gray
			// elements.
			TrackStyle trackStyle = MarkerTrackStyle != null ? MarkerTrackStyle : (IsBiDirectional ? new TrackStyle { ElementColor = Color.LightGray } : new TrackStyle());

			// Tracks are emitted in natural string order of their names, so "m2" comes before
			// "m10".
			foreach (KeyValuePair<string, MarkersForTrack> kvp in mapsForTracks.OrderBy(kvp2 => kvp2.Key, QualaraUtil.NATURAL_STRING_COMPARER))
			{
				TrackInfo generatedTrackInfo = new TrackInfo
				{ 
					IsShownFirst = true,
					MapId = Map.MapId,
					MapName = Map.MapName,
					Name = kvp.Key,
					OrderNo = 100,
					TrackId = ExternalFileManager.GenerateNextLocalTrackId(),
					Description = "",
					Style = trackStyle,
				};
				if (IsBiDirectional)
				{
					AnnotTrackModel trackModel = new AnnotTrackModel(generatedTrackInfo, null);

					if (kvp.Value != null)
					{
						// The .Value calls below require the map to have both Start and End set.
						double? totalMapLength = Map.End - Map.Start;
						Dictionary<int, int> histogramPlus = new Dictionary<int, int>();
						Dictionary<int, int> histogramMinus = new Dictionary<int, int>();
						List<GeneCoords> generatedRecords = new List<GeneCoords>();
						foreach (MarkerIntervalModel markerIntervalModel in kvp.Value.Markers.Values)
						{
							Interval interval = new Interval(markerIntervalModel.Name, (int)markerIntervalModel.Start, (int)markerIntervalModel.End, markerIntervalModel.Ori);
							GeneCoords geneCoords = new GeneCoords(new List<Interval>(){interval}, markerIntervalModel.MarkerId, NumId.INVALID_ID, "", null);
							// Each marker becomes a one-interval gene record with an exon covering
							// its whole span. An unoriented span is set to forward, so it counts
							// and draws on the plus side.
							geneCoords.ReorderExons();

							Exon exon = new Exon(geneCoords.Span.Start, geneCoords.Span.End, geneCoords.Span.Ori == ORI.NO ? ORI.DIR : geneCoords.Span.Ori);
							geneCoords.AddExonOnly(exon);
							geneCoords.ReorderExons();
							geneCoords.Span.Name = interval.Name;
							if (geneCoords.Span.Ori == ORI.NO)
							{
								geneCoords.Span.Ori = ORI.DIR;
								geneCoords.Exons[0].Ori = ORI.DIR;
							}

							geneCoords.Color = markerIntervalModel.Color;
							generatedRecords.Add(geneCoords);

							// A marker starting before the map start is still kept as a record but
							// is left out of the histogram.
							if (markerIntervalModel.Start >= Map.Start)
							{
								// The bin index is the start's fraction of the map length times
								// 1000, truncated. For example, map length 2,000,000 with a start
								// 500,000 past the map start gives 0.25 and bin 250.
								double findStartRelPos = (markerIntervalModel.Start - Map.Start.Value) / totalMapLength.Value;
								int roundedStartRelPos = (int)(findStartRelPos * ANNOT_BIN_COUNT);
								// Only OPP goes to the minus histogram; every other orientation
								// counts as plus.
								if (geneCoords.Span.Ori == ORI.OPP)
								{
									if (!histogramMinus.ContainsKey(roundedStartRelPos))
									{
										histogramMinus[roundedStartRelPos] = 1;
									}
									else
									{
										histogramMinus[roundedStartRelPos] += 1;
									}
								}
								else
								{
									if (!histogramPlus.ContainsKey(roundedStartRelPos))
									{
										histogramPlus[roundedStartRelPos] = 1;
									}
									else
									{
										histogramPlus[roundedStartRelPos] += 1;
									}
								}
							}
						}
						// BinSize is truncated to an integer; for example, a map length of
						// 2,000,000 gives bins 2000 long.
						AnnotHistogram histogram = new AnnotHistogram
						{
							BinSize = (int)(totalMapLength.Value / ANNOT_BIN_COUNT),
							HistogramPlus = histogramPlus,
							HistogramMinus = histogramMinus,
						};
						AnnotTrackData feature = new AnnotTrackData
						{
							Annots = generatedRecords,
							Histogram = histogram
						};
						feature.BuildIndex();

						trackModel.MergeTrackData(feature);
						trackModel.IsLoaded = true;
					}
					trackModels.Add(trackModel);
				}
				else
				{
					// Without the bidirectional option, the shifted marker models go directly to a
					// generic bp track in ascending left order.
					trackModels.Add(new GenericBpTrackModel(generatedTrackInfo, null, kvp.Value.Markers.Values) {IsLoaded=true});
				}
			}

			return trackModels;
		}

		/// <summary>
		/// Each track name has its own palette cursor. Walking the length-sorted mappings, the nth
		/// mapping of a track (counting from 0) gets colour n modulo the palette size. With nine
		/// colours, a track's tenth mapping wraps back to green.
		/// </summary>
		private void AutoAssignColorsToMarkers(IList<Color> colors)
		{
			if (colors == null || colors.Count == 0)
			{
				return;
			}
			int colorsLen = colors.Count;

			Dictionary<string, int> colorIndexPerTrackName = new Dictionary<string, int>();
			foreach (Mapping mapping in mappings)
			{
				string trackName = TrackNameFromMapping(mapping);

				if (!colorIndexPerTrackName.TryGetValue(trackName, out int colorIndex))
				{
					colorIndex = 0;
				}
				mapping.Color = colors[colorIndex];
				// The index wraps to 0 after the last colour.
				if (++colorIndex == colorsLen)
					colorIndex = 0;
				colorIndexPerTrackName[trackName] = colorIndex;
			}
		}

		private void ClearColors()
		{
			foreach (var mapping in mappings)
			{
				mapping.Color = null;
			}
		}
	}
}
