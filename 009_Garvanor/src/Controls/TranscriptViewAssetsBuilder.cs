/*
 * Caches one TranscriptViewAssets set for the first GraphicsDX passed to GetAssets and returns
 * that cached set whenever the same graphics object comes back. Any other graphics object gets a
 * freshly built set on each call, created with the final flag true. Changing colors through
 * SetColors disposes and rebuilds the cached set, and Dispose releases it and forgets the graphics
 * object.
 */
using TorleNex.GraphicsDX;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Garvanor.Controls
{
	internal class TranscriptViewAssetsBuilder : IDisposable
	{
		private TranscriptViewAssets mainThreadAssets;
		private GraphicsDX mainThreadGraphics;
		private Color penColor;
		private Color exonBrushColor;

		public TranscriptViewAssetsBuilder()
		{
			mainThreadGraphics = null;
			penColor = Color.Black;
			exonBrushColor = Color.LightBlue;
			mainThreadAssets = null;
		}

		public Color PenColor => penColor;

		public Color ExonBrushColor => exonBrushColor;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetColors(Color newPenColor, Color newExonBrushColor)
		{
			// Equal colors keep the cached assets. A new set is built only once a graphics object
			// is known; otherwise GetAssets builds it lazily.
			if (!penColor.Equals(newPenColor) || !exonBrushColor.Equals(newExonBrushColor))
			{
				penColor = newPenColor;
				exonBrushColor = newExonBrushColor;
				mainThreadAssets?.Dispose();
				if (mainThreadGraphics != null)
				{
					mainThreadAssets = new TranscriptViewAssets(mainThreadGraphics, penColor, exonBrushColor, false);
				}
				else
				{
					mainThreadAssets = null;
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TranscriptViewAssets GetAssets(GraphicsDX g)
		{
			if (mainThreadGraphics == null)
			{
				mainThreadGraphics = g;
				mainThreadAssets = new TranscriptViewAssets(g, penColor, exonBrushColor, false);
				return mainThreadAssets;
			}
			if (g != mainThreadGraphics)
			{
				return new TranscriptViewAssets(g, penColor, exonBrushColor, true);
			}
			return mainThreadAssets;
		}

		public void Dispose()
		{
			mainThreadAssets?.Dispose(true);
			mainThreadAssets = null;
			mainThreadGraphics = null;
		}
	}
}
