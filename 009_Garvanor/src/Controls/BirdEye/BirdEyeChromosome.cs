/*
 * Base for one vertical chromosome strip in a bird's-eye view. It holds the map, a normalised span
 * built from the map's start and end, a GDI colour set, and layout coordinates set from outside.
 * Render draws the selection or highlight frame first, then an axis bar from span start to span
 * end, and then passes the axis offset to the subclass's RenderContents. Subclasses also build
 * track models and validation messages. ParentControl must be set before rendering, because screen
 * Y and the horizontal scroll come from it. Dispose releases the colour set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.IO;
using NorveRel;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.QtlModels;
using NorveRel.SnpModels;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using Garvanor.Elements.Tracks;
using Garvanor.Files;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;

namespace Garvanor.Controls.BirdEye
{
	public abstract class BirdEyeChromosome : IDisposable
	{
		protected static readonly Brush BLACK_BRUSH = Brushes.Black;
		protected static readonly Brush GRAY_BRUSH = Brushes.Gray;
		protected static readonly Pen BLACK_PEN = Pens.Black;

		private BirdEyeChromosomesControl parentControl;
		public BirdEyeChromosomesControl ParentControl
		{
			get => parentControl;
			set => parentControl = value;
		}

		public readonly IMapItem Map;
		public readonly IntervalD MapSpan;

		public ExternalFileManager ExternalFileManager { get; }

		protected readonly ColorSetGdi colorSet;

		protected BirdEyeChromosome(IMapItem map)
		{
			Map = map; 
			double s, e;
			// A missing start becomes 1 and a missing end becomes the start, so a map with neither
			// gives the span 1..1. Min and Max keep Start <= End when the map's ends are reversed;
			// for example, start 500 and end 100 give 100..500.
			MapSpan = new IntervalD(Math.Min(s = map.Start ?? 1, e = map.End ?? s), Math.Max(s, e));
			// Subclasses borrow element pens and brushes from this set once per render pass.
			colorSet = new ColorSetGdi(512);
			ExternalFileManager = Hades.Get<ExternalFileManager>();
		}

		public abstract IEnumerable<FileParseMessage> Validate();

		public string Name => Map.MapName;
		public abstract string DistanceUnit { get; }

		private bool isSelected;

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				// Setting the same value returns early, so OnIsSelectedChanged runs only on a real
				// change.
				if (isSelected==value)
				{
					return;
				}
				isSelected = value;
				OnIsSelectedChanged();
			}
		}

		public bool IsHighlighted { get; set; }

		private float x;
		private float y;
		private float width;
		private float height;

		/// <summary>
		/// Each coordinate is truncated to a whole pixel.
		/// </summary>
		public Rectangle ScreenRect => new Rectangle((int)x, (int)y, (int)width, (int)height);

		public int RenderOffsetX { get; set; }
		public RectangleF RectInParent => ScreenRect;

		public float X { get => x; set => x = value; }
		public float Y { get => y; set => y = value; }
		public float Width { get => width; set => width = value; }
		public float Height { get => height; set => height = value; }

		public virtual object HitTest(IntervalD mapRange, Point mouseLocation)
		{
			return null;
		}

		public virtual bool CanContainChildren => false;

		public virtual void OnElementMouseDown([NotNull] object element, Point mouseLocation)
		{
		}

		private static readonly Brush HIGHLIGHT_BRUSH = new SolidBrush(Color.FromArgb(128, Color.Yellow));
		private static readonly Pen HIGHLIGHT_PEN = Pens.DarkGoldenrod;

		private static readonly Brush BAR_BRUSH = Brushes.Plum;
		private static readonly Pen BAR_PEN = Pens.Gray;

		private static readonly Pen SELECTED_PEN = Pens.Red;
		private static readonly Brush SELECTED_BRUSH = Brushes.White;

		protected abstract void RenderContents(Graphics gr, float xOffset);

		public abstract IList<TrackModel> CreateTrackModels();

		protected const int BAR_WIDTH = 10;

		public void Render(PaintEventArgs e)
		{
			if (ParentControl == null)
			{
				return;
			}
			Graphics gr = e.Graphics;
			double modelStartY = MapSpan.Start, modelEndY = MapSpan.End;
			Rectangle rect = TranslateScreenRect(ScreenRect);

			// Selection takes precedence over highlight. A selected strip draws the selection
			// frame only when the parent's highlight option is on; otherwise it falls back to the
			// highlight frame if IsHighlighted is set.
			if (IsSelected && ParentControl != null && ParentControl.DisplayChromosomeHighlight)
			{
				gr.DrawFilledRectangle(SELECTED_PEN, SELECTED_BRUSH, rect);
			}
			else if (IsHighlighted)
			{
				// The highlight frame is shrunk by one pixel on each side; the selection frame is
				// not.
				rect.Inflate(-1, -1);
				gr.DrawFilledRectangle(HIGHLIGHT_PEN, HIGHLIGHT_BRUSH, rect);
			}

			// This is half of the width left beside the bar, which centres the bar: Width 30 gives
			// 10 pixels on each side. Subclasses receive this same value as xOffset.
			float axisHalfWidth = (Width - BAR_WIDTH) / 2;
			int modelTopYInScreenY = ParentControl.ModelToScreenY(modelStartY);
			// One pixel is added to the height so that a span whose ends map to the same screen
			// row still draws a line.
			RenderBar(gr, new Rectangle((int)(rect.X + axisHalfWidth), modelTopYInScreenY, BAR_WIDTH, ParentControl.ModelToScreenY(modelEndY) - modelTopYInScreenY + 1));
			RenderContents(gr, axisHalfWidth);
		}

		protected Rectangle TranslateScreenRect(Rectangle screenRect)
		{
			// Converts to drawing coordinates by removing the parent's horizontal scroll and
			// adding RenderOffsetX. Y is unchanged.
			return new Rectangle(screenRect.X - ParentControl.VisibleScreenRect.X + RenderOffsetX, screenRect.Y, screenRect.Width, screenRect.Height);
		}

		protected virtual void RenderBar(Graphics g, Rectangle screenRect)
		{
			g.DrawFilledRectangle(BAR_PEN, BAR_BRUSH, screenRect);
		}

		public bool ContainsPoint(Point p)
		{
			return RectInParent.Contains(p);
		}

		public void Invalidate()
		{
		}

		protected void OnIsSelectedChanged()
		{
		}

		public virtual void Dispose()
		{
			colorSet.Dispose();
		}
	}
}
