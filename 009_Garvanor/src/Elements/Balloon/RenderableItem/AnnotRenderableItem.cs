using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Properties;
using LandaNor.Balloon;
using LandaNor.Balloon.RenderableItem;
using GeneCoords = EvvoLia.Annotation.GeneCoords;

namespace Garvanor.Elements.Balloon.RenderableItem
{
    /// <summary>
    /// Heavily boiled down version of the original AnnotationBaloonRenderer, but taking into
    /// account that we may need to allow the user to specify which genes to show brush-wise.
    /// This way the user can, for example, isolate GridSensor genes.
    /// This could be more generalized, to for example, show spans as well, but that's a bit
    /// more invasive.
    /// </summary>
    internal class AnnotRenderableItem : IRenderable
    {
        /// <summary>
        /// Genomic coordinates.  ALWAYS in left-right form (not 5'-3')
        /// </summary>
        private int first;
        /// <summary>
        /// Pixels per nucleotide.
        /// </summary>
        private double pixPerNuc;
        /// <summary>
        /// Should be a good number of these so we can determine the right edge etc.
        /// </summary>
        private IList<GeneCoords> geneList;
        private IList<Brush> _brushes;
        private IList<Pen> _pens;
        private Brush _defaultBrush;
        private Pen _defaultPen;
        /// <summary>
        /// When false, Dispose leaves every pen and brush alone because other owners still use
        /// them.
        /// </summary>
        private bool _disposeColorAssets; // Should all the pens and brushes be disposed?  Only true if last renderable using colors.

        /// <summary>
        /// Bit of padding around the gene call
        /// </summary>
        public const int PADDING = 2;
        /// <summary>
        /// Thickness of the gene call line
        /// </summary>
        public const int EXON_WIDTH = 9;
        /// <summary>
        /// Fixed length in pixels of the gene axis; PADDING plus 121 scaled pixels plus PADDING.
        /// </summary>
        public const int DEFAULT_HEIGHT = 125;

        private int width;

        private SizeF measurements;

        /// <summary>
        /// Shared by all instances and filled by the first call that has a Graphics, so the text is
        /// measured once.
        /// </summary>
        static SizeF staticMeasurements = SizeF.Empty;

        /// <summary>
        /// Set the internal gene list.  Calculate the pixels per nucleotide from the set value.
        /// </summary>
        public IList<GeneCoords> GeneList
        {
            get => geneList;
            set
            {
                IList<GeneCoords> genecoords = value;
                // An empty or null list clears the list but keeps the old first and pixPerNuc.
                if (genecoords == null || genecoords.Count == 0)
                {
                    geneList = genecoords;
                }
                else
                {
                    first = genecoords[0].Span.Left;
                    int last = genecoords[0].Span.Right;
                    for (int i = 1; i < genecoords.Count; i++)
                    {
                        if (genecoords[i].Span.Left < first)
                            first = genecoords[i].Span.Left;
                        if (genecoords[i].Span.Right > last)
                            last = genecoords[i].Span.Right;
                    }
                    // since we've already padded to the top and left we shouldn't double pad!
                    pixPerNuc = 121d / (last - first + 1);
                    geneList = genecoords;
                }
            }
        }

        /// <summary>
        /// Set this value to override the last element in the list (for fade)
        /// </summary>
        public Brush FadeBrush { set; get; }
        /// <summary>
        /// Set this value to override the last pen in the list (for fade)
        /// </summary>
        public Pen FadePen { set; get; }

        public bool IsVertical { set; get; }

        public bool IsInverted { set; get; }

        /// <summary>
        /// Default size of baloon, account for user defined dimension.
        /// </summary>
        public int Height => (IsVertical ? DEFAULT_HEIGHT : CalculateWidth()) + (int)measurements.Height;

        /// <summary>
        /// Default size of the baloon, accout for user-defined dimension.
        /// </summary>
        public int Width => Math.Max(IsVertical ? CalculateWidth() : DEFAULT_HEIGHT, (int)measurements.Width);

        public int CalculateWidth()
        {
            // Each gene takes 13 pixels: EXON_WIDTH 9 plus PADDING 2 plus 2 more. With a limit of
            // 10, width is 132.
            width = PADDING + Math.Min(GeneList.Count, Settings.Default.MaxAnnotationsInPreview) * 13;
            return width;
        }

        public AnnotRenderableItem(IList<GeneCoords> genes, bool isVertical, IList<Brush> customBrushes, IList<Pen> customPens, Brush defaultBrush, Pen defaultPen, bool disposeColorAssets = false)
        {
            GeneList = genes ?? throw new ArgumentNullException(nameof(genes));
            IsVertical = isVertical;
            _brushes = customBrushes ?? new List<Brush>();
            _pens = customPens ?? new List<Pen>();
            _defaultBrush = defaultBrush ?? throw new ArgumentNullException(nameof(defaultBrush));
            _defaultPen = defaultPen ?? throw new ArgumentNullException(nameof(defaultPen));
            _disposeColorAssets = disposeColorAssets;
        }

        /// <summary>
        /// Measure annotation in number of genes, and used shown to user.
        /// </summary>
        public void GetMeasurements(Graphics graphics)
        {
            if (staticMeasurements.IsEmpty &&
                graphics != null)
                staticMeasurements = graphics.MeasureString("XXX items not shown", Globals.FontLabel);

            // The "not shown" line is reserved only when some genes are hidden; otherwise it takes
            // no space.
            if (GetNumGenesToDisplay() < geneList.Count) measurements = staticMeasurements.IsEmpty ? 
                LandaNor.Balloon.Balloon.MeasureString(graphics, "XXX items not shown", Globals.FontLabel) : staticMeasurements;
            else measurements = SizeF.Empty;
        }
        
        /// <summary>
        /// Render new annotation item in balloon host.
        /// </summary>
        public void Render(Graphics graphics, int updatedWidth)
        {
            this.width = updatedWidth;
            Render(graphics);
        }
        
        private void Render(Graphics graphics)
        {
            if (geneList == null) return;
            using (graphics.TemporarilySwitchTo(SmoothingMode.None))
            {
                using (graphics.TemporarirlyTranslateTo(PADDING, PADDING))
                {
                    int xLoc = 0;
                    Brush brush = null;
                    Pen pen = null;
                    int numToDisplay = GetNumGenesToDisplay();
                    // Draw the genes in the preview.
                    for (int i = 0; i < numToDisplay; i++)
                    {
                        // The last visible gene uses the fade brush and pen only when more genes
                        // follow it; null fade values keep the previous gene's colours.
                        if (i == numToDisplay - 1
                            && geneList.Count > numToDisplay)
                        {
                            brush = FadeBrush ?? brush;
                            pen = FadePen ?? pen;
                        }
                        else
                        {
                            // Missing or null entries in the custom lists fall back to the
                            // defaults.
                            brush = i < _brushes.Count &&  _brushes[i] != null ? _brushes[i] : _defaultBrush;
                            pen = i < _pens.Count && _pens[i] != null ? _pens[i] : _defaultPen;
                        }
                        RenderGene(graphics, geneList[i], xLoc, brush, pen);
                        xLoc += EXON_WIDTH + PADDING; // padding for spacing.
                    }
                    // X items not shown.
                    if (geneList.Count > numToDisplay)
                    {
                        int numHidden = geneList.Count - numToDisplay;
                        string s = numHidden.ToString() + " item" +
                            ( numHidden == 1 ? " " : "s " ) + "not shown";
                        // In vertical mode the note sits below the fixed-length axis; otherwise
                        // after the last gene column.
                        graphics.DrawString(s, Globals.FontLabel, Brushes.Black, 0, IsVertical ? DEFAULT_HEIGHT : xLoc);
                    }
                }
            }
        }

        private int GetNumGenesToDisplay()
        {
            int max = Settings.Default.MaxAnnotationsInPreview;
            // Vertical previews can show more genes than the setting if the width allows; example:
            // width 130 gives 132 / 11 = 12.
            if (IsVertical) max = Math.Max(max, (width + PADDING) / (EXON_WIDTH + PADDING));
            return Math.Min(max, geneList.Count);
        }

        private void RenderGene(Graphics graphics, GeneCoords gene, int xLoc, Brush brush, Pen pen)
        {
            MergeAllExons(gene, out IList<Interval> mergedExons, out Interval geneInterval);

            // Cast brush to textured brush
            TextureBrush textureBrush = brush as TextureBrush;
            if (brush != null)
            {
                // Make TextureBrush respond the gene display direction.
                float X = xLoc;
                int Y = xLoc + EXON_WIDTH / 2;

                // Draw the DNA chain
                graphics.DrawLine(pen, Y, geneInterval.Left, Y, geneInterval.Right, !IsVertical);

                // Connect translated image to TextureBrush, paint the exons
                foreach (Interval exon in mergedExons)
                {
                    textureBrush?.ResetTransform();
                    // The texture is anchored at the exon's right or left end depending on
                    // direction and inversion, so its pattern follows the strand.
                    int offset = IsInverted ^ exon.IsDir
                                         ? exon.Right + EXON_WIDTH / 2 + 1
                                         : exon.Left + EXON_WIDTH / 2 + 2;
                    // Axes are swapped with orientation because the drawing calls swap x and y
                    // when not vertical.
                    if (IsVertical) textureBrush?.TranslateTransform(X, offset);
                    else textureBrush?.TranslateTransform(offset, X);

                    // Paint the exon with scaffold image
                    graphics.FillRectangle(brush, xLoc, exon.Left, EXON_WIDTH,
                        exon.Length, !IsVertical);                    
                    // One pixel smaller so the outline lands on the filled area's edge pixels.
                    graphics.DrawRectangle(pen, xLoc, exon.Left, EXON_WIDTH - 1,
                        exon.Length - 1, !IsVertical);
                }
            }
        }

        private void MergeAllExons(GeneCoords gene, out IList<Interval> mergedExons, out Interval geneInterval)
        {
            // Calculate scaled gene start and length
            geneInterval = new Interval(
                (int)((gene.Span.Start - first) * pixPerNuc), 
                (int)((gene.Span.End - first) * pixPerNuc));
            mergedExons = new List<Interval>(
                gene.Exons.Select(exon => new Interval(
                    (int)((exon.Start - first) * pixPerNuc),
                    (int)((exon.End - first) * pixPerNuc))
                )
            );
        }

        #region Equals/GetHashCode
        public override bool Equals(object other)
        {
            // Every instance compares unequal, including with itself.
            return false;
        }

        public bool Equals(IRenderable other)
        {
            return false;
        }

        public bool Equals(AnnotRenderableItem other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
            
        #endregion

        public void Dispose()
        {
            if (!_disposeColorAssets) return;
            _brushes?.ForEach(x => x?.Dispose());
            _pens?.ForEach(x => x?.Dispose());
            _defaultBrush?.Dispose();
            _defaultPen?.Dispose();
            FadeBrush?.Dispose();
            FadePen?.Dispose();
            // Cleared so a second Dispose does nothing.
            _disposeColorAssets = false;
        }
    }
}
