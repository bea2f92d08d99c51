/*
 * Models an annotation track: it holds its genes, histograms and stacked annotation index, and
 * creates its ORF, label, quality and ortholog providers. MergeAnnotData folds incoming data under
 * SyncRoot. Histograms and the CDS flag come from the first non-empty data, and genes are replaced
 * or merged by GeneNo and sorted by span start. The ORF provider is then cleared. Balloons combine
 * a gene label, from the stacked index and the label provider, with a quality colour and an
 * optional preview drawn with lazily built textures. The colour-provider members match genes to
 * colours by span name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.Annot;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;
using NorveRel.Tracks;
using DevExpress.XtraPrinting;
using Garvanor.Annot;
using Garvanor.Elements.Balloon.RenderableItem;
using Garvanor.IoC;
using Garvanor.Tracks.Annot.Label;
using Garvanor.Tracks.Annot.Orf;
using log4net;
using LandaNor.Balloon;

namespace Garvanor.Tracks.Annot
{
    [TrackType(TrackType.ANNOT_TRACK)]
    public class AnnotTrackModel : TrackModel
    {
        public readonly OrfTileProvider OrfTileProvider;
        public readonly AnnotLabelTileProvider LabelTileProvider;
        public readonly AnnotQualityProvider QualityProvider;
        public readonly AnnotOrthologDataProvider OrthologDataProvider;
        public string Method { get; private set; }
        public IList<GeneCoords> Genes { get; private set; }
        public IDictionary<int, int> HistogramPlus { get; set; }
        public IDictionary<int, int> HistogramMinus { get; set; }
        /// <summary>
        /// This stays null until merged data supplies it, and the property reads and writes it
        /// under SyncRoot.
        /// </summary>
        private bool? isCdsMethod;
        private AnnotDictionary _stackedAnnotIndex;
        public bool? IsCdsMethod
        {
            get { lock (SyncRoot) { return isCdsMethod; } }
            private set { lock (SyncRoot) { isCdsMethod = value; } }
        }
        /// <summary>
        /// The track counts as externally loaded when it has no track id or only an invalid one.
        /// </summary>
        public bool IsExternallyLoaded
        {
            get { return TrackId.HasValue ? !TrackId.Value.IsValid : true; }
        }
        public IDataStore DataStore { get; set; }
        public AnnotDictionary StackedAnnotIndex
        {
            get { lock (SyncRoot) { return _stackedAnnotIndex; } }
        }
        /// <summary>
        /// A null index is ignored. The first index is stored as given, and each later one is
        /// merged into the current index via AnnotDictionary.Merge under SyncRoot.
        /// </summary>
        public void UpdateAnnotIndex(AnnotDictionary newIndex)
        {
            if (newIndex == null)
            {
                return;
            }

            lock (SyncRoot)
            {
                if (_stackedAnnotIndex == null)
                {
                    _stackedAnnotIndex = newIndex;
                    return;
                }

                _stackedAnnotIndex = AnnotDictionary.Merge(_stackedAnnotIndex, newIndex);
            }
        }
        /// <summary>
        /// This is true only once an index exists and reports itself complete.
        /// </summary>
        public bool HasFullAnnotIndex 
        {
            get { lock (SyncRoot) { return _stackedAnnotIndex != null && _stackedAnnotIndex.IsComplete; } }
        }
        public bool IsWrong { get; set; }
        public bool IncludesOrfs { get; set; }

        #region tile brushes and nens

        /// <summary>
        /// These fields stay null until CreateBrushes runs on the first balloon preview. V versus H
        /// and D versus R match the first and second bool arguments passed to CreateTexture.
        /// </summary>
        private Pen penAnnot;
        private Pen penFadeAnnot;
        private TextureBrush brshBalloonExonVD;
        private TextureBrush brshBalloonFadeExonVD;
        private TextureBrush brshBalloonExonVR;
        private TextureBrush brshBalloonFadeExonVR;
        private TextureBrush brshBalloonExonHD;
        private TextureBrush brshBalloonFadeExonHD;
        private TextureBrush brshBalloonExonHR;
        private TextureBrush brshBalloonFadeExonHR;
        #endregion

        public AnnotTrackModel(TrackInfo info)
            : this(info, null)
        {
        }

        /// <summary>
        /// mapModel may be null, in which case the genome and map set ids fall back to
        /// NumId.INVALID_ID. Method uses info.Method when set, otherwise the track name.
        /// </summary>
        public AnnotTrackModel(TrackInfo info, MapModel mapModel)
            : base(info, mapModel)
        {
            Genes = new List<GeneCoords>();
            displayMode = DisplayMode.STACKED;
            Method = info.Method ?? this.Name;
            TrackType = TrackType.ANNOT_TRACK;
            OrfTileProvider = new OrfTileProvider(this);
            LabelTileProvider = new AnnotLabelTileProvider(mapModel?.MapItem?.GenomeDnaId ?? NumId.INVALID_ID, Method, info.TrackId ?? NumId.INVALID_ID);
            QualityProvider = new AnnotQualityProvider(mapModel?.MapSetId ?? NumId.INVALID_ID, info);
            OrthologDataProvider = new AnnotOrthologDataProvider(mapModel?.MapItem, info);
            DataStore = Hades.Get<IDataStore>();
        }

        /// <summary>
        /// Data of any type other than AnnotTrackData is ignored.
        /// </summary>
        public override void MergeTrackData(ITrackData trackData)
        {
            var annotData = trackData as AnnotTrackData;
            if (annotData != null)
            {
                MergeAnnotData(annotData);
            }
        }

        public void MergeAnnotData(AnnotTrackData annotData)
        {
            lock (SyncRoot)
            {
                // The label provider's genome id and method are re-applied on every merge from the
                // current MapModel and Method.
                LabelTileProvider.GenomeDnaId = MapModel?.MapItem?.GenomeDnaId ?? NumId.INVALID_ID;
                LabelTileProvider.Method = Method;

                // Histograms and the CDS flag are taken only while no histogram is held yet. A
                // later merge never overwrites a non-empty HistogramPlus.
                if (HistogramPlus == null || HistogramPlus.Count == 0)
                {
                    HistogramPlus = annotData.Histogram?.HistogramPlus ?? new Dictionary<int, int>();
                    HistogramMinus = annotData.Histogram?.HistogramMinus ?? new Dictionary<int, int>();
                    isCdsMethod = annotData.IsCdsMethod;
                }

                // The gene list changes only for high-resolution data arriving while the track is
                // not yet loaded. The CDS flag is filled here if the histogram step left it null.
                if (annotData.HasHighRes && !IsLoaded)
                {
                    if (!isCdsMethod.HasValue)
                    {
                        isCdsMethod = annotData.IsCdsMethod;
                    }

                    // Data without a NucRange replaces the gene list outright. Ranged data only
                    // appends genes whose GeneNo is not already held, then sorts by span start.
                    // For example, existing genes 1 and 2 merged with 2 and 3 give 1, 2 and 3.
                    if (annotData.NucRange == null || Genes == null)
                    {
                        Genes = annotData.Annots;
                        IsWrong = annotData.IsWrong;
                        IncludesOrfs = annotData.IncludesOrfs;
                    }
                    else
                    {
                        var oldGenes = new HashSet<NumId>(Genes.Select(g => g.GeneNo));
                        Genes.AddRange(annotData.Annots.Where(g => !oldGenes.Contains(g.GeneNo)));
                        Genes.Sort((g1, g2) => g1.Span.Left.CompareTo(g2.Span.Left));
                    }


                    // ElementCount follows the gene list only when the list was changed above.
                    ElementCount = Genes.Count;
                }

                // The ORF provider is cleared on every merge, even when the gene list did not
                // change.
                OrfTileProvider.Clear();
            }
        }

        /// <summary>
        /// All textures use size 9. The fade variants blend the element colour with the default
        /// balloon fill: the pen uses factor 4 and the brushes factor 2.
        /// </summary>
        private void CreateBrushes()
        {
            penAnnot = new Pen(GraphicsExtension.DarkerColor(Style.ElementColor));
            penFadeAnnot = new Pen(GraphicsExtension.BlendedWith(Style.ElementColor, Balloon.DEFAULT_FILL_COLOR, 4));
            brshBalloonExonVD = GuiUtils.CreateTexture(9, Style.ElementColor, penAnnot, true, true);
            brshBalloonFadeExonVD = GuiUtils.CreateTexture(9, GraphicsExtension.BlendedWith(Style.ElementColor, Balloon.DEFAULT_FILL_COLOR, 2), penFadeAnnot, true, true);
            brshBalloonExonVR = GuiUtils.CreateTexture(9, Style.ElementColor, penAnnot, true, false);
            brshBalloonFadeExonVR = GuiUtils.CreateTexture(9, GraphicsExtension.BlendedWith(Style.ElementColor, Balloon.DEFAULT_FILL_COLOR, 2), penFadeAnnot, true, false);
            brshBalloonExonHD = GuiUtils.CreateTexture(9, Style.ElementColor, penAnnot, false, true);
            brshBalloonFadeExonHD = GuiUtils.CreateTexture(9, GraphicsExtension.BlendedWith(Style.ElementColor, Balloon.DEFAULT_FILL_COLOR, 2), penFadeAnnot, false, true);
            brshBalloonExonHR = GuiUtils.CreateTexture(9, Style.ElementColor, penAnnot, false, false);
            brshBalloonFadeExonHR = GuiUtils.CreateTexture(9, GraphicsExtension.BlendedWith(Style.ElementColor, Balloon.DEFAULT_FILL_COLOR, 2), penFadeAnnot, false, false);
        }

        /// <summary>
        /// The message is found in the stacked index by gene number, using the matching entry's
        /// label name, or the number when the name is empty. This returns false, with the number as
        /// the message, when the index, the gene or its label is missing.
        /// </summary>
        private bool TrySetBalloonMessage(NumId geneNo, out String message)
        {
            var genesWithThisNumber = StackedAnnotIndex?[geneNo];
            if (genesWithThisNumber != null && genesWithThisNumber.Count > 0)
            {
                var gene = genesWithThisNumber.FirstOrDefault(gc => gc.GeneNo == geneNo);
                if (gene != null)
                {
                    if (LabelTileProvider?.GetGeneLabel(gene) is var geneInfo && geneInfo != null)
                    {
                        message = string.IsNullOrEmpty(geneInfo.GeneName) ? geneNo.ToString() : geneInfo.GeneName;
                        return true;
                    }
                }
            }

            message = geneNo.ToString();
            return false;
        }

        public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
        {
            return CreateBalloon(mouseLocation, dto, currentBalloon, null, null, null);
        }

        /// <summary>
        /// Non-annotation DTOs fall back to the base balloon. A valid GeneNo yields the label plus
        /// any quality colour. An invalid GeneNo on an externally loaded track yields the span name
        /// and location text instead.
        /// </summary>
        public Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon, IList<GeneCoords> genes, IList<Brush> customBrushes, IList<Pen> customPens)
        {
            var adto = dto as AnnotBalloonDto;
            if (adto == null)
            {
                return base.CreateBalloon(mouseLocation, dto, currentBalloon);
            }

            IList<BalloonMessage> mles = new List<BalloonMessage>();
            if (adto.Gene != null)
            {
                var gene = adto.Gene;
                if (gene != null)
                {
                    String text = null;
                    if (gene.GeneNo.IsValid)
                    {
                        TrySetBalloonMessage(gene.GeneNo, out text);
                        // Without a ready quality provider no colour is shown, so the plain text
                        // message is used.
                        var quality = QualityProvider.IsReady ? QualityProvider.GetAnnotationQualityColor(gene) : null;
                        if (quality.HasValue)
                        {
                            // The coloured bubble is added even when the label text is empty.
                            mles.Add(new BalloonMessageWithColoredBubble(text ?? string.Empty, quality.Value));
                        }
                        else if (!string.IsNullOrEmpty(text))
                        {
                            mles.Add(new BalloonMessage(text, null));
                        }
                    }
                    else if (IsExternallyLoaded)
                    {
                        text = gene.Span.Name;
                        if (!string.IsNullOrEmpty(text))
                        {
                            mles.Add(new BalloonMessage(text, null));
                        }

                        text = ModelUtils.GetLocationText(gene.Span.Start, gene.Span.End, adto.Unit);
                        if (!string.IsNullOrEmpty(text))
                        {
                            mles.Add(new BalloonMessage(text, null));
                        }
                    }
                }
            }

            AnnotRenderableItem item = null;
            // The preview needs the setting on, a visible DTO and a non-null gene list. The first
            // gene's direction picks the textures for the whole list.
            if (Properties.Settings.Default.ShowAnnotationPreview && !adto.Hide)
            {
                if (genes != null)
                {
                    bool isGeneForward = genes.First().Span.IsDir;
                    // Testing one brush suffices because CreateBrushes creates all of them
                    // together.
                    if (brshBalloonExonHD == null) CreateBrushes();
                    // Forward genes use the D textures for the main brush and the R textures for
                    // the opposite one, and reverse genes swap them. When the DTO is inverted, the
                    // opposite pair becomes the main and fade brushes.
                    TextureBrush tbrush = isGeneForward ? (adto.IsVertical ? brshBalloonExonVD : brshBalloonExonHD) : (adto.IsVertical ? brshBalloonExonVR : brshBalloonExonHR);
                    TextureBrush tfbrush = isGeneForward ? (adto.IsVertical ? brshBalloonExonVR : brshBalloonExonHR) : (adto.IsVertical ? brshBalloonExonVD : brshBalloonExonHD);
                    TextureBrush tfabrush = isGeneForward ? (adto.IsVertical ? brshBalloonFadeExonVD : brshBalloonFadeExonHD) : (adto.IsVertical ? brshBalloonFadeExonVR : brshBalloonFadeExonHR);
                    TextureBrush tfbbrush = isGeneForward ? (adto.IsVertical ? brshBalloonFadeExonVR : brshBalloonFadeExonHR) : (adto.IsVertical ? brshBalloonFadeExonVD : brshBalloonFadeExonHD);
                    // The renderable item receives clones, so it never holds the track's own brush
                    // and pen objects or the caller's custom ones.
                    customBrushes = customBrushes != null ? customBrushes.Select(x => x == null ? null : (Brush)x.Clone()).ToList() : null;
                    customPens = customPens != null ? customPens.Select(x => x == null ? null : (Pen)x.Clone()).ToList() : null;
                    item = new AnnotRenderableItem(genes, adto.IsVertical, customBrushes, customPens,
                        (Brush)(adto.IsInverted ? tfbrush : tbrush).Clone(),
                        (Pen)penAnnot.Clone(), true)
                    {
                        FadeBrush = (Brush)(adto.IsInverted ? tfbbrush : tfabrush).Clone(),
                        FadePen = (Pen)penFadeAnnot.Clone(),
                        IsInverted = adto.IsInverted
                    };
                }
            }

            return BalloonExtensions.CreateMultiLineMessageBalloon(mouseLocation, new MultiLineMessageBalloonDto()
            {
                Title = adto.Title,
                Messages = mles,
                Item = item
            }, currentBalloon);
        }

        protected override IEnumerable<IItemHighlight> FindIntervalsInRange(IntervalD modelRange)
        {
            return null;
        }

        #region IColorProvider

        /// <summary>
        /// The track acts as a colour provider only when it was read from a file name.
        /// </summary>
        public override bool IsColorProvider
        {
            get
            {
                return OriginalFileName != null;
            }
        }

        /// <summary>
        /// Only genes with a span name and a non-empty colour are included. When names repeat, the
        /// later gene's colour wins.
        /// </summary>
        public override IDictionary<String, Color> GetColorsPerElementName()
        {
            var result = new Dictionary<String, Color>();
            foreach (var geneInfo in Genes.Where(e => !string.IsNullOrEmpty(e.Span.Name) && e.Color != Color.Empty))
            {
                result[geneInfo.Span.Name] = geneInfo.Color;
            }

            return result;
        }

        /// <summary>
        /// An empty map changes nothing and returns false. Genes whose names are absent from the
        /// map keep their colour. OnColorsChanged fires once, and only if a colour actually
        /// changed.
        /// </summary>
        public override bool UpdateColors(IDictionary<String, Color> colorPerElement)
        {
            if (colorPerElement.Count == 0)
            {
                return false;
            }

            bool hasChanged = false;
            foreach (var geneCoords in Genes)
            {
                Color color;
                if (!String.IsNullOrEmpty(geneCoords.Span.Name) && colorPerElement.TryGetValue(geneCoords.Span.Name, out color))
                {
                    if (geneCoords.Color != color)
                    {
                        geneCoords.Color = color;
                        hasChanged = true;
                    }
                }
            }

            if (hasChanged)
            {
                OnColorsChanged();
            }

            return hasChanged;
        }

        /// <summary>
        /// Unlike UpdateColors, genes with no name or no entry are reset to Color.Empty, so an
        /// empty map clears every colour.
        /// </summary>
        public override bool ResetColors(IDictionary<String, Color> colorPerElement)
        {
            bool hasChanged = false;
            foreach (var geneCoords in Genes)
            {
                Color color;
                if (String.IsNullOrEmpty(geneCoords.Span.Name) || !colorPerElement.TryGetValue(geneCoords.Span.Name, out color))
                {
                    color = Color.Empty;
                }

                if (geneCoords.Color != color)
                {
                    geneCoords.Color = color;
                    hasChanged = true;
                }
            }

            if (hasChanged)
            {
                OnColorsChanged();
            }

            return hasChanged;
        }

        #endregion
    }
}
