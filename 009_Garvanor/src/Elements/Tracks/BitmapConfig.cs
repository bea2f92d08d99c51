/*
 * Holds layered bitmap settings as public, mutable fields.
 */
namespace Garvanor.Elements.Tracks
{
	public struct BitmapConfig
	{
		public BitmapConfig(int numLayers, int bitmapWidth, bool fallThrough = true, int? bitmapHeight = null, string name = null)
		{
			NumLayers = numLayers;
			BitmapHeight = bitmapHeight;
			BitmapWidth = bitmapWidth;
			FallThrough = fallThrough;
			// Only this constructor sets ScaleFactor to 2; default(BitmapConfig) leaves it 0.
			ScaleFactor = 2;
			Name = name;
		}

		public int NumLayers;
		public int BitmapWidth;
		public int? BitmapHeight;
		public bool FallThrough;
		public float ScaleFactor;
		public string Name;
	}
}
