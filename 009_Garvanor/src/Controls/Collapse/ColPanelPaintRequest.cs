/*
 * Carries the state a collapse panel needs for one paint pass. The base PaintRequest holds the
 * Graphics and clip rectangle. The properties add the hairline, the selection and zoom spans,
 * scale factors, the scroll offset and the visible nucleotide range; internal setters leave
 * filling them to this assembly.
 */
using System.Drawing;
using Qualara.Common;
using JetBrains.Annotations;
using Garvanor.Elements;

namespace Garvanor.Controls.Collapse {
    public class ColPanelPaintRequest : PaintRequest {
        public ColPanelPaintRequest([NotNull] Graphics graphics, Rectangle clipRect) : base(graphics, clipRect) {}
        public Pen                HairPen              { get; internal set; }
        public Point              HairLinePoint        { get; internal set; }
        /// <summary>
        /// Spans come in pairs, the Nucs value in sequence coordinates and the Pix value in screen
        /// pixels; CollapseMarkerPanel reads only the Pix spans and shifts them left by its margin.
        /// </summary>
        public Interval           SelectedSpanNucs     { get; internal set; }
        public Interval           SelectedSpanPix      { get; internal set; }
        public Interval           ZoomSpanNucs         { get; internal set; }
        public Interval           ZoomSpanPix          { get; internal set; }
        public Rectangle          DirtyRectangle       { get; internal set; }
        public Interval           VerticalPixelSpan    { get; internal set; }
        public double             PixPerNuc            { get; internal set; }
        public double             NucPerPix            { get; internal set; }
        public long               ScrollOffsetX        { get; internal set; }
        public double             NucOffset            { get; internal set; }
        /// <summary>
        /// CollapseMarkerPanel widens this first-to-last range by one label width of nucleotides on
        /// each side when picking which markers to draw.
        /// </summary>
        public int                FirstVisibleNuc      { get; internal set; }
        public int                LastVisibleNuc       { get; internal set; }
        public int                OverlayAlpha         { get; internal set; }
        public bool               AlwaysShowOrf        { get; internal set; }
        public bool               HighQualityMode      { get; internal set; }
        public float              ScaleY { get; set; }
    }
}
