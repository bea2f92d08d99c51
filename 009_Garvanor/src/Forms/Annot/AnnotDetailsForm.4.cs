using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.Annot;
using NorveRel.Bam;
using NorveRel.CommonModels;
using NorveRel.Expression;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Qualifier;
using NorveRel.Session;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using NorveRel.Common;
using NorveRel;
using TorleNex;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;
using LandaNor;
using Garvanor.Config;
using Garvanor.Controls;
using Garvanor.IoC;
using Garvanor.Properties;

namespace Garvanor.Forms.Annot
{
	public partial class AnnotDetailsForm : XtraForm
	{
		private void UpdateOverlappingGenesComboBox()
		{
			if (annotProperties.UnsplicedSequence == null)
			{
				return;
			}
			// Every known track name gets an entry, even one with no overlaps, so the combo box
			// lists all tracks. Names are natural-sorted first, so "track2" comes before
			// "track10".
			ArrayListDictionary<string, IList<Interval>> allTracks = new ArrayListDictionary<string, IList<Interval>>();
			if (annotProperties.AnnotTrackNames != null)
			{
				var sortedTrackNames = annotProperties.AnnotTrackNames.ToList();
				sortedTrackNames.Sort(QualaraUtil.NATURAL_STRING_COMPARER);
				foreach (string trackName in sortedTrackNames)
				{
					allTracks.Add(trackName, new List<Interval>());
				}
			}
			IDictionary<string, IList<Interval>> overlaps = annotProperties.OverlappingGenes?.AnnotOverlaps;
			if (overlaps != null)
			{
				foreach (var kvp in overlaps)
				{
					// Overlap data replaces the empty placeholder for its track. A track that
					// appears only in the overlaps is added at the end, after the sorted names.
					allTracks[kvp.Key] = kvp.Value;
				}
			}

			checkedComboBoxTrackSelection.DataSource = allTracks;
			if (!string.IsNullOrEmpty(annotProperties.OverlappingGenes?.TrackName))
			{
				// The overlaps' own track is added to the ones the user already chose.
				// selectedTrackNames is never cleared here, so earlier choices stay checked when
				// this is called again.
				selectedTrackNames.Add(annotProperties.OverlappingGenes?.TrackName);
			}

			// The checked items are the dictionary entries whose key is a selected name. A
			// selected name that is no longer a known track is silently skipped.
			var selected = selectedTrackNames;
			checkedComboBoxTrackSelection.SetCheckedItems(allTracks.Where(kvp => selected.Contains(kvp.Key)).ToList());
		}

		private LoadAnnotOptions GetOrthologOptions()
		{
			// Linked par-annots are requested only when multi-map is on and this annot has a valid
			// id. Otherwise only orthologs are loaded.
			LoadAnnotOptions options = DaoLoadOptions.ANNOT_ORTHOLOGS;
			// Only look for multi-maps if the feature is on.
			if (Hades.IsMultiMapEnabled())
			{
				if (AnnotId.IsValid)
				{
					options |= LoadAnnotOptions.LoadAnnotIdParAnnots;
				}
			}
			return options;
		}

		private void DisplayProtein()
		{
			if (annotProperties.Protein == null)
			{
				hugeTextProtein.SetText("Could not load protein.");
				return;
			}
			// A code of 0 means no translation table was loaded. The form's TranslationCode is
			// used instead, so the protein is never translated with table 0.
			if (annotProperties.Protein.TranslationTableCode == 0)
			{
				annotProperties.Protein.TranslationTableCode = TranslationCode;
			}
			_proteinTextBoxController.SetText(annotProperties.Protein.SeqBuf ?? string.Empty, FormatGeneName(annotProperties.Protein.Name));
			int length = annotProperties.Protein.Length;
			// A zero or negative length leaves the box empty instead of showing "0".
			textBoxProteinLength.Text = length > 0 ? $"{length}" : string.Empty;
		}

		private IList<SampleItem> LoadRnaSeqExpression(NumId annotId, IList<SampleItem> samples)
		{
			IList<SampleItem> expExprDao = ExprDao.GetExpressionValues(annotId);
			// When samples are already known, the loaded values are copied onto those samples so
			// their list and order are kept. Otherwise the loaded list is shown as it is.
			if (samples != null && samples.Count > 0)
			{
				ExprDb.AssignExpressionValues(samples, expExprDao);
				return samples;
			}
			return expExprDao;
		}

		private void ShowRnaSeqSamples(IList<SampleItem> items)
		{
			// The RNA-seq tab is hidden when there is nothing to show, but the grid is still
			// bound. This way an old list never stays visible.
			if (items.Count > 0)
			{
				xtraTabPageRnaSeq.Text = string.Format("RNA-seq values ({0})", items.Count);
				tabsTop.SetTabVisible(xtraTabPageRnaSeq, true);
			}
			else
			{
				tabsTop.SetTabVisible(xtraTabPageRnaSeq, false);
			}
			dataGridViewExpression.DataSource = new SortableBindingList<SampleItem>(items);
		}

		private void SetupRelatedMarkersTabPage(IEnumerable<RelatedMarker> relatedMarkers)
		{
			List<RelatedMarker> qpResultsList = relatedMarkers?.ToList();
			if (qpResultsList == null || qpResultsList.Count == 0)
			{
				tabsBottom.SetTabVisible(xtraTabPageRelMark, false);
				AdjustSplitterDistance();
				return;
			}

			FieldList fieldList = FieldList.AddOrderedProperties(typeof (RelatedMarker));
			// Related marker names become hyperlinks only while fewer than TEXT_FUDGE_FACTOR
			// detail windows are open.
			if (instanceCount < TEXT_FUDGE_FACTOR)
				fieldList["DisplayName"].Widget = FieldInfo.WidgetType.Hyperlink;
			quickSearchRelMarkers.Fields = fieldList;
			quickSearchRelMarkers.Items = qpResultsList;
			buttonDisplayMarker.Enabled = quickSearchRelMarkers.SelectedItemCount > 0;
		}

		private void SetupTranscriptViewTabPage()
		{
			if (trackModel == null)
			{
				activeLowerTabName = string.Empty;
				AdjustSplitterDistance();
			}
		}

		private void SetupOrthologsTabPage(IList<IOrtholog> orthologs)
		{
			// Hiding an empty tab changes the layout, so the splitter has to be adjusted again.
			if (orthologs == null || orthologs.Count == 0)
			{
				tabsTop.SetTabVisible(xtraTabPageOrth, false);
				AdjustSplitterDistance();
				buttonMultiMap.Image = null;
				return;
			}

			// The rank, p-value and multi-map columns are shown only when at least one ortholog
			// has that value. For example, if no row has a Rank, the Rank and Rev Rank columns
			// stay hidden.
			bool showRank = false;
			bool showScore = false;
			bool showMultiMap = false;
			foreach (IOrtholog entry in orthologs)
			{
				if (entry.Rank.HasValue)
					showRank = true;
				if (entry.PValue.HasValue)
					showScore = true;
				if (entry.CanShowMultiMap)
					showMultiMap = true;
			}
			FieldList fields = new FieldList
			                      {
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Organism), "Organism", typeof (string)),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.MapSetName), "Map Set", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.MapName), "Map", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.AnnotId), "Annot Id", typeof (NumId), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.GeneName), "Name", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Analysis), "Analysis", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.PValue), "P-value", typeof (double?), showScore) { ValueFormat = "G5" },
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Rank), "Rank", typeof (int?), showRank),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.ReverseRank), "Rev Rank", typeof (int?), showRank),
			                      };
			// This runs before the AnnotId column is set as a hyperlink, so the widget choice
			// below is applied last.
			FeatureManager?.CheckIdFields(fields, TypeProperty<IOrtholog>.Name(x => x.AnnotId));
			fields[TypeProperty<IOrtholog>.Name(x => x.AnnotId)].Widget = FieldInfo.WidgetType.Hyperlink;
			fields[TypeProperty<IOrtholog>.Name(x => x.GeneName)].Widget = FieldInfo.WidgetType.Hyperlink;
			quickSearchOrthologs.Fields = fields;
			Hades.ConfigureFeatures(quickSearchOrthologs);
			quickSearchOrthologs.Items = orthologs;
			buttonDisplayAnnot.Enabled = (quickSearchOrthologs.SelectedItemCount > 0);
			if (showMultiMap)
			{
				ToggleMultiMapButton();

				// If there are any multi-maps for this gene, then we need to
				// customize how the quicksearch displays the grid.
				SetupOrthologsForMultiMap(orthologs);
			}
			else
			{
				buttonMultiMap.Enabled = false;
				buttonMultiMap.Image = null;
			}
			// AutoFitColumns measures every row, so it is skipped for 100 rows or more.
			if (orthologs.Count < 100)
			{
				// Only do the adjustment for sane numbers of rows.
				// This could take awhile if there were... 1,000 rows...
				quickSearchOrthologs.AutoFitColumns();
			}
		}

		/// <summary>
		/// Modify the grid displayed by the quicksearch so that it looks more
		/// like what the multi primary-primary map views use.
		/// 1) Mock up an ortholog for the line represented by this annot
		///		(i.e. ParentVariety1Line rather than the gene's name)
		///	2) Display this annot in bold font
		/// </summary>
		/// <param name="orthologs"></param>
		private void SetupOrthologsForMultiMap(IList<IOrtholog> orthologs)
		{
			// This must run after quickSearchOrthologs.Items is set, because it looks up the
			// current annot among those items.
			MockUpParentVarietyLine();

			quickSearchOrthologs.CellStyleHandler = (args) =>
			                                        {
			                                        	if (args.Item is IOrtholog ortholog)
			                                        	{
			                                        		// The current annot is matched by AnnotId. The bold
			                                        		// font is created once and reused for every cell.
			                                        		if (ortholog.AnnotId == AnnotId)
			                                        		{
			                                        			// This is the current gene!  Display all fields in bold font.
			                                        			args.Font = CreateBoldFont();
			                                        		}
			                                        	}
			                                        };

			buttonMultiMap.Image = null;
		}

		private void MockUpParentVarietyLine()
		{
			AnnotDetails details = annotProperties.AnnotDetails;
			if (details == null)
				return;

			if (quickSearchOrthologs.Items is IList<IOrtholog> items)
			{
				IOrtholog ortholog = items.FirstOrDefault(o => o.AnnotId == AnnotId);
				// Only a VarietyLineOrtholog can be relabelled. Any other type for the current
				// annot is left unchanged.
				if (ortholog is VarietyLineOrtholog varietyLineOrtholog)
				{
					varietyLineOrtholog.Analysis = "(this annot)";
					// The line feature spans this annot's own start and end positions, and its
					// first id is NumId.INVALID_ID.
					varietyLineOrtholog.Annot = new AnnotLineFeature(NumId.INVALID_ID, AnnotId, geneName, details.StartPos, details.EndPos);

					// The grid has to be refreshed because the item was changed in place, not
					// replaced.
					quickSearchOrthologs.RefreshDataSource();
				}
			}
		}

		private Font CreateBoldFont()
		{
			// The bold font is built lazily from the grid font and cached in boldGridFont.
			return boldGridFont ?? (boldGridFont = new Font(quickSearchOrthologs.Font, FontStyle.Bold));
		}

		private void SetupQualifierList(QualifierFormattingModel qualifierModel)
		{
			if (qualifierModel?.Qualifiers == null || qualifierModel.Qualifiers.Count == 0)
			{
				tabsBottom.SetTabVisible(xtraTabPageQual, false);
				AdjustSplitterDistance();
				return;
			}
			tableAnnotQualifier.UpdateData(qualifierModel.GetSortedQualifiersListForTab(null, qualifiersTabsInfo, QualifierTables.Default, mapSetId),
			                               qualifierModel.QualifierLinks);
			// Extra qualifier tabs from an earlier call are removed before new ones are added.
			// Index 0 is always the main Qualifiers tab, so each removal takes index 1.
			for (int i = 0; i < extraQualifiersTabsNum; i++)
			{
				tabControlBottom.TabPages.RemoveAt(1); // remove the extra tabs, but not the Qualifiers tab at [0]
			}
			extraQualifiersTabsNum = 0;
			if (qualifiersTabsInfo?.Tabs != null)
			{
				foreach (var kvp in qualifiersTabsInfo.Tabs)
				{
					IList<QualifierContent> qualifierTabList = qualifierModel.GetSortedQualifiersListForTab(kvp.Value.TabId, qualifiersTabsInfo, QualifierTables.Default, mapSetId);
					// Tabs with no qualifiers are not created, so extraQualifiersTabsNum counts
					// only the tabs that were actually inserted.
					if (qualifierTabList.Count > 0)
					{
						CreateQualifierTab(kvp.Value.Label, qualifierTabList,
						                   qualifierModel.QualifierLinks);
					}
				}
			}
		}

		private void CreateQualifierTab(string tabName, IList<QualifierContent> qualifiers,
		                                IList<OrganismConfigRow> qualifierLinks)
		{
			var qualTable = new QualifierDispTable { Dock = DockStyle.Fill };
			var newTab = new XtraTabPage
			             {
			             	Controls =
			             	{
			             		new XtraScrollableControl
			             		{
			             			Controls =
			             			{
			             				qualTable
			             			},
			             			AlwaysScrollActiveControlIntoView = false,
			             			Dock = DockStyle.Fill,
			             			FireScrollEventOnMouseWheel = true
			             		}
			             	},
			             	Text = tabName
			             };
			// New tabs go in right after the Qualifiers tab, in creation order. This keeps them at
			// positions 1..extraQualifiersTabsNum, which the removal loop above depends on.
			tabControlBottom.TabPages.Insert(1 + extraQualifiersTabsNum, newTab);
			extraQualifiersTabsNum++;
			qualTable.UpdateData(qualifiers, qualifierLinks);
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.Topic, helpProvider.GetHelpKeyword(this));
		}

		private void DisplaySplicedSequence()
		{
			if (annotProperties.SplicedSeq != null)
			{
				// The translation line can be used only when the spliced CDS is valid. The CDS
				// tab's translation checkbox is always enabled.
				checkBoxExTranslationLine.Enabled = annotProperties.SplicedSeq.IsSplicedCdsValid;
				SetSplicedSequenceText();
				checkBoxExCdsTranslationLine.Enabled = true;
				SetCdsSequenceText();
			}
			else
			{
				hugeTextSplicedSequence.SetText("Could not load spliced sequence.");
				hugeTextCdsSequence.SetText("Could not load spliced CDS sequence.");
				textBoxSplicedLength.Text = string.Empty;
				textBoxCdsLength.Text = string.Empty;
			}
		}

		private void SetSplicedSequenceText()
		{
			// For CDS-method annots the whole spliced sequence is the CDS. The box is forced on
			// and locked.
			if (annotProperties.IsCdsMethod == true)
			{
				checkBoxExCdsRegion.Enabled = false;
				checkBoxExCdsRegion.Checked = true;
			}
			else
			{
				checkBoxExCdsRegion.Enabled = annotProperties.SplicedSeq.IsSplicedCdsValid;
			}
			if (annotProperties.SplicedSeq.TranslationTableCode == 0)
			{
				annotProperties.SplicedSeq.TranslationTableCode = TranslationCode;
			}
			int residueCount;
			// cdsOnly requires the box to be enabled, so a box left checked is ignored once the
			// CDS becomes invalid.
			bool cdsOnly = checkBoxExCdsRegion.Enabled && checkBoxExCdsRegion.Checked;
			_splicedTextBoxController.SetText(annotProperties.SplicedSeq, FormatGeneName(annotProperties.GetName()), 
				checkBoxExTranslationLine.Checked,	cdsOnly);
			if (cdsOnly)
				residueCount = GetCdsSplicedLength();
			else
				residueCount = annotProperties.SplicedSeq.Length;
			// The length is shown with its remainder mod 3 to show the frame. For example, 301
			// residues shows "301 (1)".
			textBoxSplicedLength.Text = $"{residueCount} ({residueCount%3})";
		}

		private void SetCdsSequenceText()
		{
			// With no CDS end the CDS box keeps its earlier text. GetCdsSplicedLength needs both
			// ends present.
			if (annotProperties.SplicedSeq?.SplicedCdsEnd == null)
				return;
			_cdsTextBoxController.SetText(annotProperties.SplicedSeq, FormatGeneName(annotProperties.GetName()), checkBoxExCdsTranslationLine.Checked, true);
			int residueCount = GetCdsSplicedLength();
			textBoxCdsLength.Text = $"{residueCount} ({residueCount%3})";
		}

		private int GetCdsSplicedLength()
		{
			// The bounds are inclusive, so a CDS from 1 to 300 is 300 residues long.
			return annotProperties.SplicedSeq.SplicedCdsEnd.Value - annotProperties.SplicedSeq.SplicedCdsStart.Value + 1;
		}

		private void DisplayUnsplicedSeq()
		{
			UnsplicedSeqDetails ausd = annotProperties.UnsplicedSequence;
			if (ausd == null || ausd.UnsplicedDna == null)
			{
				hugeTextUnsplicedSequence.SetText("Could not load unspliced sequence.");
				return;
			}
			// The extra lengths come from the loaded sequence. Setting them with text events off
			// keeps the box update from starting another load.
			SetExtra5Extra3(ausd.Extra5, ausd.Extra3);
			_unsplicedTextBoxController.SetText(annotProperties, FormatGeneName(annotProperties.GetName()), extra5, extra3, selectedTrackNames, polyN);
			int residueCount = ausd.UnsplicedDna.Length;
			textBoxUnsplicedLength.Text = residueCount > 0 ? $"{residueCount} ({residueCount%3})" : string.Empty;
		}

		private bool ShowInternalIds()
		{
			// The setting is read once and cached for the life of the form.
			if (showInternalIds == null)
			{
				showInternalIds = Settings.Default.ShowInternalIds;
			}
			return showInternalIds.Value;
		}

		private string FormatGeneName(string loadedGeneName)
		{
			if (ShowInternalIds())
				return GeneCoords.FormatGeneName(AnnotId, loadedGeneName);
			return loadedGeneName ?? string.Empty;
		}

		private bool ParseExtra(bool showErrorOnFailure)
		{
			// The 3' value is not parsed if the 5' value fails, because && stops at the first
			// false.
			return TryParseUtr(textBoxExtra5, "5'", ref extra5, showErrorOnFailure) &&
			       TryParseUtr(textBoxExtra3, "3'", ref extra3, showErrorOnFailure);
		}

		private bool TryParseUtr(Control utrBox, string what, ref int utr, bool showErrorOnFailure)
		{
			string text = utrBox.Text;
			int val = 0;
			if (string.IsNullOrEmpty(text))
			{
				// An empty box is treated as 0 and written back. Valid values are 0..MAX_UTR_NUCS
				// inclusive. If parsing fails, utr keeps its old value.
				utrBox.Text = "0";
			}
			else if (!int.TryParse(text, out val) || val < 0 || val > MAX_UTR_NUCS)
			{
				if (showErrorOnFailure)
				{
					XtraMessageBox.Show($"{what} extra should be a number between 0 and {MAX_UTR_NUCS:N0}");
				}
				return false;
			}
			utr = val;
			return true;
		}

		private void AnnotDetailsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			activeTabName = tabsTop.SelectedTabName;
			activeLowerTabName = tabsBottom.SelectedTabName;
			savedTranscriptViewOptions = CollectTranscriptViewOptions();

			// Errors are not shown while closing. An invalid value leaves the last good extra5 or
			// extra3 to be saved.
			ParseExtra(false);
			savedExtra5 = extra5;
			savedExtra3 = extra3;

			// This keeps the count of open windows that the related-marker hyperlink limit uses.
			instanceCount--;
			tableAnnotQualifier.DisposeTable();
			ItemHighlightManager?.SetHighlighted(new AnnotInfo(AnnotId, mapId), false);
		}

		private void buttonUpdateUnspliced_Click(object sender, EventArgs e)
		{
			// This guard ignores calls made while SetExtra5Extra3 writes the text boxes.
			if (!handleExtraTextEvents)
				return;
			bool valid = ParseExtra(true);
			// The gene view is updated even when parsing fails, and then it shows the last valid
			// values.
			UpdateExtraOnGeneView();
			if (valid)
			{
				// The cached task is cleared so ExecuteAsync reloads the sequence with the new
				// extra lengths and doesn't reuse the old result.
				taskMap.Clear($"Sequence_{AnnotId}");
				taskMap.ExecuteAsync($"Sequence_{AnnotId}");
			}
		}

		private void SetExtra5Extra3(int newExtra5, int newExtra3)
		{
			extra5 = newExtra5;
			extra3 = newExtra3;
			handleExtraTextEvents = false;
			// The finally block turns text events back on even if setting the text throws.
			try
			{
				textBoxExtra5.Text = newExtra5.ToString(CultureInfo.CurrentCulture);
				textBoxExtra3.Text = newExtra3.ToString(CultureInfo.CurrentCulture);
			}
			finally
			{
				handleExtraTextEvents = true;
			}
			UpdateExtraOnGeneView();
		}

		private void buttonDisplayAnnot_Click(object sender, EventArgs e)
		{
			if (quickSearchOrthologs.SelectedItemCount == 0)
			{
				return;
			}
			IOrtholog ortholog = quickSearchOrthologs.SelectedItems[0] as IOrtholog;
			if (ortholog == null)
			{
				return;
			}
			DisplayMap(ortholog);
		}

		private void DisplayMap(IMapItem mapItem, RelatedMarker rm)
		{
			if (mapStage == null)
			{
				return;
			}
			ShowMapInfo showMapInfo = new ShowMapInfo(mapItem);
			if (rm != null)
			{
				showMapInfo.SelectedItems = new List<IItemHighlight>
				                            {
				                            	new MarkerInfo(rm.MarkerId)
				                            	{
				                            		MappingId = rm.MappingId,
				                            		Location = new IntervalD(rm.StartPos, rm.EndPos ?? (float)rm.StartPos),
				                            		TrackId = rm.TrackId
				                            	}
				                            };
			}
			mapStage.ShowMap(showMapInfo);
		}

		private void DisplayMap(IOrtholog ortholog)
		{
			if (mapStage == null)
			{
				return;
			}
			ShowMapInfo showMapInfo = new ShowMapInfo(new MapItem(ortholog.MapId, ortholog.MapName)
				{
					MapSet = new MapSetItem
					   {
						   MapSetId = ortholog.MapSetId
					   }
				});
			// The annot is highlighted only if the ortholog has a valid annot id. Otherwise just
			// the map opens.
			if (ortholog.AnnotId.IsValid)
			{
				showMapInfo.SelectedItems = new List<IItemHighlight>
				                            {
				                            	new AnnotInfo(ortholog.AnnotId, ortholog.MapId, ortholog.Method)
				                            };
			}
			mapStage.ShowMap(showMapInfo);
		}

		private void buttonDisplayMarker_Click(object sender, EventArgs e)
		{
			if (quickSearchRelMarkers.SelectedItems == null || quickSearchRelMarkers.SelectedItems.Count == 0)
			{
				return;
			}
			RelatedMarker marker = quickSearchRelMarkers.SelectedItems[0] as RelatedMarker;
			if (marker == null)
			{
				return;
			}
			DisplayMap(new MapItem(marker.MapId, marker.MapName)
				{
					// Set values so that this will display the map category
					MapSet = new MapSetItem
					         {
					         	MapSetId = marker.MapSetId,
					         	DisplayName = marker.MapSetName,
					         	DistanceUnit = marker.DistanceUnit
					         }
				}, marker);
		}

		private void dataGridViewOrtholog_SelectionChanged(object sender, EventArgs e)
		{
			// The button stays disabled unless a map stage exists and the selected ortholog's map
			// can be shown.
			buttonDisplayAnnot.Enabled = false;
			if (mapStage == null)
			{
				return;
			}
			if (quickSearchOrthologs.SelectedItemCount == 0)
			{
				return;
			}
			IOrtholog ortholog = quickSearchOrthologs.SelectedItems[0] as IOrtholog;
			if (ortholog == null)
			{
				return;
			}
			buttonDisplayAnnot.Enabled = mapStage.CanShowMaps(new[] {ortholog.MapId});
			buttonMultiMap.Enabled = ortholog.CanShowMultiMap;
		}

		protected void ShowOcdnaAlignment()
		{
			AnnotDetails details = annotProperties.AnnotDetails;
			if (details == null || OcdnaInfo == null)
				return;

			string alignmentText = null;
			// Characters per line are estimated from the measured width of SAMPLE_TEXT. For
			// example, a 700 px box with a 10-character sample 70 px wide gives 100 characters.
			int charWidth = TextRenderer.MeasureText(SAMPLE_TEXT, textBoxAlignment.Font).Width;
			int updatedCharsPerLine = textBoxAlignment.Width * SAMPLE_TEXT.Length / charWidth;
			int maxCoordWidth = Math.Max(details.StartPos - 1, details.EndPos - 1).ToString().Length;
			// Adjust such that width of start and end coordinates are accounted for (may be different on different rows because the width of the coordinates is variable).
			int charsPerTranscriptLine = Math.Max(50, updatedCharsPerLine - maxCoordWidth * 2 - TEXT_FUDGE_FACTOR);
			if (OcdnaInfo.OCDNARecord != null)
			{
				SamRecord record = OcdnaInfo.OCDNARecord.SamRecord;
				textBoxIdentity.Text = record.GetIdentity().ToString("N3");
				textBoxTranscriptId.Text = record.TranscriptID;
				// An OCDNA record reports reverse orientation, while the older info reports a
				// complement flag. The two map to the labels in opposite ways.
				textBoxComplement.Text = record.IsReverse ? "Opposite" : "Direct";
				alignmentText = OcdnaInfo.OCDNARecord.ToOCDNAText(charsPerTranscriptLine);
			}
			else
			{
				textBoxIdentity.Text = OcdnaInfo.Identity.ToString("N3");
				textBoxTranscriptId.Text = OcdnaInfo.TranscriptId.ToString();
				textBoxTranscriptType.Text = OcdnaInfo.TranscriptType;
				textBoxComplement.Text = OcdnaInfo.IsTranscriptComplement ? "Direct" : "Opposite";
				OcdnaAlignment ocdnaAlignment = OcdnaInfo.OcdnaAlignment;
				if (ocdnaAlignment != null)
				{
					try
					{
						alignmentText = new AdjustableOcdnaAlignment(ocdnaAlignment).Render(charsPerTranscriptLine);
					}
					catch (Exception ex)
					{
						// If rendering fails, a warning is logged and the alignment box is
						// cleared.
						Trace.TraceWarning("Error resizing alignment: " + ex);
					}
				}
			}
			textBoxAlignment.Text = alignmentText;
		}

		private void textBoxAlignment_Resize(object sender, EventArgs e)
		{
			// The alignment is rewrapped to the new width on every resize.
			ShowOcdnaAlignment();
		}

		private void textBoxAlignment_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control)
			{
				if (e.KeyCode.ToString() == "A")
				{
					textBoxAlignment.SelectAll();
				}
			}
		}

		private void buttonAnalysis_Click(object sender, EventArgs e)
		{
			var records = dataGridViewExpression.DataSource as SortableBindingList<SampleItem>;
			var sampleItems = records?.ListItems;
			if (sampleItems == null)
				return;

			// The count is formatted with the invariant culture so the logged text does not depend
			// on locale.
			SessionLogger.LogUserEventAsync(Logger, UserEventType.SearchExpressionAnalysis, $"{sampleItems.Count.ToString(CultureInfo.InvariantCulture)} values");
			using (var analysisForm = new Garvanor.Forms.Expression.ExpressionAnalysisForm(sampleItems, null))
			{
				analysisForm.ShowDialog(this);
			}
		}

		protected virtual void OnOcdnaInfoLoaded(EventArgs e)
		{
			OcdnaInfoLoaded?.Invoke(this, e);
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void checkBoxExTranslationLine_CheckedChanged(object sender, EventArgs e)
		{
			SetSplicedSequenceText();
		}

		private void checkBoxExCdsTranslationLine_CheckedChanged(object sender, EventArgs e)
		{
			SetCdsSequenceText();
		}

		private void checkBoxExCdsRegion_CheckedChanged(object sender, EventArgs e)
		{
			SetSplicedSequenceText();
		}
	}
}
