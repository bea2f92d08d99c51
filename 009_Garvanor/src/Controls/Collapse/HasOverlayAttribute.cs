using System;

namespace Garvanor.Controls.Collapse
{
    /// <summary>
    /// Whether a collapse panel draws an overlay over its lanes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class HasOverlayAttribute : Attribute
    {
        public bool HasOverlay { get; }

        public HasOverlayAttribute(bool hasOverlay)
        {
            HasOverlay = hasOverlay;
        }
    }
}
