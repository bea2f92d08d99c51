/*
 * Keeps an array of BitmapInfo levels whose heights shrink or grow by the scaling factor, and a
 * subclass draws each one through RenderBitmap(BitmapInfo). CreateBitmaps renders all levels at
 * once, and RenderBitmap(int) renders one level on demand; each does its work under a lock on that
 * level's BitmapInfo. IsBusy together with Monitor wait and pulse keeps two threads from rendering
 * the same level at the same time. IsInverted records a vertical flip that is applied to every
 * rendered bitmap. GetLevelForBitmap picks a level for a target height, and GetReadyBitmapAt falls
 * back to the nearest lower level that is ready.
 */
using System;
using System.Drawing;
using System.Threading;
using JetBrains.Annotations;

namespace Garvanor.Elements.Bitmaps
{
	public abstract class BitmapStack : IDisposable 
	{
		#region constants

		public const int NO_BITMAP = -1;

		#endregion

		#region private variables

		protected readonly BitmapInfo[] bitmaps;

		#endregion

		#region public properties

		public int Width { get; private set; }

		public int Height { get; private set; }

		public float ScalingFactor { get; private set; }
		
		public int Count
		{
			get { return bitmaps.Length; }
		}

		public bool IsInverted { get; private set; }

		public string Name { get; set; }

		#endregion

		#region constructors

		public BitmapStack(int numBitmaps, int width, int height, float scalingFactor)
		{
			bitmaps = new BitmapInfo[numBitmaps];
			IsInverted = false;
			Width = width;
			Height = height;
			ScalingFactor = scalingFactor;
			InitBitmaps(width, height, scalingFactor);
		}

		protected BitmapStack(int numBitmaps)
		{
			bitmaps = new BitmapInfo[numBitmaps];
		}

		#endregion

		#region abstract methods and virtual methods

		protected virtual void InitBitmaps(int width, int height, float scalingFactor)
		{
			float curScalingFactor = 1;
			for (int i = 0; i < bitmaps.Length; i++)
			{
				// Only the height scales, and the width stays the same. For example, height 100
				// with factor 0.5 over three levels gives heights 100, 50 and 25.
				bitmaps[i] = new BitmapInfo(width, (int) (height*curScalingFactor), curScalingFactor, i);
				curScalingFactor *= scalingFactor;
			}
		}

		protected abstract bool RenderBitmap(BitmapInfo bitmap);

		#endregion

		#region renderings

		public void CreateBitmaps()
		{
			for (int i = 0; i < bitmaps.Length; i++)
			{
				var bitmap = bitmaps[i];
				lock (bitmap)
				{
					RenderInOrientation(bitmap);
				}
			}
		}

		/// <summary>
		/// Renders the bitmap (made first when missing) in the stack's orientation; it is ready only
		/// when it was rendered.
		/// </summary>
		private void RenderInOrientation(BitmapInfo bitmap)
		{
			if (bitmap.Bitmap == null)
				bitmap.InitBitmap();

			var rendered = RenderBitmap(bitmap);
			if (IsInverted) {
				// Rotate180FlipX gives the same result as flipping the image vertically.
				bitmap.Bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}

			bitmap.IsReady = rendered;
		}

		public void FlipVertical()
		{
			IsInverted = !IsInverted;
			for (int i = 0; i < bitmaps.Length; i++)
			{
				var bitmap = bitmaps[i];
				lock (bitmap)
				{
					if (!bitmap.IsReady) {
						if (bitmap.Bitmap == null)
							bitmap.InitBitmap();
						bitmap.IsReady = RenderBitmap(bitmap);
					}
					// Every bitmap is flipped, so levels rendered before the toggle now match the
					// new orientation.
					bitmap.Bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
				}	
			}
		}

		#endregion

		#region bitmap selection

		public int GetLevelForBitmap(int desiredHeight)
		{
			desiredHeight = Math.Max(1, desiredHeight);
			// Compares against the last level's height. For example, with heights 100, 200 and 400
			// and a desired height of 100, devFactor is 4.
			int devFactor = bitmaps[bitmaps.Length-1].Height / desiredHeight;

			// more than optimal
			if (devFactor <= 0)
				return bitmaps.Length - 1;

			int level = Count;
			// Each halving of devFactor steps down one level. With devFactor 4 this goes 3→2→1→0,
			// giving level 0 (height 100); with devFactor 2 it gives level 1 (height 200).
			for (; devFactor > 0 && level > 0; level--, devFactor >>= 1) { }

			if (level == Count)
				level--;
			
			return level;
		}

		[CanBeNull]
		public BitmapInfo GetReadyBitmapAt(int level)
		{
			if (level >= bitmaps.Length) {
				level = bitmaps.Length - 1;
			}

			// Walks down to the nearest lower level that is ready, so a smaller bitmap can stand
			// in while larger ones are still rendering.
			while (level >= 0 && !bitmaps[level].IsReady)
			{
				level--;
			}

			if (level < 0) {
				return null;
			}

			var bitmap = bitmaps[level];
			if (!bitmap.IsReady) {
				return null;
			}

			return bitmap;
		}

		public BitmapInfo GetBitmapAt(int level)
		{
			// A negative level gives null, and a level above the top is clamped to the last level.
			if (level < 0) {
				return null;
			}

			if (level >= bitmaps.Length)
			{
				level = bitmaps.Length - 1;
			}

			return bitmaps[level];
		}

		public void RenderBitmap(int level)
		{
			if (level < 0 || level >= bitmaps.Length)
				return;

			var bitmap = bitmaps[level];

			// wait for busy bitmaps to finish
			lock (bitmap)
			{
				while (bitmap.IsBusy)
				{
					// Wait releases the lock, so the thread that is rendering can finish and
					// pulse.
					Monitor.Wait(bitmap);
				}
			}

			// start rendering
			lock (bitmap)
			{
				// Another thread may have finished this level during the wait, so the level is not
				// rendered a second time.
				if (bitmap.IsReady)
					return;
				
				bitmap.IsBusy = true;
				try
				{
					RenderInOrientation(bitmap);
				}
				finally
				{
					bitmap.IsBusy = false;
					// Wakes the threads in the wait loop above, and they then see IsReady and
					// return.
					Monitor.PulseAll(bitmap);
				}
			}
		}

		#endregion

		#region dispose and destructor

		public void Dispose()
		{		
			foreach (var bitmap in bitmaps)
			{
				lock (bitmap)
				{
					// Only bitmaps marked ready are disposed.
					if (bitmap.IsReady)
						bitmap.Dispose();
				}
			}
		}
		
		#endregion
	}
}
