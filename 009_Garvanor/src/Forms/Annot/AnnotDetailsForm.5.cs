using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using ClosedXML.Excel;
using NorveRel.Annot;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Plate;
using NorveRel.Qualifier;
using NorveRel.Session;
using NorveRel.Utils;
using TorleNex.Common;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Base;
using LandaNor;
using log4net;
using Garvanor.Controls;
using Garvanor.Controls.MultiMap;
using Garvanor.Elements;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using ServiceStack;
using WwwShared;
using static NorveRel.Annot.AnnotAttribute;
using static NorveRel.Annot.AnnotExtraClass;
using static Garvanor.Controls.TranscriptView;
using AnnotLabels = NorveRel.CommonModels.Labels.AnnotLabels;
using DataTable = System.Data.DataTable;
using DevTrackType = NorveRel.CommonModels.Maps.TrackType;
using Font = System.Drawing.Font;
using Process = System.Diagnostics.Process;
using FlickerFreeGroupBox = Garvanor.Controls.FlickerFreeGroupBox;
using Clipboard = System.Windows.Forms.Clipboard;

namespace Garvanor.Forms.Annot
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    public partial class AnnotDetailsForm : XtraForm
    {
        #region Events

        private void quickSearchGridOrthologs_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            if (!(e.RowItem is IOrtholog ortholog))
            {
                return;
            }

            ShowForm(ortholog.AnnotId, ortholog.MapId, ortholog.MapSetId, ortholog.Method, this.mapStage,
                this.mapStage as Control, null,
                new Point(this.Location.X + AUTO_OFFSET.X, this.Location.Y + AUTO_OFFSET.Y)
            );
        }

        private void quickSearchRelMarkers_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            if (!(e.RowItem is NorveRel.CommonModels.RelatedMarker rm))
            {
                // A row that is not a RelatedMarker raises an exception here, unlike the orthologs
                // grid, which silently ignores such rows.
                throw new NullReferenceException("rm");
            }

            var md = new MarkerDetails
            {
                MarkerId = rm.MarkerId,
                MappingId = rm.MappingId,
                StartPos = rm.StartPos,
                EndPos = rm.EndPos,
                Score = rm.Score,
                PrimaryName = rm.DisplayName,
                MapId = rm.MapId
            };

            var mapItem = new MapItem
            {
                MapId = rm.MapId, MapSet = new MapSetItem { DistanceUnit = rm.DistanceUnit }
            };

            MarkerDetailsForm.ShowForm(md, mapItem, this.mapStage, this.mapStage as Control);
        }

        private void quickSearchRelMarkers_SelectionChanged(object sender, EventArgs e)
        {
            // The button stays disabled unless a map stage exists and can show the selected
            // marker's map.
            this.buttonDisplayMarker.Enabled = false;
            if (this.mapStage != null && this.quickSearchRelMarkers.SelectedItems.Count > 0 &&
                this.quickSearchRelMarkers.SelectedItems[0] is NorveRel.CommonModels.RelatedMarker rm)
            {
                this.buttonDisplayMarker.Enabled =
                    this.mapStage.CanShowMaps(new[] { rm.MapId });
            }
        }

        private void checkedComboBoxTrackSelection_Closed(object sender, ClosedEventArgs e)
        {
            ICollection<KeyValuePair<string, IList<Interval>>> checkedItems =
                this.checkedComboBoxTrackSelection.GetCheckedItems<KeyValuePair<string, IList<Interval>>>();

            // Only the track names are kept. The unspliced sequence is redrawn right away with the
            // new set.
            this.selectedTrackNames = checkedItems.Select(s => s.Key).ToHashSet();
            DisplayUnsplicedSeq();
        }

        private void textBoxExtra5_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                buttonUpdateUnspliced_Click(sender, e);
            }
        }

        private void textBoxExtra3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                buttonUpdateUnspliced_Click(sender, e);
            }
        }

        private void buttonOrthologsColumns_Click(object sender, EventArgs e)
        {
            this.quickSearchOrthologs.ShowColumnChooserPopup();
        }

        private void AnnotDetailsForm_SizeChanged(object sender, EventArgs e)
        {
            this.PlaceTabControlButtons();
        }

        private void AnnotDetailsForm_Shown(object sender, EventArgs e)
        {
            if (ShowInternalIds())
            {
                Text = $"{this.AnnotId} - Annotation Details";
                this.textBoxAnnotId.Visible = true;
                this.labelAnnotId.Visible = true;
                this.textBoxGroupId.Visible = true;
                this.labelGroupId.Visible = true;
            }
            else
            {
                Text = "Annotation Details";
                this.textBoxAnnotId.Visible = false;
                this.labelAnnotId.Visible = false;
                this.textBoxGroupId.Visible = false;
                this.labelGroupId.Visible = false;
            }

            if (this.annotProperties.AnnotDetails != null)
            {
                this.DisplayAnnotDetails();
            }
            else
            {
                this.textBoxAnnotId.Text = this.AnnotId.ToString();
                this.textBoxMethod.Text = this.method ?? "";
            }

            this.checkBoxExTranslationLine.Enabled = false;
            this.checkBoxExCdsTranslationLine.Enabled = false;
            this.tableAnnotQualifier.SpinnerVisible = true;

            //reset tabs on garvanor start-up
            this.taskMap.ExecuteAsync($"{this.hyperlinkLabelControlErrors.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageBasic.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageQual.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageRelMark.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageOrth.Name}_{AnnotId}");

            if (Hades.IsFeatureEnabled(this, xtraTabPageRnaSeq))
            {
                this.taskMap.ExecuteAsync($"{this.xtraTabPageRnaSeq.Name}_{AnnotId}");
            }

            bool showCdsTab = Hades.IsFeatureEnabled(this, xtraTabPageCds);
            tabsTop.SetTabVisible(xtraTabPageCds, showCdsTab);
            this.checkBoxExCdsRegion.Visible = !showCdsTab;

            // The oCDNA tab is hidden before its task is queued. Its visibility is therefore not
            // decided here.
            tabsTop.SetTabVisible(xtraTabPageOcdna, false);
            this.taskMap.ExecuteAsync($"{this.xtraTabPageOcdna.Name}_{AnnotId}");

            this.spinnerOcdna.AutoCenter = true;

            // Restores the saved flank lengths before the tabs are selected, so the first display
            // already uses them.
            this.SetExtra5Extra3(this.savedExtra5, this.savedExtra3);

            this.tabsTop.SelectedTabName = this.activeTabName;
            this.tabsBottom.SelectedTabName = this.activeLowerTabName;

            this.tabsTop.SetTabVisible(this.xtraTabPageExpression, false);
            this.tabsTop.SetTabVisible(this.xtraTabPageRnaSeq, false);

            AdjustSplitterDistance();

            ItemHighlightManager?.SetHighlighted(new AnnotInfo(AnnotId, mapId), multiSelect: true);
            PlaceTabControlButtons();

            ToggleRunBlastButton();

            SessionLogger.EndTrackPerformance(base.Logger, initTracker);
        }

        #endregion

        #region Methods

        private void ToggleMultiMapButton()
        {
            // Multi-map needs a valid annot id and a first selected ortholog that can show it.
            if (!this.AnnotId.IsValid) { this.buttonMultiMap.Enabled = false; return; }

            var items = this.quickSearchOrthologs.GetSelectedItems<IOrtholog>();
            if (items == null || items.Count == 0 || !items[0].CanShowMultiMap)
            {
                this.buttonMultiMap.Enabled = false;
                return;
            }

            this.buttonMultiMap.Enabled = true;
        }

        private void buttonMultiMap_Click(object sender, EventArgs e)
        {
            var rows = this.quickSearchOrthologs.GetSelectedItems<IOrtholog>();
            if (!(rows?.FirstOrDefault() is IOrtholog row) || !row.CanShowMultiMap) return;

            IVarietyLine focusedLine = row.ToVarietyLine();
            if (focusedLine == null) return;

            // Multi-map lines are gathered only when the grid's items are an IList of IOrtholog.
            // Otherwise nothing happens.
            if (!(this.quickSearchOrthologs.Items is IList<IOrtholog> ortholDataSource)) return;

            // Select line of each ortholog
            List<IVarietyLine> allOrthologLines =
                ortholDataSource.Where(item => item.CanShowMultiMap).Select(item => new { item, line = item.ToVarietyLine() })
                    .Where(a => a.line != null).Select(a => a.line).ToList();

            // Padding on each side is the smaller of 1% of the map length and the annotation
            // length divided by TEXT_FUDGE_FACTOR. For a map of 1,000,000 with the annotation at
            // 5,000..9,000, the first term is 10,000, so the second term (4,000 /
            // TEXT_FUDGE_FACTOR) is normally the one used.
            int extra = Math.Min(row.MapLength / 100, Math.Abs(row.EndPos - row.StartPos) / TEXT_FUDGE_FACTOR);

            // Start and end may come in either order, so the padded interval is built from their
            // min and max and then clamped to [0, MapLength].
            var visibleInterval = new IntervalD(Math.Max(Math.Min(row.StartPos, row.EndPos) - extra, 0),
                Math.Min(Math.Max(row.EndPos, row.StartPos) + extra, row.MapLength));

            string name = string.IsNullOrEmpty(row.GeneName) ? row.AnnotId.ToString() : row.GeneName;

            MainForm.ActivateMultiMapTab();

            Hades.Get<SelectLinesFormLauncher>().ShowReplacementLines(focusedLine, allOrthologLines,
                $"Maps related to annotation \"{name}\" on \"{row.MapName}\" of \"{row.MapSetName}\"",
                new AnnotInfo(this.AnnotId, this.mapId.IsValid ? this.mapId : (NumId?)null), visibleInterval);
        }

        private List<Transcript> LoadTranscripts()
        {
            // Returns null rather than an empty list once gene coordinates are already loaded, so
            // callers must check for null before using the result.
            if (geneCoordsListLoaded)
            {
                return null;
            }

            var transcriptDict = new Dictionary<NumId, Transcript>();

            var groupId = annotProperties?.AnnotDetails?.GroupId;
            bool isCdsMethod = false;
            // IsCdsMethod is read only when the track model is built here. If trackModel was set
            // earlier, isCdsMethod stays false for every transcript.
            if (trackModel == null)
            {
                LoadTrackModel();

                if (trackModel is AnnotTrackModel { IsCdsMethod: { } } annotTrackModel)
                {
                    isCdsMethod = annotTrackModel.IsCdsMethod.Value;
                }
            }

            // With a group id, every annotation in the group becomes one transcript. Without one,
            // the transcripts are the genes on the same strand whose span touches this
            // annotation's span.
            if (groupId != null)
            {
                // multi transcripts
                var missingGeneListAnnotIds = new HashSet<NumId>();
                var annotList = PropertyStore.LoadAnnotBasicInfoList(this.mapId, groupId.Value);
                foreach (var annot in annotList)
                {
                    // Group members without details are skipped, because both the dictionary key
                    // and the exons come from the details.
                    if (annot?.AnnotDetails == null)
                    {
                        continue;
                    }

                    int? cdsStart = annot.AnnotDetails.CdsStart;
                    int? cdsEnd = annot.AnnotDetails.CdsEnd;
                    var cdsCoords = cdsStart != null && cdsEnd != null
                        ? new Interval(cdsStart.Value, cdsEnd.Value)
                        : null;

                    string geneName = annot.GetName();
                    // A nameless transcript temporarily takes its annot id as its name. Its real
                    // gene name, if one exists, is looked up afterwards in a single batch call.
                    if (string.IsNullOrEmpty(geneName))
                    {
                        if (annot.AnnotDetails.AnnotId.IsValid)
                        {
                            missingGeneListAnnotIds.Add(annot.AnnotDetails.AnnotId);
                        }

                        geneName = annot.AnnotDetails.AnnotId.ToString();
                    }

                    // Dictionary.Add throws if the group holds the same annot id twice.
                    transcriptDict.Add(annot.AnnotDetails.AnnotId,
                        new Transcript(
                            annot.Exons,
                            annot.AnnotDetails.AnnotId,
                            geneName,
                            isCdsMethod,
                            cdsCoords));
                }

                if (missingGeneListAnnotIds.Count > 0)
                {
                    IDictionary<NumId, string> geneDict =
                        PropertyStore.LoadGeneNames(missingGeneListAnnotIds);
                    if (geneDict != null)
                    {
                        foreach (var gene in geneDict)
                        {
                            if (!string.IsNullOrEmpty(gene.Value))
                            {
                                // Only non-empty names replace the id placeholder, so a transcript
                                // with no gene name keeps showing its id here.
                                transcriptDict[gene.Key].GeneName = gene.Value;
                            }
                        }
                    }
                }
            }
            else
            {
                if (trackModel is AnnotTrackModel annotTrackModel)
                {
                    List<GeneCoords> geneCoordList = new List<GeneCoords>();
                    // The genes are fetched and merged into the model only when it holds none yet.
                    // This avoids a second load when the form is reused.
                    if (!annotTrackModel.Genes.Any())
                    {
                        var data =
                            PropertyStore.GetAnnotTrackData(this.mapId, this.trackModel.TrackId ?? NumId.INVALID_ID);
                        if (data != null)
                        {
                            trackModel.MergeTrackData(data);
                        }
                    }

                    // A gene must share this annotation's orientation and touch its span to count
                    // as a transcript of it.
                    foreach (var gene in annotTrackModel.Genes.Where(gene =>
                                 geneCoords.Span.Ori == gene.Span.Ori && geneCoords.Span.Touches(gene.Span)))
                    {
                        geneCoordList.Add(gene);
                    }

                    var geneCoordIds = geneCoordList.Select(g => g.GeneNo).ToList();

                    var geodict = PropertyStore.LoadGeneNames(geneCoordIds);
                    var nameExists = new Dictionary<string, bool>();
                    bool repeatedNames = false;
                    // nameExists[name] ends up true only for names seen more than once. For names
                    // A, B, A it holds A→true and B→false.
                    foreach (var id in geneCoordIds)
                    {
                        // Indexing assumes LoadGeneNames returns an entry for every id passed in.
                        // A missing id throws KeyNotFoundException.
                        var name = geodict[id];
                        var hasName = nameExists.ContainsKey(name);
                        if (hasName)
                        {
                            repeatedNames = true;
                        }

                        nameExists[name] = hasName;
                    }

                    if (repeatedNames)
                    {
                        // Add annotId if gene names repeat
                        foreach (var id in geneCoordIds)
                        {
                            var name = geodict[id];
                            if (nameExists[name])
                            {
                                geodict[id] = GeneCoords.FormatGeneName(id, name);
                            }
                        }
                    }

                    foreach (var gene in geneCoordList)
                    {
                        transcriptDict.Add(gene.GeneNo,
                            new Transcript(gene, geodict[gene.GeneNo], isCdsMethod));
                    }
                }
                else
                {
                    throw new QualaraProgrammerException("Cannot cast trackModel to AnnotTrackModel");
                }
            }

            var colors = TrackLoadUtils.GetTrackRenderInfo(this.trackModel, true);
            if (colors != null)
            {
                SetViewColors(colors);
            }

            var annotQualityDict = PropertyStore.GetAnnotQualifierDetails(transcriptDict.Keys.ToList());
            // A transcript's quality color is set only when its qualifier value maps to a
            // configured color. Otherwise it keeps its existing color.
            if (annotQualityDict.Any())
            {
                // Qualifier colors
                foreach (var item in annotQualityDict)
                {
                    var qualifier = item.Value?.Qualifiers?.FirstOrDefault(q => q.Name == AnnotQualityConfigLoader.QualifierName)?.Value;
                    Color qualityColor = Color.White;
                    if (qualifier != null && (AnnotQualityConfigLoader.ValuesToColors?.TryGetValue(qualifier, out qualityColor) ?? false))
                    {
                        transcriptDict[item.Key].QualityColor = qualityColor;
                    }
                }
            }

            var list = transcriptDict.Values.ToList();
            // With internal ids shown, empty names fall back to the id. With them hidden, a name
            // that merely equals the id is cleared so that ids never appear as names.
            if (ShowInternalIds())
            {
                foreach (var transcript in list)
                {
                    if (String.IsNullOrEmpty(transcript.GeneName))
                    {
                        transcript.GeneName = transcript.GeneNo.ToString();
                    }
                }
            }
            else
            {
                foreach (var transcript in list)
                {
                    if (String.Equals(transcript.GeneName, transcript.GeneNo.ToString()))
                    {
                        transcript.GeneName = string.Empty;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// loads track data and track display info, these are needed for LoadTranscripts()
        /// </summary>
        private void LoadTrackModel()
        {
            // When no track id is available, an invalid id is passed on, so the track info lookup
            // gets INVALID_ID.
            NumId trackId = annotProperties?.AnnotDetails?.TrackId ?? NumId.INVALID_ID;
            var trackInfo = new TrackInfo
            {
                MapId = this.mapId,
                TrackId = trackId,
                TrackType = DevTrackType.Annot.ToString()
            };

            trackModel = new AnnotTrackModel(trackInfo)
            {
                TrackInfo = PropertyStore.LoadTrackInfo(trackId)
            };
        }

        private void SetViewColors(TrackRenderInfo colors)
        {
            // Use colors from Genome Browser track
            this.transcriptView.BackColor = colors.BackColor;
            this.transcriptView.PenColor = colors.OutlineColor;
            this.transcriptView.ExonBrushColor = colors.FillColor;

            this.geneCompactView.BackColor = colors.BackColor;
            this.geneCompactView.PenColor = colors.OutlineColor;
            this.geneCompactView.ExonBrushColor = colors.FillColor;

            this.labelCoordinatesUnited.BackColor = this.transcriptView.BackColor;
            this.labelCoordinatesUnited.ForeColor = TranscriptView.UNITED_LABELS_TEXT_COLOR;
        }

        private void OnUpdateExons()
        {
            if (annotProperties?.Exons == null)
            {
                return;
            }

            this.geneCoords = new GeneCoords(annotProperties.Exons, annotProperties.AnnotDetails.AnnotId, NumId.INVALID_ID, annotProperties.GetName());
            // For a CDS-method annotation the whole gene span is the CDS. The spliced CDS
            // therefore covers indices 0 to Length-1 of the spliced sequence.
            if (annotProperties.IsCdsMethod == true)
            {
                this.geneCoords.CdsSpan = (Interval)geneCoords.Span.Clone();
                //SplicedInfo ak je nastaveny cely sa pouzije
                if (annotProperties.SplicedSeq != null)
                {
                    annotProperties.SplicedSeq.SplicedCdsStart = 0;
                    annotProperties.SplicedSeq.SplicedCdsEnd = annotProperties.SplicedSeq.Length - 1;
                }
            }
            else if (annotProperties.AnnotDetails is { } det)
            {
                // The CDS span is set only when both ends are known. A half-specified CDS leaves
                // CdsSpan unset.
                if (det.CdsStart.HasValue)
                {
                    if (det.CdsEnd.HasValue)
                    {
                        geneCoords.CdsSpan = new Interval(det.CdsStart.Value, det.CdsEnd.Value);
                    }
                }
            }

            // Every sequence controller and the compact view must get the new coordinates before
            // the transcript view task runs, or they would render the old exons.
            _proteinTextBoxController.GeneCoords = this.geneCoords;
            _splicedTextBoxController.GeneCoords = this.geneCoords;
            _cdsTextBoxController.GeneCoords = this.geneCoords;
            _unsplicedTextBoxController.GeneCoords = this.geneCoords;
            this.geneCompactView.GeneCoords = this.geneCoords;

            taskMap.ExecuteAsync($"{this.xtraTabPageTranscriptView.Name ?? ""}");
        }

        private void UpdateExtraOnGeneView()
        {
            // Negative extra values are clamped to 0 before the cast to uint, which would
            // otherwise wrap them to huge values.
            this.geneCompactView.Extra5 = extra5 >= 0 ? (uint)extra5 : (uint)0;
            this.geneCompactView.Extra3 = extra3 >= 0 ? (uint)extra3 : (uint)0;
        }

        private void OnProteinTextSelectionChanged(object sender, EventArgs args)
        {
            // The codon count uses integer division by 3, so a selection of 7 nucleotides shows 2
            // and one of 2 shows nothing.
            int numNucs = this._proteinTextBoxController.GetSelectedNucsNumber() / 3;
            this.textBoxProteinSelectionSize.Text = numNucs > 0 ? numNucs.ToString() : string.Empty;
        }

        private void OnSplicedTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._splicedTextBoxController.GetSelectedNucsNumber();
            // The value in parentheses is the remainder modulo 3. For example, 10 selected
            // nucleotides display as "10 (1)", meaning one nucleotide beyond whole codons.
            this.textBoxSplicedSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnCdsTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._cdsTextBoxController.GetSelectedNucsNumber();
            this.textBoxCdsSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnUnsplicedTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._unsplicedTextBoxController.GetSelectedNucsNumber();
            this.textBoxUnsplicedSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnGeneViewPositionChanged(object sender, EventArgs args)
        {
            this.FocusOnVisibleSequenceTextBoxOrGeneView();
            // The absolute position is shown 1-based, as SelectionRight + 1, and only while it
            // lies in the visible range.
            this.textBoxPositionAbsolute.Text = this.geneCompactView.IsSelectionRightPositionWithinVisibleRange()
                ? string.Format("{0:N0}", this.geneCompactView.SelectionRight + 1)
                : string.Empty;

            IntLightInterval exon = this.geneCompactView.GetSelectedExonInterval();
            this.textBoxExonLength.Text = !exon.IsEmpty
                ? string.Format("{0:N0}", exon.Length)
                : string.Empty;
            this.textBoxExonLengthMod.Text = !exon.IsEmpty
                ? (exon.Length % 3).ToString()
                : string.Empty;
        }

        private void tableLayoutBasicProperties_Resize(object sender, EventArgs e)
        {
            this.spinnerProperties.Location = new Point(this.tableLayoutBasicProperties.Size.Width - this.spinnerProperties.Width, 0);
        }

        private void comboBoxLabelsVisibility_SelectedValueChanged(object sender, EventArgs e)
        {
            LabelsVisibility viewType = this.labelsVisibilityDropdown.EnumValue;
            // False unless In Combination labels are at least partially visible
            this.checkBoxExTrimPosition.Enabled = this.checkBoxExShowResidual.Enabled = !(viewType == LabelsVisibility.HideAll);
            this.UpdateTranscriptViewOptions();
        }

        private void comboBoxShowGeneName_SelectedValueChanged(object sender, EventArgs e)
        {
            // Prevent refresh when the value does not have to change. (UpdateTranscriptViewOptions instead of ShowGeneNamesChangedEvent)
            if (this.fireNameVisibility)
            {
                this.UpdateTranscriptViewOptions();
            }
        }

        private void checkBoxExTrimPosition_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTranscriptViewOptions();
        }

        private void checkBoxExShowResidual_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTranscriptViewOptions();
        }

        private TranscriptOptionsChangedEventArgs CollectTranscriptViewOptions()
        {
            return new TranscriptOptionsChangedEventArgs(
                this.labelsVisibilityDropdown.EnumValue,
                this.checkBoxExTrimPosition.Checked, this.checkBoxExShowResidual.Checked,
                this.showGeneNameDropdown.EnumValue,
                this.geneSortDropdown.EnumValue);
        }

        private void UpdateTranscriptViewOptions()
        {
            this.TranscriptViewOptionsChanged?.Invoke(this, this.CollectTranscriptViewOptions());
        }

        #endregion
    }
}
