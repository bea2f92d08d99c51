/*
 * Creates, from one GraphicsDX, the DirectX pens and brushes used to draw the multi-map stage.
 * Single colors get named fields. Graded transparency lives in arrays indexed by alpha level: 256
 * steps for the red and blue fills, and 32 for the connector and neighbor pens. A few properties
 * hand out existing pens under other names instead of creating new ones. The duplicate-line brush
 * depends on configuration from the container and may stay null. Dispose releases the single
 * fields and the red, blue, connector and neighbor arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Common;
using TorleNex.GraphicsDX;
using Garvanor.Config;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
	public class MultiMapStageAssets : IDisposable
	{
		public readonly IPenDX NearestFeaturePen;
		public readonly IBrushDX OppNameBrush;
		public readonly IBrushDX DirNameBrush;
		public readonly IBrushDX HighlightBrush;
		public readonly IPenDX NameEdgePen;
		public readonly IBrushDX NameBackBrush;
		public readonly IBrushDX ButtonPanelBrush;
		public readonly IBrushDX BackBrush;
		public readonly IBrushDX ZoomBrush;
		public readonly IPenDX ZoomPen;
		public readonly IBrushDX AxisBrush;
		public readonly IPenDX RunnerOutlinePen;
		public readonly IPenDX RunnerSidePen;
		public readonly IBrushDX RunnerFillBrush;
		public readonly IBrushDX RunnerFillBrushHigh;
		public readonly IBrushDX RunnerTextBrush;

		/// <summary>
		/// A GDI font shared by all instances, not a DirectX resource.
		/// </summary>
		public static readonly Font RUNNER_FONT = new Font("Verdana", 10);
		/// <summary>
		/// Index equals alpha, so a byte alpha value picks its brush directly, from 0 (invisible)
		/// to 255 (opaque).
		/// </summary>
		public readonly IBrushDX[] RedAlphaBrushes;
		public readonly IBrushDX[] BlueAlphaBrushes;
		public readonly IPenDX[] PinnedConnectorPens;
		public readonly IPenDX[] ConnectorPens;
		public readonly IPenDX[] NeighborPens;
		public readonly IBrushDX DuplicateLineBrush;
		/// <summary>
		/// These aliases return the same objects as their source fields, so Dispose frees them
		/// through those fields only.
		/// </summary>
		public IPenDX EdgePen => NameEdgePen;
		public IPenDX LegendPen => NearestFeaturePen;
		public IPenDX ButtonPanelPen => NearestFeaturePen;

		public MultiMapStageAssets(GraphicsDX g)
		{
			NearestFeaturePen = g.CreatePen(Color.DimGray, 1);
			OppNameBrush = g.CreateBrush(Color.DarkRed);
			DirNameBrush = g.CreateBrush(Color.DarkGreen);
			HighlightBrush = g.CreateBrush(Color.FromArgb(180, Color.Yellow));
			NameEdgePen = g.CreatePen(Color.DarkGray, 1);
			NameBackBrush = g.CreateBrush(Color.WhiteSmoke);
			ButtonPanelBrush = g.CreateBrush(Color.LightGray);
			BackBrush = g.CreateBrush(Color.White);
			ZoomBrush = g.CreateBrush(Color.SkyBlue);
			ZoomPen = g.CreatePen(Color.Blue, 1);
			AxisBrush = g.CreateBrush(Color.Black);
			RunnerOutlinePen = g.CreatePen(Color.SaddleBrown, 1);
			RunnerSidePen = g.CreatePen(Color.SaddleBrown, 3f);
			RunnerFillBrush = g.CreateBrush(Color.Khaki);
			RunnerFillBrushHigh = g.CreateBrush(Color.Yellow);
			RunnerTextBrush = g.CreateBrush(Color.DimGray);

			BlueAlphaBrushes = new IBrushDX[256];
			RedAlphaBrushes = new IBrushDX[256];
			for (int i = 0; i < BlueAlphaBrushes.Length; i++)
			{
				BlueAlphaBrushes[i] = g.CreateBrush(Color.FromArgb(i, Color.Blue));
				RedAlphaBrushes[i] = g.CreateBrush(Color.FromArgb(i, Color.Red));
			}

			ConnectorPens = BuildConnectorPens(g, Color.Teal);
			NeighborPens = BuildConnectorPens(g, Color.CornflowerBlue);
			PinnedConnectorPens = new[] { g.CreatePen(Color.Red, 1) };

			// Color.Empty in the configuration leaves DuplicateLineBrush null, so drawing code
			// must check it first.
			var dupeConfig = Hades.Get<DuplicateMarkerConfigLoader>();
			if (dupeConfig.DuplicateColor != Color.Empty)
			{
				DuplicateLineBrush = g.CreateBrush(dupeConfig.DuplicateColor);
			}
		}

		private static IPenDX[] BuildConnectorPens(GraphicsDX g, Color color)
		{
			var pens = new IPenDX[32];
			for (int i = 0; i < 32; i++)
			{
				// Alpha is i*8 with a floor of 5: i=0 gives 5, i=16 gives 128 and i=31 gives 248.
				// The lowest pen is faint but never fully invisible, and none reaches 255.
				pens[i] = g.CreatePen(Color.FromArgb(Math.Max(5, i * 256 / 32), color), 1);
			}

			return pens;
		}

		/// <summary>
		/// Only DuplicateLineBrush can be null among the single fields, but every field is
		/// null-checked alike.
		/// </summary>
		public void Dispose()
		{
			NearestFeaturePen?.Dispose();
			OppNameBrush?.Dispose();
			DirNameBrush?.Dispose();
			HighlightBrush?.Dispose();
			NameEdgePen?.Dispose();
			NameBackBrush?.Dispose();
			ButtonPanelBrush?.Dispose();
			BackBrush?.Dispose();
			ZoomBrush?.Dispose();
			ZoomPen?.Dispose();
			AxisBrush?.Dispose();
			RunnerOutlinePen?.Dispose();
			RunnerSidePen?.Dispose();
			RunnerFillBrush?.Dispose();
			RunnerFillBrushHigh?.Dispose();
			RunnerTextBrush?.Dispose();
			// Passing true nulls each slot after disposal, so a second Dispose call skips the
			// released items.
			DisposeList(RedAlphaBrushes, true);
			DisposeList(BlueAlphaBrushes, true);
			DisposeList(ConnectorPens, true);
			DisposeList(NeighborPens, true);
			DuplicateLineBrush?.Dispose();
		}
	
		/// <summary>
		/// Disposes each item of the list and, when asked, leaves empty slots in its place.
		/// </summary>
		private static void DisposeList<T>(IList<T> items, bool clear) where T : class, IDisposable
		{
			if (items == null)
				return;
			for (int i = 0; i < items.Count; i++)
			{
				items[i]?.Dispose();
				if (clear)
					items[i] = null;
			}
		}
	}
}
