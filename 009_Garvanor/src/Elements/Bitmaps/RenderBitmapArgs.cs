namespace Garvanor.Elements.Bitmaps
{
    /// <summary>
    /// The arguments of a queued bitmap render: the object that asked for it (renders are
    /// cancelled by it), the stack and the level to render.
    /// </summary>
    public class RenderBitmapArgs
    {
        public readonly object Parent;
        public readonly BitmapStack Stack;
        public readonly int Level;

        public RenderBitmapArgs(object parent, BitmapStack stack, int level)
        {
            Parent = parent;
            Stack = stack;
            Level = level;
        }
    }
}
