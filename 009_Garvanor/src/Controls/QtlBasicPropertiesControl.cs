/*
 * Shows the read-only details of one QTL record: general fields, map and location, the left, peak
 * and right markers, the LOD text, the confidence interval, the trait subtree and the qualifier
 * tabs. Callers run the constructor, then Initialize, then DisplayQtlDetails, and usually
 * ShowQtlQualifiers after that. DisplayQtlDetails fills the fields at once and hands
 * marker-by-name lookups and the trait subtree load to SingleTaskExecutor callbacks, which update
 * the display when they finish. The markersDetails dictionary is shared by the display code, the
 * load callback and the hyperlink click handler. peakPos and peakTextWidth are shared by
 * InitPeakBox, the paint handler and PositionPeakBox to place the floating peak label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using static NorveRel.CommonModels.ModelUtils;
using NorveRel.Marker;
using NorveRel.Qtl;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using NorveRel.TO;
using TorleNex.Common;
using TorleNex.DevEx;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LandaNor;
using JetBrains.Annotations;
using Garvanor.Common;
using Garvanor.Config;
using Garvanor.Controls.QTL;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Qtl;

namespace Garvanor.Controls
{
	public class QtlBasicPropertiesControl : XtraUserControl
	{
		/// <summary>
		/// Returned as Name by the nested feature items, so FeatureManager can tell the two
		/// optional rows apart.
		/// </summary>
		public const string PEAK_PANEL_FEATURE_NAME = "PeakPanel";
		public const string MIDPOINT_FEATURE_NAME = "MidPoint";

		/// <summary>
		/// A type-specific LOD text is looked up under prefix + qtlType + suffix, e.g. type "X"
		/// gives the key "Qtl.Type.X.LOD".
		/// </summary>
		public const string LOCALIZATION_TYPE_PREFIX = "Qtl.Type.";
		public const string LOCALIZATION_LOD_SUFFIX = ".LOD";

		/// <summary>
		/// Applied in the constructor and passed again as defaults to
		/// FeatureManager.ConfigureFeature in Initialize.
		/// </summary>
		public const bool PEAK_PANEL_DEFAULT_ENABLED = true;
		public const bool MIDPOINT_DEFAULT_ENABLED = false;

		private readonly TransparentSpinnerOverlay spinnerQualifiers;
		/// <summary>
		/// Peak position as a fraction from 0 to 1 of the interval, which is also its fraction of
		/// the panel width; null means no peak bar is shown.
		/// </summary>
		private double? peakPos;
		/// <summary>
		/// Measured pixel width of the peak text; -1 means it must be measured again on the next
		/// paint of panelPeak.
		/// </summary>
		private int peakTextWidth;
		private IMapStage mapStage;
		private IMapItem mapItem;

		/// <summary>
		/// Name of the qualifier that carries the QTL type, taken from QtlConfigLoader in
		/// Initialize; the type itself is read in ShowQtlQualifiers.
		/// </summary>
		private string qtlTypeQualifierName;
		private string qtlType;
		private string lod;

		/// <summary>
		/// Always holds the three position keys; values are filled by InitMarkers and may later be
		/// replaced by DisplayLoadedMarkers.
		/// </summary>
		private IDictionary<MarkerPositionType, MarkerDetails> markersDetails;

		private readonly IFeatureItem peakPanelFeature;
		private readonly IFeatureItem midPointFeature;

		private System.ComponentModel.IContainer components;
		private GroupControl groupControlGeneral;
		private TableLayoutPanel layoutTop;
		private TraitBrowser traitBrowser;
		private QuickSearchTextBoxEx textBoxQtlDesc;
		private LabelControl labelQtlName;
		private LabelControl labelQtlId;
		private LabelControl labelLeftMarker;
		private LabelControl lblQTLIntervalLeft;
		private LabelControl labelMap;
		private LabelControl labelLodScore;
		private LabelControl labelTrait;
		private LabelControl labelDescription;
		private LabelControl labelMapOrganism;
		private LabelControl labelMapSet;
		private LabelControl labelRightMarker;
		private LabelControl lblQTLConfidenceRight;
		private LabelControl labelLocation;
		private TextEdit textBoxQtlName;
		private TextEdit textBoxQtlId;
		private TextEdit textBoxLod;
		private TextEdit textBoxMapOrganism;
		private TextEdit textBoxMapSet;
		private TextEdit textBoxLocation;
		private TextEdit textBoxPeak;
		private PanelControl panelPeak;
		private QualifierDispTable tableQualifier;
		private IsInternalIdExtender isInternalIdExtender;
		private LabelControl labelAccession;
		private TextEdit textBoxAccession;
		private TableLayoutPanel layoutTopLeft;
		private TableLayoutPanel layoutTopRight;
		private LabelControl labelPeak;
		private TextEdit textBoxMap;
		private HyperLinkEdit hyperLinkRightMarker;
		private TextEdit TextBoxQtlConfidenceRight;
		private TextEdit TextBoxQtlConfidenceLeft;
		private LabelControl labelPeakMarker;
		private TableLayoutPanel layoutLeftMarkerBoxes;
		private TextEdit textBoxLeftMarkerLocation;
		private HyperLinkEdit hyperLinkLeftMarker;
		private TableLayoutPanel layoutRightMarkerBoxes;
		private TextEdit textBoxRightMarkerLocation;
		private TableLayoutPanel layoutPeakMarkerBoxes;
		private TextEdit textBoxPeakMarkerLocation;
		private HyperLinkEdit hyperLinkPeakMarker;
		private PictureBox spinner;
		private XtraTabControl tabControlBottom;
		private XtraTabPage xtraTabPageQual;
		private LabelControl labelMidPoint;
		private TextEdit textBoxMidPoint;
		private SplitContainerControl splitContainerControl;

		private enum MarkerPositionType
		{
			Left,
			Peak,
			Right
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public IQtlDao QtlDao { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public MarkerStore MarkerStore { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public FeatureManager FeatureManager { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public QtlConfigLoader QtlConfigLoader { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public LocalizationResourceManager LocalizationResourceManager { get; set; }

        /// <summary>
        /// Shown as the midpoint when the start or the end position is missing.
        /// </summary>
        public string PropertyNotAvailableText { get; set; } = "Not available";

        public QtlBasicPropertiesControl()
		{
			InitializeComponent();

			this.peakPos = default(double?);
			// -1 marks the peak text width as not yet measured.
			this.peakTextWidth = -1;

			// Overlay over the main qualifier table, toggled by SetBusy.
			this.spinnerQualifiers = GuiUtils.CreateSpinnerOverlay(this.tableQualifier, ParentForm);

			this.groupControlGeneral.SetDoubleBuffered();
			this.panelPeak.SetDoubleBuffered();

			// The three keys are added up front so indexer reads and writes by position never miss
			// a key.
			markersDetails = new Dictionary<MarkerPositionType, MarkerDetails>()
			{
				{MarkerPositionType.Left, null},
				{MarkerPositionType.Peak, null},
				{MarkerPositionType.Right, null}
			};

			// Each feature item's Visible setter shows or hides its own label and box, so these
			// two assignments also set the initial layout.
			this.peakPanelFeature = new PeakPanelFeatureItem(this);
			this.midPointFeature = new MidpointFeatureItem(this);
			this.peakPanelFeature.Visible = PEAK_PANEL_DEFAULT_ENABLED;
			this.midPointFeature.Visible = MIDPOINT_DEFAULT_ENABLED;
		}

		public void SetBusy(bool isBusy)
		{
			this.spinnerQualifiers.Visible = isBusy;
		}

		/// <summary>
		/// Must run before DisplayQtlDetails and ShowQtlQualifiers, because they read mapItem,
		/// mapStage and qtlTypeQualifierName. AutoWire runs first, since FeatureManager and
		/// QtlConfigLoader are read right after it.
		/// </summary>
		public void Initialize(IMapItem mapItem, IMapStage mapStage)
		{
			Hades.AutoWire(this);
			if (this.FeatureManager != null)
			{
				this.FeatureManager.ConfigureFeature(this, this.peakPanelFeature, PEAK_PANEL_DEFAULT_ENABLED);
				this.FeatureManager.ConfigureFeature(this, this.midPointFeature, MIDPOINT_DEFAULT_ENABLED);
			}

			this.qtlTypeQualifierName = this.QtlConfigLoader?.TypeQualifierName;

			this.mapStage = mapStage;
			this.mapItem = mapItem;
		}

		/// <summary>
		/// Fills every field from qtlDetails; markers with no valid id and a trait without a given
		/// subtree are loaded through SingleTaskExecutor and shown when their callbacks run.
		/// </summary>
		public void DisplayQtlDetails([NotNull] DisplayQtlAndMarkerDetails qtlDetails, ITraitOntologyModel traitSubTree = null)
		{
			// general info
			this.textBoxQtlName.Text = qtlDetails.QtlName;
			this.textBoxAccession.Text = qtlDetails.AccessionNo;
			this.textBoxQtlId.Text = qtlDetails.QtlId.ToString();
			this.textBoxQtlDesc.EditText = qtlDetails.QtlDescription;

			// collapse description panel if no description
			if (string.IsNullOrEmpty(qtlDetails.QtlDescription))
			{
				// An empty description turns its row into a fixed-height row as tall as the first
				// row of layoutTopLeft, so the space goes to the trait browser.
				var layoutRow = this.layoutTop.GetCellPosition(this.textBoxQtlDesc).Row;
				this.layoutTop.SuspendLayout();
				this.layoutTop.RowStyles[layoutRow].SizeType = SizeType.Absolute;
				this.layoutTop.RowStyles[layoutRow].Height = this.layoutTopLeft.GetRowHeights()[0]; // the height of the "Description:" label
				this.layoutTop.ResumeLayout();
			}

			// map and marker info
			this.textBoxMapOrganism.Text = qtlDetails.MapOrganism;
			this.textBoxMapSet.Text = qtlDetails.MapSetName;
			this.textBoxMap.Text = qtlDetails.MapName;

			// Start and end use the exact bounds when known; otherwise each falls back to the
			// precise peak, typed LESS for the start and MORE for the end. With no bounds and no
			// peak, both stay null.
			var unit = DistanceUnitFromDbString(qtlDetails.DistanceUnit);
			var start = qtlDetails.StartPos != null
				? new IndistinctPosition(qtlDetails.StartPos.Value, IndistinctPositionType.EXACT, unit)
				: (qtlDetails.PrecisePeakPos != null
						? new IndistinctPosition(qtlDetails.PrecisePeakPos.Value, IndistinctPositionType.LESS, unit)
						: (IndistinctPosition?)null);
			var end = qtlDetails.EndPos != null
				? new IndistinctPosition(qtlDetails.EndPos.Value, IndistinctPositionType.EXACT, unit)
				: (qtlDetails.PrecisePeakPos != null
						? new IndistinctPosition(qtlDetails.PrecisePeakPos.Value, IndistinctPositionType.MORE, unit)
						: (IndistinctPosition?)null);
			this.textBoxLocation.Text = ModelUtils.GetLocationText(start, end);

			// Midpoint only when both bounds exist, e.g. start 10 and end 20 give 15 in the same
			// distance unit.
			this.textBoxMidPoint.Text = qtlDetails.StartPos != null && qtlDetails.EndPos != null
				? ModelUtils.GetLocationText((qtlDetails.StartPos + qtlDetails.EndPos) / 2, qtlDetails.DistanceUnit)
				: PropertyNotAvailableText;
			// LOD text priority: the localized string for the current QTL type, then the numeric
			// LOD prefixed by its code (code "A", LOD 3.2 gives "A(3.2)"), else null. qtlType is
			// set by ShowQtlQualifiers, which rewrites this box if it finds a typed string.
			string lod;
			if ((lod = GetPredefinedLodStringForCurrentType()) == null)
			{
				if (qtlDetails.Lod != null)
				{
					lod = qtlDetails.Lod.ToString();

					if (qtlDetails.LodCode != null)
					{
						lod = qtlDetails.LodCode + "(" + lod + ")";
					}
				}
			}
			this.textBoxLod.Text = lod;

			// init markers
			InitMarkers(qtlDetails);

			// init peak
			if (this.peakPanelFeature.Visible)
			{
				// The peak bar is only computed while the peak feature is shown.
				InitPeakBox(qtlDetails);
			}

			// init confidence intervals
			InitConfidenceInterval(qtlDetails);

			// init traits
			InitTraits(qtlDetails, traitSubTree);
		}

		/// <summary>
		/// Returns null when no QTL type is known, when LocalizationResourceManager is not set, or
		/// when the lookup itself gives null.
		/// </summary>
		private string GetPredefinedLodStringForCurrentType()
		{
			if (this.qtlType == null)
			{
				return null;
			}

			return this.LocalizationResourceManager?.GetString(LOCALIZATION_TYPE_PREFIX + this.qtlType + LOCALIZATION_LOD_SUFFIX);
		}

		/// <summary>
		/// Uses the full marker details when supplied; otherwise builds a minimal entry from the
		/// name and id, with INVALID_ID when the id is null.
		/// </summary>
		private void InitMarkers(DisplayQtlAndMarkerDetails qtlDetails)
		{
			this.markersDetails[MarkerPositionType.Left] = qtlDetails.LeftMarkerDetails ?? new MarkerDetails()
			{
				PrimaryName = qtlDetails.LeftMarker, MarkerId = qtlDetails.LeftMarkerId ?? NumId.INVALID_ID
			};

			this.markersDetails[MarkerPositionType.Peak] = qtlDetails.PeakMarkerDetails ?? new MarkerDetails()
			{
				PrimaryName = qtlDetails.PeakMarker, MarkerId = qtlDetails.PeakMarkerId ?? NumId.INVALID_ID
			};

			this.markersDetails[MarkerPositionType.Right] = qtlDetails.RightMarkerDetails ?? new MarkerDetails()
			{
				PrimaryName = qtlDetails.RightMarker, MarkerId = qtlDetails.RightMarkerId ?? NumId.INVALID_ID
			};
			DisplayMarker(MarkerPositionType.Left);
			DisplayMarker(MarkerPositionType.Peak);
			DisplayMarker(MarkerPositionType.Right);

			this.textBoxLeftMarkerLocation.Text = ModelUtils.GetLocationText(qtlDetails.StartPos, qtlDetails.DistanceUnit);
			this.textBoxRightMarkerLocation.Text = ModelUtils.GetLocationText(qtlDetails.EndPos, qtlDetails.DistanceUnit);
			this.textBoxPeakMarkerLocation.Text = ModelUtils.GetLocationText(qtlDetails.PrecisePeakPos, qtlDetails.DistanceUnit);

			// Names with no valid id are collected for one batch lookup; the HashSet keeps a
			// marker shared by two positions from being requested twice.
			var markersToLoad = new HashSet<string>();

			foreach (var pair in markersDetails)
			{
				var markerDetails = pair.Value;
				if (!string.IsNullOrEmpty(markerDetails.PrimaryName))
				{
					if (!markerDetails.MarkerId.IsValid)
					{
						markersToLoad.Add(markerDetails.PrimaryName);
					}
				}
			}

			if (markersToLoad.Count > 0)
			{
				// The executor is given the loader delegate, the result callback
				// DisplayLoadedMarkers and a busy toggle for the small spinner. The lookup is
				// limited to this map and to the map set's organism, with INVALID_ID when no
				// organism is known.
				var singleLoadMarkerByNameTaskExecutor = new SingleTaskExecutor<IList<string>, IDictionary<string, MarkerDetails>>(
					markerNames =>
					{
						return MarkerStore.GetMarkersByName(markerNames, qtlDetails.MapId, mapItem?.MapSet?.OrganismId ?? NumId.INVALID_ID,
							MarkerLoadInfo.BasicDetails);
					},
					DisplayLoadedMarkers,
					b =>
					{
						this.spinner.Visible = b;
					},
					this);
				singleLoadMarkerByNameTaskExecutor.Execute(markersToLoad.ToList());
			}
		}

		private void DisplayMarker(MarkerPositionType mType)
		{
			switch (mType)
			{
				case MarkerPositionType.Left:
					this.DisplayMarker(this.markersDetails[MarkerPositionType.Left], this.hyperLinkLeftMarker, this.labelLeftMarker, this.layoutLeftMarkerBoxes);
					break;
				case MarkerPositionType.Peak:
					this.DisplayMarker(this.markersDetails[MarkerPositionType.Peak], this.hyperLinkPeakMarker, this.labelPeakMarker, this.layoutPeakMarkerBoxes);
					break;
				case MarkerPositionType.Right:
					this.DisplayMarker(this.markersDetails[MarkerPositionType.Right], this.hyperLinkRightMarker, this.labelRightMarker, this.layoutRightMarkerBoxes);
					break;
			}
		}
		
		/// <summary>
		/// The row is hidden only for a null name, so an empty name keeps it visible; the link is
		/// clickable only when the marker id is valid.
		/// </summary>
		private void DisplayMarker([NotNull] MarkerDetails markerDetails, HyperLinkEdit hyperLink, LabelControl titleLabel, Control markerPanel)
		{
			titleLabel.Visible = markerPanel.Visible = (markerDetails.PrimaryName != null);
			hyperLink.Text = markerDetails.PrimaryName;
			hyperLink.Enabled = markerDetails.MarkerId.IsValid;
		}

		private void InitPeakBox(DisplayQtlAndMarkerDetails qtlDetails)
		{
			// Starts from the stored relative peak and recomputes it from absolute positions when
			// a precise peak exists.
			this.peakPos = qtlDetails.PeakPos;

			this.peakTextWidth = -1;

			if (qtlDetails.PrecisePeakPos != null)
			{
				// A missing start falls back to the end, so with only one bound start equals end
				// and no bar is shown.
				double start = qtlDetails.StartPos ?? qtlDetails.EndPos ?? double.NaN;
				if (double.IsNaN(start))
				{
					this.peakPos = null;
				}
				else
				{
					double end = qtlDetails.EndPos ?? start;
					// A zero-length interval would divide by zero, so the bar is hidden instead.
					if (QualaraUtil.DoublesEqual(start, end))
					{
						this.peakPos = null;
					}
					else
					{
						// Example: start 10, end 20, peak 12.5 gives (12.5 - 10) / 10 = 0.25; a
						// peak outside the interval is clamped to 0 or 1.
						this.peakPos = Math.Max(0.0, Math.Min(1.0, (qtlDetails.PrecisePeakPos.Value - start) / (end - start)));
					}
				}
			}

			if (this.peakPos == null)
			{
				this.labelPeak.Visible = this.panelPeak.Visible = false;
			}
			else
			{
				this.labelPeak.Visible = this.panelPeak.Visible = true;
				// "0.###" keeps up to three decimals, so 0.25 shows as "0.25", followed by the
				// absolute peak location when known.
				string text = string.Format("{0:0.###}", this.peakPos.Value);
				if (qtlDetails.PrecisePeakPos != null)
				{
					text += " (" + ModelUtils.GetLocationText(qtlDetails.PrecisePeakPos, qtlDetails.DistanceUnit) + ")";
				}

				this.textBoxPeak.Text = text;
				PositionPeakBox();
			}
		}

		/// <summary>
		/// Each confidence bound is shown only when it exists and differs from the core bound;
		/// otherwise its label and box are hidden.
		/// </summary>
		private void InitConfidenceInterval(DisplayQtlAndMarkerDetails qtlDetails)
		{
			// confidence interval
			if (qtlDetails.ExtStartPos != null
					&& qtlDetails.ExtStartPos != qtlDetails.StartPos)
			{
				this.TextBoxQtlConfidenceLeft.Text = ModelUtils.GetLocationText(qtlDetails.ExtStartPos, qtlDetails.DistanceUnit);
			}
			else
			{
				this.lblQTLIntervalLeft.Visible = false;
				this.TextBoxQtlConfidenceLeft.Visible = false;
			}

			if (qtlDetails.ExtEndPos != null
					&& qtlDetails.ExtEndPos != qtlDetails.EndPos)
			{
				this.TextBoxQtlConfidenceRight.Text = ModelUtils.GetLocationText(qtlDetails.ExtEndPos, qtlDetails.DistanceUnit);
			}
			else
			{
				this.TextBoxQtlConfidenceRight.Visible = false;
				this.lblQTLConfidenceRight.Visible = false;
			}
		}

		private void InitTraits(DisplayQtlAndMarkerDetails qtlDetails, ITraitOntologyModel traitSubTree)
		{
			if (Hades.IsFeatureEnabled("barButtonTraitOntologyBrowser", true))
			{
				this.traitBrowser.ShowLinks = true;
				// Removing the handler before adding it keeps repeated calls from attaching it
				// twice.
				this.traitBrowser.TreeCellLinkClicked -= this.traitBrowser_TreeCellLinkClicked;
				this.traitBrowser.TreeCellLinkClicked += this.traitBrowser_TreeCellLinkClicked;
			}
			// traits
			if (traitSubTree == null)
			{
				// With no subtree supplied, a valid trait id starts an async load of its parent
				// subtree, and ShowTrait runs from the callback; the early return skips the direct
				// call below.
				if (qtlDetails.TraitId.IsValid)
				{
					SingleTaskExecutor<NumId, ITraitOntologyModel> singleTaskExecutor = new SingleTaskExecutor<NumId, ITraitOntologyModel>(
						traitId => this.QtlDao.GetParentSubTree(traitId),
						(traitId, result) => this.ShowTrait(result, traitId),
						b =>
						{
							this.traitBrowser.SpinnerVisible = b;
						},
						this);
					singleTaskExecutor.Execute(qtlDetails.TraitId);
					return;
				}
			}
			// Reached when a subtree was given or the trait id is invalid; the given model, which
			// may be null, is shown as is.
			this.ShowTrait(traitSubTree, qtlDetails.TraitId);
		}

		/// <summary>
		/// Null or empty input clears the search text; otherwise keywords are tried in order and
		/// the search stops at the first one found.
		/// </summary>
		public void HighlightQtlDescription(string[] descriptionKeywords)
		{
			if (descriptionKeywords == null || descriptionKeywords.Length == 0)
			{
				this.textBoxQtlDesc.SearchText = null;
			}
			else
			{
				foreach (string keyword in descriptionKeywords)
				{
					if (this.textBoxQtlDesc.Search(keyword, matchCase: false) >= 0)
					{
						// found it
						return;
					}
				}
			}
		}

		private void ShowTrait(ITraitOntologyModel result, NumId traitId)
		{
			this.traitBrowser.Model = result;
			this.traitBrowser.MakeTraitVisible(traitId, true);
		}

		/// <summary>
		/// A null model leaves everything unchanged. The QTL type is read from the qualifier whose
		/// name matches the configured type qualifier, and a typed LOD string, when found, replaces
		/// the LOD box text.
		/// </summary>
		public void ShowQtlQualifiers(QualifierFormattingModel qualifierModel,
			QualifierTabConfig qualifiersTabsInfo,
			IDictionary<string, QualifierInfo> qualifier2DColumns)
		{
			if (qualifierModel == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(this.qtlTypeQualifierName))
			{
				this.qtlType = qualifierModel.Qualifiers.FirstOrDefault(q => object.Equals(this.qtlTypeQualifierName, q.Name))?.Value;

				string lod;
				if ((lod = GetPredefinedLodStringForCurrentType()) != null)
				{
					this.textBoxLod.Text = lod;
				}
			}

			// Removes every tab but the first, from the end, so each index stays valid while the
			// collection shrinks.
			for (int i = this.tabControlBottom.TabPages.Count; i > 1; i--)
			{
				this.tabControlBottom.TabPages.RemoveAt(i - 1);
			}
			// The first tab gets the qualifiers for a null tab id; each configured tab gets a new
			// page only if it has at least one qualifier.
			this.tableQualifier.UpdateData(qualifierModel.GetSortedQualifiersForTabIncluding2D(null, qualifiersTabsInfo, NorveRel.Common.QualifierTables.QTL_QUALIFIER, this.mapItem?.MapSetId).ToList(),
				qualifierModel.QualifierLinks, qualifier2DColumns);

			if(qualifiersTabsInfo?.Tabs != null)
			{
				foreach(var keyValuePair in qualifiersTabsInfo.Tabs)
				{
					var qualifiersOfTab = qualifierModel.GetSortedQualifiersForTabIncluding2D(keyValuePair.Value.TabId, qualifiersTabsInfo, NorveRel.Common.QualifierTables.QTL_QUALIFIER, this.mapItem?.MapSetId).ToList();
					if(qualifiersOfTab.Count > 0)
					{
						this.CreateQualifierTab(keyValuePair.Value.Label, qualifiersOfTab, qualifierModel.QualifierLinks, qualifier2DColumns);
					}
				}
			}
		}

		public void HideQualifiers()
		{
			// Collapses the lower panel and fixes the splitter so the general group fills the
			// control.
			this.splitContainerControl.CollapsePanel = SplitCollapsePanel.Panel2;
			this.splitContainerControl.Collapsed = true;
			this.splitContainerControl.PanelVisibility = SplitPanelVisibility.Panel1;
			this.splitContainerControl.FixedPanel = SplitFixedPanel.Panel1;
			this.splitContainerControl.IsSplitterFixed = true;
		}

		/// <summary>
		/// Each extra tab holds a docked table inside a scrollable container; the data is set after
		/// the page is added to the tab control.
		/// </summary>
		private void CreateQualifierTab(string tabName, IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks, IDictionary<string, QualifierInfo> qualifier2DColumns)
		{
			var table = new QualifierDispTable()
			{
				Dock = DockStyle.Fill
			};
			var tabPage = new XtraTabPage()
			{
				Controls =
				{
					new XtraScrollableControl()
					{
						Controls =
						{
							table
						},
						AlwaysScrollActiveControlIntoView = false,
						Dock = DockStyle.Fill,
						FireScrollEventOnMouseWheel = true
					}
				},
				Text = tabName
			};
			this.tabControlBottom.TabPages.Add(tabPage);
			table.UpdateData(qualifiers, qualifierLinks, qualifier2DColumns);
		}

		public void Closing()
		{
			this.tableQualifier.DisposeTable();
		}

		/// <summary>
		/// Draws a half-transparent bracket under the location box, from its left to its right
		/// edge, with coordinates made relative to panelPeak. The peak text is measured here, when
		/// the width is -1, because the Graphics object is available, and the box is then
		/// repositioned.
		/// </summary>
		private void panelPeak_Paint(object sender, PaintEventArgs e)
		{
			int x1 = this.panelPeak.Left;
			int x2 = this.textBoxLocation.Left - x1 + 1;
			int x4 = this.textBoxLocation.Right - x1 - 1;
			if (x2 > x4)
			{
				x2 = x4;
			}
			int y1 = Math.Max(1, this.panelPeak.Height / 2);
			int y2 = Math.Max(1, this.panelPeak.Height - 1);
			Graphics g = e.Graphics;
			using (Pen pen = new Pen(Color.FromArgb(128, this.panelPeak.ForeColor)))
			{
				g.DrawLines(pen, new[] { new Point(x2, y2), new Point(x2, y1), new Point(x4, y1), new Point(x4, y2) });
			}

			if (this.textBoxPeak.Visible && this.peakTextWidth == -1)
			{
				this.peakTextWidth = (int)g.MeasureString(this.textBoxPeak.Text, this.textBoxPeak.Font).Width + 1;
				PositionPeakBox();
			}
		}

		/// <summary>
		/// Wired to SizeChanged of the group, of layoutTopRight and of panelPeak, so the peak label
		/// is re-placed and the bracket repainted on any resize.
		/// </summary>
		private void panelPeak_SizeChanged(object sender, EventArgs e)
		{
			PositionPeakBox();
			this.panelPeak.Refresh();
		}

		/// <summary>
		/// Centres the label at peakPos across the panel and clamps it between 1 and panelWidth -
		/// width - 1. Example: panel 247, box 31, peak 0.25 gives (int)(61.75 - 15) = 46.
		/// </summary>
		private void PositionPeakBox()
		{
			if (this.peakPos == null)
			{
				return;
			}
			if (this.peakTextWidth > 0)
			{
				this.textBoxPeak.Width = this.peakTextWidth + 2;
			}
			int peakWidth = this.textBoxPeak.Size.Width;
			int panelWidth = this.panelPeak.Size.Width;

			this.textBoxPeak.Location = new Point(
				Math.Max(1, Math.Min(panelWidth - peakWidth - 1, (int)((panelWidth * this.peakPos.Value) - (peakWidth / 2)))),
				this.textBoxPeak.Location.Y);
		}

		/// <summary>
		/// A new text invalidates the measured width; Refresh triggers the paint that measures it
		/// again.
		/// </summary>
		private void textBoxPeak_TextChanged(object sender, EventArgs e)
		{
			this.peakTextWidth = -1;
			this.panelPeak.Refresh();
		}

		private void traitBrowser_TreeCellLinkClicked(object sender, CellLinkClickedEventArgs e)
		{
			// Only TraitNode rows open the trait ontology browser form; other row items are
			// ignored.
			TraitNode traitNode = e.RowItem as TraitNode;
			if (traitNode == null)
			{
				return;
			}
			TraitOntologyBrowserForm.ShowForm(MainForm.MainFormInstance, traitBrowser.Model.GetTerm(traitNode.TraitId));
		}

		/// <summary>
		/// Maps the clicked link to its marker position and opens that marker's details form; links
		/// from other senders are ignored, and Handled is set only when the form opens.
		/// </summary>
		private void hyperLinkMarker_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
		{
			MarkerDetails markerDetails;
			if (sender == hyperLinkLeftMarker)
			{
				markerDetails = markersDetails[MarkerPositionType.Left];
			}
			else if (sender == hyperLinkRightMarker)
			{
				markerDetails = markersDetails[MarkerPositionType.Right];
			}
			else if(sender == hyperLinkPeakMarker)
			{
				markerDetails = markersDetails[MarkerPositionType.Peak];
			}
			else
			{
				return;
			}

			e.Handled = true;
			MarkerDetailsForm.ShowForm(markerDetails, mapItem, this.mapStage, MainForm.MainFormInstance);
		}

		private void labelLodScore_Click(object sender, EventArgs e)
		{

		}

		private void labelMap_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Gives layoutTop's first column the same absolute width as layoutTopLeft's first column,
		/// so the Trait and Description labels line up with the labels above. Layout is only
		/// touched when the rounded width differs.
		/// </summary>
		private void ResizeFirstColumn()
		{
			var widths = this.layoutTopLeft.GetColumnWidths();
			if(widths.Length < 1)
            {
				return;
            }
			var firstWidth = widths[0];
			if(Math.Round(this.layoutTop.ColumnStyles[0].Width) != firstWidth)
            {
				this.layoutTop.SuspendLayout();
				this.layoutTop.ColumnStyles[0].SizeType = SizeType.Absolute;
				this.layoutTop.ColumnStyles[0].Width = firstWidth;
				this.layoutTop.ResumeLayout();
			}
		}

		private void layoutTopLeft_Resize(object sender, EventArgs e)
		{
			this.ResizeFirstColumn();
		}

		void DisplayLoadedMarkers(IList<string> markerNames, IDictionary<string, MarkerDetails> loadedMarkers)
		{
			// The keys are copied first because the loop below assigns dictionary values, which
			// would break an enumerator over the dictionary itself.
			var positions = new List<MarkerPositionType>(this.markersDetails.Keys);

			foreach (var pair in loadedMarkers)
			{
				string primaryName = pair.Key;
				if (pair.Value != null)
				{
					// A loaded marker replaces every position whose name matches, so one marker
					// shared by two positions fills both; null results leave the placeholder in
					// place.
					foreach (var positionType in positions)
					{
						var markerDetails = this.markersDetails[positionType];
						if (primaryName == markerDetails.PrimaryName)
						{
							this.markersDetails[positionType] = pair.Value;
							DisplayMarker(positionType);
						}
					}
				}
			}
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
		/// Builds a vertical split with the General group on top, holding layoutTopLeft,
		/// layoutTopRight, the trait browser and the description, and the qualifier tabs below; the
		/// splitter position equals the group's height.
		/// </summary>
		private void InitializeComponent()
        {
			this.spinner = new PictureBox();
			this.groupControlGeneral = new GroupControl();
			this.layoutTop = new TableLayoutPanel();
			this.layoutTopRight = new TableLayoutPanel();
			this.textBoxMap = new TextEdit();
			this.labelPeak = new LabelControl();
			this.labelMapOrganism = new LabelControl();
			this.labelMapSet = new LabelControl();
			this.labelLocation = new LabelControl();
			this.textBoxMapOrganism = new TextEdit();
			this.textBoxMapSet = new TextEdit();
			this.textBoxLocation = new TextEdit();
			this.panelPeak = new PanelControl();
			this.textBoxPeak = new TextEdit();
			this.labelMap = new LabelControl();
			this.lblQTLIntervalLeft = new LabelControl();
			this.TextBoxQtlConfidenceLeft = new TextEdit();
			this.TextBoxQtlConfidenceRight = new TextEdit();
			this.lblQTLConfidenceRight = new LabelControl();
			this.labelMidPoint = new LabelControl();
			this.textBoxMidPoint = new TextEdit();
			this.traitBrowser = new TraitBrowser();
			this.layoutTopLeft = new TableLayoutPanel();
			this.layoutPeakMarkerBoxes = new TableLayoutPanel();
			this.textBoxPeakMarkerLocation = new TextEdit();
			this.hyperLinkPeakMarker = new HyperLinkEdit();
			this.layoutRightMarkerBoxes = new TableLayoutPanel();
			this.textBoxRightMarkerLocation = new TextEdit();
			this.hyperLinkRightMarker = new HyperLinkEdit();
			this.layoutLeftMarkerBoxes = new TableLayoutPanel();
			this.textBoxLeftMarkerLocation = new TextEdit();
			this.hyperLinkLeftMarker = new HyperLinkEdit();
			this.labelLodScore = new LabelControl();
			this.textBoxLod = new TextEdit();
			this.labelRightMarker = new LabelControl();
			this.labelLeftMarker = new LabelControl();
			this.textBoxAccession = new TextEdit();
			this.labelAccession = new LabelControl();
			this.labelQtlName = new LabelControl();
			this.textBoxQtlName = new TextEdit();
			this.labelPeakMarker = new LabelControl();
			this.labelQtlId = new LabelControl();
			this.textBoxQtlId = new TextEdit();
			this.textBoxQtlDesc = new QuickSearchTextBoxEx();
			this.labelTrait = new LabelControl();
			this.labelDescription = new LabelControl();
			this.tabControlBottom = new DevExpress.XtraTab.XtraTabControl();
			this.xtraTabPageQual = new DevExpress.XtraTab.XtraTabPage();
			this.tableQualifier = new QualifierDispTable();
			this.isInternalIdExtender = new IsInternalIdExtender();
			this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			((System.ComponentModel.ISupportInitialize)(this.spinner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControlGeneral)).BeginInit();
			this.groupControlGeneral.SuspendLayout();
			this.layoutTop.SuspendLayout();
			this.layoutTopRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMapOrganism.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLocation.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelPeak)).BeginInit();
			this.panelPeak.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxPeak.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TextBoxQtlConfidenceLeft.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TextBoxQtlConfidenceRight.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMidPoint.Properties)).BeginInit();
			this.layoutTopLeft.SuspendLayout();
			this.layoutPeakMarkerBoxes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxPeakMarkerLocation.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkPeakMarker.Properties)).BeginInit();
			this.layoutRightMarkerBoxes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxRightMarkerLocation.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkRightMarker.Properties)).BeginInit();
			this.layoutLeftMarkerBoxes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLeftMarkerLocation.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkLeftMarker.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLod.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAccession.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxQtlName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxQtlId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tabControlBottom)).BeginInit();
			this.tabControlBottom.SuspendLayout();
			this.xtraTabPageQual.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// spinner
			// 
			this.spinner.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.spinner.Image = global::Garvanor.Properties.Resources.spinner_small;
			this.spinner.InitialImage = null;
			this.isInternalIdExtender.SetIsInternalIdControl(this.spinner, false);
			this.spinner.Location = new Point(554, 3);
			this.spinner.Name = "spinner";
			this.spinner.Size = new Size(16, 16);
			this.spinner.TabIndex = 193;
			this.spinner.TabStop = false;
			this.spinner.Visible = false;
			// 
			// groupControlGeneral
			// 
			this.groupControlGeneral.Controls.Add(this.spinner);
			this.groupControlGeneral.Controls.Add(this.layoutTop);
			this.groupControlGeneral.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.groupControlGeneral, false);
			this.groupControlGeneral.Location = new Point(0, 0);
			this.groupControlGeneral.Name = "groupControlGeneral";
			this.groupControlGeneral.Size = new Size(575, 377);
			this.groupControlGeneral.TabIndex = 192;
			this.groupControlGeneral.Text = "General";
			this.groupControlGeneral.SizeChanged += new System.EventHandler(this.panelPeak_SizeChanged);
			// 
			// layoutTop
			// 
			this.layoutTop.ColumnCount = 4;
			this.layoutTop.ColumnStyles.Add(new ColumnStyle());
			this.layoutTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.layoutTop.ColumnStyles.Add(new ColumnStyle());
			this.layoutTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.layoutTop.Controls.Add(this.layoutTopRight, 2, 0);
			this.layoutTop.Controls.Add(this.traitBrowser, 1, 1);
			this.layoutTop.Controls.Add(this.layoutTopLeft, 0, 0);
			this.layoutTop.Controls.Add(this.textBoxQtlDesc, 1, 2);
			this.layoutTop.Controls.Add(this.labelTrait, 0, 1);
			this.layoutTop.Controls.Add(this.labelDescription, 0, 2);
			this.layoutTop.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutTop, false);
			this.layoutTop.Location = new Point(2, 20);
			this.layoutTop.Name = "layoutTop";
			this.layoutTop.RowCount = 3;
			this.layoutTop.RowStyles.Add(new RowStyle());
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.layoutTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.layoutTop.Size = new Size(571, 355);
			this.layoutTop.TabIndex = 21;
			// 
			// layoutTopRight
			// 
			this.layoutTopRight.AutoSize = true;
			this.layoutTopRight.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.layoutTopRight.ColumnCount = 2;
			this.layoutTop.SetColumnSpan(this.layoutTopRight, 2);
			this.layoutTopRight.ColumnStyles.Add(new ColumnStyle());
			this.layoutTopRight.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layoutTopRight.Controls.Add(this.textBoxMap, 1, 2);
			this.layoutTopRight.Controls.Add(this.labelPeak, 0, 3);
			this.layoutTopRight.Controls.Add(this.labelMapOrganism, 0, 0);
			this.layoutTopRight.Controls.Add(this.labelMapSet, 0, 1);
			this.layoutTopRight.Controls.Add(this.labelLocation, 0, 5);
			this.layoutTopRight.Controls.Add(this.textBoxMapOrganism, 1, 0);
			this.layoutTopRight.Controls.Add(this.textBoxMapSet, 1, 1);
			this.layoutTopRight.Controls.Add(this.textBoxLocation, 1, 5);
			this.layoutTopRight.Controls.Add(this.panelPeak, 1, 3);
			this.layoutTopRight.Controls.Add(this.labelMap, 0, 2);
			this.layoutTopRight.Controls.Add(this.lblQTLIntervalLeft, 0, 6);
			this.layoutTopRight.Controls.Add(this.TextBoxQtlConfidenceLeft, 1, 6);
			this.layoutTopRight.Controls.Add(this.TextBoxQtlConfidenceRight, 1, 7);
			this.layoutTopRight.Controls.Add(this.lblQTLConfidenceRight, 0, 7);
			this.layoutTopRight.Controls.Add(this.labelMidPoint, 0, 4);
			this.layoutTopRight.Controls.Add(this.textBoxMidPoint, 1, 4);
			this.layoutTopRight.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutTopRight, false);
			this.layoutTopRight.Location = new Point(232, 0);
			this.layoutTopRight.Margin = new Padding(0);
			this.layoutTopRight.Name = "layoutTopRight";
			this.layoutTopRight.RowCount = 8;
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.RowStyles.Add(new RowStyle());
			this.layoutTopRight.Size = new Size(339, 224);
			this.layoutTopRight.TabIndex = 22;
			this.layoutTopRight.SizeChanged += new System.EventHandler(this.panelPeak_SizeChanged);
			// 
			// textBoxMap
			// 
			this.textBoxMap.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMap, false);
			this.textBoxMap.Location = new Point(89, 59);
			this.textBoxMap.Name = "textBoxMap";
			this.textBoxMap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxMap.Properties.ReadOnly = true;
			this.textBoxMap.Size = new Size(247, 22);
			this.textBoxMap.TabIndex = 144;
			// 
			// labelPeak
			// 
			this.labelPeak.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelPeak, false);
			this.labelPeak.Location = new Point(19, 91);
			this.labelPeak.Margin = new Padding(0);
			this.labelPeak.Name = "labelPeak";
			this.labelPeak.Size = new Size(67, 13);
			this.labelPeak.TabIndex = 124;
			this.labelPeak.Text = "Peak Position:";
			// 
			// labelMapOrganism
			// 
			this.labelMapOrganism.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelMapOrganism, false);
			this.labelMapOrganism.Location = new Point(14, 7);
			this.labelMapOrganism.Margin = new Padding(0);
			this.labelMapOrganism.Name = "labelMapOrganism";
			this.labelMapOrganism.Size = new Size(72, 13);
			this.labelMapOrganism.TabIndex = 129;
			this.labelMapOrganism.Text = "Map Organism:";
			// 
			// labelMapSet
			// 
			this.labelMapSet.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelMapSet, false);
			this.labelMapSet.Location = new Point(43, 35);
			this.labelMapSet.Margin = new Padding(0);
			this.labelMapSet.Name = "labelMapSet";
			this.labelMapSet.Size = new Size(43, 13);
			this.labelMapSet.TabIndex = 130;
			this.labelMapSet.Text = "Map Set:";
			// 
			// labelLocation
			// 
			this.labelLocation.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelLocation, false);
			this.labelLocation.Location = new Point(42, 147);
			this.labelLocation.Margin = new Padding(0);
			this.labelLocation.Name = "labelLocation";
			this.labelLocation.Size = new Size(44, 13);
			this.labelLocation.TabIndex = 133;
			this.labelLocation.Text = "Location:";
			// 
			// textBoxMapOrganism
			// 
			this.textBoxMapOrganism.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapOrganism, false);
			this.textBoxMapOrganism.Location = new Point(89, 3);
			this.textBoxMapOrganism.Name = "textBoxMapOrganism";
			this.textBoxMapOrganism.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxMapOrganism.Properties.ReadOnly = true;
			this.textBoxMapOrganism.Size = new Size(247, 22);
			this.textBoxMapOrganism.TabIndex = 1;
			// 
			// textBoxMapSet
			// 
			this.textBoxMapSet.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapSet, false);
			this.textBoxMapSet.Location = new Point(89, 31);
			this.textBoxMapSet.Name = "textBoxMapSet";
			this.textBoxMapSet.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxMapSet.Properties.ReadOnly = true;
			this.textBoxMapSet.Size = new Size(247, 22);
			this.textBoxMapSet.TabIndex = 3;
			// 
			// textBoxLocation
			// 
			this.textBoxLocation.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxLocation, false);
			this.textBoxLocation.Location = new Point(89, 143);
			this.textBoxLocation.Name = "textBoxLocation";
			this.textBoxLocation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxLocation.Properties.ReadOnly = true;
			this.textBoxLocation.Size = new Size(247, 22);
			this.textBoxLocation.TabIndex = 9;
			// 
			// panelPeak
			// 
			this.panelPeak.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
			this.panelPeak.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelPeak.Controls.Add(this.textBoxPeak);
			this.isInternalIdExtender.SetIsInternalIdControl(this.panelPeak, false);
			this.panelPeak.Location = new Point(89, 87);
			this.panelPeak.Name = "panelPeak";
			this.panelPeak.Size = new Size(247, 22);
			this.panelPeak.TabIndex = 143;
			this.panelPeak.SizeChanged += new System.EventHandler(this.panelPeak_SizeChanged);
			this.panelPeak.Paint += new PaintEventHandler(this.panelPeak_Paint);
			// 
			// textBoxPeak
			// 
			this.textBoxPeak.EditValue = "";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxPeak, false);
			this.textBoxPeak.Location = new Point(141, 3);
			this.textBoxPeak.Name = "textBoxPeak";
			this.textBoxPeak.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.textBoxPeak.Properties.ReadOnly = true;
			this.textBoxPeak.Size = new Size(31, 18);
			this.textBoxPeak.TabIndex = 137;
			this.textBoxPeak.TextChanged += new System.EventHandler(this.textBoxPeak_TextChanged);
			// 
			// labelMap
			// 
			this.labelMap.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelMap, false);
			this.labelMap.Location = new Point(62, 63);
			this.labelMap.Margin = new Padding(0);
			this.labelMap.Name = "labelMap";
			this.labelMap.Size = new Size(24, 13);
			this.labelMap.TabIndex = 125;
			this.labelMap.Text = "Map:";
			this.labelMap.Click += new System.EventHandler(this.labelMap_Click);
			// 
			// lblQTLIntervalLeft
			// 
			this.lblQTLIntervalLeft.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.lblQTLIntervalLeft, false);
			this.lblQTLIntervalLeft.Location = new Point(6, 175);
			this.lblQTLIntervalLeft.Margin = new Padding(0);
			this.lblQTLIntervalLeft.Name = "lblQTLIntervalLeft";
			this.lblQTLIntervalLeft.Size = new Size(80, 13);
			this.lblQTLIntervalLeft.TabIndex = 123;
			this.lblQTLIntervalLeft.Text = "Left Confidence:";
			// 
			// TextBoxQtlConfidenceLeft
			// 
			this.TextBoxQtlConfidenceLeft.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.TextBoxQtlConfidenceLeft, false);
			this.TextBoxQtlConfidenceLeft.Location = new Point(89, 171);
			this.TextBoxQtlConfidenceLeft.Name = "TextBoxQtlConfidenceLeft";
			this.TextBoxQtlConfidenceLeft.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.TextBoxQtlConfidenceLeft.Properties.ReadOnly = true;
			this.TextBoxQtlConfidenceLeft.Size = new Size(247, 22);
			this.TextBoxQtlConfidenceLeft.TabIndex = 145;
			// 
			// TextBoxQtlConfidenceRight
			// 
			this.TextBoxQtlConfidenceRight.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.TextBoxQtlConfidenceRight, false);
			this.TextBoxQtlConfidenceRight.Location = new Point(89, 199);
			this.TextBoxQtlConfidenceRight.Name = "TextBoxQtlConfidenceRight";
			this.TextBoxQtlConfidenceRight.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.TextBoxQtlConfidenceRight.Properties.ReadOnly = true;
			this.TextBoxQtlConfidenceRight.Size = new Size(247, 22);
			this.TextBoxQtlConfidenceRight.TabIndex = 148;
			// 
			// lblQTLConfidenceRight
			// 
			this.lblQTLConfidenceRight.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.lblQTLConfidenceRight, false);
			this.lblQTLConfidenceRight.Location = new Point(0, 203);
			this.lblQTLConfidenceRight.Margin = new Padding(0);
			this.lblQTLConfidenceRight.Name = "lblQTLConfidenceRight";
			this.lblQTLConfidenceRight.Size = new Size(86, 13);
			this.lblQTLConfidenceRight.TabIndex = 132;
			this.lblQTLConfidenceRight.Text = "Right Confidence:";
			// 
			// labelMidPoint
			// 
			this.labelMidPoint.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelMidPoint, false);
			this.labelMidPoint.Location = new Point(25, 119);
			this.labelMidPoint.Margin = new Padding(0);
			this.labelMidPoint.Name = "labelMidPoint";
			this.labelMidPoint.Size = new Size(61, 13);
			this.labelMidPoint.TabIndex = 133;
			this.labelMidPoint.Text = "Middle point:";
			// 
			// textBoxMidPoint
			// 
			this.textBoxMidPoint.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMidPoint, false);
			this.textBoxMidPoint.Location = new Point(89, 115);
			this.textBoxMidPoint.Name = "textBoxMidPoint";
			this.textBoxMidPoint.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxMidPoint.Properties.ReadOnly = true;
			this.textBoxMidPoint.Size = new Size(247, 22);
			this.textBoxMidPoint.TabIndex = 145;
			// 
			// traitBrowser
			// 
			this.traitBrowser.AllowRecursiveNodeChecking = true;
			this.layoutTop.SetColumnSpan(this.traitBrowser, 3);
			this.traitBrowser.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.traitBrowser, false);
			this.traitBrowser.Location = new Point(63, 224);
			this.traitBrowser.Logger = null;
			this.traitBrowser.Margin = new Padding(0);
			this.traitBrowser.MultiSelect = false;
			this.traitBrowser.Name = "traitBrowser";
			this.traitBrowser.SearchEnabled = false;
			this.traitBrowser.SearchText = "";
			this.traitBrowser.Size = new Size(508, 65);
			this.traitBrowser.TabIndex = 11;
			// 
			// layoutTopLeft
			// 
			this.layoutTopLeft.AutoSize = true;
			this.layoutTopLeft.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.layoutTopLeft.ColumnCount = 2;
			this.layoutTop.SetColumnSpan(this.layoutTopLeft, 2);
			this.layoutTopLeft.ColumnStyles.Add(new ColumnStyle());
			this.layoutTopLeft.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layoutTopLeft.Controls.Add(this.layoutPeakMarkerBoxes, 1, 3);
			this.layoutTopLeft.Controls.Add(this.layoutRightMarkerBoxes, 1, 4);
			this.layoutTopLeft.Controls.Add(this.layoutLeftMarkerBoxes, 1, 2);
			this.layoutTopLeft.Controls.Add(this.labelLodScore, 0, 5);
			this.layoutTopLeft.Controls.Add(this.textBoxLod, 1, 5);
			this.layoutTopLeft.Controls.Add(this.labelRightMarker, 0, 4);
			this.layoutTopLeft.Controls.Add(this.labelLeftMarker, 0, 2);
			this.layoutTopLeft.Controls.Add(this.textBoxAccession, 1, 0);
			this.layoutTopLeft.Controls.Add(this.labelAccession, 0, 0);
			this.layoutTopLeft.Controls.Add(this.labelQtlName, 0, 1);
			this.layoutTopLeft.Controls.Add(this.textBoxQtlName, 1, 1);
			this.layoutTopLeft.Controls.Add(this.labelPeakMarker, 0, 3);
			this.layoutTopLeft.Controls.Add(this.labelQtlId, 0, 6);
			this.layoutTopLeft.Controls.Add(this.textBoxQtlId, 1, 6);
			this.layoutTopLeft.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutTopLeft, false);
			this.layoutTopLeft.Location = new Point(0, 0);
			this.layoutTopLeft.Margin = new Padding(0);
			this.layoutTopLeft.Name = "layoutTopLeft";
			this.layoutTopLeft.RowCount = 8;
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle());
			this.layoutTopLeft.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.layoutTopLeft.Size = new Size(232, 224);
			this.layoutTopLeft.TabIndex = 21;
			this.layoutTopLeft.Resize += new System.EventHandler(this.layoutTopLeft_Resize);
			// 
			// layoutPeakMarkerBoxes
			// 
			this.layoutPeakMarkerBoxes.AutoSize = true;
			this.layoutPeakMarkerBoxes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.layoutPeakMarkerBoxes.ColumnCount = 2;
			this.layoutPeakMarkerBoxes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layoutPeakMarkerBoxes.ColumnStyles.Add(new ColumnStyle());
			this.layoutPeakMarkerBoxes.Controls.Add(this.textBoxPeakMarkerLocation, 1, 0);
			this.layoutPeakMarkerBoxes.Controls.Add(this.hyperLinkPeakMarker, 0, 0);
			this.layoutPeakMarkerBoxes.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutPeakMarkerBoxes, false);
			this.layoutPeakMarkerBoxes.Location = new Point(70, 87);
			this.layoutPeakMarkerBoxes.Name = "layoutPeakMarkerBoxes";
			this.layoutPeakMarkerBoxes.RowCount = 1;
			this.layoutPeakMarkerBoxes.RowStyles.Add(new RowStyle());
			this.layoutPeakMarkerBoxes.Size = new Size(159, 22);
			this.layoutPeakMarkerBoxes.TabIndex = 23;
			// 
			// textBoxPeakMarkerLocation
			// 
			this.textBoxPeakMarkerLocation.Dock = DockStyle.Fill;
			this.textBoxPeakMarkerLocation.EditValue = "";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxPeakMarkerLocation, false);
			this.textBoxPeakMarkerLocation.Location = new Point(82, 0);
			this.textBoxPeakMarkerLocation.Margin = new Padding(0);
			this.textBoxPeakMarkerLocation.Name = "textBoxPeakMarkerLocation";
			this.textBoxPeakMarkerLocation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxPeakMarkerLocation.Properties.ReadOnly = true;
			this.textBoxPeakMarkerLocation.Size = new Size(77, 22);
			this.textBoxPeakMarkerLocation.TabIndex = 13;
			// 
			// hyperLinkPeakMarker
			// 
			this.hyperLinkPeakMarker.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.hyperLinkPeakMarker, false);
			this.hyperLinkPeakMarker.Location = new Point(0, 0);
			this.hyperLinkPeakMarker.Margin = new Padding(0);
			this.hyperLinkPeakMarker.Name = "hyperLinkPeakMarker";
			this.hyperLinkPeakMarker.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.hyperLinkPeakMarker.Properties.ReadOnly = true;
			this.hyperLinkPeakMarker.Properties.StartLinkOnClickingEmptySpace = false;
			this.hyperLinkPeakMarker.Size = new Size(82, 22);
			this.hyperLinkPeakMarker.TabIndex = 145;
			this.hyperLinkPeakMarker.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.hyperLinkMarker_OpenLink);
			// 
			// layoutRightMarkerBoxes
			// 
			this.layoutRightMarkerBoxes.AutoSize = true;
			this.layoutRightMarkerBoxes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.layoutRightMarkerBoxes.ColumnCount = 2;
			this.layoutRightMarkerBoxes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layoutRightMarkerBoxes.ColumnStyles.Add(new ColumnStyle());
			this.layoutRightMarkerBoxes.Controls.Add(this.textBoxRightMarkerLocation, 1, 0);
			this.layoutRightMarkerBoxes.Controls.Add(this.hyperLinkRightMarker, 0, 0);
			this.layoutRightMarkerBoxes.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutRightMarkerBoxes, false);
			this.layoutRightMarkerBoxes.Location = new Point(70, 115);
			this.layoutRightMarkerBoxes.Name = "layoutRightMarkerBoxes";
			this.layoutRightMarkerBoxes.RowCount = 1;
			this.layoutRightMarkerBoxes.RowStyles.Add(new RowStyle());
			this.layoutRightMarkerBoxes.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
			this.layoutRightMarkerBoxes.Size = new Size(159, 22);
			this.layoutRightMarkerBoxes.TabIndex = 22;
			// 
			// textBoxRightMarkerLocation
			// 
			this.textBoxRightMarkerLocation.Dock = DockStyle.Fill;
			this.textBoxRightMarkerLocation.EditValue = "";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxRightMarkerLocation, false);
			this.textBoxRightMarkerLocation.Location = new Point(82, 0);
			this.textBoxRightMarkerLocation.Margin = new Padding(0);
			this.textBoxRightMarkerLocation.Name = "textBoxRightMarkerLocation";
			this.textBoxRightMarkerLocation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxRightMarkerLocation.Properties.ReadOnly = true;
			this.textBoxRightMarkerLocation.Size = new Size(77, 22);
			this.textBoxRightMarkerLocation.TabIndex = 13;
			// 
			// hyperLinkRightMarker
			// 
			this.hyperLinkRightMarker.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.hyperLinkRightMarker, false);
			this.hyperLinkRightMarker.Location = new Point(0, 0);
			this.hyperLinkRightMarker.Margin = new Padding(0);
			this.hyperLinkRightMarker.Name = "hyperLinkRightMarker";
			this.hyperLinkRightMarker.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.hyperLinkRightMarker.Properties.ReadOnly = true;
			this.hyperLinkRightMarker.Properties.StartLinkOnClickingEmptySpace = false;
			this.hyperLinkRightMarker.Size = new Size(82, 22);
			this.hyperLinkRightMarker.TabIndex = 145;
			this.hyperLinkRightMarker.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.hyperLinkMarker_OpenLink);
			// 
			// layoutLeftMarkerBoxes
			// 
			this.layoutLeftMarkerBoxes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.layoutLeftMarkerBoxes.ColumnCount = 2;
			this.layoutLeftMarkerBoxes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layoutLeftMarkerBoxes.ColumnStyles.Add(new ColumnStyle());
			this.layoutLeftMarkerBoxes.Controls.Add(this.textBoxLeftMarkerLocation, 1, 0);
			this.layoutLeftMarkerBoxes.Controls.Add(this.hyperLinkLeftMarker, 0, 0);
			this.layoutLeftMarkerBoxes.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutLeftMarkerBoxes, false);
			this.layoutLeftMarkerBoxes.Location = new Point(70, 59);
			this.layoutLeftMarkerBoxes.Name = "layoutLeftMarkerBoxes";
			this.layoutLeftMarkerBoxes.RowCount = 1;
			this.layoutLeftMarkerBoxes.RowStyles.Add(new RowStyle());
			this.layoutLeftMarkerBoxes.Size = new Size(159, 22);
			this.layoutLeftMarkerBoxes.TabIndex = 21;
			// 
			// textBoxLeftMarkerLocation
			// 
			this.textBoxLeftMarkerLocation.Dock = DockStyle.Fill;
			this.textBoxLeftMarkerLocation.EditValue = "";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxLeftMarkerLocation, false);
			this.textBoxLeftMarkerLocation.Location = new Point(82, 0);
			this.textBoxLeftMarkerLocation.Margin = new Padding(0);
			this.textBoxLeftMarkerLocation.Name = "textBoxLeftMarkerLocation";
			this.textBoxLeftMarkerLocation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxLeftMarkerLocation.Properties.ReadOnly = true;
			this.textBoxLeftMarkerLocation.Size = new Size(77, 22);
			this.textBoxLeftMarkerLocation.TabIndex = 13;
			// 
			// hyperLinkLeftMarker
			// 
			this.hyperLinkLeftMarker.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.hyperLinkLeftMarker, false);
			this.hyperLinkLeftMarker.Location = new Point(0, 0);
			this.hyperLinkLeftMarker.Margin = new Padding(0);
			this.hyperLinkLeftMarker.Name = "hyperLinkLeftMarker";
			this.hyperLinkLeftMarker.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.hyperLinkLeftMarker.Properties.ReadOnly = true;
			this.hyperLinkLeftMarker.Properties.StartLinkOnClickingEmptySpace = false;
			this.hyperLinkLeftMarker.Size = new Size(82, 22);
			this.hyperLinkLeftMarker.TabIndex = 4;
			this.hyperLinkLeftMarker.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.hyperLinkMarker_OpenLink);
			// 
			// labelLodScore
			// 
			this.labelLodScore.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelLodScore, false);
			this.labelLodScore.Location = new Point(13, 147);
			this.labelLodScore.Margin = new Padding(0);
			this.labelLodScore.Name = "labelLodScore";
			this.labelLodScore.Size = new Size(54, 13);
			this.labelLodScore.TabIndex = 126;
			this.labelLodScore.Text = "LOD Score:";
			this.labelLodScore.Click += new System.EventHandler(this.labelLodScore_Click);
			// 
			// textBoxLod
			// 
			this.textBoxLod.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxLod, false);
			this.textBoxLod.Location = new Point(70, 143);
			this.textBoxLod.Name = "textBoxLod";
			this.textBoxLod.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxLod.Properties.ReadOnly = true;
			this.textBoxLod.Size = new Size(159, 22);
			this.textBoxLod.TabIndex = 10;
			// 
			// labelRightMarker
			// 
			this.labelRightMarker.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelRightMarker, false);
			this.labelRightMarker.Location = new Point(2, 119);
			this.labelRightMarker.Margin = new Padding(0);
			this.labelRightMarker.Name = "labelRightMarker";
			this.labelRightMarker.Size = new Size(65, 13);
			this.labelRightMarker.TabIndex = 131;
			this.labelRightMarker.Text = "Right Marker:";
			// 
			// labelLeftMarker
			// 
			this.labelLeftMarker.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelLeftMarker, false);
			this.labelLeftMarker.Location = new Point(8, 63);
			this.labelLeftMarker.Margin = new Padding(0);
			this.labelLeftMarker.Name = "labelLeftMarker";
			this.labelLeftMarker.Size = new Size(59, 13);
			this.labelLeftMarker.TabIndex = 122;
			this.labelLeftMarker.Text = "Left Marker:";
			// 
			// textBoxAccession
			// 
			this.textBoxAccession.Dock = DockStyle.Fill;
			this.textBoxAccession.EditValue = "123";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAccession, false);
			this.textBoxAccession.Location = new Point(70, 3);
			this.textBoxAccession.Name = "textBoxAccession";
			this.textBoxAccession.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxAccession.Properties.ReadOnly = true;
			this.textBoxAccession.Size = new Size(159, 22);
			this.textBoxAccession.TabIndex = 144;
			// 
			// labelAccession
			// 
			this.labelAccession.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelAccession, false);
			this.labelAccession.Location = new Point(0, 7);
			this.labelAccession.Margin = new Padding(0);
			this.labelAccession.Name = "labelAccession";
			this.labelAccession.Size = new Size(67, 13);
			this.labelAccession.TabIndex = 121;
			this.labelAccession.Text = "Accession No:";
			// 
			// labelQtlName
			// 
			this.labelQtlName.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelQtlName, false);
			this.labelQtlName.Location = new Point(14, 35);
			this.labelQtlName.Margin = new Padding(0);
			this.labelQtlName.Name = "labelQtlName";
			this.labelQtlName.Size = new Size(53, 13);
			this.labelQtlName.TabIndex = 120;
			this.labelQtlName.Text = "QTL Name:";
			// 
			// textBoxQtlName
			// 
			this.textBoxQtlName.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxQtlName, false);
			this.textBoxQtlName.Location = new Point(70, 31);
			this.textBoxQtlName.Name = "textBoxQtlName";
			this.textBoxQtlName.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxQtlName.Properties.ReadOnly = true;
			this.textBoxQtlName.Size = new Size(159, 22);
			this.textBoxQtlName.TabIndex = 0;
			// 
			// labelPeakMarker
			// 
			this.labelPeakMarker.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelPeakMarker, false);
			this.labelPeakMarker.Location = new Point(4, 91);
			this.labelPeakMarker.Margin = new Padding(0);
			this.labelPeakMarker.Name = "labelPeakMarker";
			this.labelPeakMarker.Size = new Size(63, 13);
			this.labelPeakMarker.TabIndex = 131;
			this.labelPeakMarker.Text = "Peak Marker:";
			// 
			// labelQtlId
			// 
			this.labelQtlId.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelQtlId, true);
			this.labelQtlId.Location = new Point(30, 175);
			this.labelQtlId.Margin = new Padding(0);
			this.labelQtlId.Name = "labelQtlId";
			this.labelQtlId.Size = new Size(37, 13);
			this.labelQtlId.TabIndex = 121;
			this.labelQtlId.Text = "QTL ID:";
			// 
			// textBoxQtlId
			// 
			this.textBoxQtlId.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxQtlId, true);
			this.textBoxQtlId.Location = new Point(70, 171);
			this.textBoxQtlId.Name = "textBoxQtlId";
			this.textBoxQtlId.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxQtlId.Properties.ReadOnly = true;
			this.textBoxQtlId.Size = new Size(159, 22);
			this.textBoxQtlId.TabIndex = 2;
			// 
			// textBoxQtlDesc
			// 
			this.layoutTop.SetColumnSpan(this.textBoxQtlDesc, 3);
			this.textBoxQtlDesc.Dock = DockStyle.Fill;
			this.textBoxQtlDesc.EditFont = new Font("Tahoma", 8.25F);
			this.textBoxQtlDesc.EditText = "";
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxQtlDesc, false);
			this.textBoxQtlDesc.Location = new Point(63, 289);
			this.textBoxQtlDesc.Margin = new Padding(0);
			this.textBoxQtlDesc.Name = "textBoxQtlDesc";
			this.textBoxQtlDesc.SearchEnabled = false;
			this.textBoxQtlDesc.SearchText = "";
			this.textBoxQtlDesc.Size = new Size(508, 66);
			this.textBoxQtlDesc.TabIndex = 12;
			this.textBoxQtlDesc.WordWrap = true;
			// 
			// labelTrait
			// 
			this.labelTrait.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelTrait, false);
			this.labelTrait.Location = new Point(34, 250);
			this.labelTrait.Name = "labelTrait";
			this.labelTrait.Size = new Size(26, 13);
			this.labelTrait.TabIndex = 127;
			this.labelTrait.Text = "Trait:";
			// 
			// labelDescription
			// 
			this.labelDescription.Anchor = AnchorStyles.Right;
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelDescription, false);
			this.labelDescription.Location = new Point(3, 315);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new Size(57, 13);
			this.labelDescription.TabIndex = 128;
			this.labelDescription.Text = "Description:";
			// 
			// tabControlBottom
			// 
			this.tabControlBottom.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.tabControlBottom, false);
			this.tabControlBottom.Location = new Point(0, 0);
			this.tabControlBottom.Name = "tabControlBottom";
			this.tabControlBottom.SelectedTabPage = this.xtraTabPageQual;
			this.tabControlBottom.Size = new Size(575, 190);
			this.tabControlBottom.TabIndex = 195;
			this.tabControlBottom.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageQual});
			// 
			// xtraTabPageQual
			// 
			this.xtraTabPageQual.Controls.Add(this.tableQualifier);
			this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabPageQual, false);
			this.xtraTabPageQual.Name = "xtraTabPageQual";
			this.xtraTabPageQual.Size = new Size(569, 162);
			this.xtraTabPageQual.Text = "Qualifiers";
			// 
			// tableQualifier
			// 
			this.tableQualifier.Dock = DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.tableQualifier, false);
			this.tableQualifier.Location = new Point(0, 0);
			this.tableQualifier.Name = "tableQualifier";
			this.tableQualifier.Size = new Size(569, 162);
			this.tableQualifier.TabIndex = 20;
			// 
			// isInternalIdExtender
			// 
			this.isInternalIdExtender.ContainerControl = this;
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.Dock = DockStyle.Fill;
			this.splitContainerControl.Horizontal = false;
			this.isInternalIdExtender.SetIsInternalIdControl(this.splitContainerControl, false);
			this.splitContainerControl.Location = new Point(0, 0);
			this.splitContainerControl.Name = "splitContainerControl";
			// 
			// splitContainerControl.Panel1
			// 
			this.splitContainerControl.Panel1.Controls.Add(this.groupControlGeneral);
			this.splitContainerControl.Panel1.Text = "Panel1";
			// 
			// splitContainerControl.Panel2
			// 
			this.splitContainerControl.Panel2.Controls.Add(this.tabControlBottom);
			this.splitContainerControl.Panel2.Text = "Panel2";
			this.splitContainerControl.Size = new Size(575, 572);
			this.splitContainerControl.SplitterPosition = 377;
			this.splitContainerControl.TabIndex = 5;
			this.splitContainerControl.Text = "splitContainerControl1";
			// 
			// QtlBasicPropertiesControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerControl);
			this.isInternalIdExtender.SetIsInternalIdControl(this, false);
			this.MinimumSize = new Size(562, 373);
			this.Name = "QtlBasicPropertiesControl";
			this.Size = new Size(575, 572);
			((System.ComponentModel.ISupportInitialize)(this.spinner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControlGeneral)).EndInit();
			this.groupControlGeneral.ResumeLayout(false);
			this.layoutTop.ResumeLayout(false);
			this.layoutTop.PerformLayout();
			this.layoutTopRight.ResumeLayout(false);
			this.layoutTopRight.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMapOrganism.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLocation.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelPeak)).EndInit();
			this.panelPeak.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxPeak.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TextBoxQtlConfidenceLeft.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TextBoxQtlConfidenceRight.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMidPoint.Properties)).EndInit();
			this.layoutTopLeft.ResumeLayout(false);
			this.layoutTopLeft.PerformLayout();
			this.layoutPeakMarkerBoxes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxPeakMarkerLocation.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkPeakMarker.Properties)).EndInit();
			this.layoutRightMarkerBoxes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxRightMarkerLocation.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkRightMarker.Properties)).EndInit();
			this.layoutLeftMarkerBoxes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxLeftMarkerLocation.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hyperLinkLeftMarker.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLod.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAccession.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxQtlName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxQtlId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tabControlBottom)).EndInit();
			this.tabControlBottom.ResumeLayout(false);
			this.xtraTabPageQual.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Feature switch for the peak position row; setting Visible stores the flag and shows or
		/// hides the peak label and panel together.
		/// </summary>
		private class PeakPanelFeatureItem : IFeatureItem
		{
			private readonly QtlBasicPropertiesControl parent;

			private bool _visible;

			public PeakPanelFeatureItem(QtlBasicPropertiesControl parent)
			{
				this.parent = parent;
			}

			public string Name { get { return PEAK_PANEL_FEATURE_NAME; } }
			public object Tag { get { return this.Name; } }

			public bool Visible
			{
				get { return _visible; }
				set
				{
					this._visible = value;

					parent.labelPeak.Visible = value;
					parent.panelPeak.Visible = value;
				}
			}
		}

		/// <summary>
		/// Feature switch for the midpoint row; setting Visible stores the flag and shows or hides
		/// the midpoint label and text box together.
		/// </summary>
		private class MidpointFeatureItem : IFeatureItem
		{
			private readonly QtlBasicPropertiesControl parent;

			private bool _visible;

			public MidpointFeatureItem(QtlBasicPropertiesControl parent)
			{
				this.parent = parent;
			}

			public string Name { get { return MIDPOINT_FEATURE_NAME; } }
			public object Tag { get { return this.Name; } }

			public bool Visible
			{
				get { return _visible; }
				set
				{
					this._visible = value;

					parent.labelMidPoint.Visible = value;
					parent.textBoxMidPoint.Visible = value;
				}
			}
		}
	}
}
