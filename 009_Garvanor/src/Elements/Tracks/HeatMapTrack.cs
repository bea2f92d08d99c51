/*
 * Compares how far apart linked markers are on this genetic track with how far apart their
 * partners are on another plate, and draws the result as a coloured bar beside the markers.
 * CalculateHeatMap walks the elements in order and pairs each linked marker with the next linked
 * one. It scales both gaps by their plate lengths and maps the ratio through a logistic curve to
 * an intensity from 0 to 255, or to -1 when the two gaps point in opposite directions. The result
 * is kept in HeatMap. Render draws it only while HeatMapVisible is also true, and
 * BeforeAddedToPlate or RemoveHeatMap discard it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Elements.Connector;
using Garvanor.Tracks;
using Garvanor.Controls.Collapse;

namespace Garvanor.Elements.Tracks
{
	[DefaultWidth(nameof(GetDefaultWidth))]
	[TrackType(TrackType.HEAT_TRACK)]
	[SupportedDisplayModes(DisplayMode.HEAT_MAP)]
	public class HeatMapTrack : MarkerTrack, ICrsContextMenuProvider
	{
		public const int HEAT_MAP_WIDTH = 8;

		public bool HeatMapVisible { get; set; }
		public LinkedGenHeatMap HeatMap { get; private set; }

		public HeatMapTrack(RectangleF rect, TrackModel trackModel, MapModel mapModel) : base(rect, mapModel, trackModel)
		{
			this.Model = trackModel;
			this.AxisShift = 8;
			this.ContentWidth = (int)Width;
			this.minWidthForSpreading = 18;
			this.HeatMap = null;
		}

		#region Calculate heat map

		/// <summary>
		/// Finds the next connector in list whose end element is a track element at index i or later.
		/// </summary>
		private ConnectorElement NextConnector(ref int i, IEnumerable<ConnectorElement> list)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			// i is passed by ref so the caller learns where the match was found. If no later
			// element has a connector, i ends at Elements.Count and null is returned.
			for (; i < Elements.Count; i++)
			{
				MarkerElement elem = Elements[i];
				foreach (ConnectorElement connectorElement in list.Where(connectorElement => elem == connectorElement.EndElement))
				{
					return connectorElement;
				}
			}

			return null;
		}

		/// <summary>
		/// Calculates the HeatMap and the LinkedGenPlate and return the HeatMap. Also store the result in this.
		/// </summary>
		/// <param name="list">List of linkages.</param>
		/// <param name="linkedGenPlate"></param>
		[CanBeNull]
		public LinkedGenHeatMap CalculateHeatMap([NotNull] IList<ConnectorElement> list, Plate linkedGenPlate)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			// Without a Plate parent or a linked plate, the method returns null and leaves any
			// stored HeatMap as it was.
			Plate genPlate = Parent as Plate;

			if (genPlate == null)
			{
				return null;
			}

			// get length of this genetic plate
			double geneticLength = genPlate.Model.Length;

			if (linkedGenPlate == null)
			{
				return null;
			}

			// get the current non-genetic (physical) plate
			double physicalLength = linkedGenPlate.Model.Length;
			LinkedGenHeatMap linkedHeatMap = new LinkedGenHeatMap(linkedGenPlate);

			// iterate the elements of this track
			for (int i = 0; i < Elements.Count; i++)
			{
				MarkerElement markerElement = Elements[i];

				// find linkage starting from markerElement
				ConnectorElement connectorElement =
					list.FirstOrDefault(c => c.EndElement == markerElement);

				if (connectorElement == null)
				{
					continue;
				}

				MarkerElement startElem = connectorElement.EndElement as MarkerElement;

				if (startElem == null)
				{
					continue;
				}

				// find linkage ending at elem
				int j = i + 1;
				// j starts just after the current element and is moved forward to the next element
				// that has a connector, which bounds this bar from below.
				ConnectorElement connectorElement2 = this.NextConnector(ref j, list);

				if (connectorElement2 == null)
				{
					continue;
				}

				MarkerElement bottomElem = connectorElement2.EndElement as MarkerElement;

				if (bottomElem == null)
				{
					continue;
				}

				// found a linage going from (end of) first to (end of) second genetic plate elements
				MarkerElement startConnElem = connectorElement.StartElement as MarkerElement;
				MarkerElement endConnElem = connectorElement2.StartElement as MarkerElement;

				// The StartElement of each connector is the partner marker on the linked plate.
				if (startConnElem != null && endConnElem != null)
				{
					// get the intervals
					double startInterval = endConnElem.Model.Start - startConnElem.Model.Start;

					if (linkedGenPlate.IsInverted)
					{
						startInterval = -startInterval;
					}

					double endInterval = (float)bottomElem.Model.Start - startElem.Model.Start;

					if (IsInverted)
					{
						endInterval = -endInterval;
					}

					// Equal signs mean the same orientation. A zero gap on either side falls to
					// the grey branch.
					if ((startInterval > 0 && endInterval > 0) || (startInterval < 0 && endInterval < 0)) // same orientation
					{
						// calculate normalized difference
						double difference = endInterval / geneticLength / (startInterval / physicalLength);

						double normalized = difference - 1.5d;

						// logistic function
						float val = (float)(1.0d / (1.0d + Math.Exp(-normalized)));

						// store in hash
						linkedHeatMap.HeatMap[startElem] = new HeatInfo(val * 255.0f, bottomElem);
					}
					else
					{
						// -1 marks opposite orientation, and Render paints that pair grey.
						linkedHeatMap.HeatMap[startElem] = new HeatInfo(-1.0f, bottomElem);
					}
				}

				// Setting i to j - 1 makes the loop increment land on the bottom element, so that
				// element starts the next pair.
				i = j - 1;
			}

			HeatMap = linkedHeatMap;

			return linkedHeatMap;
		}

		public void RemoveHeatMap()
		{
			HeatMap = null;
		}

		#endregion

		#region Rendering

		public override void Render(PaintEventArgs args)
		{
			Rectangle screenRect = ScreenRect;

			if (!args.ClipRectangle.IntersectsWith(screenRect))
			{
				return;
			}

			Graphics g = args.Graphics;

			// The elements in the track
			base.Render(args);

			if (HeatMap != null && HeatMapVisible)
			{
				foreach (var pair in HeatMap.HeatMap)
				{
					Rectangle rect = pair.Key.ScreenRect;
					// The intensity is truncated to an int. The -1 marker stays negative, and real
					// values fall between 0 and 254.
					int max = (int)pair.Value.ColorIntensity;
					Rectangle rect2 = pair.Value.BottomElement.ScreenRect;

					// The grey bar is 4 px wide and inset 2 px. It spans the gap between the
					// bottom of the start marker and the top of the bottom marker.
					if (max < 0)
					{
						// gray
						int y = Math.Min(rect.Bottom, rect2.Y);
						int h = Math.Abs(rect2.Y - rect.Bottom);
						g.FillRectangle(new SolidBrush(Color.Gray), screenRect.X + 2, y, 4, h);
					}
					else
					{
						using (SolidBrush brush =
							new SolidBrush(max >= 0x80 ? Color.FromArgb(0x1ff - (2 * max), 0, 0xff) : Color.FromArgb(0xff, 0, 2 * max))) //color from red to blue
						{
							int y2 = Math.Min(rect.Bottom, rect2.Y);
							int h2 = Math.Abs(rect2.Y - rect.Bottom);
							g.FillRectangle(brush, screenRect.X, y2, HEAT_MAP_WIDTH, h2);

							// A darker line is drawn along the left edge of the coloured bar.
							using (Pen pen = new Pen(brush.Color.DarkerColor()))
							{
								g.DrawLine(pen, screenRect.X, y2, screenRect.X, y2 + h2 - 1);
							}
						}
					}
				}
			}
		}

		#endregion

		#region Lifetime


		/// <summary>
		/// The name is copied from the model, and any heat map from an earlier placement is
		/// dropped.
		/// </summary>
		public override void BeforeAddedToPlate(Plate parent)
		{
			Name = Model.Name;
			HeatMap = null;
		}

		#endregion


		#region UI

		#region Update width

		/// <summary>
		/// The width always follows the widest label of the model.
		/// </summary>
		protected override void UpdateTrackWidth()
		{
			Width = LabelElement.MaxTrackWidth(Model, DrawingControl);
		}

		#endregion

		#endregion


		[UsedImplicitly]
		public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
		{
			return MarkerTrack.GetDefaultWidth(trackModel, plate);
		}

		/// <summary>
		/// ColorIntensity is either 0–255 or -1 for opposite orientation. BottomElement is the next
		/// linked marker that closes the bar.
		/// </summary>
		internal class HeatInfo
		{
			public readonly float ColorIntensity;
			public readonly MarkerElement BottomElement;

			public HeatInfo(float colorIntensity, MarkerElement bottomElement)
			{
				ColorIntensity = colorIntensity;
				BottomElement = bottomElement;
			}
		}
	}

	/// <summary>
	/// Maps each start marker on the heat-map track to its HeatInfo and remembers the plate the map
	/// was computed against.
	/// </summary>
	public class LinkedGenHeatMap
	{
		internal readonly QualaraDictionary<MarkerElement, HeatMapTrack.HeatInfo> HeatMap;
		internal readonly Plate LinkedGenPlate;

		public LinkedGenHeatMap(Plate linkedGenPlate)
		{
			HeatMap = new QualaraDictionary<MarkerElement, HeatMapTrack.HeatInfo>();
			LinkedGenPlate = linkedGenPlate;
		}
	}
}
