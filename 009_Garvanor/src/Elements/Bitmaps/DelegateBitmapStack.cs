/*
 * A BitmapStack whose per-level drawing comes from a delegate instead of a subclass. The override
 * passes each BitmapInfo to the handler, and the base stack stores the handler's return value as
 * that level's IsReady. The count-only constructor leaves the levels unallocated.
 */
namespace Garvanor.Elements.Bitmaps
{
	public class DelegateBitmapStack : BitmapStack
	{
		#region public types
		
		public delegate bool RenderBitmapHandler(BitmapInfo bitmap);

		#endregion

		#region private variables

		private readonly RenderBitmapHandler renderHandler;

		#endregion

		#region constructors

		public DelegateBitmapStack(int numBitmaps, int width, int height, float scalingFactor, RenderBitmapHandler renderHandler)
			: base(numBitmaps, width, height, scalingFactor)
		{
			this.renderHandler = renderHandler;
		}

		public DelegateBitmapStack(int numBitmaps, RenderBitmapHandler renderHandler) : base(numBitmaps)
		{
			this.renderHandler = renderHandler;
		}

		#endregion

		#region overrides

		protected override bool RenderBitmap(BitmapInfo bitmap)
		{
			return renderHandler(bitmap);
		}

		#endregion
	}
}
