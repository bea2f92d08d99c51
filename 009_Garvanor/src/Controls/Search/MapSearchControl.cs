/*
 * Searches for maps by a numeric id or by map set name, map set accession and map name, lists the
 * hits in a grid, and opens the selected map with optional start and end coordinates. The radio
 * group picks the search mode, and radioActions lays out the matching input boxes. Search turns
 * the inputs into SearchArgs and hands them to searchExecutor, whose callbacks run search_Execute
 * against SearchMetadataDao, pass the rows to UpdateResults and toggle Busy. As an
 * ISearchResultView the control also accepts results from an outside search: it copies the query
 * back into its boxes and builds grid rows from the hits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Db;
using Qualara.DataStore;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using EvtaTo;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using TorleNex.ErrorMessageController;
using Garvanor.IoC;

namespace Garvanor.Controls.Search
{
    /// <summary>
    /// Map search by GDNA_ID, GENOME_DNA_ID, MAP_ID, or map set name/accession.
    /// </summary>
    public partial class MapSearchControl : UserControl, ISearchResultView
    {
        public bool AutoSearch { get; set; }
		public string HelpAnchor => "MapSearch.html";
        /// <summary>
        /// Hidden from the designer and its serialization. The constructor fills it from Hades, and
        /// search_Execute runs every query through it.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISearchMetadataDao SearchMetadataDao { get; set; }
        /// <summary>
        /// Topic of the latest Search, chosen from the checked radio item just before SearchArgs
        /// are built.
        /// </summary>
        private SearchTopic searchBy;
        /// <summary>
        /// These strings are both the radio items' EditValue and the keys of radioActions, so a
        /// radio value needs a matching key here.
        /// </summary>
        private const string RADIO_TEXT_GDNA_ID = "GDNA_ID";
        private const string RADIO_TEXT_GEN_DNA_ID = "GENOME_DNA_ID";
        private const string RADIO_TEXT_MAP_ID = "MAP_ID";
        private const string RADIO_TEXT_ACC = "Map Set accession";
        /// <summary>
        /// Looked up by the radio group's current EditValue on Load and on every selection change.
        /// A value without an entry makes the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, Action> radioActions;
        private NumId gdnaId;
        /// <summary>
        /// Holds the three callbacks that turn SearchArgs into grid rows; see the constructor.
        /// </summary>
        private readonly SingleTaskExecutor<SearchArgs, IList<MapGridViewItem>> searchExecutor;
        /// <summary>
        /// Shows the ErrorDetails of failed outside results through the errors hyperlink label.
        /// </summary>
        private readonly ErrorMessageController errorMessageController;

        private System.ComponentModel.IContainer components;
        private TextBoxEx textBoxValue;
        private DevExpress.XtraEditors.SimpleButton buttonSearch;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayMap;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayClose;
        private TextBoxEx textBoxEnd;
        private TextBoxEx textBoxStart;
        private System.Windows.Forms.TableLayoutPanel layoutSearchBox;
        private TextBoxEx textBoxMapSetAccession;
        private TextBoxEx textBoxMapName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private QuickSearchGridEx grid;
        private DevExpress.XtraEditors.SimpleButton buttonChooseColumns;
        private DevExpress.XtraEditors.SimpleButton buttonExport;
        private RadioGroupEx radioGroupSearchBy;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraEditors.GroupControl groupBoxSearchBy;
        private DevExpress.XtraEditors.GroupControl groupBoxCoords;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private DevExpress.XtraEditors.LabelControl labelStart;
        private DevExpress.XtraEditors.LabelControl labelEnd;
        private DevExpress.XtraEditors.LabelControl labelKeywordPrompt;
        private DevExpress.XtraEditors.LabelControl labelId;
        private DevExpress.XtraEditors.LabelControl labelMapSetAccession;
        private DevExpress.XtraEditors.LabelControl labelMapName;
        private DevExpress.XtraEditors.PanelControl panelControlSearch;
        private DevExpress.XtraEditors.LabelControl labelMapSetName;
        private TextBoxEx textBoxMapSetName;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;

        public MapSearchControl()
        {
            this.gdnaId = NumId.INVALID_ID;
            // Must run before the executor and error controller are built, because they use this
            // control's grid and hyperlinkLabelControlErrors, which are created here.
            this.InitializeComponent();
            SearchMetadataDao = Hades.Get<ISearchMetadataDao>(this);
            // search_Execute produces the rows, the second callback puts them in the grid, and the
            // third shows the spinner and disables the control while a search runs.
            this.searchExecutor = new SingleTaskExecutor<SearchArgs, IList<MapGridViewItem>>(this.search_Execute, (SearchArgs args, IList<MapGridViewItem> results) =>
            {
                this.UpdateResults(results);
            }, delegate (bool busy)
            {
                this.Busy = busy;
            }, this, null);
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true);
            this.radioActions = new Dictionary<string, Action>();
            // Each action passes its own radio value so ConfigureSearchBoxes acts only if that
            // value is still selected. For example, GENOME_DNA_ID shows the single id box labelled
            // "GENOME_DNA_ID:" with coordinates enabled, while the accession mode shows the three
            // map set boxes and enables coordinates.
            this.radioActions[MapSearchControl.RADIO_TEXT_GDNA_ID] = delegate ()
            {
                this.ConfigureSearchBoxes(MapSearchControl.RADIO_TEXT_GDNA_ID, "GDNA_ID:", false, false);
            };
			this.radioActions[MapSearchControl.RADIO_TEXT_GEN_DNA_ID] = delegate ()
            {
                this.ConfigureSearchBoxes(MapSearchControl.RADIO_TEXT_GEN_DNA_ID, "GENOME_DNA_ID:", false, true);
            };
			this.radioActions[MapSearchControl.RADIO_TEXT_MAP_ID] = delegate ()
            {
                this.ConfigureSearchBoxes(MapSearchControl.RADIO_TEXT_MAP_ID, "MAP_ID:", false, false);
            };
            this.radioActions[MapSearchControl.RADIO_TEXT_ACC] = delegate ()
            {
                this.ConfigureSearchBoxes(MapSearchControl.RADIO_TEXT_ACC, null, true, true);
            };
        }

        public bool Busy
        {
            get
            {
                return this.grid.SpinnerVisible;
            }
            // Disabling the whole control blocks the buttons, radio group and Enter key from
            // starting another search while one is busy.
            set
            {
                this.grid.SpinnerVisible = value;
                Enabled = !value;
            }
        }

        private void MapSearchControl_Load(object sender, EventArgs e)
        {
            // Lays out the boxes for the designer's default selection (GENOME_DNA_ID) before the
            // user changes it.
            radioActions[(string)radioGroupSearchBy.EditValue]();
            // Field names must match MapGridViewItem property names for the grid to fill the
            // columns.
            grid.Fields = new FieldList
            {
                new FieldInfo("MapSetName", "Map Set Name", typeof(string), true, null),
                new FieldInfo("MapSetAccession", "Map Set Accession", typeof(string), true, null),
                new FieldInfo("MapName", "Map Name", typeof(string), true, null),
                new FieldInfo("LengthValue", "Length", typeof(double), true, null){ValueFormat = "###,###.##"},
                new FieldInfo("DistanceUnit", "Unit", typeof(string), true, null)
            };
            // Export stays off until UpdateResults receives a non-empty list.
            buttonExport.Enabled = false;
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            Search();
        }

        /// <summary>
        /// The coordinate range is optional. With start "100" and end "200" the map shows 100 to
        /// 200; with end blank or unparsable it becomes the point range 100 to 100; if start fails
        /// to parse, no range is set at all, whatever end holds. Parsing follows the current
        /// culture.
        /// </summary>
        private void DisplayMap(IMapItem mapItem)
        {
            ShowMapInfo showMap = new ShowMapInfo(mapItem);
            double start;
            if(Double.TryParse(textBoxStart.Text, out start))
            {
                double end;
                if(Double.TryParse(textBoxEnd.Text, out end))
                {
                    showMap.SeqRange = new IntervalD(start, end);
                }
                else
                {
                    showMap.SeqRange = new IntervalD(start, start);
                }
            }
			// display the map
            MainForm.MapStage.ShowMap(showMap);
        }

        /// <summary>
        /// Returns null unless exactly one row is selected, so a multi-row selection opens nothing.
        /// </summary>
        private MapGridViewItem GetSelectedMap()
        {
            MapGridViewItem currentMapItem = null;
            IList<MapGridViewItem> items = grid.GetSelectedItems<MapGridViewItem>();
            if (items != null && items.Count == 1)
            {
                currentMapItem = items[0];
            }
            return currentMapItem;
        }

        private void PrepareDisplay()
        {
            MapGridViewItem mapItem = GetSelectedMap();
            if (mapItem != null)
            {
                DisplayMap(mapItem);
            }
        }

        private void buttonDisplayMap_Click(object sender, EventArgs e)
        {
            PrepareDisplay();
        }

        private void buttonDisplayClose_Click(object sender, EventArgs e)
        {
			// the order of the instruction matters
			var searchForm = FindForm();
			// FindForm returns null when the control sits on no form; the map is still displayed
			// then.
			if(searchForm != null)
			{
				searchForm.Close();
			}
			PrepareDisplay();
        }

        /// <summary>
        /// Wired to all four text boxes, so Enter in any of them searches just like the Search
        /// button.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Search();
            }
        }

        private void ConfigureSearchBoxes(string radioValue, string prompt, bool showMapSetOptions, bool enableCoords)
        {
            // Skipped in design mode so the designer keeps showing every box.
            if (DesignMode)
            {
                return;
            }
            // Only the currently selected mode may change the layout.
            if((string)radioGroupSearchBy.EditValue == radioValue)
            {
                // showMapSetOptions switches between two layouts: the map set name, accession and
                // map name boxes with the wildcard prompt, or the single id box.
                labelMapSetAccession.Visible = showMapSetOptions;
                labelMapSetName.Visible = showMapSetOptions;
                labelMapName.Visible = showMapSetOptions;
                textBoxMapSetAccession.Visible = showMapSetOptions;
                textBoxMapSetName.Visible = showMapSetOptions;
                textBoxMapName.Visible = showMapSetOptions;
                labelKeywordPrompt.Visible = showMapSetOptions;
                labelId.Visible = !showMapSetOptions;
                textBoxValue.Visible = !showMapSetOptions;
                if(!showMapSetOptions)
                {
                    // prompt is used only by the id layout, which is why the accession action
                    // passes null.
                    labelId.Text = prompt;
                }
                // GDNA_ID and MAP_ID disable the coordinate boxes; the other modes enable them.
                groupBoxCoords.Enabled = enableCoords;
            }
        }

        private void Search()
        {
            NumId id = NumId.INVALID_ID;
            // Id modes need the trimmed text to parse as a NumId, or a message box appears and
            // nothing is searched. The accession mode skips parsing and sends INVALID_ID.
            if ((string)radioGroupSearchBy.EditValue != RADIO_TEXT_ACC && !NumId.TryParse(textBoxValue.Text.Trim(), out id))
            {
                MessageBox.Show("Cannot parse ID");
                return;
            }
            if(radioGroupSearchBy.IsChecked(RADIO_TEXT_GDNA_ID))
            {
                this.searchBy = SearchTopic.GDNA_ID;
                gdnaId = id;
            }
			else if (radioGroupSearchBy.IsChecked(MapSearchControl.RADIO_TEXT_GEN_DNA_ID))
            {
                this.searchBy = SearchTopic.GENOME_DNA_ID;
            }
            else if (radioGroupSearchBy.IsChecked(RADIO_TEXT_MAP_ID))
            {
                this.searchBy = SearchTopic.ID;
            }
            else if (radioGroupSearchBy.IsChecked(RADIO_TEXT_ACC))
            {
                this.searchBy = SearchTopic.PARENT_ACCESSION;
            }


            // All three map set text boxes go into the arguments in every mode; search_Execute
            // reads them only for PARENT_ACCESSION.
            SearchArgs args = new SearchArgs(this.searchBy, id, textBoxMapSetName.Text, textBoxMapSetAccession.Text, textBoxMapName.Text);
            searchExecutor.Execute(args);
        }

        /// <summary>
        /// The three id topics go to SearchMapsById with the parsed id; PARENT_ACCESSION goes to
        /// SearchMaps with the three texts. Any other topic returns null, which UpdateResults shows
        /// as an empty grid with export off.
        /// </summary>
        private IList<MapGridViewItem> search_Execute(SearchArgs args)
        {
			SearchTopic topic = args.SearchBy;
            if(topic == SearchTopic.ID || topic == SearchTopic.GDNA_ID || topic == SearchTopic.GENOME_DNA_ID)
            {
                return SearchMetadataDao.SearchMapsById(args.Id, searchBy);
            }
            else if(topic == SearchTopic.PARENT_ACCESSION)
            {
                return SearchMetadataDao.SearchMaps(args.MapSetName, args.MapSetAccession, args.MapText, null, false);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Immutable bundle of one search's inputs with value equality, so two searches with the
        /// same topic, id and texts compare equal.
        /// </summary>
        private class SearchArgs : IEquatable<SearchArgs>
        {
            public readonly SearchTopic SearchBy;
            public readonly NumId Id;
            public readonly string MapSetName;
            public readonly string MapSetAccession;
            public readonly string MapText;

            public SearchArgs(SearchTopic searchBy, NumId id, string mapSetName, string mapSetAccession, string mapText)
            {
                SearchBy = searchBy;
                Id = id;
                MapSetName = mapSetName;
                MapSetAccession = mapSetAccession;
                MapText = mapText;
            }

            public bool Equals(SearchArgs other)
            {
                if (other == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // Strings compare ordinally, and two null strings count as equal.
                return SearchBy == other.SearchBy && Id.Equals(other.Id)
                        && string.Equals(MapSetName, other.MapSetName)
                        && string.Equals(MapSetAccession, other.MapSetAccession)
                        && string.Equals(MapText, other.MapText);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // An exact type match is required, not just assignability, before the cast.
                if (obj.GetType() != this.GetType())
                {
                    return false;
                }
                return Equals((SearchArgs)obj);
            }

            public override int GetHashCode()
            {
                // unchecked lets the multiply-and-xor wrap on overflow instead of throwing. Null
                // strings add 0, matching Equals treating nulls as equal.
                unchecked
                {
                    var hashCode = (int)SearchBy;
                    hashCode = (hashCode * 397) ^ Id.GetHashCode();
                    hashCode = (hashCode * 397) ^ (MapSetName != null ? MapSetName.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (MapSetAccession != null ? MapSetAccession.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (MapText != null ? MapText.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }


        private void UpdateResults(IList<MapGridViewItem> list)
        {
            // A null list clears the grid the same way an empty one does.
            grid.Items = list;
            SearchControlUtils.AutoFitColumns(grid);
            // Export follows whether there are rows. The display buttons are only switched on
            // here; grid_SelectionChanged switches them off when no single row is selected.
            if(list != null && list.Count > 0)
            {
                buttonDisplayMap.Enabled = true;
                buttonDisplayClose.Enabled = true;
                buttonExport.Enabled = true;
            }
            else
            {
                buttonExport.Enabled = false;
            }
        }

        #region ISearchResultView
		
		public bool CanDisplaySearchResult(ISearchResult result)
		{
			// Accepts only successful map queries that either carry ids or fit the keyword shape
			// below.
			return result != null && result.Success && (IsMapIdQuery(result.Query) || IsMapKeywordQuery(result.Query));
		}

		public bool CanSearchSubject(SearchSubject subject)
		{
			return subject == SearchSubject.MAP;
		}

		private static bool IsMapIdQuery(SearchQuery query)
		{
			// Needs at least one id; DisplaySearchResult reads Ids[0].
			return query.Subject == SearchSubject.MAP
				&& query.Topic == SearchTopic.ID	
				&& query.Ids != null
				&& query.Ids.Count > 0;
		}

		private static bool IsMapKeywordQuery(SearchQuery query)
		{
			if (query.Subject != SearchSubject.MAP)
			{
				return false;
			}
			// Accession and keyword topics need a non-blank map set accession or map name. A map
			// set name alone is not enough.
			if (query.Topic == SearchTopic.PARENT_ACCESSION || query.Topic == SearchTopic.KEYWORD)
			{
				return CheckOptions(query);
			}

			//old style query from combined search box
			if ((query.Topic == SearchTopic.PARENT_KEYWORD || query.Topic == SearchTopic.NAME) && query.KeywordsArray != null && query.KeywordsArray.Length > 0)
			{
				// PARENT_KEYWORD and NAME topics pass when at least one keyword is present.
				return true;
			}
			return false;
		}

		private static bool CheckOptions(SearchQuery query)
		{
			// Both fields are trimmed with SafeTrim first, so whitespace alone does not count as
			// text.
			return
				!string.IsNullOrEmpty(query.MapSetAccession.SafeTrim()) ||
				!string.IsNullOrEmpty(query.MapName.SafeTrim());
		}

        public bool DisplaySearchResult(ISearchResult result)
        {
            SearchQuery query = result.Query;
			
			//upgrade legacy behavior on a search box to the new behavior in this control until we stop using it in the chain search.
            if (IsMapKeywordQuery(query))
            {
                textBoxMapSetName.Text = query.MapSetName.SafeTrim().SafeString();
                textBoxMapSetAccession.Text = query.MapSetAccession.SafeTrim().SafeString();
                textBoxMapName.Text = query.MapName.SafeTrim().SafeString();
                radioGroupSearchBy.SelectByText(RADIO_TEXT_ACC);
            }
            else if (IsMapIdQuery(query))
            {
                // Only the first id reaches the box, though the query may carry more.
                textBoxValue.Text = query.Ids[0].ToString();
                radioGroupSearchBy.SelectByText(RADIO_TEXT_MAP_ID);
            }
            else
            {
				// Returns false before any control is changed.
				return false;
            }

            // A zoom range in the query is copied into the coordinate boxes, where DisplayMap
            // reads it.
            if(query.ZoomRange != null)
            {
                textBoxStart.Text = query.ZoomRange.Start.ToString();
                textBoxEnd.Text = query.ZoomRange.End.ToString();
            }

            // This overload handles failed results too, so an unsuccessful query that reaches this
            // point still clears the grid.
            UpdateResults(result);
            return true;
		}

        #endregion

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            // Display is allowed only with exactly one selected row.
            bool selected = GetSelectedMap() != null;
            buttonDisplayMap.Enabled = selected;
            buttonDisplayClose.Enabled = selected;
        }

        private void buttonChooseColumns_Click(object sender, EventArgs e)
        {
            grid.ShowColumnChooserPopup();
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            SearchControlUtils.CopyToClipboard(grid);
        }

        public void DisplaySearchCancelled()
        {
            // An empty list clears the grid and turns export off.
            UpdateResults(new List<MapGridViewItem>());
        }

        public void UpdateResults(ISearchResult result)
        {
            // A failed search clears the grid; its errors show only when ErrorDetails is present.
            if (!result.Success)
            {
                if (result.ErrorDetails != null) errorMessageController.AddErrors(new ErrorDetails[] { result.ErrorDetails });
                // The cast picks the list overload; a bare null would be ambiguous between the two
                // UpdateResults methods.
                UpdateResults((IList<MapGridViewItem>)null);
                return;
            }
            // The search DAOs answer map searches with map hits; the grid lists them as map rows.
            UpdateResults(result.Hits == null ? null : result.Hits.OfType<MapSearchHit>().Select(ToMapRow).ToList());
        }

        private static MapGridViewItem ToMapRow(MapSearchHit hit)
        {
            // A missing map or map set id becomes INVALID_ID, and the length is set after
            // construction.
            var row = new MapGridViewItem(hit.MapId ?? NumId.INVALID_ID, hit.MapName, hit.MapSetId ?? NumId.INVALID_ID, hit.MapSetName, hit.DistanceUnit, 0, null) { LengthValue = hit.MapLength };
            // The accession goes on the row's MapSet object after the row is built.
            row.MapSet.Accession = hit.MapSetAccession;
            return row;
        }

        private void radioGroupSearchBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The new value always has an entry, so its action reconfigures the boxes.
            this.radioActions[(string)radioGroupSearchBy.EditValue]();
        }

        /// <summary>
        /// components holds designer-created components; they are released only on an explicit
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the radio group offers GENOME_DNA_ID, MAP_ID and map set
        /// name/accession, starts on GENOME_DNA_ID, and the display buttons start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioGroupSearchBy = new RadioGroupEx();
            this.buttonSearch = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayClose = new DevExpress.XtraEditors.SimpleButton();
            this.textBoxEnd = new TextBoxEx();
            this.textBoxStart = new TextBoxEx();
            this.layoutSearchBox = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxMapSetName = new TextBoxEx();
            this.textBoxValue = new TextBoxEx();
            this.textBoxMapSetAccession = new TextBoxEx();
            this.textBoxMapName = new TextBoxEx();
            this.labelKeywordPrompt = new DevExpress.XtraEditors.LabelControl();
            this.labelMapSetAccession = new DevExpress.XtraEditors.LabelControl();
            this.labelMapName = new DevExpress.XtraEditors.LabelControl();
            this.labelMapSetName = new DevExpress.XtraEditors.LabelControl();
            this.labelId = new DevExpress.XtraEditors.LabelControl();
            this.buttonChooseColumns = new DevExpress.XtraEditors.SimpleButton();
            this.buttonExport = new DevExpress.XtraEditors.SimpleButton();
            this.grid = new QuickSearchGridEx();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxSearchBy = new DevExpress.XtraEditors.GroupControl();
            this.groupBoxCoords = new DevExpress.XtraEditors.GroupControl();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelStart = new DevExpress.XtraEditors.LabelControl();
            this.labelEnd = new DevExpress.XtraEditors.LabelControl();
            this.panelControlSearch = new DevExpress.XtraEditors.PanelControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSearchBy.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).BeginInit();
            this.layoutSearchBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetAccession.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapName.Properties)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxSearchBy)).BeginInit();
            this.groupBoxSearchBy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxCoords)).BeginInit();
            this.groupBoxCoords.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControlSearch)).BeginInit();
            this.panelControlSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioGroupSearchBy
            // 
            this.radioGroupSearchBy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroupSearchBy.EditValue = RADIO_TEXT_GEN_DNA_ID;
            this.radioGroupSearchBy.Location = new System.Drawing.Point(2, 20);
            this.radioGroupSearchBy.Name = "radioGroupSearchBy";
            this.radioGroupSearchBy.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupSearchBy.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupSearchBy.Properties.Columns = 1;
            this.radioGroupSearchBy.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
                new DevExpress.XtraEditors.Controls.RadioGroupItem(RADIO_TEXT_GEN_DNA_ID, RADIO_TEXT_GEN_DNA_ID),
                new DevExpress.XtraEditors.Controls.RadioGroupItem(RADIO_TEXT_MAP_ID, RADIO_TEXT_MAP_ID),
                new DevExpress.XtraEditors.Controls.RadioGroupItem(RADIO_TEXT_ACC, "Map Set name/accession")});
            this.radioGroupSearchBy.Size = new System.Drawing.Size(190, 146);
            this.radioGroupSearchBy.TabIndex = 0;
            this.radioGroupSearchBy.SelectedIndexChanged += new System.EventHandler(this.radioGroupSearchBy_SelectedIndexChanged);
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.Location = new System.Drawing.Point(428, 3);
            this.buttonSearch.Name = "buttonSearch";
            this.layoutSearchBox.SetRowSpan(this.buttonSearch, 2);
            this.buttonSearch.Size = new System.Drawing.Size(76, 21);
            this.buttonSearch.TabIndex = 11;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // buttonDisplayMap
            // 
            this.buttonDisplayMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayMap.Enabled = false;
            this.buttonDisplayMap.Location = new System.Drawing.Point(456, 463);
            this.buttonDisplayMap.Name = "buttonDisplayMap";
            this.buttonDisplayMap.Size = new System.Drawing.Size(114, 23);
            this.buttonDisplayMap.TabIndex = 18;
            this.buttonDisplayMap.Text = "Display Map";
            this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
            // 
            // buttonDisplayClose
            // 
            this.buttonDisplayClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayClose.Enabled = false;
            this.buttonDisplayClose.Location = new System.Drawing.Point(576, 463);
            this.buttonDisplayClose.Name = "buttonDisplayClose";
            this.buttonDisplayClose.Size = new System.Drawing.Size(134, 23);
            this.buttonDisplayClose.TabIndex = 19;
            this.buttonDisplayClose.Text = "Display Map && Close";
            this.buttonDisplayClose.Click += new System.EventHandler(this.buttonDisplayClose_Click);
            // 
            // textBoxEnd
            // 
            this.textBoxEnd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEnd.Location = new System.Drawing.Point(314, 3);
            this.textBoxEnd.Name = "textBoxEnd";
            this.textBoxEnd.Size = new System.Drawing.Size(186, 20);
            this.textBoxEnd.TabIndex = 6;
            // 
            // textBoxStart
            // 
            this.textBoxStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStart.Location = new System.Drawing.Point(63, 3);
            this.textBoxStart.Name = "textBoxStart";
            this.textBoxStart.Size = new System.Drawing.Size(185, 20);
            this.textBoxStart.TabIndex = 5;
            // 
            // layoutSearchBox
            // 
            this.layoutSearchBox.ColumnCount = 5;
            this.layoutSearchBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutSearchBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutSearchBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutSearchBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutSearchBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutSearchBox.Controls.Add(this.textBoxMapSetName, 1, 1);
            this.layoutSearchBox.Controls.Add(this.textBoxValue, 1, 0);
            this.layoutSearchBox.Controls.Add(this.textBoxMapSetAccession, 1, 2);
            this.layoutSearchBox.Controls.Add(this.buttonSearch, 4, 0);
            this.layoutSearchBox.Controls.Add(this.textBoxMapName, 3, 1);
            this.layoutSearchBox.Controls.Add(this.labelKeywordPrompt, 0, 3);
            this.layoutSearchBox.Controls.Add(this.labelMapSetAccession, 0, 2);
            this.layoutSearchBox.Controls.Add(this.labelMapName, 2, 1);
            this.layoutSearchBox.Controls.Add(this.labelMapSetName, 0, 1);
            this.layoutSearchBox.Controls.Add(this.labelId, 0, 0);
            this.layoutSearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutSearchBox.Location = new System.Drawing.Point(0, 0);
            this.layoutSearchBox.Margin = new System.Windows.Forms.Padding(0);
            this.layoutSearchBox.Name = "layoutSearchBox";
            this.layoutSearchBox.RowCount = 4;
            this.layoutSearchBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutSearchBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutSearchBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutSearchBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutSearchBox.Size = new System.Drawing.Size(507, 72);
            this.layoutSearchBox.TabIndex = 9;
            // 
            // textBoxMapSetName
            // 
            this.textBoxMapSetName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMapSetName.Location = new System.Drawing.Point(102, 30);
            this.textBoxMapSetName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.textBoxMapSetName.Name = "textBoxMapSetName";
            this.textBoxMapSetName.Size = new System.Drawing.Size(127, 20);
            this.textBoxMapSetName.TabIndex = 8;
            this.textBoxMapSetName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            // 
            // textBoxValue
            // 
            this.layoutSearchBox.SetColumnSpan(this.textBoxValue, 3);
            this.textBoxValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxValue.Location = new System.Drawing.Point(102, 5);
            this.textBoxValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.Size = new System.Drawing.Size(320, 20);
            this.textBoxValue.TabIndex = 7;
            this.textBoxValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            // 
            // textBoxMapSetAccession
            // 
            this.textBoxMapSetAccession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMapSetAccession.Location = new System.Drawing.Point(102, 55);
            this.textBoxMapSetAccession.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.textBoxMapSetAccession.Name = "textBoxMapSetAccession";
            this.textBoxMapSetAccession.Size = new System.Drawing.Size(127, 20);
            this.textBoxMapSetAccession.TabIndex = 9;
            this.textBoxMapSetAccession.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            // 
            // textBoxMapName
            // 
            this.textBoxMapName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMapName.Location = new System.Drawing.Point(295, 30);
            this.textBoxMapName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.textBoxMapName.Name = "textBoxMapName";
            this.textBoxMapName.Size = new System.Drawing.Size(127, 20);
            this.textBoxMapName.TabIndex = 10;
            this.textBoxMapName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            // 
            // labelKeywordPrompt
            // 
            this.labelKeywordPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutSearchBox.SetColumnSpan(this.labelKeywordPrompt, 5);
            this.labelKeywordPrompt.Location = new System.Drawing.Point(3, 81);
            this.labelKeywordPrompt.Name = "labelKeywordPrompt";
            this.labelKeywordPrompt.Size = new System.Drawing.Size(229, 13);
            this.labelKeywordPrompt.TabIndex = 12;
            this.labelKeywordPrompt.Text = "Type the name completely or use the wildcard *";
            // 
            // labelMapSetAccession
            // 
            this.labelMapSetAccession.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMapSetAccession.Location = new System.Drawing.Point(3, 59);
            this.labelMapSetAccession.Name = "labelMapSetAccession";
            this.labelMapSetAccession.Size = new System.Drawing.Size(93, 13);
            this.labelMapSetAccession.TabIndex = 14;
            this.labelMapSetAccession.Text = "Map Set Accession:";
            // 
            // labelMapName
            // 
            this.labelMapName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMapName.Location = new System.Drawing.Point(235, 34);
            this.labelMapName.Name = "labelMapName";
            this.labelMapName.Size = new System.Drawing.Size(54, 13);
            this.labelMapName.TabIndex = 15;
            this.labelMapName.Text = "Map Name:";
            // 
            // labelMapSetName
            // 
            this.labelMapSetName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMapSetName.Location = new System.Drawing.Point(23, 34);
            this.labelMapSetName.Name = "labelMapSetName";
            this.labelMapSetName.Size = new System.Drawing.Size(73, 13);
            this.labelMapSetName.TabIndex = 14;
            this.labelMapSetName.Text = "Map Set Name:";
            // 
            // labelId
            // 
            this.labelId.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelId.Location = new System.Drawing.Point(47, 7);
            this.labelId.Name = "labelId";
            this.labelId.Size = new System.Drawing.Size(49, 13);
            this.labelId.TabIndex = 13;
            this.labelId.Text = "GDNA_ID:";
            // 
            // buttonChooseColumns
            // 
            this.buttonChooseColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonChooseColumns.Location = new System.Drawing.Point(456, 144);
            this.buttonChooseColumns.Name = "buttonChooseColumns";
            this.buttonChooseColumns.Size = new System.Drawing.Size(114, 23);
            this.buttonChooseColumns.TabIndex = 15;
            this.buttonChooseColumns.Text = "Choose columns...";
            this.buttonChooseColumns.Click += new System.EventHandler(this.buttonChooseColumns_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.Location = new System.Drawing.Point(576, 144);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(134, 23);
            this.buttonExport.TabIndex = 16;
            this.buttonExport.Text = "Copy results to clipboard";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // grid
            // 
            this.grid.AutoFitColumnsOnFieldChange = false;
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.tableLayoutPanel1.SetColumnSpan(this.grid, 4);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(3, 177);
            this.grid.LookAndFeel.UseDefaultLookAndFeel = false;
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchEnabled = false;
            this.grid.SearchText = "";
            this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.Size = new System.Drawing.Size(707, 280);
            this.grid.TabIndex = 17;
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "MapSetName";
            this.dataGridViewTextBoxColumn1.HeaderText = "Map Set Name";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Width = 207;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "MapSetAccession";
            this.dataGridViewTextBoxColumn2.HeaderText = "Map Set Accession";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 206;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn3.DataPropertyName = "MapName";
            this.dataGridViewTextBoxColumn3.HeaderText = "Map Name";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn4.DataPropertyName = "LengthValue";
            this.dataGridViewTextBoxColumn4.HeaderText = "Length";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.tableLayoutPanel1.Controls.Add(this.buttonDisplayClose, 3, 4);
            this.tableLayoutPanel1.Controls.Add(this.grid, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonExport, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonChooseColumns, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonDisplayMap, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxSearchBy, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxCoords, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelControlSearch, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.hyperlinkLabelControlErrors, 0, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 78F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(713, 490);
            this.tableLayoutPanel1.TabIndex = 20;
            // 
            // groupBoxSearchBy
            // 
            this.groupBoxSearchBy.Controls.Add(this.radioGroupSearchBy);
            this.groupBoxSearchBy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSearchBy.Location = new System.Drawing.Point(3, 3);
            this.groupBoxSearchBy.Name = "groupBoxSearchBy";
            this.tableLayoutPanel1.SetRowSpan(this.groupBoxSearchBy, 3);
            this.groupBoxSearchBy.Size = new System.Drawing.Size(194, 168);
            this.groupBoxSearchBy.TabIndex = 20;
            this.groupBoxSearchBy.Text = "Search By:";
            // 
            // groupBoxCoords
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupBoxCoords, 3);
            this.groupBoxCoords.Controls.Add(this.tableLayoutPanel2);
            this.groupBoxCoords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCoords.Location = new System.Drawing.Point(203, 3);
            this.groupBoxCoords.Name = "groupBoxCoords";
            this.groupBoxCoords.Size = new System.Drawing.Size(507, 54);
            this.groupBoxCoords.TabIndex = 21;
            this.groupBoxCoords.Text = "Chromosome Coordinates (optional)";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.textBoxEnd, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelStart, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelEnd, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.textBoxStart, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(2, 20);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(503, 32);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // labelStart
            // 
            this.labelStart.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelStart.Location = new System.Drawing.Point(29, 9);
            this.labelStart.Name = "labelStart";
            this.labelStart.Size = new System.Drawing.Size(28, 13);
            this.labelStart.TabIndex = 0;
            this.labelStart.Text = "Start:";
            // 
            // labelEnd
            // 
            this.labelEnd.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelEnd.Location = new System.Drawing.Point(286, 9);
            this.labelEnd.Name = "labelEnd";
            this.labelEnd.Size = new System.Drawing.Size(22, 13);
            this.labelEnd.TabIndex = 1;
            this.labelEnd.Text = "End:";
            // 
            // panelControlSearch
            // 
            this.panelControlSearch.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.tableLayoutPanel1.SetColumnSpan(this.panelControlSearch, 3);
            this.panelControlSearch.Controls.Add(this.layoutSearchBox);
            this.panelControlSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControlSearch.Location = new System.Drawing.Point(203, 63);
            this.panelControlSearch.Name = "panelControlSearch";
            this.panelControlSearch.Size = new System.Drawing.Size(507, 72);
            this.panelControlSearch.TabIndex = 22;
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutPanel1.SetColumnSpan(this.hyperlinkLabelControlErrors, 2);
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(3, 468);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(29, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 23;
            this.hyperlinkLabelControlErrors.Text = "Errors";
            // 
            // MapSearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MapSearchControl";
            this.Size = new System.Drawing.Size(713, 490);
            this.Load += new System.EventHandler(this.MapSearchControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSearchBy.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).EndInit();
            this.layoutSearchBox.ResumeLayout(false);
            this.layoutSearchBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetAccession.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapName.Properties)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxSearchBy)).EndInit();
            this.groupBoxSearchBy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxCoords)).EndInit();
            this.groupBoxCoords.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControlSearch)).EndInit();
            this.panelControlSearch.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
