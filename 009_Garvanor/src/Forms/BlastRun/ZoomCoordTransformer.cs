using System;

using Qualara.Common;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Provides screen coordinates for a model range of nucleotides
	/// </summary>
	public class ZoomCoordTransformer : ICoordTransformer
	{
		#region zooming
		/// <summary>
		/// The number of pixels rendered for a nucleotide
		/// </summary>
		private double pixPerNuc;

		/// <summary>
		/// Accesses pixels per nucleotide
		/// </summary>
		public double PixPerNuc
		{
			get { return pixPerNuc; }
			set
			{
				pixPerNuc = value;
				// Keeps NucPerPix the reciprocal of PixPerNuc; every scale change has to pass
				// through this setter.
				CalcPixPerNuc();
			}
		}

		/// <summary>
		/// Accesses nucleotides per pixel
		/// </summary>
		public double NucPerPix { get; private set; }

		/// <summary>
		/// The pixel coordinate of the start of the screen boundary
		/// </summary>
		public int ScreenStartPix { get; set; }

		/// <summary>
		/// The pixel coordinate of the end of the screen boundary
		/// </summary>
		public int ScreenEndPix { get; set; }

		/// <summary>
		/// Accesses the ScreenLength in pixels
		/// </summary>
		public int ScreenLength { get {return (ScreenEndPix - ScreenStartPix) + 1;} }

		/// <summary>
		/// Accesses the screen nucleotide bounds as an interval
		/// </summary>
		public Interval ScreenNucBounds { get { return new Interval(ScreenToModel(ScreenStartPix), ScreenToModel(ScreenEndPix)); } }

		/// <summary>
		/// Determines whether the x axis should be flipped
		/// </summary>
		public bool IsInverted { get; set; }
		#endregion

		#region model

		/// <summary>
		/// The nucleotide to display at screenStart
		/// </summary>
		private int modelStart;

		/// <summary>
		/// The nucleotide after the one to display at ScreenEnd
		/// </summary>
		private int modelEnd;

		/// <summary>
		/// Accesses the start of the model
		/// </summary>
		public int ModelStart
		{
			get { return modelStart; }
			set
			{
				modelStart = value;
				// Changing the model range does not rescale the view; only NucPerPix is refreshed.
				CalcPixPerNuc();
			}
		}

		/// <summary>
		/// Accesses the end of the model
		/// </summary>
		public int ModelEnd
		{
			get { return modelEnd; }
			set
			{
				modelEnd = value;
				CalcPixPerNuc();
			}
		}

		/// <summary>
		/// Accesses the length of the model
		/// </summary>
		public int ModelLength { get { return ModelEnd - ModelStart + 1; } }

		/// <summary>
		/// Gets or sets the model nucleotides to offset the rendering from the left edge
		/// </summary>
		public int ModelScrollOffset { get; set; }
		#endregion

		#region transformation

		/// <summary>
		/// Converts model coordinates to Screen pixels
		/// </summary>
		/// <param name="nucs">model coordinate</param>
		/// <returns>screen pixel</returns>
		public int ModelToScreen(int nucs)
		{
			if (!IsInverted)
			{
				// Truncates toward zero. Example: ModelStart 100, offset 0, 2 px per nucleotide,
				// ScreenStartPix 10 puts nucleotide 105 at pixel 20.
				return (int)(((nucs - ModelStart - ModelScrollOffset) * PixPerNuc) + ScreenStartPix);
			}
			else
			{
				// Inverted views put ModelEnd (with offset 0) at ScreenStartPix and higher
				// nucleotides further left. Example: ModelEnd 200, 2 px per nucleotide,
				// ScreenStartPix 10 puts nucleotide 190 at pixel 30.
				return (int)(((ModelEnd - nucs + ModelScrollOffset) * PixPerNuc) + ScreenStartPix);
			}
		}
		
		/// <summary>
		/// Converts screen pixels to model coordinates
		/// </summary>
		/// <param name="pix">pixel on the screen</param>
		/// <returns>model coordinate</returns>
		public int ScreenToModel(int pix)
		{
			if (!IsInverted)
			{
				return (int)(((pix - ScreenStartPix) * NucPerPix) + ModelStart + ModelScrollOffset);
			}
			else
			{
				return (int)((ModelEnd + ModelScrollOffset) - ((pix - ScreenStartPix) * NucPerPix));
			}
		}

		/// <summary>
		/// Converts a model length into a screen length
		/// </summary>
		/// <param name="lengthNucs">model length</param>
		/// <returns>screen length</returns>
		public int ModelLengthToScreen(int lengthNucs)
		{
			// Truncates, so a length of 3 at 0.5 px per nucleotide gives 1 pixel.
			return (int)(lengthNucs * PixPerNuc);
		}

		/// <summary>
		/// Converts a screen length into a model length
		/// </summary>
		/// <param name="lengthPix">screen length</param>
		/// <returns>model length</returns>
		public int ScreenLengthToModel(int lengthPix)
		{
			return (int)(lengthPix * NucPerPix);
		}
		#endregion

		#region functions
		/// <summary>
		/// Fits the complete model to the screen
		/// </summary>
		public void FitToScreen()
		{
			// Both lengths count their ends inclusively. Example: pixels 0..799 and nucleotides
			// 1..400 give 2 px per nucleotide.
			PixPerNuc = ((double)ScreenLength) / ModelLength;
			ModelScrollOffset = 0;
		}

		/// <summary>
		/// Ensures that a given model region fits on the screen
		/// </summary>
		/// <param name="modelRegion">the model region to fit on the screen</param>
		public void ZoomToModelRegion(Interval modelRegion)
		{
			PixPerNuc = ((double)ScreenLength) / modelRegion.Length;
			// The offset is clamped to at least 0 and at most ModelEnd minus the region length.
			ModelScrollOffset = Math.Max(0, Math.Min(ModelEnd - modelRegion.Length, modelRegion.Left));
		}

		/// <summary>
		/// Zooms in or out around a pixel in the screen
		/// </summary>
		/// <param name="pix">the screen pixel the zoom factor should be anchored at</param>
		/// <param name="factor">the zooming factor; 2 = zoom in twice as far, 0.5 = zoom out twice as far</param>
		public void ZoomAroundPix(int pix,double factor)
		{
			// Must be read before the scale changes; the offset then moves by the difference
			// between the two readings.
			int beforeScroll = ScreenToModel(pix);
			PixPerNuc *= factor;

			int afterScroll = ScreenToModel(pix);
			ModelScrollOffset += (beforeScroll - afterScroll);
		}

		/// <summary>
		/// Create a default zoom transformer
		/// </summary>
		public ZoomCoordTransformer()
		{
			IsInverted = false;
			// The scale field starts at zero, so this call sets up 1 pixel per nucleotide.
			CalcPixPerNuc();
		}

		/// <summary>
		/// Recalculates nucleotides per pixel
		/// </summary>
		private void CalcPixPerNuc()
		{
			// A zero or near-zero scale falls back to 1 pixel per nucleotide. Assigning through
			// the property re-enters this method once, now with 1, which sets NucPerPix to 1 and
			// stops.
			if (Math.Abs(PixPerNuc) < 1e-20)
			{
				PixPerNuc = NucPerPix = 1;
				return;
			}

			NucPerPix = 1 / PixPerNuc;
		}

		#endregion
	}
}
