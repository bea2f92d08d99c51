using System;
using NorveRel.CommonModels;

namespace Garvanor.Controls.Collapse
{
    /// <summary>
    /// The display modes that a track or collapse panel supports, the first being its default.
    /// No modes means the panel has only the default mode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SupportedDisplayModesAttribute : Attribute
    {
        public DisplayMode[] Modes { get; }

        public SupportedDisplayModesAttribute(params DisplayMode[] modes)
        {
            Modes = modes ?? new DisplayMode[0];
        }
    }
}
