/*
 * Holds one worker's output of triangles and rectangles. EMPTY has both arrays null, which is the
 * only state IsEmpty treats as empty.
 */
using System.Drawing;
using SharpDX.Direct2D1;

namespace TorleNex.GraphicsDX
{
	struct BuildTrianglesResult
	{
		public static readonly BuildTrianglesResult EMPTY = new BuildTrianglesResult(null, null);

		public readonly Triangle[]      Triangles;
		public readonly Rectangle[]     Rectangles;

		public BuildTrianglesResult(Triangle[] triangles, Rectangle[] rectangles)
		{
			this.Triangles = triangles;
			this.Rectangles = rectangles;
		}

		public bool IsEmpty
		{
			get { return this.Triangles == null && this.Rectangles == null; }
		}
	}
}
