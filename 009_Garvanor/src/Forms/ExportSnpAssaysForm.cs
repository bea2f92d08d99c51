/*
 * Builds a SNP assay, meaning the reference sequence around one SNP marked with the variants seen
 * there, and shows it as RTF text. The SNP position either comes straight from the caller or, when
 * a tile provider is given, is the SNP nearest the clicked nucleotide once every requested tile
 * has loaded. Nothing starts until the session-restore control reports that saved settings are
 * applied. One executor then fetches exons, sequence and variants in parallel into shared fields.
 * A second executor turns those fields and the current options into assay text, and it is skipped
 * while a fetch is still running because that fetch regenerates on completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.Plate;
using NorveRel.Sequence;
using NorveRel.Snp;
using NorveRel.SnpModels;
using NorveRel.Session;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Snp;
using Point = System.Drawing.Point;

namespace Garvanor.Forms
{
    public partial class ExportSnpAssaysForm : XtraForm
    {
        // Constants
        private const int SHOULDER = 100;

        public const int SNP_SEARCH_RADIUS = 100;

        // Members
        private Interval preloadedNucRange;
        /// <summary>
        /// Paired with preloadedNucRange: the text must be exactly as long as that range, and
        /// ValidatePreloadedSequenceData resets both when it is not.
        /// </summary>
        private string preloadedDirectSequence;
        /// <summary>
        /// -1 means no SNP has been chosen yet; otherwise it is the 0-based position the assay
        /// centres on, shown to the user as 1-based. Generation can shift it when the assay reports
        /// a length difference.
        /// </summary>
        private int clickedSnpPos;

        /// <summary>
        /// Only SNPs whose position falls inside this range count when the nearest SNP is picked.
        /// </summary>
        private Interval snpSearchRange;
        /// <summary>
        /// The constructor that receives a SNP position directly sets this to -1.
        /// </summary>
        private readonly int clickedNucPos;

        // Used when a tile provider is provided
        private readonly SnpTileProvider tileProvider;
        /// <summary>
        /// Lane whose SNPs are read from each tile; INVALID_ID when no tile provider is given.
        /// </summary>
        private readonly NumId laneId;

        // Used when no tile provider is provided
        private readonly string laneName;
        /// <summary>
        /// Genome used for both the reference sequence fetch and the store variant query.
        /// </summary>
        private readonly NumId genomeDnaId;

        /// <summary>
        /// Shoulder size the held data was fetched with. Regeneration uses this value, not the live
        /// spin value, so the assay span matches the fetched sequence. It changes only on a forced
        /// fetch or a state restore.
        /// </summary>
        private int lastShoulderSize;

        /// <summary>
        /// Nucleotide ranges of tiles that were requested but are not ready yet; CheckTiles acts
        /// only when this set is empty.
        /// </summary>
        private readonly HashSet<Interval> tilesToLoad;

        /// <summary>
        /// Stays false until the restore control fires, so option-change handlers raised while
        /// saved settings are applied do nothing.
        /// </summary>
        private bool stateRestored;

        // Used for multi-tasking
        private bool isRetrievingData;

        /// <summary>
        /// Turns the fetched data plus the current display options into assay text.
        /// </summary>
        private readonly SingleTaskExecutor<GenerateSnpAssayArgs, GenerateSnpAssayResult> generateSnpAssayExecutor;
        /// <summary>
        /// Fetches exons, reference sequence and variants for the span around the SNP.
        /// </summary>
        private readonly SingleTaskExecutor<RetrieveSnpAssayDataArgs, RetrieveSnpAssayDataResult> retrieveSnpAssayDataExecutor;

        /// <summary>
        /// Passed both to variant extraction and to assay generation, so deletions are marked the
        /// same way in the variant map and in the output.
        /// </summary>
        private static readonly char DELETION_SYMBOL = '-';
        /// <summary>
        /// Fallbacks used when the matching symbol box is empty.
        /// </summary>
        private static readonly char DELETION_MIX_ALLELES_SYMBOL = '*';
        private static readonly char DELETION_ALL_ALLELES_SYMBOL = 'x';
        public static readonly int PRELOADED_NUC_RANGE_RADIUS = 1000;
        /// <summary>
        /// Format arguments are {0} lane name, {1} 1-based SNP position and {2} assay body. Literal
        /// RTF braces are doubled so string.Format emits them single. For example, lane chr1 with a
        /// SNP at 0-based 499 gives the heading "&gt;chr1_500". \fs17 is in half-points, so the
        /// text is 8.5 pt Courier New.
        /// </summary>
        private static readonly string RTF_STRING_FORMAT = ("\r\n{{\\rtf1\\ansi\\deff0{{\\fonttbl{{\\f0\\fnil\\fcharset0 Courier New;}}}}\r\n" +
                                                            "{{\\colortbl ;\\red24\\green240\\blue240;\\red144\\green238\\blue144;}}\r\n" +
                                                            "\\viewkind4\\uc1\\pard\\lang1033\\f0\\fs17 >" +
                                                            "{0}_{1}\\par " +
                                                            "{2}\\par\r\n\\par\r\n\\par\r\n" +
                                                            "}}").Trim();

        #region Properties

        /// <summary>
        /// These service properties are hidden from the designer and property grid, so they are
        /// never written into designer code and must be supplied at run time.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SequenceStore SequenceStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GenotypeSnpStore GenotypeSnpStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<AnnotTrackModel> AnnotTrackModels { get; set; }

        /// <summary>
        /// Only used by GetExonsInRange when some annotation tracks still need loading.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateStore PlateStore { get; set; }

        /// <summary>
        /// Which sequence code to display in the RTF text box that displays the SNP assay.
        /// This value can be either Standard or IUPAC.
        /// </summary>
        [Description("Which sequence code to display in the RTF text box that displays the SNP assay. " +
                     "This value can be either Standard or IUPAC.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SequenceCode RtfSequenceCode
        {
            // Every read of this property also enables the controls that apply to the parsed code.
            // Parsing ignores case, so the item value "Iupac" maps to SequenceCode.Iupac. If
            // parsing fails, code keeps the enum's default value.
            get
            {
                SequenceCode code;
                Enum.TryParse(radioNucleotideCode.EditValue.ToString(), true, out code);

                UpdateVisibilityControlsFormWithCurrentSequenceCode(code);

                return code;
            }
        }

        /// <summary>
        /// Whether or not to display nucleotides within any of the gene exons as uppercase.
        /// </summary>
        [Description("Whether or not to display nucleotides within any of the gene exons as uppercase.")]
        public bool ShowUppercaseExonCharacters 
        {
            get
            {
                bool ub;
                // EditValue holds the item strings "true" or "false"; anything that does not parse
                // gives false.
                Boolean.TryParse(radioGroupUppercaseExons.EditValue.ToString(), out ub);
                return ub;
            }
        }

        /// <summary>
        /// Whether to load SNPs from selected genotypes or all genotypes.
        /// </summary>
        [Description("Whether to load SNPs from selected genotypes or all genotypes.")]
        public bool OnlyIncludeSnpsFromSelectedGenotypes
        {
            get
            {
                bool onlySelected;
                // A failed parse gives false, which means SNPs from all genotypes are included.
                bool.TryParse(radioGroupGenotypesToInclude.EditValue.ToString(), out onlySelected);
                return onlySelected;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised by OnSnpFound each time the SNP position is set or shifted, after a new fetch has
        /// been started.
        /// </summary>
        public event EventHandler<SnpFoundEventArgs> SnpFound;

        #endregion

        /// <summary>
        /// Used on its own, this constructor sets neither a tile provider nor a SNP position, so
        /// ExportSnpAssaysForm_Load returns without loading anything.
        /// </summary>
        public ExportSnpAssaysForm()
        {
            InitializeComponent();
            spinner.BackgroundControl = tableLayoutInput;

            tilesToLoad = new HashSet<Interval>();
            // The chained constructors overwrite this when they know the SNP.
            clickedSnpPos = -1;

            Hades.AutoWire(this);

            // init executors
            retrieveSnpAssayDataExecutor = new SingleTaskExecutor<RetrieveSnpAssayDataArgs, RetrieveSnpAssayDataResult>(
                RetrieveSnpAssayData_Execute, RetrieveSnpAssayData_Complete, SetBusy, this)
            {
                ErrorHandler = RetrieveSnpAssayData_Error
            };
            // Both executors share SetBusy, so the spinner shows while either one runs. Generation
            // also catches its own exceptions and sends them to the same error handler on
            // completion.
            generateSnpAssayExecutor = new SingleTaskExecutor<GenerateSnpAssayArgs, GenerateSnpAssayResult>(
                GenerateSnpAssay_Execute, GenerateSnpAssay_Complete, SetBusy, this)
            {
                ErrorHandler = GenerateSnpAssay_Error
            };

            // Start-up runs here and not in a Load event handler. Tiles load and the first fetch
            // happens only after saved settings are applied, so the fetch uses the restored
            // options.
            restoreSessionControl.StateRestored += (sender, args) =>
            {
                stateRestored = true;

                // A restored value below zero is replaced by the default shoulder of 100
                // nucleotides.
                if(ShoulderSize < 0)
                {
                    ShoulderSize = SHOULDER;
                }
                lastShoulderSize = ShoulderSize;

                ExportSnpAssaysForm_Load();
                // The selection handler ignores changes made before stateRestored was set, so the
                // enabled state for the restored nucleotide code is applied here explicitly.
                UpdateVisibilityBySequenceCode();
            };

            // error messages
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true);
        }

        /// <summary>
        /// Tile path: the SNP is not known yet, so clickedSnpPos stays -1 and the SNP nearest
        /// clickedNucPos inside snpSearchRange is chosen once the tiles are loaded.
        /// </summary>
        public ExportSnpAssaysForm(
            int clickedNucPos,
            SnpTileProvider tileProvider,
            Interval snpSearchRange,
            SnpChromLaneModel laneModel,
            IList<AnnotTrackModel> annotTrackModels,
            Interval preloadedNucRange = null,
            string preloadedDirectSequence = null)
            : this()
        {
            this.clickedNucPos = clickedNucPos;
            this.snpSearchRange = snpSearchRange;
            clickedSnpPos = -1;

            this.tileProvider = tileProvider;
            this.laneId = laneModel.DnaLibId;

            laneName = laneModel.Name;
            genomeDnaId = laneModel.ChromModel.GenomeDnaId;

            AnnotTrackModels = annotTrackModels;

            this.preloadedNucRange = preloadedNucRange;
            this.preloadedDirectSequence = preloadedDirectSequence;
            ValidatePreloadedSequenceData();
        }

        /// <summary>
        /// Direct path: the SNP position is known, so no tile provider or lane id is needed and
        /// start-up goes straight to fetching.
        /// </summary>
        public ExportSnpAssaysForm(
            int clickedSnpPos,
            string laneName,
            NumId genomeDnaId,
            IList<AnnotTrackModel> annotTrackModels,
            Interval preloadedNucRange = null,
            string preloadedDirectSequence = null)
            : this()
        {
            this.clickedNucPos = -1;
            this.clickedSnpPos = clickedSnpPos;

            this.tileProvider = null;
            this.laneId = NumId.INVALID_ID;
            this.laneName = laneName;
            this.genomeDnaId = genomeDnaId;

            AnnotTrackModels = annotTrackModels;

            this.preloadedNucRange = preloadedNucRange;
            this.preloadedDirectSequence = preloadedDirectSequence;
            ValidatePreloadedSequenceData();
        }

        /// <summary>
        /// Preloaded text is usable only when both parts are present and its length equals the
        /// range length. For example, a 2001-nucleotide range needs a 2001-character string.
        /// Otherwise both parts are reset to an empty range and an empty string.
        /// </summary>
        private void ValidatePreloadedSequenceData()
        {
            if ((preloadedNucRange == null) || (preloadedDirectSequence == null) || (preloadedNucRange.Length != preloadedDirectSequence.Length))
            {
                preloadedNucRange = new Interval(0,0);
                preloadedDirectSequence = string.Empty;
            }
        }

        /// <summary>
        /// Captures the exon and genotype options, and the span from the live shoulder size, at
        /// call time. The result arrives in RetrieveSnpAssayData_Complete.
        /// </summary>
        private void FetchData()
        {
            retrieveSnpAssayDataExecutor.Execute(new RetrieveSnpAssayDataArgs(
                ShowUppercaseExonCharacters,
                OnlyIncludeSnpsFromSelectedGenotypes,
                SnpAssaySpan), false, this);
        }

        /// <summary>
        /// The reference and indel options apply only to Standard output, while the two deletion
        /// symbols apply only to IUPAC output, so each group is enabled only for its own code.
        /// </summary>
        private void UpdateVisibilityControlsFormWithCurrentSequenceCode(SequenceCode sequenceCode)
        {
            checkBoxShowRef.Enabled = sequenceCode == SequenceCode.Standard;
            checkBoxShowInsDel.Enabled = sequenceCode == SequenceCode.Standard;
            textBoxMixDelSymbol.Enabled = sequenceCode == SequenceCode.Iupac;
            textBoxAllDelSymbol.Enabled = sequenceCode == SequenceCode.Iupac;
        }

        /// <summary>
        /// Hides any controls that are not currently relevant to the user.
        /// </summary>
        private void UpdateVisibilityBySequenceCode()
        {
            // Discarding the value is enough, because the getter updates the controls.
            _ = RtfSequenceCode;
        }

        #region Forms Events

        private void ExportSnpAssaysForm_Load()
        {
            // With no known SNP and no tile provider there is nothing to search, so the form stays
            // empty.
            if (this.clickedSnpPos == -1)
            {
                if (tileProvider == null)
                {
                    return;
                }

                // Every option is disabled and the spinner shown until CheckTiles finds a SNP,
                // because no assay can be built before then.
                spinner.Visible = true;
                spinEditShoulderSize.Enabled = buttonUpdate.Enabled = buttonCopy.Enabled =
                    radioNucleotideCode.Enabled = radioGroupGenotypesToInclude.Enabled =
                        radioGroupUppercaseExons.Enabled = textBoxMixDelSymbol.Enabled =
                            textBoxAllDelSymbol.Enabled = checkBoxShowRef.Enabled =
                                checkBoxShowInsDel.Enabled = checkBoxShowErrors.Enabled = false;

                // The handler is attached before GetTiles, so a tile that finishes after the
                // request is still counted.
                tileProvider.AnyTileReady += tileProvider_AnyTileReady;

                // Tiles are requested for the preloaded range when it is set and non-empty,
                // otherwise for the SNP search range.
                var tiles = tileProvider.GetTiles(Interval.IsNullOrEmpty(preloadedNucRange) ? snpSearchRange : preloadedNucRange);
                foreach (SnpTrackTile tile in tiles)
                {
                    if (tile.IsReady)
                    {
                        AddSnps(tile);
                    }
                    else
                    {
                        tilesToLoad.Add(tile.NucRange);
                    }
                }
                // Called even when every tile was ready at once, because then no AnyTileReady
                // event would arrive to start the search.
                CheckTiles();
            }
            else
            {
                // If we know the snp and name of lane, generate the assay
                OnSnpFound(new SnpFoundEventArgs(clickedSnpPos));
            }
        }

        /// <summary>
        /// Detaches from the tile provider in case the form closes while tiles are still pending;
        /// CheckTiles detaches too once all of them arrive.
        /// </summary>
        private void ExportSnpAssaysForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (tileProvider != null)
            {
                tileProvider.AnyTileReady -= tileProvider_AnyTileReady;
            }
        }

        /// <summary>
        /// The forced fetch picks up a changed shoulder size, which plain regeneration ignores.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            UpdateRtf(true);
        }

        private void radioGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (stateRestored)
            {
                var group = sender as RadioGroup;
                if (group != null)
                {
                    // The genotype and exon options change what is fetched, so they need a full
                    // fetch. The nucleotide code only changes rendering, so it updates the enabled
                    // controls and regenerates from the data already held.
                    if (radioGroupGenotypesToInclude.Equals(group) || radioGroupUppercaseExons.Equals(group))
                    {
                        UpdateRtf(true);
                        return;
                    }

                    if (radioNucleotideCode.Equals(group))
                    {
                        UpdateVisibilityBySequenceCode();
                    }
                }

                UpdateRtf();
            }
        }

        /// <summary>
        /// Copies the plain text of the box, without the RTF formatting.
        /// </summary>
        private void buttonCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(richTextBoxSeq.Text);
        }

        /// <summary>
        /// Checkboxes affect rendering only, so the held data is reused.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (stateRestored)
            {
                UpdateRtf();
            }
        }
        #endregion

        /// <summary>
        /// Groups the compressed SNP chunks of already-loaded tiles by DNA library id. Each library
        /// that contributes at least one chunk goes into dnaLibsToSkip, so the store query leaves
        /// it out and its variants are not counted twice. Without a tile provider the result is
        /// empty and no library is skipped.
        /// </summary>
        private IEnumerable<KeyValuePair<NumId, ICollection<SnpTile>>> CollectCachedSnpTiles(Interval region, out HashSet<NumId> dnaLibsToSkip)
        {
            dnaLibsToSkip = new HashSet<NumId>();
            if (tileProvider == null)
            {
                return new List<KeyValuePair<NumId, ICollection<SnpTile>>>();
            }

            var cachedTiles = new SafeDictionary<NumId, ICollection<SnpTile>>(() => new List<SnpTile>());
            var loadedTiles = tileProvider.GetLoadedTiles(region);
            foreach (var tile in loadedTiles)
            {
                foreach (var lane in tile.Lanes)
                {
                    var dnaLibId = lane.Key;
                    var snpTileLane = lane.Value;

                    // Only chunks whose memory block is present are collected; a lane without one
                    // contributes nothing.
                    if (snpTileLane.CompressedChunk != null && snpTileLane.CompressedChunk.MemoryBlock != null)
                    {
                        cachedTiles[dnaLibId].Add(snpTileLane.CompressedChunk);
                    }

                    if (cachedTiles[dnaLibId].Count > 0)
                    {
                        dnaLibsToSkip.Add(dnaLibId);
                    }
                }
            }
            return cachedTiles;
        }

        #region Helpers/Events

        /// <summary>
        /// Each arriving tile adds its SNPs and clears its pending range, and the search runs once
        /// the last tile has arrived.
        /// </summary>
        private void tileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            AddSnps((SnpTrackTile)e.Tile);

            tilesToLoad.Remove(e.Tile.NucRange);
            CheckTiles();
        }

        /// <summary>
        /// Only the form's own lane is read, and only SNPs inside snpSearchRange are kept; a tile
        /// without that lane adds nothing.
        /// </summary>
        private void AddSnps(SnpTrackTile tile)
        {
            var laneTile = (SnpTileLane)tile.GetLane(laneId);
            if (laneTile != null)
            {
                snpModels.AddRange(laneTile.GetSnps(snpSearchRange));
            }
        }

        private void CheckTiles()
        {
            if (tilesToLoad.Count == 0)
            {
                // No more tiles are needed, so the form stops listening.
                tileProvider.AnyTileReady -= tileProvider_AnyTileReady;

                // find the nearest SNP to the chosen nucleotide position.
                // Sort SNPs within the search range by closest to the clicked nucleotide, then take first.
                var models = snpModels
                    .Where(s => snpSearchRange.Contains(s.Pos))
                    .OrderBy(s => Math.Abs(clickedNucPos - s.Pos));

                // For example, a clicked nucleotide at 1000 with SNPs at 990 and 1007 gives
                // distances 10 and 7, so 1007 is chosen. On a tie, OrderBy keeps the SNP that came
                // first in snpModels.
                var snpModel = models.FirstOrDefault();
                if (models.Count() > 0)
                {
                    clickedSnpPos = snpModel.Pos;
                    // Shown 1-based with group separators, so 0-based 1006 displays as "1,007" in
                    // a culture that groups with commas.
                    textBoxPos.Text = (clickedSnpPos + 1).ToString("N0");

                    spinEditShoulderSize.Enabled = buttonUpdate.Enabled = buttonCopy.Enabled =
                        radioNucleotideCode.Enabled = radioGroupGenotypesToInclude.Enabled =
                            radioGroupUppercaseExons.Enabled = textBoxMixDelSymbol.Enabled =
                                textBoxAllDelSymbol.Enabled = checkBoxShowRef.Enabled =
                                    checkBoxShowInsDel.Enabled = checkBoxShowErrors.Enabled = true;

                    // Starts the first fetch for the chosen SNP.
                    OnSnpFound(new SnpFoundEventArgs(clickedSnpPos));
                }
                else
                {
                    // The option controls stay disabled here, so the user can only close the form.
                    textBoxPos.Text = @"No SNP position.";
                    richTextBoxSeq.Text = @"No SNP in this neighborhood. Try to zoom in.";
                    spinner.Visible = false;
                    return;
                }

                // The collected SNPs are dropped once one has been chosen.
                snpModels.Clear();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each exon is normalised so its start is not after its end and wrapped as a fragment with
        /// empty text. IntervalUtils.ConcatenateFragments then combines the fragments, and only the
        /// resulting intervals are kept.
        /// </summary>
        private IList<Interval> MergeExonRanges(IEnumerable<Exon> exons)
        {
            return IntervalUtils.ConcatenateFragments(exons
                .Select(e =>
                    new KeyValuePair<Interval, string>(
                        new Interval(Math.Min(e.Start, e.End), Math.Max(e.Start, e.End), ORI.DIR), string.Empty))
                .ToList(),
                    (str1, str2) => str1 + str2,
                    (start, end) => new Interval(start, end),
                    true)
                .Select(f => f.Key)
                .ToList();
        }

        /// <summary>
        /// Exons from tracks already in memory are read directly. Tracks not yet loaded but with a
        /// valid id are fetched over the same range in a single PlateStore call. With no annotation
        /// models the result is empty.
        /// </summary>
        private IEnumerable<Exon> GetExonsInRange(Interval geneExonSearchRange)
        {
            if (AnnotTrackModels == null || AnnotTrackModels.Count == 0)
            {
                return new List<Exon>();
            }

            var mapId = NumId.INVALID_ID;
            var trackIdsToLoad = new HashSet<NumId>();
            var loadedTrackExons = new List<Exon>();
            foreach (var model in AnnotTrackModels)
            {
                // After the loop, mapId holds the last model's map id; it is used only when no
                // model offers a MapItem.
                mapId = model.MapModel.MapId;

                if (model.IsLoaded)
                {
                    loadedTrackExons.AddRange(
                        model.Genes.FindGeneExonsThatTouchRange(geneExonSearchRange));
                }
                else if (model.TrackId != null)
                {
                    if (((NumId)model.TrackId).IsValid)
                    {
                        trackIdsToLoad.Add((NumId)model.TrackId);
                    }
                }
            }

            if (trackIdsToLoad.Count > 0)
            {
                var mapItem = AnnotTrackModels
                    .Where(model => model.MapModel != null)
                    .Where(model => model.MapModel.MapItem != null)
                    .Select(model => model.MapModel.MapItem)
                    .FirstOrDefault();

                // No model has a MapItem, so a bare one is built from mapId to address the load.
                if (mapItem == null)
                {
                    mapItem = new MapItem()
                    {
                        MapId = mapId
                    };
                }

                var plateData = PlateStore.LoadPlateData(mapItem, trackIdsToLoad.ToList(),
                    LoadPlateOptions.HighResTracks,
                    LoadPlateOptions.None,
                    geneExonSearchRange, null);

                // If the load returns no track data, only the exons from tracks already in memory
                // are returned.
                if (plateData?.TrackData == null)
                {
                    return loadedTrackExons;
                }

                // Only annotation track data carries exons, so other track data types are dropped.
                var fetchedAnnotTrackData = plateData.TrackData
                    .Select(kvp2 => kvp2.Value as AnnotTrackData)
                    .Where(annotTrackData => annotTrackData != null);

                foreach (var annotTrackData in fetchedAnnotTrackData)
                {
                    loadedTrackExons.AddRange(
                        annotTrackData.Annots
                            .FindGeneExonsThatTouchRange(geneExonSearchRange));
                }
            }
            return loadedTrackExons;
        }

        /// <summary>
        /// The forced path stores the live shoulder size and fetches; the fetch's completion calls
        /// back here without forcing, which regenerates. The unforced path regenerates from the
        /// held data, and it returns early while a fetch runs because that fetch will regenerate on
        /// completion.
        /// </summary>
        private void UpdateRtf(bool forceFetch = false)
        {
            // Each attempt starts with a cleared error display.
            errorMessageController.ClearErrors();

            if(forceFetch)
            {
                lastShoulderSize = ShoulderSize;
                FetchData();
            }
            else
            {
                if(isRetrievingData)
                {
                    return;
                }

                generateSnpAssayExecutor.Execute(new GenerateSnpAssayArgs(
                       clickedSnpPos,
                       ShowError,
                       ShowRef,
                       ShowInsDel,
                       DenoteMixDeletion,
                       DenoteAllDeletion,
                       RtfSequenceCode,
                       ShowUppercaseExonCharacters,
                       OnlyIncludeSnpsFromSelectedGenotypes,
                       lastShoulderSize), false, null);
            }
        }

        /// <summary>
        /// Refresh repaints the text box at once, so the spinner drawn over it shows.
        /// </summary>
        private void SetBusy(bool busy)
        {
            spinner.Visible = busy;
            richTextBoxSeq.Refresh();
        }

        /// <summary>
        /// Uses clickedSnpPos at call time, so after a shift the heading shows the new position.
        /// </summary>
        private void SetRtfAssayText(string assay)
        {
            richTextBoxSeq.Rtf = string.Format(
                RTF_STRING_FORMAT,
                laneName,
                clickedSnpPos + 1,
                assay);
        }
        #endregion

        #region Properties -- UI->Model
        /// <summary>
        /// The spin editor is integer-only, ranges from 1 to 1000 and steps by 10.
        /// </summary>
        private int ShoulderSize
        {
            get { return (int)spinEditShoulderSize.Value; }
            set { spinEditShoulderSize.Value = value; }
        }

        private bool ShowError
        {
            get { return checkBoxShowErrors.Checked; }
        }

        private bool ShowRef
        {
            get { return checkBoxShowRef.Checked; }
        }

        private bool ShowInsDel
        {
            get { return checkBoxShowInsDel.Checked; }
        }

        /// <summary>
        /// An empty box falls back to '*'. The box's one-character limit means char.Parse only
        /// receives a single character.
        /// </summary>
        private char DenoteMixDeletion
        {
            get
            {
                return string.IsNullOrEmpty(textBoxMixDelSymbol.Text) ?
                    DELETION_MIX_ALLELES_SYMBOL :
                    char.Parse(textBoxMixDelSymbol.Text);
            }
        }

        /// <summary>
        /// An empty box falls back to 'x', on the same one-character rule as the mixed-deletion
        /// symbol.
        /// </summary>
        private char DenoteAllDeletion
        {
            get
            {
                return string.IsNullOrEmpty(textBoxAllDelSymbol.Text) ?
                    DELETION_ALL_ALLELES_SYMBOL :
                    char.Parse(textBoxAllDelSymbol.Text);
            }
        }

        /// <summary>
        /// For example, a SNP at 500 with a shoulder of 100 gives 400 to 600, while a SNP at 50
        /// gives 0 to 150 because the start is clamped at 0. The end is not clamped.
        /// </summary>
        private Interval SnpAssaySpan
        {
            get
            {
                return new Interval(
                    clickedSnpPos - ShoulderSize > 0 ? clickedSnpPos - ShoulderSize : 0,
                    clickedSnpPos + ShoulderSize);
            }
        }
        #endregion

        #region Helper Types
        /// <summary>
        /// Collects SNPs from tiles as they arrive, until CheckTiles picks the nearest one.
        /// </summary>
        private readonly IList<SnpModel> snpModels = new List<SnpModel>();

        /// <summary>
        /// The exon ranges, the variants by position and the sequence are written only by
        /// RetrieveSnpAssayData_Complete and read by GenerateSnpAssay_Execute, so they describe the
        /// last completed fetch.
        /// </summary>
        private readonly IList<Interval> exonIntervals = new List<Interval>();
        private readonly IDictionary<int, ICollection<string>> assaySnps =
            new SafeDictionary<int, ICollection<string>>(() => new HashSet<string>());

        private string sequence;
        private readonly ErrorMessageController errorMessageController;

        /// <summary>
        /// A new or shifted SNP position changes the span, so data is fetched again before
        /// listeners are told.
        /// </summary>
        protected virtual void OnSnpFound(SnpFoundEventArgs e)
        {
            // Every time we find a new SNP we need to update all of the data
            FetchData();

            if (SnpFound != null)
            {
                SnpFound(this, e);
            }
        }
        #endregion

        #region Executors
        /// <summary>
        /// Equality compares all three fields by value, and the hash combines them with the usual
        /// multiply-by-397 pattern.
        /// </summary>
        private struct RetrieveSnpAssayDataArgs : IEquatable<RetrieveSnpAssayDataArgs>
        {
            public readonly bool ShowUppercaseExons;
            public readonly bool OnlyIncludeSelectedGenotypeSnps;
            public readonly Interval SearchRange;

            public RetrieveSnpAssayDataArgs(bool showUppercaseExons, bool onlyIncludeSelectedGenotypeSnps, Interval searchRange)
            {
                this.ShowUppercaseExons = showUppercaseExons;
                this.OnlyIncludeSelectedGenotypeSnps = onlyIncludeSelectedGenotypeSnps;
                SearchRange = searchRange;
            }

            public bool Equals(RetrieveSnpAssayDataArgs other)
            {
                return ShowUppercaseExons == other.ShowUppercaseExons && OnlyIncludeSelectedGenotypeSnps == other.OnlyIncludeSelectedGenotypeSnps && Equals(SearchRange, other.SearchRange);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                return obj is RetrieveSnpAssayDataArgs && Equals((RetrieveSnpAssayDataArgs)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = ShowUppercaseExons.GetHashCode();
                    hashCode = (hashCode * 397) ^ OnlyIncludeSelectedGenotypeSnps.GetHashCode();
                    hashCode = (hashCode * 397) ^ SearchRange.GetHashCode();
                    return hashCode;
                }
            }
        }
        private struct RetrieveSnpAssayDataResult
        {
            public readonly IList<Interval> ExonIntervals;
            public readonly string Sequence;

            public readonly IDictionary<int, ICollection<string>> AssaySnps;

            public RetrieveSnpAssayDataResult(IList<Interval> exonIntervals, string sequence, IDictionary<int, ICollection<string>> assaySnps)
            {
                ExonIntervals = exonIntervals;
                Sequence = sequence;
                AssaySnps = assaySnps;
            }
        }
        /// <summary>
        /// Sets isRetrievingData first, so regeneration requests made meanwhile are dropped. Three
        /// tasks run at once and Result blocks on each of them. An exception in any task surfaces
        /// from Result, and the error handler then clears the flag.
        /// </summary>
        private RetrieveSnpAssayDataResult RetrieveSnpAssayData_Execute(RetrieveSnpAssayDataArgs args)
        {
            isRetrievingData = true;

            var exonsTask = new Task<IList<Interval>>((a) =>
            {
                var args1 = (RetrieveSnpAssayDataArgs)a;
                // Exon ranges are only computed when uppercase exons are requested; otherwise the
                // list is empty.
                return args1.ShowUppercaseExons ? 
                    MergeExonRanges(GetExonsInRange(args1.SearchRange)) :
                    new List<Interval>();
            }, args);
            exonsTask.Start();

            var sequenceTask = new Task<string>((a) =>
            {
                var args1 = (RetrieveSnpAssayDataArgs)a;

                // Reads from the preloaded text when it covers the whole span, and asks
                // SequenceStore otherwise.
                if (preloadedNucRange.Contains(args1.SearchRange))
                {
                    return IntervalUtils.IntersectFragments(
                        new KeyValuePair<Interval, string>(preloadedNucRange, preloadedDirectSequence),
                        args1.SearchRange).Value;
                }
                return SequenceStore.GetSequenceFragment(genomeDnaId, args1.SearchRange).Sequence;
            }, args, TaskCreationOptions.LongRunning);
            sequenceTask.Start();

            var variantsTask = new Task<IDictionary<int, ICollection<string>>>((a) =>
            {
                var args1 = (RetrieveSnpAssayDataArgs)a;

                HashSet<NumId> cachedDnaLibs;
                var cachedSnps = new SafeDictionary<int, ICollection<string>>(() => new HashSet<string>());
                // Variants from the cached tile chunks come first; the libraries they cover are
                // recorded in cachedDnaLibs.
                var cachedVariants = SnpUtils.ExtractVariantsInRegion(CollectCachedSnpTiles(args1.SearchRange, out cachedDnaLibs)
                    .Where(kvp => kvp.Value != null)
                    .SelectMany(kvp => kvp.Value),
                    args1.SearchRange, DELETION_SYMBOL);
                foreach (var kvp in cachedVariants)
                {
                    cachedSnps[kvp.Key].AddRange(kvp.Value);
                }

                // When only selected genotypes are wanted, the tile chunks are the sole source of
                // variants.
                if (args1.OnlyIncludeSelectedGenotypeSnps)
                {
                    return cachedSnps;
                }

                // Libraries already read from tiles are excluded, and the store variants are
                // merged into the same per-position sets, so a variant string already present is
                // not repeated.
                var fetchedSnps = GenotypeSnpStore.ExtractVariantsInRegion(genomeDnaId, args1.SearchRange, cachedDnaLibs, DELETION_SYMBOL);
                if (fetchedSnps != null)
                {
                    foreach (var kvp in fetchedSnps)
                    {
                        foreach (var variant in kvp.Value)
                        {
                            cachedSnps[kvp.Key].Add(variant);
                        }
                    }
                }
                return cachedSnps;
            }, args, TaskCreationOptions.LongRunning);
            variantsTask.Start();

            return new RetrieveSnpAssayDataResult(exonsTask.Result, sequenceTask.Result, variantsTask.Result);
        }
        /// <summary>
        /// Replaces the held data instead of appending to it, clears the flag, then regenerates
        /// with the current options.
        /// </summary>
        private void RetrieveSnpAssayData_Complete(RetrieveSnpAssayDataArgs args, RetrieveSnpAssayDataResult result)
        {
            exonIntervals.Clear();
            if (result.ExonIntervals != null)
            {
                exonIntervals.AddRange(result.ExonIntervals);
            }

            assaySnps.Clear();
            if (result.AssaySnps != null)
            {
                assaySnps.AddRange(result.AssaySnps);
            }

            sequence = result.Sequence;

            isRetrievingData = false;
            UpdateRtf();
        }
        /// <summary>
        /// Clearing the flag here lets later option changes regenerate again.
        /// </summary>
        private void RetrieveSnpAssayData_Error(RetrieveSnpAssayDataArgs a, Exception ex)
        {
            SessionLogger.LogExceptionAsync(Logger, ex, "Error loading SNP assay data: " + ex.FullMessage());
            isRetrievingData = false;
            richTextBoxSeq.Text = string.Empty;
            errorMessageController.AddError(ex);
        }

        /// <summary>
        /// Captures every rendering option at request time, including lastShoulderSize instead of
        /// the live spin value.
        /// </summary>
        private struct GenerateSnpAssayArgs : IEquatable<GenerateSnpAssayArgs>
        {
            public readonly int Pos;
            public readonly int ShoulderSize;
            public readonly bool ShowError;
            public readonly bool ShowRef;
            public readonly bool ShowInsDel;
            public readonly char DenoteMixDeletion;
            public readonly char DenoteAllDeletion;
            public readonly bool ShowUpperCaseExons;
            public readonly bool OnlyIncludeSelectedGenotypeSnps;
            public readonly SequenceCode SequenceCode;

            public GenerateSnpAssayArgs(
                int pos,
                bool showError,
                bool showRef,
                bool showInsDel,
                char denoteMixDeletion,
                char denoteAllDeletion,
                SequenceCode sequenceCode,
                bool showUpperCaseExons,
                bool onlyIncludeSelectedGenotypeSnps,
                int shoulderSize)
            {
                Pos = pos;
                ShowError = showError;
                ShowRef = showRef;
                ShowInsDel = showInsDel;
                DenoteMixDeletion = denoteMixDeletion;
                DenoteAllDeletion = denoteAllDeletion;
                SequenceCode = sequenceCode;
                ShowUpperCaseExons = showUpperCaseExons;
                OnlyIncludeSelectedGenotypeSnps = onlyIncludeSelectedGenotypeSnps;
                ShoulderSize = shoulderSize;
            }

            public bool Equals(GenerateSnpAssayArgs other)
            {
                return Pos == other.Pos && ShowError.Equals(other.ShowError) && ShowRef.Equals(other.ShowRef) && ShowInsDel.Equals(other.ShowInsDel) && DenoteMixDeletion.Equals(other.DenoteMixDeletion) && DenoteAllDeletion.Equals(other.DenoteAllDeletion) && SequenceCode == other.SequenceCode && ShowUpperCaseExons == other.ShowUpperCaseExons && OnlyIncludeSelectedGenotypeSnps == other.OnlyIncludeSelectedGenotypeSnps && ShoulderSize == other.ShoulderSize;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                return obj is GenerateSnpAssayArgs && Equals((GenerateSnpAssayArgs)obj);
            }
        }
        /// <summary>
        /// Carries either an assay, with optional arguments for a shifted position, or an
        /// exception.
        /// </summary>
        private struct GenerateSnpAssayResult
        {
            public readonly string Assay;
            public readonly Exception Exception;
            public readonly SnpFoundEventArgs SnpFoundEventArgs;

            public GenerateSnpAssayResult(string assay, SnpFoundEventArgs snpFoundArgEvents = null)
            {
                Assay = assay;
                SnpFoundEventArgs = snpFoundArgEvents;
                Exception = null;
            }

            public GenerateSnpAssayResult(Exception exception)
            {
                Assay = null;
                SnpFoundEventArgs = null;
                Exception = exception;
            }
        }
        /// <summary>
        /// Builds SnpAssay from the shared sequence and variant map of the last fetch. Exceptions
        /// are caught and returned, so GenerateSnpAssay_Complete routes them to the error handler.
        /// </summary>
        private GenerateSnpAssayResult GenerateSnpAssay_Execute(GenerateSnpAssayArgs args)
        {
            try
            {
                var snpAssay = new global::NorveRel.SnpModels.SnpAssay(
                    args.Pos,
                    args.ShoulderSize,
                    sequence,
                    assaySnps);

                var lengthDiff = 0;
                var assay = snpAssay.GenerateSnpAssay(
                    args.ShowUpperCaseExons ?
                        exonIntervals.ToList() : new List<Interval>(),
                    args.SequenceCode,
                    args.ShowRef,
                    args.ShowInsDel,
                    args.ShowError,
                    DELETION_SYMBOL,
                    args.DenoteMixDeletion,
                    args.DenoteAllDeletion,
                    out lengthDiff);

                SnpFoundEventArgs snpFoundEventArgs = null;
                // A non-zero lengthDiff moves the SNP position; for example, 500 with a lengthDiff
                // of 2 becomes 502. The new position is reported so the data can be fetched again
                // around it.
                if (lengthDiff != 0)
                {
                    clickedSnpPos += lengthDiff;
                    snpFoundEventArgs = new SnpFoundEventArgs(clickedSnpPos);
                }

                return new GenerateSnpAssayResult(assay, snpFoundEventArgs);
            }
            catch (Exception ex)
            {
                return new GenerateSnpAssayResult(ex);
            }
        }
        /// <summary>
        /// A shifted position triggers OnSnpFound, which starts a new fetch, but the assay just
        /// built is still shown until that fetch regenerates it.
        /// </summary>
        private void GenerateSnpAssay_Complete(GenerateSnpAssayArgs args, GenerateSnpAssayResult result)
        {
            if(result.Exception != null)
            {
                GenerateSnpAssay_Error(args, result.Exception);
                return;
            }

            if (result.SnpFoundEventArgs != null)
            {
                OnSnpFound(result.SnpFoundEventArgs);
            }
            
            SetRtfAssayText(result.Assay);
        }
        /// <summary>
        /// Logs the exception, empties the text box and shows the error under its own title.
        /// </summary>
        private void GenerateSnpAssay_Error(GenerateSnpAssayArgs a, Exception ex)
        {
            SessionLogger.LogExceptionAsync(Logger, ex, "Error generating SNP Assay: " + ex.FullMessage());
            richTextBoxSeq.Text = string.Empty;

            errorMessageController.FormTitle = @"Error generating SNP Assay";
            errorMessageController.AddError(ex);
        }
        #endregion
    }
}
