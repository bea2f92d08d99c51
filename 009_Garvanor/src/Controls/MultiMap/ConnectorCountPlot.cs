/*
 * Shows the total connector count for one pair of variety lines as a number centred in its plot
 * cell. Setting Clusters or Points recomputes the total through MultiMapUtils from both
 * collections, formats the display text and discards the cached text size. Paint fills the
 * background, then measures the text once and caches its size until the count or the font changes.
 * ConnectorCounts packages the two lines' feature counts with the current total.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.GUI;
using Qualara.Statistics.Clustering;
using NorveRel.MultiMap;
using TorleNex.GraphicsDX;
using TorleNex.MatrixChart;

namespace Garvanor.Controls.MultiMap
{
    public class ConnectorCountPlot : PlotCell, IRelatedLineCell
    {
        public IVarietyLine ReferenceLine { get; private set; }
        public IVarietyLine ConnectedLine { get; private set; }
        /// <summary>
        /// Kept in step with totalPointCountText and textSize by FormatPointCount; nothing else
        /// writes it after construction.
        /// </summary>
        private int totalPointCount;
        private string totalPointCountText;
        /// <summary>
        /// Cached measured size of the count text; Size.Empty means it must be measured again on
        /// the next Paint.
        /// </summary>
        private Size textSize;

        public ConnectorCountPlot (
            IVarietyLine referenceLine,
            IVarietyLine connectedLine )
        {
            ReferenceLine = referenceLine;
            ConnectedLine = connectedLine;
            totalPointCount = 0;
            textSize        = Size.Empty;
            _textFont       = MultiPlot.DEFAULT_HEADER_FONT;
        }

        private IReadOnlyCollection<IPointCluster<ILineConnector>> _clusters;

        public IReadOnlyCollection<IPointCluster<ILineConnector>> Clusters
        {
            get { return _clusters; }
            set
            {
                _clusters = value;
                FormatPointCount();
            }
        }

        private IReadOnlyCollection<ILineConnector> _points;

        public IReadOnlyCollection<ILineConnector> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                FormatPointCount();
            }
        }

        public int TotalPointCount
        {
            get { return totalPointCount; }
        }

        /// <summary>
        /// A missing line reports a feature count of 0, and the same total is passed for both of
        /// the last two arguments.
        /// </summary>
        public ConnectorCounts ConnectorCounts
        {
            get
            {
                return new ConnectorCounts (
                    ReferenceLine?.FeatureCount ?? 0,
                    ConnectedLine?.FeatureCount ?? 0,
                    totalPointCount,
                    totalPointCount );
            }
        }

        private void FormatPointCount ()
        {
            totalPointCount     = MultiMapUtils.CalculateTotalPointCount ( _clusters, _points );
            // A zero total gives empty text, which makes Paint draw only the background; otherwise
            // N0 adds group separators and no decimals.
            totalPointCountText = totalPointCount == 0 ? string.Empty : totalPointCount.ToString ( "N0" );
            textSize            = Size.Empty;
        }

        #region Render

        public IColorListDX ClusterColors { get; set; }

        private Font _textFont;

        public Font TextFont
        {
            get { return _textFont; }
            set
            {
                _textFont = value;
                textSize  = Size.Empty;
            }
        }

        public MultiMapColors MultiMapColors { get; set; }

        public override void Paint ( GraphicsDX g, Rectangle screenRect, bool forceOffScreen )
        {
            // Without colours nothing is drawn at all, not even the background.
            if (MultiMapColors == null) { return; }
            g.FillRectangle ( MultiMapColors.ConnectorCountBackColor, screenRect );

            if (string.IsNullOrEmpty ( totalPointCountText )) { return; }

            if (textSize.IsEmpty)
            {
                SizeF measuredSize = g.MeasureString ( totalPointCountText, _textFont );
                // One pixel is added before rounding, so a measured width of 23.4 becomes 24.
                textSize = new Size ( (int)Math.Round ( measuredSize.Width + 1f ), (int)Math.Round ( measuredSize.Height + 1f ) );
            }
            using (g.TemporarilyClipTo ( screenRect ))
            {
                Point c = screenRect.Center ();
                // Integer halving centres the cached size on the cell centre, so a 24-pixel-wide
                // text centred at X 100 starts at X 88.
                g.DrawString ( totalPointCountText, TextFont, MultiMapColors.ConnectorCountTextColor, c.X - textSize.Width / 2, c.Y - textSize.Height / 2 );
            }
        }

        #endregion
    }
}
