/*
 * Loads SNP marker data for one sequence interval through a SnpMarkerIntervalDataController and
 * shows it in a grid with fixed Position/Ref/Alt/Name columns and one column per sample lane. Each
 * marker becomes a row wrapper in one of three forms: plain text, RTF-coloured alleles, or
 * per-allele dosage counts. The Shown handler hands lanes, range, tile provider and sequence to
 * the controller, and its BusyStateChanged events rebuild the rows. Format and show-reference
 * changes rebuild through updateGridExecutor and then rerun SetupFields, which also fills
 * genotypeKeys for the cell handlers and the .xlsx export. The rows can be copied to the clipboard
 * or saved as .tsv, .csv or .xlsx.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClosedXML.Excel;
using Qualara;
using Qualara.Common;
using Qualara.Common.Excel;
using Qualara.DataStore;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.SnpModels;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Snp;

namespace Garvanor.Forms
{
    public class ExportSnpsForm : XtraForm
    {
        /// <summary>
        /// Dosage cell backgrounds, used by both grid painting and the .xlsx export: values "1" to
        /// "4" each get their own colour, and any other value, including "0" and empty, gets
        /// COLOR_DOSAGE_0.
        /// </summary>
        private static Color COLOR_DOSAGE_0 = Color.White;
        private static Color COLOR_DOSAGE_1 = Color.CadetBlue;
        private static Color COLOR_DOSAGE_2 = Color.SpringGreen;
        private static Color COLOR_DOSAGE_3 = Color.Olive;
        private static Color COLOR_DOSAGE_4 = Color.Red;
        /// <summary>
        /// Applied only to sample columns, by grid_CellStyleHandler.
        /// </summary>
        private static Font GRID_FONT = new Font(FontFamily.GenericMonospace, 8.75F);

        /// <summary>
        /// Supplies the SnpMarkerData rows and raises the busy and exception events handled below;
        /// it is disposed when the form closes.
        /// </summary>
        private readonly SnpMarkerIntervalDataController controller;

        /// <summary>
        /// Backing field for ViewFormat. radioViewFormat_EditValueChanged parses straight into it,
        /// so the setter and its write to the radio group are bypassed there.
        /// </summary>
        private ViewFormatEnum _viewFormat;

        /// <summary>
        /// True when at least one marker track was passed in; it enables the track drop-down and is
        /// passed to the Name field in SetupFields.
        /// </summary>
        private bool showMarkerControls = false;

        /// <summary>
        /// snpData holds every wrapper from the last rebuild, and filteredSnpData holds only those
        /// with marker names. The grid shows one of the two lists, and both are refilled and
        /// switched under SyncRoot.
        /// </summary>
        private readonly IList<SnpMarkerDataWrapper> snpData;
        private readonly IList<SnpMarkerDataWrapper> filteredSnpData;

        /// <summary>
        /// Both executors toggle the grid spinner while they run; updateGridExecutor rebuilds rows,
        /// exportExecutor writes files.
        /// </summary>
        private readonly SingleTaskExecutor<LoadGridArgs, Boolean> updateGridExecutor;
        private readonly SingleTaskExecutor<string, bool> exportExecutor;
        /// <summary>
        /// Genotype key strings of the sample lanes in lane order, rebuilt by SetupFields; they
        /// double as the property names of the sample columns.
        /// </summary>
        private IList<string> genotypeKeys;

        /// <summary>
        /// Base row object. The grid binds its fixed columns to these properties by name and its
        /// sample columns to the string indexer over workingGenotypeSnps, which each subclass
        /// constructor fills. Equality and hash use only the wrapped SnpMarkerData, so two dosage
        /// rows for the same marker with different Alt compare equal.
        /// </summary>
        private class SnpMarkerDataWrapper
            : IEquatable<SnpMarkerDataWrapper>
        {
            public readonly SnpMarkerData snpMarkerData;

            /// <summary>
            /// Maps a genotype key string to the cell text for that sample; its format depends on
            /// the subclass that fills it.
            /// </summary>
            protected IDictionary<string, string> workingGenotypeSnps;

            [UsedImplicitly]
            public int PositionDisplay => snpMarkerData.Position + 1;

            /// <summary>
            /// UpdateSnpData uses the emptiness of this value to decide which rows go into
            /// filteredSnpData.
            /// </summary>
            public string DisplayMarkerNames => snpMarkerData.MarkerNames == null ? string.Empty : snpMarkerData.MarkerNames.JoinString(", ");

            [UsedImplicitly]
            public string Reference { get; set; }
            [UsedImplicitly]
            public string Alt { get; set; }

            public SnpMarkerDataWrapper(SnpMarkerData snpMarkerData)
            {
                this.snpMarkerData = snpMarkerData;
            }

            /// <summary>
            /// Collects, for each reference string reported by any sample, the distinct alleles
            /// seen under it, then makes one dosage row per (reference, allele) pair whose allele
            /// differs from the reference. Example: samples "A:A/G" and "A:G|T" give reference A
            /// with {A, G, T}, so two rows are made, A→G and A→T. Every genotype value is expected
            /// in the form ref:alleles. A marker whose alleles all equal their reference yields no
            /// rows.
            /// </summary>
            public static IList<SnpMarkerDataDosageWrapper> SplitIntoAllelesSnpWrapper(
                SnpMarkerData snpMarkerData)
            {
                var dosageReferences = new Dictionary<string, HashSet<string>>();
                foreach (KeyValuePair<GenotypeKey, string> sampleSnp in snpMarkerData.GenotypeSnps)
                {
                    var snpParts = ParseSnpString(sampleSnp.Value);

                    var reference = snpParts.Item1;
                    var alts = snpParts.Item2;

                    // Alleles are grouped under the reference their own sample reported, so
                    // samples with different reference strings produce separate groups.
                    if (!dosageReferences.ContainsKey(reference))
                    {
                        dosageReferences[reference] = new HashSet<string>();
                    }

                    foreach (var alt in alts)
                    {
                        dosageReferences[reference].Add(alt);
                    }
                }

                var result = new List<SnpMarkerDataDosageWrapper>();
                foreach (var reference in dosageReferences)
                {
                    foreach (var alt in reference.Value)
                    {
                        // No row is made for an allele equal to its reference, so reference copies
                        // are never counted as a dosage row.
                        if (reference.Key == alt)
                        {
                            continue;
                        }

                        result.Add(new SnpMarkerDataDosageWrapper(snpMarkerData, reference.Key, alt));
                    }
                }

                return result;
            }

            private static string GetRefFromSnpString(string snpString)
            {
                if (string.IsNullOrEmpty(snpString))
                {
                    return null;
                }

                var snpParts = snpString.Split(':');
                if (snpParts.Count() < 2)
                {
                    return null;
                }

                return snpParts[0];
            }

            public static Tuple<string, string[]> ParseSnpString(string snpString)
            {
                var allelesSepa = ' ';
                return ParseSnpString(snpString, out allelesSepa);
            }

            /// <summary>
            /// Splits "ref:alleles" at ':' and splits the allele part at '|' if the whole string
            /// contains one, otherwise at '/'. Example: "AT:A|ATT" gives ("AT", ["A", "ATT"]) with
            /// separator '|'. It returns null for null or empty input and for input without ':';
            /// any parts after a second ':' are ignored.
            /// </summary>
            public static Tuple<string, string[]> ParseSnpString(string snpString, out char allelesSepa)
            {
                allelesSepa = ' ';
                if (string.IsNullOrEmpty(snpString))
                {
                    return null;
                }

                allelesSepa = snpString.Contains('|') ? '|' : '/';

                var snpParts = snpString.Split(':');
                if (snpParts.Count() < 2)
                {
                    return null;
                }

                return new Tuple<string, string[]>(snpParts[0], snpParts[1].Split(allelesSepa));
            }

            /// <summary>
            /// Compares only the wrapped marker data, and expects a non-null argument, as the
            /// object overload below ensures.
            /// </summary>
            public bool Equals(SnpMarkerDataWrapper other)
            {
                return this.snpMarkerData.Equals(other.snpMarkerData);
            }

            /// <summary>
            /// Also used directly by the .xlsx export, which passes genotype key strings from
            /// genotypeKeys.
            /// </summary>
            [UsedImplicitly]
            public bool TryGetValue(string genotypeKeyString, out string snp)
            {
                return this.workingGenotypeSnps.TryGetValue(genotypeKeyString, out snp);
            }

            /// <summary>
            /// The grid and the .tsv export read a sample column through this string indexer.
            /// </summary>
            [UsedImplicitly]
            public string this[string genotypeKeyString] => TryGetValue(genotypeKeyString, out var snp) ? snp : null;

            public override bool Equals(Object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return (obj is SnpMarkerDataWrapper) && this.Equals((SnpMarkerDataWrapper)obj);
            }

            /// <summary>
            /// Matches Equals by hashing the same wrapped object.
            /// </summary>
            public override int GetHashCode()
            {
                return this.snpMarkerData.GetHashCode();
            }
        }

        /// <summary>
        /// Text-view row: each sample cell holds the genotype string, shortened for simple SNPs
        /// unless "Show reference for every SNP" is checked.
        /// </summary>
        private class SnpMarkerDataTextWrapper
            : SnpMarkerDataWrapper
        {
            private readonly bool showRefForSimpleSnp;

            public SnpMarkerDataTextWrapper(SnpMarkerData snpMarkerData, bool showRefForSimpleSnp)
                : base(snpMarkerData)
            {
                this.showRefForSimpleSnp = showRefForSimpleSnp;
                this.Reference = snpMarkerData.ReferenceNuc;
                this.workingGenotypeSnps = new Dictionary<string, string>(snpMarkerData.GenotypeSnps.ToDictionary(
                    kvp => kvp.Key.ToKeyString(),
                    kvp => ShowSnp(kvp.Value)));
            }

            /// <summary>
            /// With show-reference on, the raw string is returned. Otherwise a simple SNP
            /// (one-character reference and every allele one character) returns only the allele
            /// part: "A:A/G" becomes "A/G". Anything else returns the whole string with '[' and ']'
            /// removed. The input must contain ':', since the second part is indexed directly.
            /// </summary>
            private string ShowSnp(string snpString)
            {
                if (this.showRefForSimpleSnp)
                {
                    return snpString;
                }

                string[] snpParts = snpString.Split(':');
                string reference = snpParts[0];
                char snpSepa = snpString.Contains('|') ? '|' : '/';
                var alts = snpParts[1].Split(snpSepa);

                bool isSimpleSnp = (1 == reference.Length);
                foreach (var altAllele in alts)
                {
                    if (1 < altAllele.Length)
                    {
                        isSimpleSnp = false;
                        break;
                    }
                }

                if (isSimpleSnp)
                {
                    return snpParts[1];
                }

                return snpString.Replace("[", "").Replace("]", "");
            }
        }

        /// <summary>
        /// RTF-view row. Each cell is a small RTF document whose colour table defines \cf1 black,
        /// \cf2 blue and \cf3 red. The reference is blue, characters that differ from it are red,
        /// and matching characters and separators are black.
        /// </summary>
        private class SnpMarkerDataRtfWrapper
            : SnpMarkerDataWrapper
        {
            private const string RTF_TABLECOLOR_HEADER = @"{\rtf1\ansi\deff0{\colortbl;\red0\green0\blue0;\red0\green0\blue255;\red255\green0\blue0;}";
            private const string RTF_TABLECOLOR_FOOTER = @"}";
            private const string COMMON_COLOR = @"\cf1";
            private const string REF_COLOR = @"\cf2";
            private const string ANTIREF_COLOR = @"\cf3";

            private readonly bool showRefForSimpleSnp;

            public SnpMarkerDataRtfWrapper(SnpMarkerData snpMarkerData, bool showRefForSimpleSnp)
                : base(snpMarkerData)
            {
                this.showRefForSimpleSnp = showRefForSimpleSnp;
                this.Reference = snpMarkerData.ReferenceNuc;
                this.workingGenotypeSnps = new Dictionary<string, string>(snpMarkerData.GenotypeSnps.ToDictionary(
                    kvp => kvp.Key.ToKeyString(),
                    kvp => PaintSnp(kvp.Value)));
            }

            /// <summary>
            /// Writes the reference in blue, then a black ':', then each allele coloured by
            /// ColorizeAllele with black separators between them. For a simple SNP with
            /// show-reference off, the "ref:" prefix is discarded and only a blue code is kept.
            /// Trace for "A:A/G": "\cf2" + "\cf2A" + "\cf1/" + "\cf3G", so A is blue, '/' black and
            /// G red. Brackets are removed only after colouring, and the result is wrapped in the
            /// header and footer.
            /// </summary>
            private string PaintSnp(string snpString)
            {
                char allelesSepa;
                var snpParts = ParseSnpString(snpString, out allelesSepa);
                var reference = snpParts.Item1;
                var snpAlts = snpParts.Item2;

                var rtf = REF_COLOR + reference;
                rtf += COMMON_COLOR + ":";

                if (!showRefForSimpleSnp)
                {
                    // check simple SNP
                    bool isSimpleSnp = 1 == reference.Length;
                    foreach (string altAllele in snpAlts)
                    {
                        if (altAllele.Length > 1)
                        {
                            isSimpleSnp = false;
                            break;
                        }
                    }

                    if (isSimpleSnp)
                    {
                        rtf = REF_COLOR;
                    }
                }

                for (int i = 0; i < snpAlts.Length; i++)
                {
                    if (0 != i)
                    {
                        rtf += (COMMON_COLOR + allelesSepa);
                    }

                    rtf += ColorizeAllele(reference, snpAlts[i]);
                }

                return RTF_TABLECOLOR_HEADER +
                    rtf.Replace("[", "").Replace("]", "") +
                    RTF_TABLECOLOR_FOOTER;
            }

            /// <summary>
            /// An allele equal to the reference comes back whole in blue. Otherwise the allele is
            /// walked against a cursor into the reference. A matching character switches to black
            /// and advances the cursor. '[' switches to red and starts a block, and ']' ends it. A
            /// mismatch outside a block is red and advances the cursor like a substitution, while
            /// inside a block it leaves the cursor alone. Characters past the end of the reference
            /// are red. Example ("AC", "AG"): 'A' matches with no code, then 'G' gives "\cf3G", so
            /// the result is "A\cf3G".
            /// </summary>
            private string ColorizeAllele(string @ref, string allele)
            {
                if (@ref == allele)
                {
                    return REF_COLOR + allele;
                }

                int totalLength = 0;
                int refPos = 0;
                StringBuilder rtf = new StringBuilder();

                bool isCommon = true;
                bool isInDelOrBlock = false;

                foreach (var c in allele)
                {
                    // Past the end of the reference, everything is extra sequence and stays red.
                    if (refPos >= @ref.Length)
                    {
                        if (isCommon)
                        {
                            isCommon = false;
                            rtf.Append(ANTIREF_COLOR);
                        }

                        totalLength++;
                        rtf.Append(c);
                    }
                    else
                    {
                        // A match is tested before the bracket cases, so inside a block a
                        // character equal to the next reference character still counts as common.
                        if (c == @ref[refPos])
                        {
                            if (!isCommon)
                            {
                                isCommon = true;
                                rtf.Append(COMMON_COLOR);
                            }

                            refPos++;
                            totalLength++;
                        }
                        else if (c == '[')
                        {
                            isInDelOrBlock = true;
                            if (isCommon)
                            {
                                isCommon = false;
                                rtf.Append(ANTIREF_COLOR);
                            }
                        }
                        else if (c == ']')
                        {
                            isInDelOrBlock = false;
                        }
                        else
                        {
                            // unmatched char
                            if (!isInDelOrBlock)
                            {
                                if (isCommon)
                                {
                                    isCommon = false;
                                    rtf.Append(ANTIREF_COLOR);
                                }

                                refPos++;
                            }

                            totalLength++;
                        }

                        // Bracket characters are copied too; PaintSnp strips them afterwards.
                        rtf.Append(c);
                    }
                }

                return rtf.ToString();
            }

            /// <summary>The text of an RTF cell made by PaintSnp: its header, footer and colour codes removed.</summary>
            private static string ToText(string snp) => snp?.Replace(RTF_TABLECOLOR_HEADER, "").Replace(RTF_TABLECOLOR_FOOTER, "").Replace(COMMON_COLOR, "").Replace(REF_COLOR, "").Replace(ANTIREF_COLOR, "");

            /// <summary>This row with its cells' text in place of their RTF, as the .tsv and .csv export writes it.</summary>
            public SnpMarkerDataWrapper AsText() => new SnpMarkerDataRtfWrapper(snpMarkerData, showRefForSimpleSnp) { workingGenotypeSnps = workingGenotypeSnps.ToDictionary(kvp => kvp.Key, kvp => ToText(kvp.Value)) };

            /// <summary>
            /// Excel counterparts of the three RTF colour codes, in the same order: black, blue,
            /// red.
            /// </summary>
            private static XLColor COMMON_XLCOLOR = XLColor.FromColor(Color.Black);
            private static XLColor RTF_XLCOLOR = XLColor.FromColor(Color.Blue);
            private static XLColor ANTIREF_XLCOLOR = XLColor.FromColor(Color.Red);

            /// <summary>
            /// Writes the cell's plain text first, then recolours it run by run. The RTF body is
            /// split at the black code, then at the blue code, then at the red code. A piece after
            /// a red code is red, a piece after a blue code is blue, and other pieces are black.
            /// Piece lengths advance the text offset, so the string must be shaped like PaintSnp
            /// output. Trace for "A:A/G" with show-reference off: plain text "A/G", 'A' at 0 blue,
            /// '/' at 1 black, 'G' at 2 red.
            /// </summary>
            public static void UpdateCellWithRtfString(string snp, ref IXLCell cell)
            {
                var workingSnp = snp?.Replace(RTF_TABLECOLOR_HEADER, "").Replace(RTF_TABLECOLOR_FOOTER, "");
                var plainText = ToText(snp);
                cell.SetValue(plainText);

                // Null or empty genotype text leaves an empty cell without colouring.
                if (string.IsNullOrEmpty(plainText))
                {
                    return;
                }

                int totalLength = 0;
                var iAllelesRtfs = workingSnp.Split(new string[] { COMMON_COLOR }, StringSplitOptions.None);
                foreach (var alleleRtf in iAllelesRtfs)
                {
                    var refRtfs = alleleRtf.Split(new string[] { REF_COLOR }, StringSplitOptions.None);
                    for (int i = 0; i < refRtfs.Length; i++)
                    {
                        // Empty pieces are kept, so a piece after an anti-reference code has j>0
                        // (PaintSnp starts each allele with a code). The split-off code strings
                        // themselves are not in the plain text, so only piece lengths are added.
                        var unRefRtfs = refRtfs[i].Split(new string[] { ANTIREF_COLOR }, StringSplitOptions.None);
                        for (int j = 0; j < unRefRtfs.Length; j++)
                        {
                            XLColor xlColor = COMMON_XLCOLOR;
                            if (j > 0)
                            {
                                xlColor = ANTIREF_XLCOLOR;
                            }
                            else if (i > 0)
                            {
                                xlColor = RTF_XLCOLOR;
                            }
                            else if (0 == totalLength)
                            {
                                if (0 == j)
                                {
                                    xlColor = ANTIREF_XLCOLOR;
                                }
                                else if (0 == i)
                                {
                                    xlColor = RTF_XLCOLOR;
                                }
                            }
                            else
                            {
                                xlColor = COMMON_XLCOLOR;
                            }

                            var substringLen = unRefRtfs[j].Length;
                            // Empty pieces, from adjacent codes or from a code at the start, are
                            // skipped because a zero-length substring has nothing to colour.
                            if (substringLen > 0)
                                cell.RichText.Substring(totalLength, substringLen).SetFontColor(xlColor);
                            totalLength += substringLen;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dosage-view row for one (Reference, Alt) pair made by SplitIntoAllelesSnpWrapper. Each
        /// sample cell holds how many of that sample's alleles equal Alt, or an empty string when
        /// the sample's reference differs. Row A→G gives "2" for "A:G/G", "1" for "A:A|G" and ""
        /// for "AT:A/A".
        /// </summary>
        private class SnpMarkerDataDosageWrapper
            : SnpMarkerDataWrapper
        {
            public SnpMarkerDataDosageWrapper(SnpMarkerData snpMarkerData, string reference, string alt)
                : base(snpMarkerData)
            {
                this.Reference = reference;
                this.Alt = alt;

                this.workingGenotypeSnps = new Dictionary<string, string>(snpMarkerData.GenotypeSnps.ToDictionary(
                    kvp => kvp.Key.ToKeyString(),
                    kvp => ShowSnp(kvp.Value)));
            }

            private string ShowSnp(string snpString)
            {
                (string reference, string[] snpAlts) = ParseSnpString(snpString);

                // An empty string is not one of "1" to "4", so the grid and the .xlsx export paint
                // it with the zero colour.
                if (reference != this.Reference)
                {
                    return "";
                }

                // dosage:how many haplotypes have "this" allele clearly
                int count = 0;
                foreach (string alt in snpAlts)
                {
                    if (alt == this.Alt)
                    {
                        count++;
                    }
                }
                return count.ToString();
            }
        }

        /// <summary>
        /// Drop-down item for the marker-track editor. A null TrackModel is the "none" entry and
        /// shows as empty text.
        /// </summary>
        private class MarkerTrackData
        {
            public readonly TrackModel TrackModel;

            public MarkerTrackData([CanBeNull] TrackModel trackModel)
            {
                this.TrackModel = trackModel;
            }

            public override string ToString()
            {
                if (TrackModel == null)
                {
                    return string.Empty;
                }

                return this.TrackModel.Name;
            }
        }

        /// <summary>
        /// Member names match the mruEditSelectedAll items "All" and "Selected"; the value is
        /// parsed and written by name.
        /// </summary>
        private enum CopySaveRowOptionsEnum
        {
            All,
            Selected
        };

        /// <summary>
        /// Member names match the radioViewFormat item values "Text", "Rtf" and "Dosage"; ToString
        /// and Enum.TryParse convert between the two.
        /// </summary>
        public enum ViewFormatEnum
        {
            Text,
            Rtf,
            Dosage
        };

        /// <summary>
        /// Format and show-reference flag captured when a rebuild is queued on updateGridExecutor.
        /// </summary>
        private struct LoadGridArgs
        {
            public readonly ViewFormatEnum format;

            public readonly bool showReference;
            public LoadGridArgs(ViewFormatEnum viewFormat, bool showRef)
            {
                this.format = viewFormat;

                this.showReference = showRef;
            }
        }

        /// <summary>
        /// A null or unparseable editor value reads as All.
        /// </summary>
        private CopySaveRowOptionsEnum CopySaveRowOptions
        {
            get
            {
                if (mruEditSelectedAll.EditValue == null)
                {
                    return CopySaveRowOptionsEnum.All;
                }

                CopySaveRowOptionsEnum result;
                if (Enum.TryParse(mruEditSelectedAll.EditValue.ToString(), out result))
                {
                    return result;
                }

                return CopySaveRowOptionsEnum.All;
            }

            set { mruEditSelectedAll.EditValue = value.ToString(); }
        }

        private const string EXPORT_ERROR_MESSAGE = "Unable to write to file. Please make sure you have permission and that the file is not already is use by another process.";
        private const string EXPORT_ERROR_CAPTION = "Error Writing to File";

        /// <summary>
        /// These constants must match the wrapper property names, because the grid binds columns by
        /// them and ExportToXlsx uses them as column-lookup keys.
        /// </summary>
        private const string MARKER_PROPERTY_NAME = "DisplayMarkerNames";

        private const string REFERENCE_NUC_PROPERTY_NAME = "Reference";
        private const string ALT_NUC_PROPERTY_NAME = "Alt";

        private const string POSITION_NUC_PROPERTY_NAME = "PositionDisplay";

        private const string POSITION_FIELD_CAPTION = "Position";

        private const string REFERENCE_FIELD_CAPTION = "Ref";
        private const string ALT_FIELD_CAPTION = "Alt";
        private const string MARKERS_FIELD_CAPTION = "Name";

        private const string FILE_SAVE_DIALOG_FILTER = "TSV files (*.tsv)|*.tsv|CSV files (*.csv)|*.csv|XLSX files (*.xlsx)|*.xlsx";

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private TorleNex.Grid.QuickSearchGridEx gridSnpData;
        private DevExpress.XtraEditors.LabelControl labelMarkerTrack;
        private DevExpress.XtraEditors.MRUEdit mruEditMarkerTrackNames;
        private System.Windows.Forms.TableLayoutPanel tableLayoutButtons;
        private DevExpress.XtraEditors.SimpleButton buttonSaveToFile;
        private DevExpress.XtraEditors.SimpleButton buttonCopy;
        private System.Windows.Forms.Label labelFilterRowsWithoutMarkers;
        private DevExpress.XtraEditors.RadioGroup radioFilterRowsWithoutMarkers;
        private DevExpress.XtraEditors.LabelControl labelExportSave;
        private DevExpress.XtraEditors.MRUEdit mruEditSelectedAll;
        private TorleNex.DevEx.CheckBoxEx checkBoxExShowFullName;
        private DevExpress.XtraEditors.RadioGroup radioViewFormat;
        private System.Windows.Forms.Label labelViewFormat;
        private TorleNex.DevEx.CheckBoxEx checkBoxExShowRef;
        private DevExpress.XtraEditors.LabelControl labelNoSequence;

        /// <summary>
        /// These three properties store nothing on the form; the values live on the controller.
        /// </summary>
        [Description("The sequence used to comprise the reference nucleotide grid column.")]
        public string Sequence
        {
            get { return controller.Sequence; }

            set { this.controller.Sequence = value; }
        }
        [Description("The interval to export SNPs for.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Interval SequenceRange
        {
            get { return this.controller.SequenceRange; }

            set { this.controller.SequenceRange = value; }
        }
        [Description("The lanes that contain SNP data.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IList<SnpChromLaneModel> SnpChromeLanes
        {
            get { return this.controller.SnpChromeLanes; }

            set { this.controller.SnpChromeLanes = value; }
        }

        /// <summary>
        /// A null radio value reads as false. The radio items hold boxed bools, so the cast
        /// succeeds for both choices.
        /// </summary>
        [Description("Whether or not the filter rows without markers.")]
        public bool FilterRowsWithoutMarkers
        {
            get
            {
                if (null == radioFilterRowsWithoutMarkers.EditValue)
                {
                    return false;
                }
                return (bool)radioFilterRowsWithoutMarkers.EditValue;
            }

            set
            {
                radioFilterRowsWithoutMarkers.EditValue = value;
            }
        }

        /// <summary>
        /// Writes the radio group before the field. In the constructor the radio handler is
        /// attached only afterwards, so the initial Rtf value queues no rebuild.
        /// </summary>
        [Description("Showing rows with the following format.")]
        public ViewFormatEnum ViewFormat
        {
            get { return _viewFormat; }

            set
            {
                radioViewFormat.EditValue = value.ToString();

                _viewFormat = value;
            }
        }

        /// <summary>
        /// Read live from the check box each time a rebuild is started.
        /// </summary>
        private bool ShowRefForSimpleSnp => checkBoxExShowRef.Checked;

        /// <summary>
        /// Serialises refilling the two row lists with the filter toggle's switch between them.
        /// </summary>
        private readonly object SyncRoot = new object();

        /// <summary>
        /// Setup that needs the loaded form runs in the Shown handler; the drop-down, spinner
        /// state, executors and cell handlers are set up here first.
        /// </summary>
        public ExportSnpsForm(
            String seq,
            Interval seqRange,
            SnpTileProvider tileProvider,
            IEnumerable<SnpChromLaneModel> lanes,
            IEnumerable<TrackModel> markerTracks)
        {
            InitializeComponent();

            this.snpData = new List<SnpMarkerDataWrapper>();
            this.filteredSnpData = new List<SnpMarkerDataWrapper>();

            this.CopySaveRowOptions = CopySaveRowOptionsEnum.All;

            // The lanes are materialised once here, and the Shown handler uses this list.
            var lanesCopy = lanes.ToList();

            this.controller = new SnpMarkerIntervalDataController();
            this.controller.ExceptionOccured += controller_ExceptionOccured;
            this.controller.BusyStateChanged += controller_BusyStateChanged;

            // Set before the EditValueChanged handler is attached, so the initial format does not
            // queue a rebuild.
            this.ViewFormat = ViewFormatEnum.Rtf;
            this.radioViewFormat.EditValueChanged += radioViewFormat_EditValueChanged;

            this.Shown += (sender, args) =>
            {
                // Lanes must be on the controller before SetupFields, which builds one sample
                // column per lane from SnpChromeLanes.
                this.controller.SnpChromeLanes = lanesCopy;

                SetupFields();

                controller.SequenceRange = seqRange;
                controller.SnpTileProvider = tileProvider;

                this.controller.Sequence = seq;

                // Handle the Marker Name Data
                this.ShowHideMarkerNamesField();
                this.MarkerTrackSelectionChanged();
            };

            // Filled before the form is shown, so showMarkerControls is already set when
            // SetupFields runs in the Shown handler.
            this.SetupMarkerTracksDropDown(markerTracks);

            // Without a sequence the spinner is hidden and the "Unable to retrieve sequence" label
            // is shown instead.
            if (string.IsNullOrEmpty(seq))
            {
                gridSnpData.SpinnerVisible = false;
                labelNoSequence.Visible = true;
            }
            else
            {
                gridSnpData.SpinnerVisible = true;
            }

            this.updateGridExecutor = new SingleTaskExecutor<LoadGridArgs, bool>(updateGridExecutor_Execute, updateGridExecutor_Complete,
                                                                                b => gridSnpData.SpinnerVisible = b,
                                                                                this) { AlwaysExecute = true };

            this.exportExecutor = new SingleTaskExecutor<string, bool>(exportExecutor_Execute, exportExecutor_Complete,
                                                                                b => gridSnpData.SpinnerVisible = b,
                                                                                this) { AlwaysExecute = true };

            // Both handlers consult genotypeKeys, which SetupFields fills in the Shown handler.
            gridSnpData.CellWidgetHandler = grid_CellWidget;
            gridSnpData.CellStyleHandler = grid_CellStyleHandler;
        }

        /// <summary>
        /// The extension runs from the last '.' to the end and is compared case-sensitively:
        /// "out.XLSX" gives ".XLSX", which matches no case and gets the default CSV descriptor. Any
        /// exception while writing returns false, and exportExecutor_Complete then shows the error
        /// box.
        /// </summary>
        private bool exportExecutor_Execute(string filePath) 
        {
            try 
            {
                var formatIndex = filePath.LastIndexOf('.');
                string format = filePath.Substring(formatIndex, filePath.Length - formatIndex);

                if (".xlsx" == format)
                {
                    return ExportToXlsx(filePath);
                }

                CsvFormatDescriptor csvDescriptor;
                switch (format)
                {
                    case ".csv":
                        // The two descriptors differ only in the field separator: ',' for .csv and
                        // '\t' for .tsv.
                        csvDescriptor = new CsvFormatDescriptor(',', '"', '\\', '#', true, false);
                        break;

                    case ".tsv":
                        csvDescriptor = new CsvFormatDescriptor('\t', '"', '\\', '#', true, false);
                        break;

                    default:
                        csvDescriptor = CsvFormatDescriptor.DEFAULT;
                        break;
                }

                using (var writer = new StreamWriter(filePath))
                {
                    if (ViewFormatEnum.Rtf == ViewFormat)
                    {
                        // The Rtf view's cells hold RTF; the file gets their text, as the .xlsx does.
                        var rows = CopySaveRowOptions == CopySaveRowOptionsEnum.Selected ? gridSnpData.GetSelectedItems<SnpMarkerDataRtfWrapper>() : ((IList<SnpMarkerDataWrapper>)gridSnpData.Items).OfType<SnpMarkerDataRtfWrapper>();
                        using (var csvWriter = new QualaraCsvWriter(writer, false, csvDescriptor))
                            csvWriter.WriteData(rows.Select(row => row.AsText()), gridSnpData.Fields, true);
                    }
                    else
                    {
                        // Text and Dosage cells already hold plain strings, so the grid's own CSV
                        // export writes them as they are, honouring the All/Selected choice.
                        gridSnpData.ExportCsv(writer, includeHeaders: true, selectedItemsOnly: CopySaveRowOptions == CopySaveRowOptionsEnum.Selected, formatDescriptor: csvDescriptor);
                    }
                }

                return true;
            }
            catch (Exception) 
            {
                return false;
            }
        }

        // open XML lib, and specified cells with proper bg-color
        private bool ExportToXlsx(string filePath)
        {
            // Builds one worksheet, "SNPs", with one row per item in gridSnpData.Items, starting
            // at worksheet row 1 with no caption row. Each visible grid field is one column, and
            // ClosedXML's one-based indexes are why one is added to every row and column number.
            // Cell content follows the current view format, and dosage cells get the same
            // background colours as the grid.
            using (var workbook = new XLWorkbook())
            {
                var COLOR_DOSAGE_0_XL = XLColor.FromColor(COLOR_DOSAGE_0);
                var COLOR_DOSAGE_1_XL = XLColor.FromColor(COLOR_DOSAGE_1);
                var COLOR_DOSAGE_2_XL = XLColor.FromColor(COLOR_DOSAGE_2);
                var COLOR_DOSAGE_3_XL = XLColor.FromColor(COLOR_DOSAGE_3);
                var COLOR_DOSAGE_4_XL = XLColor.FromColor(COLOR_DOSAGE_4);

                var worksheet = workbook.Worksheets.Add("SNPs");

                var col = 0;
                var keyToCol = new Dictionary<string, int>();
                // Column indexes are assigned only to visible fields, in field order, so a hidden
                // column leaves no gap. Position is looked up unconditionally, so it must be
                // visible whenever this runs; Ref is hidden without a reference sequence.
                foreach (var field in gridSnpData.Fields)
                {
                    if (!field.Visible)
                    {
                        continue;
                    }
                    keyToCol[field.PropertyName] = col++;
                }

                var hasRefField = keyToCol.ContainsKey(REFERENCE_NUC_PROPERTY_NAME);
                var hasAltField = keyToCol.ContainsKey(ALT_NUC_PROPERTY_NAME);
                var hasMarkerField = keyToCol.ContainsKey(MARKER_PROPERTY_NAME);

                // In the Rtf view every item is a SnpMarkerDataRtfWrapper, so the cells hold RTF
                // strings that UpdateCellWithRtfString turns into coloured text.
                var items = gridSnpData.Items as IList<SnpMarkerDataWrapper>;
                for (var row = 0; row < items.Count; row++)
                {
                    if (items[row] != null)
                    {
                        worksheet.Cell(row + 1, keyToCol[POSITION_NUC_PROPERTY_NAME] + 1).SetValue(items[row].PositionDisplay);
                        if (hasRefField)
                        {
                            worksheet.Cell(row + 1, keyToCol[REFERENCE_NUC_PROPERTY_NAME] + 1).SetValue(items[row].Reference);
                        }

                        if (hasAltField)
                        {
                            worksheet.Cell(row + 1, keyToCol[ALT_NUC_PROPERTY_NAME] + 1).SetValue(items[row].Alt);
                        }
                        if (hasMarkerField)
                        {
                            worksheet.Cell(row + 1, keyToCol[MARKER_PROPERTY_NAME] + 1).SetValue(items[row].DisplayMarkerNames);
                        }

                        foreach (var laneKey in this.genotypeKeys)
                        {
                            string snp;
                            items[row].TryGetValue(laneKey, out snp);

                            if (ViewFormatEnum.Text == ViewFormat)
                            {
                                worksheet.Cell(row + 1, keyToCol[laneKey] + 1).SetValue(snp);
                            }
                            else if (ViewFormatEnum.Rtf == ViewFormat)
                            {
                                var cell = worksheet.Cell(row + 1, keyToCol[laneKey] + 1);
                                SnpMarkerDataRtfWrapper.UpdateCellWithRtfString(snp, ref cell);
                            }
                            else // dosage
                            {
                                int number;
                                // Numeric dosages are written as numbers; an empty or null value
                                // fails to parse and is written as text.
                                bool isText = !int.TryParse(snp, out number);

                                var cell = worksheet.Cell(row + 1, keyToCol[laneKey] + 1);
                                if (isText)
                                {
                                    cell.SetValue(snp);
                                }
                                else
                                {
                                    cell.SetValue(number);
                                }

                                // The colour is chosen from the string, so any value other than
                                // "1" to "4", such as "0", "5" or "", gets the zero colour.
                                switch (snp)
                                {
                                    case "1":
                                        cell.Style.Fill.BackgroundColor = COLOR_DOSAGE_1_XL;
                                        break;

                                    case "2":
                                        cell.Style.Fill.BackgroundColor = COLOR_DOSAGE_2_XL;
                                        break;

                                    case "3":
                                        cell.Style.Fill.BackgroundColor = COLOR_DOSAGE_3_XL;
                                        break;

                                    case "4":
                                        cell.Style.Fill.BackgroundColor = COLOR_DOSAGE_4_XL;
                                        break;

                                    default:
                                        cell.Style.Fill.BackgroundColor = COLOR_DOSAGE_0_XL;
                                        break;
                                }
                            }
                        }
                    }

                    // Checked on rows 0, 1000, 2000 and so on: once the executor is no longer
                    // busy, the export returns false without saving the workbook.
                    if (0 == row % 1000)
                    {
                        if (!exportExecutor.IsBusy)
                        {
                            return false;
                        }
                    }
                }

                workbook.SaveAs(filePath);
            }

            return true;
        }

        /// <summary>
        /// False comes from an exception in exportExecutor_Execute or from an .xlsx export that
        /// stopped early.
        /// </summary>
        private void exportExecutor_Complete(string filePath, bool success)
        {
            if (!success)
            {
                XtraMessageBox.Show(this, EXPORT_ERROR_MESSAGE, EXPORT_ERROR_CAPTION);
            }
        }

        /// <summary>
        /// The controller may raise this off the UI thread, so the message box is shown through
        /// UIThread when needed. It shows the message followed by the filtered full stack trace.
        /// </summary>
        private void controller_ExceptionOccured(object sender, ExceptionEventArgs e)
        {
            if (InvokeRequired)
            {
                this.UIThread(() =>
                {
                    XtraMessageBox.Show(this, $"{e.Exception.Message}{Environment.NewLine}{Environment.NewLine}{e.Exception.FullStackTrace().FilterStackTrace()}", "Error");
                });
            }
            else
            {
                XtraMessageBox.Show(this, $"{e.Exception.Message}{Environment.NewLine}{Environment.NewLine}{e.Exception.FullStackTrace().FilterStackTrace()}", "Error");
            }
        }

        /// <summary>
        /// Marshals to the UI thread in the same way before touching grid fields.
        /// </summary>
        private void controller_BusyStateChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                this.UIThread(BusyStateChangedImpl);
            }
            else
            {
                BusyStateChangedImpl();
            }
        }

        /// <summary>
        /// The Name column's busy mark follows MarkerControllerBusy, and the spinner follows
        /// SnpControllerBusy. Rows are rebuilt synchronously whenever at least one of the two is
        /// idle, because either else branch sets allRunFinished. The Ref column is shown only when
        /// a sequence is present. The fields made by SetupFields must already exist, since they are
        /// looked up by name.
        /// </summary>
        private void BusyStateChangedImpl()
        {
            bool allRunFinished = false;

            if (this.controller.MarkerControllerBusy)
            { 
                gridSnpData.Fields[MARKER_PROPERTY_NAME].Busy = true;
            }
            else
            {
                gridSnpData.Fields[MARKER_PROPERTY_NAME].Busy = false;
                allRunFinished = true;
            }

            gridSnpData.Fields[REFERENCE_NUC_PROPERTY_NAME].Visible = false == String.IsNullOrEmpty(this.Sequence);

            if (this.controller.SnpControllerBusy)
            {
                gridSnpData.SpinnerVisible = true;
            }
            else
            {
                gridSnpData.SpinnerVisible = false;
                allRunFinished = true;
            }

            if (allRunFinished)
            {
                UpdateSnpData(this.ViewFormat, this.ShowRefForSimpleSnp);
            }
        }

        /// <summary>
        /// Text and Rtf make one wrapper per marker; Dosage may make several per marker, or none
        /// when every allele equals its reference. The Select sequences are lazy and are enumerated
        /// inside the lock of the overload below. The result is always true, the value the
        /// updateGridExecutor body returns.
        /// </summary>
        private bool UpdateSnpData(ViewFormatEnum viewFormat, bool showRefForSimpleSnp)
        {
            switch (viewFormat)
            {
                case ViewFormatEnum.Text:
                    UpdateSnpData(controller.SnpMarkerData.Select(smd => new SnpMarkerDataTextWrapper(smd, showRefForSimpleSnp)));
                    break;

                case ViewFormatEnum.Rtf:
                    UpdateSnpData(controller.SnpMarkerData.Select(smd => new SnpMarkerDataRtfWrapper(smd, showRefForSimpleSnp)));
                    break;

                case ViewFormatEnum.Dosage:
                    List<SnpMarkerDataDosageWrapper> dosageWrappers = new List<SnpMarkerDataDosageWrapper>();
                    foreach (var smd in controller.SnpMarkerData)
                    {
                        dosageWrappers.AddRange(SnpMarkerDataWrapper.SplitIntoAllelesSnpWrapper(smd));
                    }

                    UpdateSnpData(dosageWrappers);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Every row goes into snpData, and rows with marker names go into filteredSnpData as well.
        /// The grid's list is chosen from the filter setting inside the lock, and the refresh runs
        /// after the lock is released.
        /// </summary>
        private void UpdateSnpData(IEnumerable<SnpMarkerDataWrapper> newSnpData)
        {
            lock (SyncRoot)
            {
                this.snpData.Clear();
                this.filteredSnpData.Clear();
                foreach (var snpMarkerData in newSnpData)
                {
                    this.snpData.Add(snpMarkerData);

                    if (!String.IsNullOrEmpty(snpMarkerData.DisplayMarkerNames))
                    {
                        this.filteredSnpData.Add(snpMarkerData);
                    }
                }

                gridSnpData.Items = this.FilterRowsWithoutMarkers ? this.filteredSnpData : this.snpData;
            }

            gridSnpData.RefreshDataSource();
        }

        private bool updateGridExecutor_Execute(LoadGridArgs args)
        {
            return UpdateSnpData(args.format, args.showReference);
        }

        /// <summary>
        /// Rerunning SetupFields makes the Alt column follow the new format, since it is visible
        /// only in the Dosage view.
        /// </summary>
        private void updateGridExecutor_Complete(LoadGridArgs args, Boolean success)
        {
            SetupFields();
        }

        /// <summary>
        /// Handlers are detached before the controller is disposed, so no further controller events
        /// reach the closing form.
        /// </summary>
        private void ExportSnpsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.radioViewFormat.EditValueChanged -= radioViewFormat_EditValueChanged;

            controller.BusyStateChanged -= controller_BusyStateChanged;
            controller.ExceptionOccured -= controller_ExceptionOccured;

            controller.Dispose();
        }

        /// <summary>
        /// Choosing "none" forces the filter to No and disables it, and controller.TrackModel keeps
        /// its previous value. Choosing a real track enables the filter and hands the track to the
        /// controller.
        /// </summary>
        private void MarkerTrackSelectionChanged()
        {
            var value = mruEditMarkerTrackNames.SelectedItem as MarkerTrackData;

            if (value?.TrackModel == null)
            {
                this.FilterRowsWithoutMarkers = false;

                this.radioFilterRowsWithoutMarkers.Enabled = false;
            }
            else
            {
                this.radioFilterRowsWithoutMarkers.Enabled = true;

                this.controller.TrackModel = value.TrackModel;
            }
        }

        private void mruEditMarkerTrackNames_SelectedValueChanged(object sender, EventArgs e)
        {
            ShowHideMarkerNamesField();

            MarkerTrackSelectionChanged();
        }

        /// <summary>
        /// Swaps the grid between the full and the filtered list. The swap is skipped while marker
        /// names are still loading; BusyStateChangedImpl rebuilds the rows when the marker work
        /// ends and applies the filter then.
        /// </summary>
        private void radioFilterRowsWithoutMarkers_EditValueChanged(object sender, EventArgs e)
        {
            lock (SyncRoot)
            {
                if (!controller.MarkerControllerBusy)
                {
                    gridSnpData.Items = this.FilterRowsWithoutMarkers ? this.filteredSnpData : this.snpData;
                }
            }
        }

        /// <summary>
        /// View Format Changed
        /// </summary>
        private void radioViewFormat_EditValueChanged(object sender, EventArgs e)
        {
            // Parses into the backing field directly. Show-reference is disabled for Dosage
            // because dosage wrappers do not use it. The rebuild is then queued with the current
            // values.
            if (Enum.TryParse(this.radioViewFormat.EditValue.ToString(), out _viewFormat))
            {
                this.checkBoxExShowRef.Enabled = this.ViewFormat != ViewFormatEnum.Dosage;
                this.updateGridExecutor.Execute(new LoadGridArgs(this.ViewFormat, this.ShowRefForSimpleSnp));
            }
        }

        /// <summary>
        /// The Name column is visible only when a real track, not the "none" entry, is selected.
        /// </summary>
        private void ShowHideMarkerNamesField()
        {
            if (mruEditMarkerTrackNames.SelectedItem != null)
            {
                var value = mruEditMarkerTrackNames.SelectedItem as MarkerTrackData;
                gridSnpData.Fields[MARKER_PROPERTY_NAME].Visible = value?.TrackModel != null;
            }
            else
            {
                gridSnpData.Fields[MARKER_PROPERTY_NAME].Visible = false;
            }
        }

        /// <summary>
        /// The "none" entry is added first. The track editor is enabled only when at least one
        /// track was passed, and that flag is kept for SetupFields.
        /// </summary>
        private void SetupMarkerTracksDropDown(IEnumerable<TrackModel> trackModels)
        {
            MarkerTrackData noneData = new MarkerTrackData(null);

            this.mruEditMarkerTrackNames.Properties.Items.Add(noneData, true);

            foreach (var trackModel in trackModels)
            {
                this.mruEditMarkerTrackNames.Properties.Items.Add(new MarkerTrackData(trackModel));
            }

            this.showMarkerControls = trackModels.Any();

            this.mruEditMarkerTrackNames.Enabled = this.showMarkerControls;
        }

        /// <summary>
        /// Replaces every grid field. The fixed columns come first: Position, then Ref, Alt
        /// (visible only in Dosage) and Name. One sample column per lane follows, captioned with
        /// the full or short name as the check box says. genotypeKeys is rebuilt in the same lane
        /// order, and the fixed columns are docked left. It runs on Shown, after each rebuild and
        /// on the full-name toggle.
        /// </summary>
        private void SetupFields()
        {
            var list = new FieldList
            {
                new FieldInfo(POSITION_NUC_PROPERTY_NAME, POSITION_FIELD_CAPTION, typeof(int), true, new FieldWeight { MinimumDisplayCharacters = POSITION_FIELD_CAPTION.Length }),
                new FieldInfo(REFERENCE_NUC_PROPERTY_NAME, REFERENCE_FIELD_CAPTION, typeof(char), true, new FieldWeight { MinimumDisplayCharacters = REFERENCE_FIELD_CAPTION.Length }),
                new FieldInfo(ALT_NUC_PROPERTY_NAME, ALT_FIELD_CAPTION, typeof(char), true, new FieldWeight { MinimumDisplayCharacters = ALT_FIELD_CAPTION.Length }) { Visible = ViewFormatEnum.Dosage == ViewFormat },
                new FieldInfo(MARKER_PROPERTY_NAME, MARKERS_FIELD_CAPTION, this.showMarkerControls, new FieldWeight { MinimumDisplayCharacters = MARKERS_FIELD_CAPTION.Length })
            };

            this.genotypeKeys = new List<String>();
            foreach (var snpChromLaneModel in this.SnpChromeLanes)
            {
                var genotypeKeyString = snpChromLaneModel.GenotypeKey.ToKeyString();
                var description = this.checkBoxExShowFullName.Checked ? snpChromLaneModel.FullName : snpChromLaneModel.Name;

                // Each sample column's minimum width is the length of its caption, so a longer
                // full name widens the column.
                list.Add(new FieldInfo(genotypeKeyString, description, true, new FieldWeight { MinimumDisplayCharacters = description.Length }));
                this.genotypeKeys.Add(genotypeKeyString);
            }

            gridSnpData.Fields = list;

            gridSnpData.DockColumn(POSITION_NUC_PROPERTY_NAME, DockStyle.Left);
            gridSnpData.DockColumn(REFERENCE_NUC_PROPERTY_NAME, DockStyle.Left);
            gridSnpData.DockColumn(ALT_NUC_PROPERTY_NAME, DockStyle.Left);
            gridSnpData.DockColumn(MARKER_PROPERTY_NAME, DockStyle.Left);
        }

        /// <summary>
        /// Raised by the grid to check which editor should be used for cells.
        /// </summary>
        private void grid_CellWidget(ICellWidgetEventArgs e)
        {
            // Every sample column uses the RTF text widget, whatever the current view format.
            if (this.genotypeKeys.Contains(e.FieldName))
            {
                e.Widget = FieldInfo.WidgetType.RtfText;
            }
        }

        /// <summary>
        /// Raised by the grid just before painting a cell.
        /// </summary>
        private void grid_CellStyleHandler(ICellStyleEventArgs e)
        {
            // Only sample columns are styled. In the Dosage view the text is black, and cells "1"
            // to "4" return early with their own background, while anything else, including null
            // and empty, falls through to the zero colour. Other formats reset the background to
            // Color.Empty.
            if (this.genotypeKeys.Contains(e.FieldName))
            {
                e.Font = GRID_FONT;

                if (this.ViewFormat == ViewFormatEnum.Dosage)
                {
                    e.ForeColor = Color.Black;
                    var item = e.FieldValue as string;
                    if (item != null)
                    {
                        switch (item)
                        {
                            case "1":
                                e.BackColor = COLOR_DOSAGE_1;
                                return;
                            case "2":
                                e.BackColor = COLOR_DOSAGE_2;
                                return;
                            case "3":
                                e.BackColor = COLOR_DOSAGE_3;
                                return;
                            case "4":
                                e.BackColor = COLOR_DOSAGE_4;
                                return;
                        }
                    }

                    e.BackColor = COLOR_DOSAGE_0;
                }
                else
                {
                    // reset the color
                    e.BackColor = Color.Empty;
                }
            }
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            // Headers are included, and the rows are all or only the selected ones as the Export
            // drop-down says.
            gridSnpData.CopyToClipboard(includeHeaders: true, selectedItemsOnly: CopySaveRowOptions == CopySaveRowOptionsEnum.Selected);
        }

        /// <summary>
        /// A cancelled dialog leaves an empty name and nothing happens. A name with no '.' anywhere
        /// is also dropped. Otherwise the file is written on exportExecutor.
        /// </summary>
        private void buttonSaveToFile_Click(object sender, EventArgs e)
        {
            string fileName = String.Empty;
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.Filter = FILE_SAVE_DIALOG_FILTER;
                saveFileDialog.DefaultExt = "tsv";
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    fileName = saveFileDialog.FileName;
                }
            }

            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }

            var formatPostion = fileName.LastIndexOf('.');
            if (-1 == formatPostion)
            {
                return;
            }

            exportExecutor.Execute(fileName);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Both executors are cancelled before closing; FormClosing then detaches handlers and
            // disposes the controller.
            this.updateGridExecutor?.Cancel();

            this.exportExecutor?.Cancel();

            this.Close();
        }

        /// <summary>
        /// Only the columns are rebuilt, so captions switch between full and short names while the
        /// rows stay as they are.
        /// </summary>
        private void checkBoxExShowFullName_CheckedChanged(object sender, EventArgs e)
        {
            SetupFields();
        }

        /// <summary>
        /// Rows are rebuilt through the executor with the current format and the new check-box
        /// state.
        /// </summary>
        private void checkBoxExShowRef_CheckedChanged(object sender, EventArgs e)
        {
            this.updateGridExecutor.Execute(new LoadGridArgs(this.ViewFormat, this.ShowRefForSimpleSnp));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and their layout: a five-row main table with the grid in the
        /// stretching fourth row, and a button table in the last row. It wires the button,
        /// check-box, track, filter and FormClosing handlers. radioViewFormat's handler is attached
        /// in the constructor instead, and the Export drop-down starts at "All".
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxExShowRef = new TorleNex.DevEx.CheckBoxEx();
            this.checkBoxExShowFullName = new TorleNex.DevEx.CheckBoxEx();
            this.labelMarkerTrack = new DevExpress.XtraEditors.LabelControl();
            this.mruEditMarkerTrackNames = new DevExpress.XtraEditors.MRUEdit();
            this.gridSnpData = new TorleNex.Grid.QuickSearchGridEx();
            this.tableLayoutButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonCopy = new DevExpress.XtraEditors.SimpleButton();
            this.buttonSaveToFile = new DevExpress.XtraEditors.SimpleButton();
            this.labelExportSave = new DevExpress.XtraEditors.LabelControl();
            this.mruEditSelectedAll = new DevExpress.XtraEditors.MRUEdit();
            this.labelFilterRowsWithoutMarkers = new System.Windows.Forms.Label();
            this.radioFilterRowsWithoutMarkers = new DevExpress.XtraEditors.RadioGroup();
            this.radioViewFormat = new DevExpress.XtraEditors.RadioGroup();
            this.labelViewFormat = new System.Windows.Forms.Label();
            this.labelNoSequence = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowRef.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowFullName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditMarkerTrackNames.Properties)).BeginInit();
            this.tableLayoutButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditSelectedAll.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioFilterRowsWithoutMarkers.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioViewFormat.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(534, 3);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 5;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Controls.Add(this.checkBoxExShowRef, 3, 2);
            this.tableLayoutMain.Controls.Add(this.checkBoxExShowFullName, 4, 1);
            this.tableLayoutMain.Controls.Add(this.labelMarkerTrack, 0, 0);
            this.tableLayoutMain.Controls.Add(this.mruEditMarkerTrackNames, 2, 0);
            this.tableLayoutMain.Controls.Add(this.gridSnpData, 0, 3);
            this.tableLayoutMain.Controls.Add(this.tableLayoutButtons, 0, 4);
            this.tableLayoutMain.Controls.Add(this.labelFilterRowsWithoutMarkers, 0, 1);
            this.tableLayoutMain.Controls.Add(this.radioFilterRowsWithoutMarkers, 2, 1);
            this.tableLayoutMain.Controls.Add(this.radioViewFormat, 2, 2);
            this.tableLayoutMain.Controls.Add(this.labelViewFormat, 0, 2);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 5;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMain.Size = new System.Drawing.Size(615, 603);
            this.tableLayoutMain.TabIndex = 4;
            // 
            // checkBoxExShowRef
            // 
            this.checkBoxExShowRef.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxExShowRef.Location = new System.Drawing.Point(438, 59);
            this.checkBoxExShowRef.Name = "checkBoxExShowRef";
            this.checkBoxExShowRef.Properties.Caption = "Show reference for every SNP";
            this.checkBoxExShowRef.Size = new System.Drawing.Size(174, 24);
            this.checkBoxExShowRef.TabIndex = 32;
            this.checkBoxExShowRef.CheckedChanged += new System.EventHandler(this.checkBoxExShowRef_CheckedChanged);
            // 
            // checkBoxExShowFullName
            // 
            this.checkBoxExShowFullName.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxExShowFullName.Location = new System.Drawing.Point(438, 29);
            this.checkBoxExShowFullName.Name = "checkBoxExShowFullName";
            this.checkBoxExShowFullName.Properties.Caption = "Show full sample's name";
            this.checkBoxExShowFullName.Size = new System.Drawing.Size(174, 24);
            this.checkBoxExShowFullName.TabIndex = 31;
            this.checkBoxExShowFullName.CheckedChanged += new System.EventHandler(this.checkBoxExShowFullName_CheckedChanged);
            // 
            // labelMarkerTrack
            // 
            this.labelMarkerTrack.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMarkerTrack.Location = new System.Drawing.Point(3, 6);
            this.labelMarkerTrack.Name = "labelMarkerTrack";
            this.labelMarkerTrack.Size = new System.Drawing.Size(155, 13);
            this.labelMarkerTrack.TabIndex = 5;
            this.labelMarkerTrack.Text = "Track Containing Marker Names:";
            // 
            // mruEditMarkerTrackNames
            // 
            this.tableLayoutMain.SetColumnSpan(this.mruEditMarkerTrackNames, 3);
            this.mruEditMarkerTrackNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mruEditMarkerTrackNames.Location = new System.Drawing.Point(164, 3);
            this.mruEditMarkerTrackNames.Name = "mruEditMarkerTrackNames";
            this.mruEditMarkerTrackNames.Properties.AllowRemoveMRUItems = false;
            this.mruEditMarkerTrackNames.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mruEditMarkerTrackNames.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.mruEditMarkerTrackNames.Size = new System.Drawing.Size(448, 20);
            this.mruEditMarkerTrackNames.TabIndex = 6;
            this.mruEditMarkerTrackNames.SelectedValueChanged += new System.EventHandler(this.mruEditMarkerTrackNames_SelectedValueChanged);
            // 
            // gridSnpData
            // 
            this.gridSnpData.AutoFitColumnsOnFieldChange = false;
            this.gridSnpData.CellCustomPaintHandler = null;
            this.gridSnpData.CellStyleHandler = null;
            this.gridSnpData.CellWidgetHandler = null;
            this.tableLayoutMain.SetColumnSpan(this.gridSnpData, 5);
            this.gridSnpData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSnpData.EvenRowColor = System.Drawing.Color.Empty;
            this.gridSnpData.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSnpData.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridSnpData.GridSortHandler = null;
            this.gridSnpData.Location = new System.Drawing.Point(3, 89);
            this.gridSnpData.MaskedFieldNames = null;
            this.gridSnpData.Name = "gridSnpData";
            this.gridSnpData.OddRowColor = System.Drawing.Color.Empty;
            this.gridSnpData.RowPinHandler = null;
            this.gridSnpData.SearchText = "";
            this.gridSnpData.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSnpData.ShowModeSwitch = false;
            this.gridSnpData.Size = new System.Drawing.Size(609, 475);
            this.gridSnpData.TabIndex = 4;
            this.gridSnpData.UseAdvancedColumnAutoFit = true;
            // 
            // tableLayoutButtons
            // 
            this.tableLayoutButtons.ColumnCount = 5;
            this.tableLayoutMain.SetColumnSpan(this.tableLayoutButtons, 5);
            this.tableLayoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutButtons.Controls.Add(this.buttonCopy, 2, 0);
            this.tableLayoutButtons.Controls.Add(this.buttonSaveToFile, 3, 0);
            this.tableLayoutButtons.Controls.Add(this.buttonClose, 4, 0);
            this.tableLayoutButtons.Controls.Add(this.labelExportSave, 0, 0);
            this.tableLayoutButtons.Controls.Add(this.mruEditSelectedAll, 1, 0);
            this.tableLayoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutButtons.Location = new System.Drawing.Point(3, 570);
            this.tableLayoutButtons.Name = "tableLayoutButtons";
            this.tableLayoutButtons.RowCount = 1;
            this.tableLayoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutButtons.Size = new System.Drawing.Size(609, 30);
            this.tableLayoutButtons.TabIndex = 7;
            // 
            // buttonCopy
            // 
            this.buttonCopy.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonCopy.Location = new System.Drawing.Point(153, 3);
            this.buttonCopy.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(107, 23);
            this.buttonCopy.TabIndex = 2;
            this.buttonCopy.Text = "to Clipboard";
            this.buttonCopy.ToolTip = "Copies content to the clipboard";
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // buttonSaveToFile
            // 
            this.buttonSaveToFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSaveToFile.Location = new System.Drawing.Point(265, 3);
            this.buttonSaveToFile.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.buttonSaveToFile.Name = "buttonSaveToFile";
            this.buttonSaveToFile.Size = new System.Drawing.Size(75, 23);
            this.buttonSaveToFile.TabIndex = 3;
            this.buttonSaveToFile.Text = "to File";
            this.buttonSaveToFile.Click += new System.EventHandler(this.buttonSaveToFile_Click);
            // 
            // labelExportSave
            // 
            this.labelExportSave.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelExportSave.Location = new System.Drawing.Point(3, 8);
            this.labelExportSave.Name = "labelExportSave";
            this.labelExportSave.Size = new System.Drawing.Size(36, 13);
            this.labelExportSave.TabIndex = 4;
            this.labelExportSave.Text = "Export:";
            // 
            // mruEditSelectedAll
            // 
            this.mruEditSelectedAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.mruEditSelectedAll.EditValue = "All";
            this.mruEditSelectedAll.Location = new System.Drawing.Point(45, 5);
            this.mruEditSelectedAll.Name = "mruEditSelectedAll";
            this.mruEditSelectedAll.Properties.AllowRemoveMRUItems = false;
            this.mruEditSelectedAll.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mruEditSelectedAll.Properties.DropDownRows = 2;
            this.mruEditSelectedAll.Properties.Items.AddRange(new object[] {
            "All",
            "Selected"});
            this.mruEditSelectedAll.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.mruEditSelectedAll.Size = new System.Drawing.Size(100, 20);
            this.mruEditSelectedAll.TabIndex = 5;
            // 
            // labelFilterRowsWithoutMarkers
            // 
            this.labelFilterRowsWithoutMarkers.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelFilterRowsWithoutMarkers.AutoSize = true;
            this.labelFilterRowsWithoutMarkers.Location = new System.Drawing.Point(14, 34);
            this.labelFilterRowsWithoutMarkers.Name = "labelFilterRowsWithoutMarkers";
            this.labelFilterRowsWithoutMarkers.Size = new System.Drawing.Size(144, 13);
            this.labelFilterRowsWithoutMarkers.TabIndex = 8;
            this.labelFilterRowsWithoutMarkers.Text = "Filter Rows without Markers:";
            // 
            // radioFilterRowsWithoutMarkers
            // 
            this.radioFilterRowsWithoutMarkers.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioFilterRowsWithoutMarkers.AutoSizeInLayoutControl = true;
            this.radioFilterRowsWithoutMarkers.Location = new System.Drawing.Point(164, 29);
            this.radioFilterRowsWithoutMarkers.Name = "radioFilterRowsWithoutMarkers";
            this.radioFilterRowsWithoutMarkers.Properties.Appearance.Options.UseTextOptions = true;
            this.radioFilterRowsWithoutMarkers.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.radioFilterRowsWithoutMarkers.Properties.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.radioFilterRowsWithoutMarkers.Properties.Columns = 2;
            this.radioFilterRowsWithoutMarkers.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(true, "Yes"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(false, "No")});
            this.radioFilterRowsWithoutMarkers.Size = new System.Drawing.Size(182, 24);
            this.radioFilterRowsWithoutMarkers.TabIndex = 9;
            this.radioFilterRowsWithoutMarkers.EditValueChanged += new System.EventHandler(this.radioFilterRowsWithoutMarkers_EditValueChanged);
            // 
            // radioViewFormat
            // 
            this.radioViewFormat.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioViewFormat.AutoSizeInLayoutControl = true;
            this.tableLayoutMain.SetColumnSpan(this.radioViewFormat, 2);
            this.radioViewFormat.Location = new System.Drawing.Point(164, 59);
            this.radioViewFormat.Name = "radioViewFormat";
            this.radioViewFormat.Properties.Appearance.Options.UseTextOptions = true;
            this.radioViewFormat.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.radioViewFormat.Properties.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.radioViewFormat.Properties.Columns = 3;
            this.radioViewFormat.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Text", "Text"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Rtf", "Rtf"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Dosage", "Dosage")});
            this.radioViewFormat.Size = new System.Drawing.Size(268, 24);
            this.radioViewFormat.TabIndex = 9;
            // 
            // labelViewFormat
            // 
            this.labelViewFormat.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelViewFormat.AutoSize = true;
            this.labelViewFormat.Location = new System.Drawing.Point(88, 64);
            this.labelViewFormat.Name = "labelViewFormat";
            this.labelViewFormat.Size = new System.Drawing.Size(70, 13);
            this.labelViewFormat.TabIndex = 8;
            this.labelViewFormat.Text = "View Format:";
            // 
            // labelNoSequence
            // 
            this.labelNoSequence.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelNoSequence.Appearance.BackColor = System.Drawing.Color.White;
            this.labelNoSequence.Appearance.Options.UseBackColor = true;
            this.labelNoSequence.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelNoSequence.Location = new System.Drawing.Point(240, 295);
            this.labelNoSequence.Name = "labelNoSequence";
            this.labelNoSequence.Size = new System.Drawing.Size(136, 13);
            this.labelNoSequence.TabIndex = 5;
            this.labelNoSequence.Text = "Unable to retrieve sequence";
            this.labelNoSequence.Visible = false;
            // 
            // ExportSnpsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(615, 603);
            this.Controls.Add(this.labelNoSequence);
            this.Controls.Add(this.tableLayoutMain);
            this.MinimumSize = new System.Drawing.Size(16, 402);
            this.Name = "ExportSnpsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Export SNPs";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportSnpsForm_FormClosing);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowRef.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowFullName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditMarkerTrackNames.Properties)).EndInit();
            this.tableLayoutButtons.ResumeLayout(false);
            this.tableLayoutButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditSelectedAll.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioFilterRowsWithoutMarkers.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioViewFormat.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
