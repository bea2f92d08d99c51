/*
 * Draws one SNP lane of a collapse panel and supplies its pop-up balloon. RenderContents paints
 * the background, the name label and an optional assay marker, then the SNPs of the tiles passed
 * in the paint request. These are drawn as letters with phase bars when a nucleotide is at least 6
 * pixels wide, otherwise as colored strips. While the mouse is over the lane, each container
 * position change looks up the SNP at that position and stores it. CreateBalloon turns the stored
 * SNP into allele lines, and RenderSnps uses its position to highlight a phase bar. Dispose
 * detaches the position handler that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using NorveRel.SnpModels;
using DevExpress.XtraEditors;
using EvvoLia.Sequence;
using Qualara.Common.ByteString;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
    public class CollapseSnpLane : CollapseLane, IBalloonEnabled
    {
        /// <summary>
        /// Height given to the lane on construction, and the height of the selection frame.
        /// </summary>
        public const int LANE_HEIGHT = 15;
        public const int LANE_MIN_HEIGHT = 5;
        public const int LANE_OFFSET_Y = 0;
        public const int LANE_TICK_H = 10;
        public const int MIN_CHAR_WIDTH = 6;
        /// <summary>
        /// Vertical offset from the lane top of the underline drawn under mixed deletions.
        /// </summary>
        public const int UNDERLINE_POS = 14;
        /// <summary>
        /// Thickness in pixels of the phase bar drawn along the top of the lane.
        /// </summary>
        private const int PHASED_LINE_HEIGHT = 4;

        private readonly SnpChromLaneModel laneModel;
        /// <summary>
        /// The two phases are told apart by opacity: phase A bars are drawn darker than any other
        /// phase, and the pink brush overrides both for the highlighted group.
        /// </summary>
        private readonly Brush BrushPhaseA = new SolidBrush(Color.FromArgb(130, Color.Gray));
        private readonly Brush BrushPhaseB = new SolidBrush(Color.FromArgb(60, Color.Gray));
        private readonly Brush BrushPhaseHighlight = Brushes.Pink;

        /// <summary>
        /// Nucleotide position of the assay marker; only values above zero are drawn, so the
        /// default -1 hides it.
        /// </summary>
        public int SnpAssayPosition = -1;

        /// <summary>
        /// Width of the name label text, measured once on the first paint; zero means not measured
        /// yet.
        /// </summary>
        private float nameLabelLength;
        private bool isNameHighlighted;
        private SnpModel highlightedSnp;
        private ByteString[] highlightedIndels;
        /// <summary>
        /// Position of the SNP under the mouse, or -1 for none; RenderSnps compares it with SNP
        /// positions to pick the phase group to highlight.
        /// </summary>
        private int highlightedSnpPos;

        private const int BUSY_PADDING_Y = 2;


        public SnpChromLaneModel SnpLaneModel
        {
            get { return laneModel; }
        }


        public override string Name
        {
            get { return laneModel.FullName; }
        }

        public string LocalName
        {
            get { return laneModel.Name; }
        }



        public CollapseSnpLane(Point screenOffset, SnpChromLaneModel laneModel, [NotNull] CollapseContainerControl parentContainer)
            : base(screenOffset, parentContainer)
        {
            this.laneModel = laneModel;
            Height = LANE_HEIGHT;
            MouseEnter += ColSnpLane_MouseEnter;
            MouseLeave += ColSnpLane_MouseLeave;
            // This subscription lasts until Dispose removes it.
            ParentContainer.PositionChanged += containerControl_PositionChanged;
            FullName = Name;
            highlightedSnpPos = -1;
        }

        public virtual void Dispose()
        {
            ParentContainer.PositionChanged -= containerControl_PositionChanged;
        }

        void containerControl_PositionChanged(object sender, PositionEventArgs e)
        {
            // Runs on every container position change, and the previous highlight is always
            // cleared first, so a highlight only survives while the mouse is over the lane and the
            // new position hits a SNP.
            highlightedSnp = new SnpModel(-1);
            highlightedIndels = null;
            highlightedSnpPos = -1;

            if (!isNameHighlighted) return;
            CollapseSnpPanel panel = ParentPanel as CollapseSnpPanel;
            if (panel == null) return;
            int screenPosition = e.GlobalPosition;
            SnpTileProvider tileProvider = panel.SnpTrackModel.TileProvider;
            Interval range = ParentContainer.SeqRange;
            // Only ready tiles are searched, and the event's position is compared directly with
            // SNP positions.
            foreach (SnpTrackTile tile in tileProvider.GetTiles(range).Where(t => t.IsReady))
            {
                SnpTileLane lane;
                if (!tile.Lanes.TryGetValue(SnpLaneModel.LaneId, out lane)) continue;


                foreach (SnpModel snp in lane.GetSnps(range))
                {
                    if (screenPosition == snp.Pos)
                    {
                        // Reference calls and homozygous substitutions give no pop-up, but
                        // their position is still recorded so the phase bar can be highlighted.
                        if (!snp.IsReference && (snp.IsIndel || snp.Dosage != SnpModel.DosageType.AntiReferenceAndSame))
                        {
                            highlightedSnp = snp;
                            if (!lane.Indels.TryGetValue(snp.Pos, out highlightedIndels)) highlightedIndels = null;
                        }
                        highlightedSnpPos = screenPosition;
                        return;
                    }
                    // Assumes SNPs come in ascending position: the first one past the position
                    // ends the whole search, across all remaining tiles, leaving nothing
                    // highlighted.
                    if (screenPosition < snp.Pos) return;
                }
            }
        }

        private void ColSnpLane_MouseLeave(object sender, EventArgs e)
        {
            isNameHighlighted = false;
            // Leaving the lane drops the highlight and repaints the container, so the label,
            // underline and pink bar revert.
            highlightedSnpPos = -1;
            ParentContainer.Invalidate();
        }

        private void ColSnpLane_MouseEnter(object sender, EventArgs e)
        {
            isNameHighlighted = true;
            // Repaints so the label is drawn in its highlighted color and the underline appears.
            ParentContainer.Invalidate();
        }


        public Balloon CreateBalloon(Point mouseLocation, Balloon currentBalloon = null)
        {
            // Nothing is shown unless a position change stored a SNP that reports itself valid.
            if (!highlightedSnp.IsValid) return null;
            // Old diploid records hold no reference base, so it is read from the map's bases (the
            // direct sequence) at the hairline.
            if (highlightedSnp.IsOldDiploidFormat)
                highlightedSnp.Ref = ParentContainer.DirectSequence[ParentContainer.HairlineNuc - ParentContainer.NucOffset];
            return BalloonExtensions.CreateMultiLineMessageBalloon(mouseLocation, new MultiLineMessageBalloonDto
            {
                Title = highlightedSnp.IsIndel ? "Indel" : "Substitution",
                Messages = ListHighlightedAlleles(highlightedSnp, highlightedIndels),
                Font = BalloonExtensions.FontMonospace
            },
            currentBalloon);
        }


        /// <summary>
        /// Builds the balloon lines for one SNP. Indels become groups made of an aligned reference
        /// line followed by its allele lines. Substitutions become one reference line plus one line
        /// per ploidy. An allele equal to the reference gets COLOR_ALLELE_AS_REF and others get
        /// COLOR_ALLELE_AGAINST_REF. dipRef and reverse only affect substitutions.
        /// </summary>
        public static IList<BalloonMessage> ListHighlightedAlleles(SnpModel snp, ByteString[] indels, bool showFullRef = false, bool reverse = false, char? dipRef = null)
        {
            List<BalloonMessage> msgs = new List<BalloonMessage>();
            if (snp.IsIndel)
            {
                Tuple<ByteString[], bool>[] bundles = AlignedIndelsGroups(snp.VariablesIndex, indels);
                // Alleles are visited last to first and new groups are inserted at the top, so the
                // output ends in ascending allele order. Two alleles on different aligned
                // references give Ref r1, A1, blank, Ref r2, A2, while two alleles sharing a
                // reference give Ref r, A1, A2.
                for (int varN = snp.VariablesIndex.Length - 1; varN >= 0; varN--)
                {
                    int varIndex = snp.VariablesIndex[varN];
                    string refString = "Ref : " + bundles[varN].Item1[0];
                    string allele = string.Format("A{0}  : {1}", varN + 1, bundles[varN].Item1[1]);
                    // An allele whose aligned reference text matches an existing group goes
                    // directly under that group's Ref line instead of starting a new group.
                    int p = msgs.FindIndex(kvp => kvp.Text.ToString() == refString);
                    if (p != -1)
                        msgs.Insert(p + 1, new BalloonMessage(allele, bundles[varN].Item2 ? SnpModel.COLOR_ALLELE_AS_REF : SnpModel.COLOR_ALLELE_AGAINST_REF));
                    else
                    {
                        // A blank white line separates a new group from the groups already listed
                        // below it.
                        if (msgs.Count > 0) msgs.Insert(0, new BalloonMessage(" ", Brushes.White));
                        msgs.Insert(0, new BalloonMessage(allele, bundles[varN].Item2 ? SnpModel.COLOR_ALLELE_AS_REF : SnpModel.COLOR_ALLELE_AGAINST_REF));
                        msgs.Insert(0, new BalloonMessage(refString, SnpModel.COLOR_REF));
                    }
                }

                return msgs;
            }
            else
            {
                // An explicit dipRef wins over the SNP's own reference. Reference and alleles are
                // uppercased before complementing, so the equality check ignores case. Example:
                // ref 'a' with alleles 'A' and 'G' gives Ref : A, then A1 : A in the as-ref color
                // and A2 : G in the against-ref color.
                string refNuc = (dipRef ?? snp.Ref).ToString().ToUpper();
                if (reverse) refNuc = Dna.Complement(refNuc);
                msgs.Add(new BalloonMessage("Ref : " + refNuc, SnpModel.COLOR_REF));
                // PloidFormat sets how many entries of VariablesChar are listed.
                for (int varN = 0; varN < snp.PloidFormat; varN++)
                {
                    string allele = snp.VariablesChar[varN].ToString().ToUpper();
                    if (reverse) allele = Dna.Complement(allele);
                    msgs.Add(new BalloonMessage($"A{varN + 1}  : {allele}", allele == refNuc ? SnpModel.COLOR_ALLELE_AS_REF : SnpModel.COLOR_ALLELE_AGAINST_REF));
                }
                return msgs;
            }
        }


        /// <summary>
        /// The last entry of indels is the reference sequence, and each value in indices points
        /// into indels. Returns one aligned pair per index, in the same order, which
        /// ListHighlightedAlleles reads by allele number. An allele that is the reference itself
        /// yields its first base twice with the flag true. Every other allele is aligned by
        /// AlignAllele, whose flag is always false.
        /// </summary>
        private static Tuple<ByteString[], bool>[] AlignedIndelsGroups(int[] indices, ByteString[] indels)
        {
            List<Tuple<ByteString[], bool>> aligns = new List<Tuple<ByteString[], bool>>();
            int refIndex = indels.Length - 1;
            for (int aIndex = 0; aIndex < indices.Length; aIndex++)
            {
                if (indices[aIndex] == refIndex)
                {
                    ByteString partial = indels[refIndex].Substring(0, 1);
                    aligns.Add(Tuple.Create(new[] { partial, partial }, true));
                }
                else
                {
                    aligns.Add(AlignAllele(indels[refIndex], indels[indices[aIndex]]));
                }
            }
            return aligns.ToArray();
        }

        /// <summary>
        /// Aligns one allele against the reference for display, returning the padded reference and
        /// the padded allele. Bracketed text in the allele is an insertion: its characters go to
        /// the allele column, the reference column gets '-', and the brackets are dropped. Example:
        /// reference AC with allele A[G]C gives A-C over AGC, and reference ACG with allele A gives
        /// ACG over A--. If the padded columns differ in length, the raw strings are returned
        /// instead.
        /// </summary>
        private static Tuple<ByteString[], bool> AlignAllele(ByteString reference, ByteString allele)
        {
            var vBuilder = new ByteStringBuilder(65536);
            var aBuilder = new ByteStringBuilder(65536);
            bool isGap = false;
            int ri = 0;
            int ai = 0;
            // The loop keeps going while either string has input left; an allele that ends first
            // (a deletion) is padded with '-'.
            while (ri < reference.Length || ai < allele.Length)
            {
                if (ai >= allele.Length && !isGap)
                {
                    aBuilder.Append('-');
                }
                else if (allele[ai] == '[')
                {
                    isGap = true;
                    ai++;
                    // The opening bracket is skipped, and the first inserted character is consumed
                    // in the same step.
                    aBuilder.Append(allele[ai++]);
                }
                else if (allele[ai] == ']')
                {
                    isGap = false;
                    ai++;
                    // The closing bracket produces no column, so the reference index must not
                    // advance here.
                    continue;
                }
                else
                {
                    aBuilder.Append(allele[ai++]);
                }
                // Inside an insertion the reference column gets a gap and ri stays put; otherwise
                // one reference base is consumed per column.
                if (isGap) vBuilder.Append('-');
                else vBuilder.Append(reference[ri++]);
            }
            if (vBuilder.Length != aBuilder.Length) return Tuple.Create(new[] { reference, allele }, false);
            return Tuple.Create(new ByteString[] { vBuilder, aBuilder }, false);
        }


        public override void RenderContents(ColPanelPaintRequest e)
        {
            Graphics g = e.Graphics;
            Rectangle screenRect = ScreenRect;
            // Font index for the label, capped at 3 and shrinking with the lane: a 15-pixel lane
            // uses index 3 and a 5-pixel lane uses index 1.
            int bigFont = Math.Min(3, screenRect.Height - 4);

            // An optional lane color is painted half transparent across the full width.
            if (laneModel.BackgroundColor != null)
                using (Brush brush = new SolidBrush(Color.FromArgb(128, laneModel.BackgroundColor.Value)))
                    g.FillRectangle(brush, 0, screenRect.Y, Width, screenRect.Height);

            if (isNameHighlighted)
                g.DrawLine(Pens.LightSteelBlue, 0, screenRect.Bottom, Width, screenRect.Bottom);

            if (!string.IsNullOrEmpty(LocalName))
            {
                // The label width is measured with font index 3 whatever bigFont is, and cached;
                // the rounded label uses half the lane height as its corner radius.
                if (nameLabelLength == 0)
                    nameLabelLength = g.MeasureString(LocalName, Globals.FontGenotypes[3]).Width;
                g.FillRoundRectangle(isNameHighlighted ? Brushes.DarkGray : Brushes.LightGray, Pens.LightGray, 0, screenRect.Y, (int)nameLabelLength, screenRect.Height, screenRect.Height/2);
                g.DrawString(LocalName, Globals.FontGenotypes[bigFont], Brushes.White, 0, screenRect.Y);
            }

            if (SnpAssayPosition > 0)
            {
                // Centers the 14-pixel marker on the nucleotide column: the local x of the
                // position plus half a nucleotide, minus 7 for the radius.
                float x = (float)(ParentContainer.FromModelToLocalX(SnpAssayPosition) + ParentContainer.PixPerNuc / 2.0);
                g.FillEllipse(Brushes.Yellow, x - 7, ScreenOffset.Y, 14, 14);
                g.DrawEllipse(Pens.Orange, x - 7, ScreenOffset.Y, 14, 14);
            }

            // Tile render arguments arrive in the paint request under the key sTA; without them
            // only the lane decoration is drawn.
            var tArgs = (TileRenderArgs)e["sTA"];
            if (tArgs != null) RenderSnps(e, tArgs);

            // The selection frame is drawn last so it stays on top of the SNP graphics.
            if(laneModel.IsSelected)
                g.RenderSelectionRectangle(0, ScreenOffset.Y, Width, LANE_HEIGHT);
        }

        /// <summary>
        /// Paints the SNPs of the visible tiles. Tiles not ready yet get a construction pattern.
        /// Ready tiles are drawn letter by letter with phase bars when zoomed in, or as blended
        /// color strips when zoomed out.
        /// </summary>
        private void RenderSnps(ColPanelPaintRequest e, TileRenderArgs tArgs)
        {
            Graphics g = e.Graphics;
            double pixPerNuc = e.PixPerNuc;
            Rectangle screenRect = ScreenRect;
            int offsetY = screenRect.Y;

            foreach(var ti in tArgs.TilesInRange.Where(ti=>!ti.Tile.IsReady))
            {
                Interval pixRange = ti.PixRange;
                // Clips the placeholder to the visible area. For a tile covering pixels 100 to 300
                // and a clip starting at 150 with width 400, left becomes 150 and width becomes
                // min(200 - 150 + 100, 400) = 150, so the placeholder still ends at 300.
                int left = Math.Max(pixRange.Left, (int)g.VisibleClipBounds.Left);
                int width = Math.Min(pixRange.Length - left + pixRange.Left, (int)g.VisibleClipBounds.Width);
                g.FillConstructionRectangle(new Rectangle(left, offsetY + BUSY_PADDING_Y, width, screenRect.Height - BUSY_PADDING_Y));
            }

            if (pixPerNuc >= 6) // Vertical bar
            {
                // Individual SNP graphics
                int xPhasedSnpGroupBegin = -1;
                int xPhasedSnpGroupEnd = -1;
                SnpModel.PhaseType phaseType = SnpModel.PhaseType.NotPhased;
                var notPhasedSnps = new List<int>();
                bool lineHightlighted = false;
                foreach (TileInfo info in tArgs.ReadyTilesInRange)
                {
                    var snpDetectionLane = (SnpTrackTile)info.Tile;

                    Interval snpRange;
                    foreach (SnpModel snp in GetSnps(tArgs, snpDetectionLane, out snpRange))
                    {
                        int xPos = ParentContainer.FromModelToLocalX(snp.Pos);
                        // SNPs left of the clipped range are not drawn, but phased ones seed,
                        // extend or restart the current group, so a bar can begin off-screen and
                        // run into view.
                        if (snp.Pos < snpRange.Left)
                        {
                            if (!snp.IsPhased) continue;

                            if (phaseType == SnpModel.PhaseType.NotPhased)
                            {
                                phaseType = snp.Phase;
                                xPhasedSnpGroupBegin = xPos;
                                xPhasedSnpGroupEnd = xPos;
                                continue;
                            }

                            if (snp.Phase == phaseType) xPhasedSnpGroupEnd = xPos;
                            else
                            {
                                xPhasedSnpGroupBegin = xPos;
                                xPhasedSnpGroupEnd = xPos;
                                phaseType = snp.Phase;
                            }

                            continue;
                        }

                        // SNPs right of the lane width are not drawn either. Phased ones of the
                        // current phase stretch the group toward the right edge. The tile's loop
                        // stops at the first SNP of another phase, or at once when no group is
                        // open.
                        if (xPos > Width)
                        {
                            if (phaseType == SnpModel.PhaseType.NotPhased)
                            {

                                break;
                            }

                            if (snp.IsPhased)
                            {
                                if (snp.Phase != phaseType) break;
                                xPhasedSnpGroupEnd = xPos;
                            }

                            continue;
                        }

                        var renderInfo = SnpRenderInfo.GetSnpInfo(snp);
                        byte colorInd = (byte)renderInfo.RenderIndex;

                        var sFormat = new StringFormat
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center
                        };
                        var rect = new RectangleF(xPos, offsetY, (float)pixPerNuc, screenRect.Height);
                        if (snp.IsIndel)
                        {
                            if (snpDetectionLane.GetLane(SnpLaneModel.DnaLibId) == null)
                                continue;

                            // Reference indels use the regular SNP font centered in the column;
                            // other indels use the indel font, shifted 4 pixels down.
                            if (snp.IsReference)
                                g.DrawString(snp.WildNuc.ToString(), Globals.FontSnp, SnpRenderInfo.RenderTextBrushes[colorInd],
                                    rect, sFormat);
                            else
                                g.DrawString(snp.WildNuc.ToString(), Globals.FontSnpIndel,
                                    SnpRenderInfo.RenderTextBrushes[colorInd],
                                    new RectangleF(xPos, offsetY + 4, (float)pixPerNuc, screenRect.Height), sFormat);
                        }
                        else
                        {
                            // Mixed calls flagged as deletions get an underline across the column
                            // in the call's color.
                            if (renderInfo.IsDel && renderInfo.RenderIndex == SnpRenderInfo.RenderIndices.Mix)
                            {
                                int underlinePos = offsetY + UNDERLINE_POS;
                                g.DrawLine(SnpRenderInfo.RenderPens[colorInd], xPos, underlinePos, xPos + (float)pixPerNuc,
                                    underlinePos);
                            }

                            g.DrawString(snp.WildNuc.ToString(), Globals.FontSnp, SnpRenderInfo.RenderTextBrushes[colorInd], rect, sFormat);
                        }

                        // Unphased SNPs are recorded only once a group exists; PaintPhasedSnpLine
                        // cuts them out of the bar and ignores those past its end.
                        if (!snp.IsPhased)
                        {
                            if(xPhasedSnpGroupEnd != -1) notPhasedSnps.Add(xPos);
                            continue;
                        }

                        if (phaseType == SnpModel.PhaseType.NotPhased)
                        {
                            phaseType = snp.Phase;
                            xPhasedSnpGroupBegin = xPos;
                            xPhasedSnpGroupEnd = xPos;
                        }
                        else if (snp.Phase == phaseType)
                        {
                            xPhasedSnpGroupEnd = xPos;
                        }
                        else
                        {
                            // A phase change closes the group: its bar is painted, and the new
                            // group starts at this SNP with an empty gap list and no highlight.
                            PaintPhasedSnpLine(e, xPhasedSnpGroupBegin, xPhasedSnpGroupEnd, phaseType, notPhasedSnps, lineHightlighted);
                            lineHightlighted = false;
                            xPhasedSnpGroupBegin = xPos;
                            xPhasedSnpGroupEnd = xPos;
                            phaseType = snp.Phase;
                            notPhasedSnps.Clear();
                        }

                        // Any drawn SNP at the highlighted position turns the whole bar of its
                        // group pink.
                        if (snp.Pos == highlightedSnpPos) lineHightlighted = true;
                    }
                }



                // Paints the group still open after the last tile; when no phased SNP was seen,
                // the start is still -1 and nothing is drawn.
                PaintPhasedSnpLine(e, xPhasedSnpGroupBegin, xPhasedSnpGroupEnd, phaseType, notPhasedSnps, lineHightlighted);
            }
            else // Horizontal bars
            {
                // Bars and heat map
                foreach (TileInfo info in tArgs.ReadyTilesInRange)
                {
                    var snpDetectionLane = (SnpTrackTile)info.Tile;
                    foreach (SnpPixelStrip snpStrip in SnpRenderUtils.GetSnpPixelStrips(GetSnps(tArgs, snpDetectionLane),
                        FromModelToLocalX))
                    {
                        // Each strip flags which palette colors occur in its pixel column, and the
                        // colors share opacity, so two colors are drawn at alpha 127 each and
                        // three at 85.
                        int colorCount = snpStrip.Colors.Count(c => c);
                        if (colorCount == 0) continue;

                        int alpha = 255 / colorCount;
                        for (int colorInd = 0; colorInd < snpStrip.Colors.Length; colorInd++)
                        {
                            if (snpStrip.Colors[colorInd])
                            {
                                int xPos = snpStrip.Pos;
                                // Each strip is at least one pixel wide and LANE_TICK_H pixels
                                // tall, scaled vertically by the request's ScaleY.
                                using (
                                    Brush brush =
                                        new SolidBrush(Color.FromArgb(alpha,
                                            SnpRenderInfo.HorizontalSnpRenderColors[colorInd])))
                                    g.FillRectangle(brush, xPos, offsetY,
                                        Math.Max(1, (float)pixPerNuc), LANE_TICK_H * e.ScaleY
                                        );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Float-returning wrapper over the container's conversion, in the form GetSnpPixelStrips
        /// takes as its position mapping.
        /// </summary>
        private float FromModelToLocalX(int nuc)
        {
            return ParentContainer.FromModelToLocalX(nuc);
        }

        /// <summary>
        /// Returns the SNPs of this lane's detection result in a tile, or none when the tile has no
        /// lane for DnaLibId. The out range is the overlap of the view and the tile, widened by 5
        /// nucleotides each side; the caller uses it to tell off-screen SNPs apart. The query
        /// reaches twice that range's length beyond both ends, so a 60-nucleotide range is queried
        /// 120 nucleotides further each way, letting phase groups extend past the edges.
        /// </summary>
        private IEnumerable<SnpModel> GetSnps(TileRenderArgs tArgs, SnpTrackTile tile, out Interval clippedNucRange)
        {
            var detectionResultTile = (SnpTileLane)tile.GetLane(SnpLaneModel.DnaLibId);
            clippedNucRange = new Interval();
            if (detectionResultTile == null) return Enumerable.Empty<SnpModel>();

            int start = Math.Max(tArgs.NucRange.Left, tile.NucRange.Left) - 5;
            int end = Math.Min(tArgs.NucRange.Right, tile.NucRange.Right) + 5;
            clippedNucRange = new Interval(start, end);
            Interval range = new Interval(start - 2 * clippedNucRange.Length, end + 2 * clippedNucRange.Length);
            return detectionResultTile.GetSnps(range);
        }

        private IEnumerable<SnpModel> GetSnps(TileRenderArgs tArgs, SnpTrackTile tile)
        {
            Interval clippedNucRange;
            return GetSnps(tArgs, tile, out clippedNucRange);
        }


        /// <summary>
        /// Draws a phase bar from xStart to one nucleotide past xEnd along the lane top, leaving
        /// holes at the x of unphased SNPs; pixPerNuc is truncated to whole pixels.
        /// </summary>
        private void PaintPhasedSnpLine(ColPanelPaintRequest e, int xStart, int xEnd, SnpModel.PhaseType phase, List<int> notPhasedSnps, bool highlightLine = false)
        {
            var g = e.Graphics;
            int pixPerNuc = (int)e.PixPerNuc;

            int phaseLineHeight = PHASED_LINE_HEIGHT;

            Rectangle screenRect = ScreenRect;
            int offsetY = screenRect.Y;

            Brush brush = highlightLine ?
                BrushPhaseHighlight :
                (phase == SnpModel.PhaseType.PhaseA ? BrushPhaseA : BrushPhaseB);

            int x = xStart;
            int e2 = xEnd + pixPerNuc;
            if (notPhasedSnps.Any())
            {
                if (xEnd > notPhasedSnps.First())
                {
                    // Each gap ends the current segment, which is drawn only if at least one
                    // nucleotide wide, and the next segment resumes one nucleotide after the gap.
                    // Example with xStart 0, xEnd 60, pixPerNuc 6 and gaps at 24 and 70: one
                    // segment covers 0 to 24, 70 is past the end, and the final segment covers 30
                    // to 66.
                    foreach (int xx in notPhasedSnps)
                    {
                        if (xx > xEnd) break;
                        e2 = xx;
                        if (e2 - x >= pixPerNuc)
                            g.FillRectangle(brush, new Rectangle(x, offsetY, e2 - x, phaseLineHeight));
                        x = xx + pixPerNuc;
                    }
                }
                e2 = xEnd + pixPerNuc;
                g.FillRectangle(brush, new Rectangle(x, offsetY, e2 - x, phaseLineHeight));
            }
            else
            {
                // A start of -1 means no phased SNP was seen, so there is no bar to draw.
                if (x != -1)
                    g.FillRectangle(brush, new Rectangle(x, offsetY, e2 - x, phaseLineHeight));
            }
        }
    }
}
