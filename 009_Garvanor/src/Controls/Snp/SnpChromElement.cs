using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Controls.NGS;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tracks;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using Qualara.Db;

namespace Garvanor.Controls.Snp
{
    /// <summary>
    /// One chromosome of the variant compare graph: a column of SNP lanes, one per genotype, then
    /// (when coverage is shown) a narrower coverage lane per genotype, and the association lane
    /// whose bitmap the ruler shows. The SnpController fills and paints its lanes through the
    /// three lane managers.
    /// </summary>
    public class SnpChromElement : ISnpChromView, IDisposable
    {
        /// <summary>Pixels left below the lanes for the chromosome name.</summary>
        private const int NAME_HEIGHT = 20;

        public readonly VariantCompareGraphControl Parent;
        public SnpChromModel ChromModel { get; }
        public object Key { get; }
        public SnpController Controller { get; set; }
        public SnpRenderOptions SnpRenderOptions { get; set; }

        /// <summary>Left edge in the graph control, set when the chromosomes are arranged.</summary>
        public int X;
        private readonly int padding;
        private readonly int topPadding;

        public readonly Dictionary<NumId, SnpLaneElement> SnpElements = new Dictionary<NumId, SnpLaneElement>();
        public readonly Dictionary<NumId, CoverageLaneElement> CoverageElements = new Dictionary<NumId, CoverageLaneElement>();
        private readonly List<NumId> laneOrder = new List<NumId>();
        private SnpChromAssociationElement associationElement;

        public ILaneManager SnpLaneManager { get; }
        public ILaneManager CoverageLaneManager { get; }
        public ILaneManager AssociationLaneManager => AssociationElement;

        public SnpChromElement(SnpChromModel chromModel, VariantCompareGraphControl parent, NumId mapSetId, int padding, int topPadding)
        {
            ChromModel = chromModel;
            Parent = parent;
            Key = mapSetId;
            this.padding = padding;
            this.topPadding = topPadding;
            SnpLaneManager = new LaneManager<SnpLaneElement>(this, SnpElements, l => new SnpLaneElement(l, topPadding, this), true);
            CoverageLaneManager = new LaneManager<CoverageLaneElement>(this, CoverageElements, l => new CoverageLaneElement(this, l, topPadding), false);
        }

        public int LaneCount => SnpElements.Count;

        /// <summary>The association lane, made once the chromosome has a score model.</summary>
        private SnpChromAssociationElement AssociationElement
        {
            get
            {
                if (associationElement == null && ChromModel.SnpScoreModel != null)
                    associationElement = new SnpChromAssociationElement(this, ChromModel.SnpScoreModel, ChromModel.Length);
                return associationElement;
            }
        }

        public bool IsAssociationLoading => AssociationElement == null || AssociationElement.IsAssociationLoading;

        /// <summary>The association bitmap once painted, or null.</summary>
        public Bitmap SnpAssociationBitmap
        {
            get
            {
                var stack = AssociationElement?.bitmapStack;
                var bmp = stack?.GetBitmapAt(0);
                return bmp != null && bmp.IsReady ? bmp.Bitmap : null;
            }
        }

        private bool ShowCoverage => SnpRenderOptions != null && SnpRenderOptions.ShowCoverage;

        private int LanesHeight => (int)(ChromModel.Length * Parent.PixPerNuc);

        /// <summary>The lanes and the name below them, in graph coordinates.</summary>
        public Rectangle ScreenRect
        {
            get
            {
                var width = LaneCount * SnpLaneElement.Pitch;
                if (ShowCoverage)
                    width += CoverageElements.Count * CoverageLaneElement.Pitch;
                return new Rectangle(X, topPadding, Math.Max(width, SnpLaneElement.Pitch), LanesHeight + NAME_HEIGHT);
            }
        }

        /// <summary>
        /// The area to repaint for a change of this chromosome: the lanes with the parent markers
        /// above them and the highlight connector below them.
        /// </summary>
        public Rectangle DirtyRect
        {
            get
            {
                var rect = ScreenRect;
                rect.Inflate(padding, topPadding + 8);
                return rect;
            }
        }

        public void ArrangeLanes(IList<NumId> orderedLaneIds)
        {
            lock (laneOrder)
            {
                laneOrder.Clear();
                laneOrder.AddRange(orderedLaneIds);
            }
            PlaceLanes();
            Parent.InvalidateLabels();
            RefreshView();
        }

        /// <summary>
        /// Lanes follow the arranged order; lanes not in it come after, in the order of the model.
        /// </summary>
        private void PlaceLanes()
        {
            List<NumId> order;
            lock (laneOrder)
                order = laneOrder.Where(SnpElements.ContainsKey).ToList();
            order.AddRange(SnpElements.Keys.Where(id => !order.Contains(id)).ToList());
            var x = 0;
            foreach (var id in order)
            {
                SnpElements[id].X = x;
                x += SnpLaneElement.Pitch;
            }
            foreach (var id in order.Where(CoverageElements.ContainsKey))
            {
                CoverageElements[id].X = x;
                x += CoverageLaneElement.Pitch;
            }
        }

        public void RefreshView()
        {
            if (Parent.IsHandleCreated)
                Parent.Invalidate(DirtyRect);
        }

        public void Render(PaintEventArgs e)
        {
            foreach (var lane in SnpElements.Values)
                lane.Render(e);
            if (ShowCoverage)
            {
                foreach (var lane in CoverageElements.Values)
                    lane.Render(e);
            }
            var g = e.Graphics;
            if (ChromModel.HighlightedDnaLibId.IsValid && SnpElements.TryGetValue(ChromModel.HighlightedDnaLibId, out var highlighted))
                g.DrawRectangle(SnpLaneElement.PenHighlight, highlighted.ScreenRect);
            g.DrawString(ChromModel.Name, Globals.FontTrack, Brushes.Black, X, topPadding + LanesHeight + 4);
        }

        /// <summary>The SNP lane under the point, or null.</summary>
        public SnpLaneElement HitTrack(Point p) => SnpElements.Values.FirstOrDefault(l => l.ScreenRect.Contains(p));

        /// <summary>
        /// The tooltip for the lane under the point: its full name as the title, and the position
        /// under the pointer. Null where no lane is hit.
        /// </summary>
        public string GetToolTipText(Point p, out string title)
        {
            title = null;
            BaseLaneElement lane = HitTrack(p);
            if (lane == null && ShowCoverage)
                lane = CoverageElements.Values.FirstOrDefault(l => l.ScreenRect.Contains(p));
            if (lane == null || Parent.PixPerNuc <= 0)
                return null;
            title = lane.FullName;
            var nucPos = (int)((p.Y - lane.ScreenRect.Y) / Parent.PixPerNuc);
            return ChromModel.Name + ": " + nucPos.ToString("N0");
        }

        public void Dispose()
        {
            foreach (var lane in SnpElements.Values)
                lane.Dispose();
            foreach (var lane in CoverageElements.Values)
                lane.Dispose();
            SnpElements.Clear();
            CoverageElements.Clear();
            associationElement?.Dispose();
        }

        /// <summary>
        /// Keeps one lane element per genotype lane of the chromosome and repaints a lane when the
        /// controller has rendered its bitmap.
        /// </summary>
        private class LaneManager<T> : ILaneManager where T : BaseLaneElement
        {
            private readonly SnpChromElement owner;
            private readonly Dictionary<NumId, T> lanes;
            private readonly Func<SnpChromLaneModel, T> create;

            public LaneManager(SnpChromElement owner, Dictionary<NumId, T> lanes, Func<SnpChromLaneModel, T> create, bool alwaysActive)
            {
                this.owner = owner;
                this.lanes = lanes;
                this.create = create;
                AlwaysActive = alwaysActive;
            }

            public bool AlwaysActive { get; }

            public void AddLane(SnpChromLaneModel laneModel)
            {
                if (lanes.ContainsKey(laneModel.DnaLibId))
                    return;
                lanes[laneModel.DnaLibId] = create(laneModel);
                owner.PlaceLanes();
            }

            public void RemoveLane(NumId laneId)
            {
                if (lanes.TryGetValue(laneId, out var lane))
                {
                    lanes.Remove(laneId);
                    lane.Dispose();
                    owner.PlaceLanes();
                }
            }

            public IEnumerable<NumId> LaneIds() => lanes.Keys.ToList();

            public void InvalidateLaneBitmap(NumId laneId)
            {
                if (lanes.TryGetValue(laneId, out var lane))
                    lane.DiscardBitmap();
            }

            public BitmapStack GetLaneBitmapStack(NumId laneId) => lanes.TryGetValue(laneId, out var lane) ? lane.BitmapStack : null;

            public void RefreshLane(NumId laneId)
            {
                if (lanes.TryGetValue(laneId, out var lane) && owner.Parent.IsHandleCreated)
                    owner.Parent.Invalidate(lane.ScreenRect);
            }

            public void Clear()
            {
                foreach (var lane in lanes.Values)
                    lane.Dispose();
                lanes.Clear();
                owner.PlaceLanes();
            }
        }
    }

    /// <summary>
    /// The low-resolution coverage of one genotype along the chromosome: one bar a pixel row,
    /// its length the bin's maximum against the chromosome's maximum coverage. Bins are keyed by
    /// their 0-based start.
    /// </summary>
    public class CoverageLaneElement : BaseLaneElement
    {
        public const int WIDTH = 20;
        public const int BETWEEN_TRACKS = 3;
        public static int Pitch => WIDTH + BETWEEN_TRACKS;

        public CoverageLaneElement(SnpChromElement parent, SnpChromLaneModel laneModel, int y) : base(parent, laneModel)
        {
            Y = y;
        }

        public override int LaneWidth => WIDTH;

        public override BitmapConfig GetBitmapConfig()
        {
            return new BitmapConfig
            {
                NumLayers = 1,
                BitmapHeight = Math.Max(1, ScreenRect.Height),
                BitmapWidth = WIDTH,
                FallThrough = true,
                ScaleFactor = 1,
                Name = "CoverageLaneElement",
            };
        }

        public override bool RenderBitmap(BitmapInfo bmpInfo)
        {
            var coverage = LaneModel.LowResCoverage;
            var max = LaneModel.ChromModel.MaxCoverage;
            if (coverage == null || coverage.BinSizeNucs <= 0)
                return false;
            var bmp = bmpInfo.Bitmap;
            var maxValue = Math.Max(1, max?.Max ?? coverage.MaxBin.Max);
            var nucsPerPix = (float)LaneModel.ChromModel.Length / bmp.Height;
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                foreach (var bin in coverage.Bins)
                {
                    var y = (int)(bin.Key / nucsPerPix);
                    var h = Math.Max(1, (int)Math.Ceiling(coverage.BinSizeNucs / nucsPerPix));
                    var w = (int)Math.Round(WIDTH * Math.Min(1f, bin.Value.Max / (float)maxValue));
                    if (w > 0)
                        g.FillRectangle(Brushes.SteelBlue, 0, y, w, h);
                }
            }
            return true;
        }

        public void Render(PaintEventArgs e)
        {
            var rect = ScreenRect;
            var bmp = BitmapStack.GetBitmapAt(0);
            if (bmp == null || !bmp.IsReady)
                e.Graphics.FillConstructionRectangle(rect);
            else
                e.Graphics.DrawImage(bmp.Bitmap, rect);
            e.Graphics.DrawRectangle(Pens.Gray, rect);
        }
    }
}
