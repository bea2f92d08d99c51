using System.Collections.Generic;

namespace Qualara.GUI.Ruler
{
    /// <summary>
    /// The ticks of an axis: from Min, Step model units apart, Scale pixels to a model unit.
    /// </summary>
    public class Ruler
    {
        public float Min { get; set; }
        public float Step { get; set; }
        public float Width { get; set; }
        public float Scale { get; set; }
        public List<RulerTick> Ticks { get; } = new List<RulerTick>();
    }

    /// <summary>
    /// One tick: where it stands in model units and in pixels, its label, and its length in
    /// units of the normal tick.
    /// </summary>
    public class RulerTick
    {
        public float ModelCoord { get; set; }
        public int PixCoord { get; set; }
        public string Text { get; set; }
        public byte TickLength { get; set; }
    }
}
