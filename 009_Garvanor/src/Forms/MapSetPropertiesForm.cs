/*
 * Shows a map set's properties and statistics in a dialog. On load, the form resolves its stores
 * through Hades and starts two background tasks. One task reads the properties from TreeStore. The
 * other gathers the maps and the count of Ns. Each task stores its result under dataLocker and
 * then updates the controls inside a UIThread callback. Both callbacks call ShowMapSetStatistics,
 * because the N percentage needs both results, and whichever task finishes last fills it in. The
 * Statistics tab charts map lengths as a histogram of at most 16 bins, on a linear or logarithmic
 * scale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Sequence;
using NorveRel.Plate;
using NorveRel.Tree;
using TorleNex.Chart;
using TorleNex.DevEx;
using DevExpress.XtraEditors.Controls;
using Garvanor.Common;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    public partial class MapSetPropertiesForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Keyed by chart item id, which is the bin's position plus one. UpdateMapChart fills it
        /// only for non-empty bins, and ChartToolTipHandler reads it.
        /// </summary>
        private readonly IDictionary<NumId, string> chartBinToolTipLabels = new Dictionary<NumId, string>();
        /// <summary>
        /// Taken around the background tasks' writes of propertiesDb and statistics. The UI-thread
        /// reads do not take it.
        /// </summary>
        private readonly object dataLocker = new object();

        /// <summary>
        /// Set only when the organism is shown as a link; the OpenLink handler ignores it while it
        /// is null or empty.
        /// </summary>
        private string formattedOrganismLink;

        /// <summary>
        /// Stays null until the properties task finishes; UpdateSpinner treats null as still
        /// loading on the Properties tab.
        /// </summary>
        private MapSetPropertiesDb propertiesDb;
        /// <summary>
        /// Stays null until LoadMapSetStatistics publishes a complete object, so the Statistics tab
        /// never sees a half-built one.
        /// </summary>
        private MapSetStatistics statistics;
        private ChartModelNormalized mapsChartModel;

        private NumId MapSetId { get; set; }

        private string DisplayText { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeStore TreeStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SequenceStore SequenceStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateStore PlateStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataStore DataStore { get; set; }

        /// <summary>
        /// Only stores the id and caption text. The store properties stay unset until the Load
        /// handler resolves them, so nothing here may touch them.
        /// </summary>
        public MapSetPropertiesForm(NumId mapSetId, string displayText)
        {
            InitializeComponent();

            MapSetId = mapSetId;
            DisplayText = displayText;

            // Tooltips come from chartBinToolTipLabels, which UpdateMapChart refills on every
            // rebuild.
            mapsBarChartControl.ToolTipHandler = ChartToolTipHandler;
            mapsBarChartControl.ChartStyle.VerticalAxisValueShowAsInt = true;
            mapsBarChartControl.ChartStyle.SkipOverlappingLabels = true;
        }

        private void ShowMapSet(MapSetPropertiesDb result)
        {
            // A null result leaves every property box blank; the statistics path still runs
            // separately.
            if (result == null)
            {
                return;
            }

            textBoxAccession.Text = result.Accession;
            textBoxMapSetName.Text = result.MapSetName;
            textBoxSource.Text = result.Source;
            textBoxMapType.Text = result.MapType;

            // The run memo is filled only for a valid RunId; otherwise it stays empty.
            if (result.RunId.IsValid)
            {
                textBoxRunDetails.Text = "RUN_ID:  " + result.RunId + Environment.NewLine
                                         + "DATE:    " + result.RunDate + Environment.NewLine
                                         + result.RunDescription;
            }

            // When both the link template and an alternative organism id exist, the organism is
            // shown as a hyperlink; otherwise it is shown as plain text.
            var onlineRepo = TreeStore.GetOrganismsLink();
            int columnIdx;
            if (string.IsNullOrEmpty(result.AlternativeOrganismId) || string.IsNullOrEmpty(onlineRepo))
            {
                textBoxOrgName.Text = result.Organism
                                      + (string.IsNullOrEmpty(result.Cultivar) ? "" : " (" + result.Cultivar + ")");
                textBoxOrgName.Visible = true;
                linkOrgName.Visible = false;
                // Both organism columns are 50% wide. Zeroing the hidden control's column, here
                // the link's, gives the visible control all the remaining width.
                columnIdx = layoutMain.GetColumn(linkOrgName);
            }
            else
            {
                // The "%s" in the template is replaced by the URL-encoded id. For example, the id
                // "a b" becomes "a+b".
                formattedOrganismLink = onlineRepo.Replace("%s", HttpUtility.UrlEncode(result.AlternativeOrganismId));
                linkOrgName.Text = result.Organism
                                   + (string.IsNullOrEmpty(result.Cultivar) ? "" : " (" + result.Cultivar + ")");
                linkOrgName.Visible = true;
                textBoxOrgName.Visible = false;
                columnIdx = layoutMain.GetColumn(textBoxOrgName);

                linkOrgName.ToolTip = formattedOrganismLink;
                linkOrgName.ToolTipIconType = DevExpress.Utils.ToolTipIconType.WindLogo;
            }

            // columnIdx always belongs to the control hidden in the chosen branch.
            layoutMain.ColumnStyles[columnIdx].Width = 0;

            textOrHtmlView.Text = string.IsNullOrWhiteSpace(result.MapSetDescription)
                ? ""
                : result.MapSetDescription.ConvertToDos();

            // The sequence-based rows appear only for base-pair maps. For any other distance unit,
            // the Statistics tab keeps only the map count and the chart.
            var isPhysical = result.DistanceUnit == DistanceUnitTypes.BP_DU;
            textBoxChromPerc.Visible = isPhysical;
            labelChromPerc.Visible = isPhysical;
            textBoxChromCount.Visible = isPhysical;
            labelChromCount.Visible = isPhysical;
            textBoxPolyNPerc.Visible = isPhysical;
            labelPolyNPerc.Visible = isPhysical;
            labelTotalSeqLength.Visible = isPhysical;
            textBoxTotalSeqLength.Visible = isPhysical;

            // The share of the sequence length in chromosome maps. Example: 3,000 bp of chromosomes
            // out of 4,000 bp gives "75.000%"; no length gives an empty box instead of dividing by
            // zero.
            textBoxChromPerc.Text = result.MapsLength > 0
                ? $"{result.ChromosomeMapsLength * 100.0 / result.MapsLength:N3}%"
                : string.Empty;
            // N0 adds group separators with no decimals. For example, 1234567 shows as "1,234,567"
            // under an en-US culture.
            textBoxChromCount.Text = $"{result.ChromosomeMapsCount:N0}";

            textBoxTotalSeqLength.Text = $"{result.MapsLength:N0}";
            textBoxTotalMapsNum.Text = $"{result.MapsCount:N0}";
        }

        /// <summary>
        /// Setting Handled stops the editor's own link handling, and a URL is opened only after
        /// ShowMapSet has built one.
        /// </summary>
        private void linkOrgName_OpenLink(object sender, OpenLinkEventArgs e)
        {
            e.Handled = true;
            if (!string.IsNullOrEmpty(formattedOrganismLink))
            {
                System.Diagnostics.Process.Start(formattedOrganismLink);
            }
        }

        private void MapSetPropertiesForm_Load(object sender, EventArgs e)
        {
            // The stores must be resolved before the tasks below start, because both tasks call
            // into them.
            TreeStore = Hades.Get<TreeStore>(this);
            SequenceStore = Hades.Get<SequenceStore>(this);
            PlateStore = Hades.Get<PlateStore>(this);
            DataStore = Hades.Get<IDataStore>(this);

            Text = $"{DisplayText} - Properties";
            textBoxMapSetId.Text = MapSetId.ToString();
            // Selects the linear scale; UpdateMapChart reads this index on every rebuild.
            chartModeRadioGroup.SelectedIndex = 0;

            spinner.Visible = true;
            // The two tasks run independently and in either order. The spinner stays visible until
            // the current tab's data is present.
            Task.Run(() =>
            {
                var result = TreeStore.GetMapSetProperties(MapSetId);
                lock (dataLocker)
                {
                    propertiesDb = result;
                }

                this.UIThread(() =>
                {
                    ShowMapSet(propertiesDb);
                    ShowMapSetStatistics();

                    UpdateSpinner();
                });
            });

            Task.Run(() =>
            {
                LoadMapSetStatistics();
                this.UIThread(() =>
                {
                    ShowMapSetStatistics();
                    UpdateSpinner();
                });
            });
        }

        private void LoadMapSetStatistics()
        {
            // The list is wrapped in a new statistics object that is published only at the end.
            var mapsForThisMapSetTask = PlateStore.GetMapsForMapSet(MapSetId, null, false);

            var newStatistics = new MapSetStatistics
            {
                MapItemList = mapsForThisMapSetTask
            };

            // The stored "N_COUNT" qualifier is preferred. If it is missing or not a whole number,
            // the count is summed from the GC histograms instead, unless IsGcAvailable reports
            // false.
            var qNeedToFallbackToSeq = true;
            var nCount = TreeStore.GetMapSetQualifier(MapSetId, "N_COUNT");
            if (!string.IsNullOrEmpty(nCount)
                && long.TryParse(nCount, out var result))
            {
                newStatistics.NCount = result;
                qNeedToFallbackToSeq = false;
            }

            if (qNeedToFallbackToSeq && SequenceStore.IsGcAvailable() != false)
            {
                result = 0;
                // foundAny keeps NCount null when no histogram exists, so the percentage stays
                // blank instead of showing 0%. For example, histograms with 10 and 5 Ns give 15.
                var foundAny = false;
                var mapSetGcStatsHistogramList = SequenceStore.GetGcHistogramsForMapSet(MapSetId, true);
                foreach (var seqGcStatHistoListItem in mapSetGcStatsHistogramList)
                {
                    if (seqGcStatHistoListItem?.Histogram != null)
                    {
                        foundAny = true;
                        result += seqGcStatHistoListItem.Histogram.TotalNCount;
                    }
                }

                if (foundAny)
                {
                    newStatistics.NCount = result;
                }
            }

            lock (dataLocker)
            {
                statistics = newStatistics;
            }
        }

        private void ShowMapSetStatistics()
        {
            // Shown only once both results are in and the length is positive. For example, 200 Ns
            // over 4000 bp gives "5.00%" under an en-US culture.
            textBoxPolyNPerc.Text = statistics?.NCount != null
                                    && propertiesDb?.MapsLength > 0
                ? $"{statistics.NCount.Value * 100f / propertiesDb.MapsLength:N}%"
                : string.Empty;

            UpdateMapChart();
        }

        /// <summary>
        /// Truncates toward zero to the given number of significant digits. For example, 12345 with
        /// 2 digits drops digits while counting tens: 1234, 123, 12, giving 12000. For 0.0456 with
        /// 1 digit, it scales up to 4.56 with a multiplier of 100, giving 0.04.
        /// </summary>
        private static double LeaveSignificantDigits(double numIn, int digitsNum)
        {
            var retVal = Math.Sign(numIn);
            var num = Math.Abs(numIn);
            if (num > 1)
            {
                var nInt = (int)num;
                var divider = 1;
                var downLimit = 10;
                for (var i = 1; i < digitsNum; i++)
                {
                    downLimit *= 10;
                }

                while (nInt >= downLimit)
                {
                    nInt /= 10;
                    divider *= 10;
                }

                return retVal * nInt * divider;
            }

            if (num == 0)
            {
                return 0;
            }

            var nFrac = num;
            var multiplier = 1;
            var downLimitFrac = 1.0;
            for (var i = 1; i < digitsNum; i++)
            {
                downLimitFrac *= 0.1;
            }

            while (nFrac < downLimitFrac)
            {
                nFrac *= 10;
                multiplier *= 10;
            }

            return retVal * Math.Floor(nFrac) / multiplier;
        }

        /// <summary>
        /// Returns the power of ten at or below num. For example, 3000 gives 1000, and 0.04 gives
        /// log10 -1.39, floored to -2, giving 0.01.
        /// </summary>
        private static double GetNumberBase(double num)
        {
            int power = (int)Math.Floor(Math.Log10(num));

            if (power < 0)
            {
                return 1 / Math.Pow(10, -power);
            }

            return Math.Pow(10, power);
        }

        /// <summary>
        /// Bins are pre-filled with zero so empty ranges still get a bar. A map's bin is its offset
        /// from minLength divided by binSize, truncated. For example, with min 1000 and size 250, a
        /// length of 1600 lands in bin 2.
        /// </summary>
        private IDictionary<int, int> CreateHistogram(IList<MapGridViewItem> mapList, double minLength, double maxLength,
                double binSize)
        {
            var binsCount = (int)Math.Ceiling((maxLength - minLength) / binSize);
            var retVal = new SafeDictionary<int, int>();

            for (var i = 0; i < binsCount; i++)
            {
                retVal[i] = 0;
            }

            foreach (var map in mapList)
            {
                var index = (int)((map.GetLength() - minLength) / binSize);
                retVal[index]++;
            }

            return retVal;
        }

        private void UpdateMapChart()
        {
            // For base-pair maps, labels use "bp" with one decimal; otherwise they use "cM" with
            // two.
            var binToPhysicalDist = propertiesDb?.DistanceUnit == DistanceUnitTypes.BP_DU;

            chartBinToolTipLabels.Clear();

            if (statistics?.MapItemList != null && statistics.MapItemList.Maps.Count > 0)
            {
                var minLengthInUnits = statistics.MapItemList.Maps.Min(m => m.GetLength());
                var maxLengthInUnits = statistics.MapItemList.Maps.Max(m => m.GetLength());

                minLengthInUnits = LeaveSignificantDigits(minLengthInUnits, 2);
                const int binsNum = 16;
                double binSize = LeaveSignificantDigits((maxLengthInUnits - minLengthInUnits) / binsNum, 1);
                var numberBase = GetNumberBase(binSize);
                IDictionary<int, int> binToCountDict;
                // Widens the bins by one power of ten until 16 or fewer keys remain. For example,
                // lengths from 1234 to 98765 give a minimum of 1200 and a size of 6000, which
                // makes 17 bins. Adding 1000 gives a size of 7000, which makes 14 bins.
                while (true)
                {
                    binToCountDict = CreateHistogram(statistics.MapItemList.Maps, minLengthInUnits, maxLengthInUnits,
                            binSize);
                    if (binToCountDict.Keys.Count <= binsNum)
                    {
                        break;
                    }

                    binSize += numberBase;
                }

                var parsedHist = binToCountDict
                        .OrderBy(x => x.Key)
                        .ToList();

                var physUnitLabel = binToPhysicalDist ? "bp" : "cM";

                var itemList = new List<ChartModelValue<float>>();

                for (var i = 0; i < parsedHist.Count; i++)
                {
                    var kvp = parsedHist[i];
                    // Ids start at 1, and the tooltip dictionary is keyed by the same ids.
                    var itemId = new NumId(i + 1);
                    var labelTxt = default(string);
                    // Empty bins get neither a label nor a tooltip.
                    if (kvp.Value != 0)
                    {
                        var binStart = minLengthInUnits + kvp.Key * binSize;
                        var binEnd = binStart + binSize;
                        var binStartString = binStart.ToShortNumberString(binToPhysicalDist ? 1 : 2);
                        var binEndString = binEnd.ToShortNumberString(binToPhysicalDist ? 1 : 2);

                        // The bar label shows only the bin's upper bound; the tooltip shows the
                        // full range.
                        labelTxt = binEndString + physUnitLabel;
                        chartBinToolTipLabels.Add(itemId, $"{binStartString} - {binEndString} {physUnitLabel}");
                    }

                    itemList.Add(new ChartModelValue<float>(itemId, kvp.Value, labelTxt));
                }

                // Index 0 is linear; any other index, including -1, selects the logarithmic model.
                if (chartModeRadioGroup.SelectedIndex == 0)
                {
                    mapsChartModel = new ChartModelLinearNormalized(itemList);
                }
                else
                {
                    mapsChartModel = new ChartModelLogarithmicNormalized(itemList);
                }

                chartModeRadioGroup.Enabled = true;
            }
            else
            {
                // With no maps, or before the statistics load, the chart is cleared and the scale
                // switch is disabled.
                chartModeRadioGroup.Enabled = false;
                mapsChartModel = null;
            }

            mapsBarChartControl.Model = mapsChartModel;
        }

        /// <summary>
        /// Called after each task's UI update and on every tab change, so the spinner reflects only
        /// the tab being viewed.
        /// </summary>
        private void UpdateSpinner()
        {
            if (xtraTabMain.SelectedTabPage == xtraTabPageMain)
            {
                spinner.Visible = propertiesDb == null;
            }
            else if (xtraTabMain.SelectedTabPage == xtraTabPageStats)
            {
                spinner.Visible = statistics == null;
            }
            else
            {
                spinner.Visible = false;
            }
        }

        private string ChartToolTipHandler(BarChart barChart, NumId itemId)
        {
            // Returns null for empty bins, which have no entry.
            if (chartBinToolTipLabels.TryGetValue(itemId, out var result))
            {
                return result;
            }

            return null;
        }

        private void xtraTabMain_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            UpdateSpinner();
        }

        private void chartModeRadioGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the scale rebuilds the whole histogram and model from the stored
            // statistics.
            UpdateMapChart();
        }

        private class MapSetStatistics
        {
            public MapItemList MapItemList;

            /// <summary>
            /// Null means the N count is unknown, and the Ns percentage box stays empty.
            /// </summary>
            public long? NCount { get; set; }
        }
    }
}
