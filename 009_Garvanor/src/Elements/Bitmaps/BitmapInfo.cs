/*
 * Holds one level of a bitmap stack: its pixel size, scaling factor, level index, a bitmap created
 * only on request, and ready and busy flags. Setting IsReady to true locks the instance and wakes
 * every thread waiting on its monitor. Dispose releases the bitmap, logs any error it raises, and
 * sets the bitmap to null.
 */
using System;
using System.Drawing;
using System.Threading;

namespace Garvanor.Elements.Bitmaps
{
	public class BitmapInfo : IDisposable
	{
		#region public variables and properties

		public Bitmap Bitmap { get; private set; }

		private bool isReady;
		public bool IsReady
		{
			get { return isReady; }
			internal set
			{
				lock (this)
				{
					isReady = value;
					if (value) {
						Monitor.PulseAll(this);
					}
				}
			}
		}

		private readonly int width;
		private readonly int height;

		public int Height
		{
			get { return height; }
		}

		public readonly float ScalingFactor;
		public readonly int Level;
		/// <summary>
		/// BitmapStack.RenderBitmap(int) keeps this true while it renders, and other callers wait
		/// on this instance's monitor until it turns false.
		/// </summary>
		internal bool IsBusy;

		#endregion

		#region constructors

		public BitmapInfo(int width, int height, float scalingFactor, int level)
		{
			Bitmap = null;
			this.width = width;
			this.height = height;
			isReady = false;
			IsBusy = false;
			ScalingFactor = scalingFactor;
			Level = level;
		}

		public void InitBitmap()
		{
			Bitmap = new Bitmap(width, height);
		}

		#endregion

		#region dispose and destructor

		public void Dispose()
		{
			if (Bitmap != null)
			{
				try
				{
					Bitmap.Dispose();
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceError("Error disposing bitmap: " + ex);
				}
				Bitmap = null;
			}
		}

		#endregion
	}
}
