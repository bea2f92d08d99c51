/*
 * Lets the user filter the markers of an existing track and collect the matching intervals for a
 * new track. On Load, one handler resolves the MarkerStore and the qualifier-value loaders, and a
 * second handler fills the filter lists in the background. Search turns the selected filters into
 * a store query and keeps only the intervals of the source track whose MappingId comes back. The
 * results are held in Results and enable Create. Changing any list or qualifier selection disables
 * Create again, so Create only ever uses results from the current filters. On a valid, unused name
 * the dialog closes with DialogResult.OK, and the caller reads TrackName and Results.
 */
using Qualara;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Marker;
using EvtaTo;
using TorleNex.Common;
using TorleNex.DevEx;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using log4net;
using Garvanor.Controls;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tracks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Forms
{
    /// <summary>
    /// The form holds the source track, the list of existing tracks used to check names, and the
    /// last search result; the marker store is resolved only once the form loads.
    /// </summary>
    [Description("Displays the filtering form that is shown when the user chooses \"Create new track\" from the track context menu")]
    public class CreateNewTrackForm : XtraForm
    {
        const string STR_CANNOT_EMPTY = @"Track Name cannot be empty.";
        const string STR_NAME_EXIST = @"The Track Name entered is already being used. Please enter a different Track Name.";
        const string STR_TITLE_TRACK = @"Track Name";
        const string STR_NO_MATCH = @"No matching results were found.";
        const string STR_DO_CREATE = @"Click to create a new track.";
        /// <summary>
        /// Assigned in GeneticMapFilter_Load; used by the initial marker-info query, the qualifier
        /// loaders and QueryMarkers.
        /// </summary>
        private MarkerStore store;
        public string TrackName { get; set; }
        /// <summary>
        /// Copied from the source track in the constructor; every store call and every ExecToken
        /// uses this id.
        /// </summary>
        private NumId TrackId { get; set; }

        /// <summary>
        /// Existing tracks, used only to check and suggest unique track names.
        /// </summary>
        private List<TrackModel> TrackModels { get; set; }

        /// <summary>
        /// Source track whose Intervals are filtered by QueryMarkers.
        /// </summary>
        private TrackModel trackModel { get; set; }

        /// <summary>
        /// Set to true by the Create button before the name is validated.
        /// </summary>
        public bool CreateTrack;
        /// <summary>
        /// True when the source map measures distance in BP_DU units; passed unchanged to
        /// store.QueryMarkers.
        /// </summary>
        private bool isBp;

        private IContainer components;
        private ListBoxEx listBoxMarkerTypes;
        private ListBoxEx listBoxSourceOrganism;
        private Label label2;
        private GroupBox groupBoxMarker;
        private GroupBox groupBoxOrganism;
        private SimpleButton buttonOK;
        private SimpleButton buttonCancel;
        private TextBox textBoxTrackName;
        private Label label1;
        private RestoreSessionControl restoreSessionControl1;
        private HelpProvider helpProvider1;
        private TableLayoutPanel layoutMain;
        private GroupBox groupBoxMarkerQualifiers;
        private GroupBox groupBoxMappingQualifiers;
        private GroupBox groupBoxSource;
        private ListBoxEx listBoxSource;
        private KeywordEntryBox keywordBox;
        private TransparentSpinnerControl spinner;
        private QualifierSelectionControl QualifiersMarkers;
        private QualifierSelectionControl QualifiersMapping;
        private SimpleButton buttonSearch;
        private ToolTip toolTip1;
        private PictureBox spinnerSearch;
        private Label lblSearchResult;

        /// <summary>
        /// InitializeComponent subscribes GeneticMapFilter_Load before this constructor subscribes
        /// the loading handler, and Load invokes handlers in subscription order, so store is set
        /// before the marker-info task starts. A null trackModels throws ArgumentNullException.
        /// </summary>
        public CreateNewTrackForm([NotNull] TrackModel trackModel, List<TrackModel> trackModels )
        {
            InitializeComponent();

            spinner.AutoCenter = true;

            if( trackModels == null )
            {
                throw new ArgumentNullException(@"trackModels");
            }

            TrackModels = trackModels;
            this.trackModel = trackModel;
            TrackId = trackModel.TrackId.Value;
            this.isBp = trackModel.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU;

            this.Load += GeneticMapFilter_LoadAfterRestoreSession;
        }

        private void GeneticMapFilter_LoadAfterRestoreSession(object sender, EventArgs e)
        {
            // Already have it but need it as a type
            var token = new ExecToken(TrackId, sender, e);

            // Inputs stay disabled until MarkerDataComplete has filled them, so no search can run
            // on empty lists.
            EnableControlsLoad( false );
            this.SingleTaskAsync( MarkerDataExec, MarkerDataComplete, spinner, token, false );
        }

        /// <summary>
        /// Toggles the filter group boxes together with the Search button; used only around the
        /// initial load.
        /// </summary>
        private void EnableControlsLoad(bool setEnable = true)
        {
            groupBoxMarker.Enabled = setEnable;
            groupBoxOrganism.Enabled = setEnable;
            groupBoxSource.Enabled = setEnable;
            groupBoxMarkerQualifiers.Enabled = setEnable;
            groupBoxMappingQualifiers.Enabled = setEnable;
            buttonSearch.Enabled = setEnable;
        }

        /// <summary>
        /// Unlike EnableControlsLoad, this leaves the Search button enabled and only relabels it,
        /// so it can act as Stop while a search runs.
        /// </summary>
        private void EnableControlsSearch(bool setEnable = true)
        {
            // Controls to disable during search
            groupBoxMarker.Enabled = setEnable;
            groupBoxOrganism.Enabled = setEnable;
            groupBoxSource.Enabled = setEnable;
            groupBoxMarkerQualifiers.Enabled = setEnable;
            groupBoxMappingQualifiers.Enabled = setEnable;
            if (setEnable)
                this.buttonSearch.Text = "Search";
            else
            {
                this.buttonSearch.Text = "Stop";
                this.lblSearchResult.Text = "Searching...";
            }
        }

        /// <summary>
        /// Only asks for qualifier data the user has already chosen. For example, saved marker
        /// qualifiers and no mapping qualifiers give Generic | MarkerQualifiers.
        /// </summary>
        private SortedTrackMarkerInfo MarkerDataExec( ExecToken token )
        {
            NumId trackId = token.TrackId;
            TrackMarkerInfoOptions options = TrackMarkerInfoOptions.Generic;

            if (this.QualifiersMarkers.SavedQualifiers != null && this.QualifiersMarkers.SavedQualifiers.Count > 0)
            {
                options |= TrackMarkerInfoOptions.MarkerQualifiers;
            }

            if (this.QualifiersMapping.SavedQualifiers != null && this.QualifiersMapping.SavedQualifiers.Count > 0)
            {
                options |= TrackMarkerInfoOptions.MappingQualifiers;
            }

            return new SortedTrackMarkerInfo(store.GetTrackMarkerInfo(trackId, options)
                .AddAny()
            );
        }

        /// <summary>
        /// Binds the loaded data to the form, then restores selections; restoring after binding
        /// lets the selections apply to the new items.
        /// </summary>
        private void MarkerDataComplete( ExecToken token, SortedTrackMarkerInfo result )
        {
            SortedTrackMarkerInfo info = result;

            // Get info from database and set up form
            FillListBox( listBoxMarkerTypes, info.SortedMarkerTypes );
            FillListBox( listBoxSourceOrganism, info.SortedOrganisms );

            listBoxSource.DataSource = info.TrackMarkerInfo.MarkerSources;
            keywordBox.Text = "*"; // Set the keyword entry box to Any

            textBoxTrackName.Text = SuggestTrackName();

            // These loaders query the store only when the qualifier controls ask for their lists,
            // not during the initial load.
            QualifiersMarkers.LoadQualifiersHanlder = () =>
                this.store.GetTrackMarkerInfo( TrackId, TrackMarkerInfoOptions.MarkerQualifiers ).MarkerQualifiers;
            QualifiersMapping.LoadQualifiersHanlder = () =>
                this.store.GetTrackMarkerInfo( TrackId, TrackMarkerInfoOptions.MappingQualifiers ).MappingQualifiers;

            listBoxMarkerTypes.RestoreSelection();
            listBoxSource.RestoreSelection();
            listBoxSourceOrganism.RestoreSelection();

            EnableControlsLoad( true );
        }

        /// <summary>
        /// Items are shown by their Value and identified by their Key; PrepareList depends on this
        /// and casts each selected item to KeyValuePair&lt;T, string&gt;.
        /// </summary>
        void FillListBox(ListBoxEx listBox, object src)
        {
            listBox.DataSource = new BindingSource( src, null );
            listBox.DisplayMember = "Value";
            listBox.ValueMember = "Key";
        }

        private void GeneticMapFilter_Load(object sender, EventArgs e)
        {
            store = Hades.Get<MarkerStore>(this);
            // The value loaders are set here rather than in MarkerDataComplete because they need
            // store, which is assigned just above.
            QualifiersMarkers.LoadQualifiersValuesHanlder = qualifier =>
                store.GetMarkerQualifierValues( TrackId, qualifier );
            QualifiersMapping.LoadQualifiersValuesHanlder = qualifier =>
                store.GetMappingQualifierValues( TrackId, qualifier );

            // Set the default value for label - don't know why but having this
            // value set in the InitilaizeComponent causes it to display it on 
            // a different position.
            lblSearchResult.Text = "";
        }

        /// <summary>
        /// Returns the first free name from Track1 to Track1000; for example, if Track1 and Track2
        /// exist, it returns Track3. If all thousand names are taken, it returns Track1001 without
        /// checking whether that name exists.
        /// </summary>
        string SuggestTrackName()
        {
            for ( int i = 1; i < 1001; i += 1 )
            {
                string trackName = $"Track{i}";
                if ( !TrackNameExists( trackName ) )
                {
                    return trackName;
                }
            }
            return "Track1001";
        }

        /// <summary>
        /// Returns the selected keys, an empty list when nothing is selected, or null as soon as
        /// "-- Any --" appears. For example, {A, B} gives [A, B], while {A, Any} gives null,
        /// meaning no filter.
        /// </summary>
        List<T> PrepareList<T>( ListBoxEx box )
        {
            List<T> list = new List<T>();
            foreach (var item in box.SelectedItems)
            {
                var keyValuePair = ( KeyValuePair<T, string> ) item;
                // User has selected "- Any -", we don't use this filter when querying the database.
                if (keyValuePair.Value == "-- Any --")
                {
                    list = null; 
                    break;
                }
                list.Add(keyValuePair.Key);
            }
            return list;
        }

        /// <summary>
        /// Returns null when no qualifiers are saved. Otherwise it maps each qualifier to its
        /// values and drops any qualifier whose values include "-- Any --". ToDictionary throws if
        /// the same qualifier appears twice.
        /// </summary>
        IEnumerable<KeyValuePair<string, List<string>>> PrepareListQualifiers( QualifierSelectionControl control )
        {
            if ( control.SavedQualifiers == null || control.SavedQualifiers.Count == 0 )
            {
                return null;
            }

            var test = control.SavedQualifiers.Where( mqf => !mqf.Values.Contains( "-- Any --" ) )
                .ToDictionary( mqf => mqf.Qualifier, mqf => mqf.Values );
            return test;
        }

        private List<MarkerIntervalModel> QueryMarkers()
        {
            List<string> markerTypes = PrepareList<string>( listBoxMarkerTypes );
            List<NumId> organism = PrepareList<NumId>( listBoxSourceOrganism );
            // Source items are plain strings, not key/value pairs, so PrepareList cannot be used
            // here; null again means "-- Any --" was selected.
            List<string> source = new List<string>();
            foreach ( object item in listBoxSource.SelectedItems )
            {
                string value = ( string ) item;

                if ( value == "-- Any --" )
                {
                    source = null;
                    break;
                }
                source.Add( value );
            }

            var markerQualifiers = PrepareListQualifiers( QualifiersMarkers );
            var mappingQualifiers = PrepareListQualifiers( QualifiersMapping );

            // The store returns mapping ids; they are matched against interval.MappingId below,
            // not against MarkerId.
            IList<NumId> markers = store.QueryMarkers( TrackId, keywordBox.Keywords, markerTypes,
                organism, markerQualifiers, mappingQualifiers,
                source, isBp );
            // The set makes each membership check in the interval loop constant-time, and it
            // absorbs duplicate ids.
            HashSet<NumId> markerSet = new HashSet<NumId>();
            foreach ( NumId markerId in markers )
            {
                markerSet.Add( markerId );
            }

            List<MarkerIntervalModel> result = new List<MarkerIntervalModel>();
            // Copies each matching interval into a new model, keeping the order of the source
            // track's intervals; intervals whose mapping was not returned are dropped.
            foreach ( var interval in trackModel.Intervals )
            {
                if ( markerSet.Contains( interval.MappingId ) )
                {
                    MarkerIntervalModel ival = new MarkerIntervalModel( interval.MarkerId, interval.Start, interval.End, interval.Score )
                    {
                        MappingId = interval.MappingId,
                        Name = interval.Name
                    };
                    result.Add( ival );
                }
            }
            return result;
        }

        private bool TrackNameExists( string trackName )
        {
            // The comparison is exact and case-sensitive, so "track1" does not clash with
            // "Track1".
            return TrackModels.Any( trackModel => trackModel.Name == trackName );
        }

        private List<MarkerIntervalModel> SearchExec( ExecToken token )
        {
            return QueryMarkers();
        }

        /// <summary>
        /// A single result gives "One marker found.", five give "5 markers found.", and null or
        /// empty results give an empty string.
        /// </summary>
        private string SearchResult =>
            ( Results != null && Results.Count > 0 )
            ? $@"{( Results.Count == 1 ? "One" : Results.Count.ToString() )} marker{( Results.Count != 1 ? "s" : "" )} found."
            : "";

        /// <summary>
        /// Stores the results and enables Create only when at least one marker matched; an empty
        /// result also shows a message box.
        /// </summary>
        private void SearchComplete( ExecToken token, List<MarkerIntervalModel> results )
        {
            Results = results;

            var message = this.SearchResult;

            if (Results.Count == 0)
            {
                lblSearchResult.Text = message;
                buttonOK.Enabled = false;
                toolTip1.SetToolTip(buttonOK, "");
                XtraMessageBox.Show( STR_NO_MATCH);
            }
            else
            {
                lblSearchResult.Text = message;
                toolTip1.SetToolTip(buttonOK, message + " " + STR_DO_CREATE);
                buttonOK.Enabled = true;
            }
            EnableControlsSearch(true);
        }

        /// <summary>
        /// The name must be non-empty and unused; on failure, focus returns to the text box and the
        /// dialog stays open.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            CreateTrack = true;

            if (CreateTrack)
            {
                //make sure the track name does not exist   
                string trackName = textBoxTrackName.Text;
                if (trackName == string.Empty)
                {
                    XtraMessageBox.Show( this, STR_CANNOT_EMPTY, STR_TITLE_TRACK, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxTrackName.Focus();
                    return;
                }
                else if (TrackNameExists(trackName))
                {
                    XtraMessageBox.Show( this, STR_NAME_EXIST, STR_TITLE_TRACK, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxTrackName.Focus();
                    return;
                }

                this.TrackName = textBoxTrackName.Text;
            }

            // Create is enabled only by a search that found results, so Results is set here; the
            // count check still keeps the dialog open if it is empty.
            if (Results.Count > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Holds the intervals from the last completed search; the caller reads this after
        /// DialogResult.OK.
        /// </summary>
        public IList<MarkerIntervalModel> Results { get; private set; }

        private void buttonSearch_Click( object sender, EventArgs e )
        {
            // Already have it but need it as a type
            var token = new ExecToken( TrackId, sender, e );

            // Run the new track query ASYNC
            EnableControlsSearch(false);
            // spinnerSearch is passed as the progress indicator; SearchComplete restores the
            // controls afterwards.
            this.SingleTaskAsync( SearchExec, SearchComplete, spinnerSearch, token, true );
        }

        /// <summary>
        /// Called by the list boxes and qualifier controls. It clears the result text and disables
        /// Create, so a new search is needed before creating.
        /// </summary>
        private void SelectionModified()
        {
            lblSearchResult.Text = "";
            buttonOK.Enabled = false;
        }

        private void listBoxMarkerTypes_SelectedIndexChanged( object sender, EventArgs e )
        {
            SelectionModified();
        }

        private void listBoxSourceOrganism_SelectedIndexChanged( object sender, EventArgs e )
        {
            SelectionModified();
        }

        private void listBoxSource_SelectedIndexChanged( object sender, EventArgs e )
        {
            SelectionModified();
        }

        private void QualifiersMarkers_SelectedQualifiersChanged( object sender, EventArgs e )
        {
            SelectionModified();
        }

        private void QualifiersMapping_SelectedQualifiersChanged( object sender, EventArgs e )
        {
            SelectionModified();
        }

        #region Supporting Classes

        /// <summary>
        /// Carries the track id and the triggering event into the task callbacks.
        /// </summary>
        private class ExecToken
        {
            public readonly NumId TrackId;
            public readonly object Sender;
            public readonly EventArgs Args;

            public ExecToken( NumId trackId, object sender, EventArgs args )
            {
                TrackId = trackId;
                Sender = sender;
                Args = args;
            }

            /// <summary>
            /// Equality and hashing use only TrackId; two tokens for the same track are equal
            /// whatever their sender or args.
            /// </summary>
            public override bool Equals( object obj )
            {
                ExecToken other = obj as ExecToken;
                if ( other != null )
                {
                    return TrackId.Equals( other.TrackId );
                }
                return false;
            }

            public override int GetHashCode()
            {
                return TrackId.GetHashCode();
            }
        }

        #endregion Supporting Classes

        private void groupBoxOrganism_Enter(object sender, EventArgs e)
        {

        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the nine-column, seven-row layout and wires every event handler, including the
        /// first Load handler. The keyword list comes from the form resources; Create and Cancel
        /// serve as the Enter and Escape buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager( typeof( CreateNewTrackForm ) );
            this.label2 = new Label();
            this.groupBoxMarker = new GroupBox();
            this.listBoxMarkerTypes = new ListBoxEx();
            this.groupBoxOrganism = new GroupBox();
            this.listBoxSourceOrganism = new ListBoxEx();
            this.buttonOK = new SimpleButton();
            this.buttonCancel = new SimpleButton();
            this.textBoxTrackName = new TextBox();
            this.label1 = new Label();
            this.restoreSessionControl1 = new RestoreSessionControl();
            this.helpProvider1 = new HelpProvider();
            this.layoutMain = new TableLayoutPanel();
            this.spinnerSearch = new PictureBox();
            this.buttonSearch = new SimpleButton();
            this.groupBoxMarkerQualifiers = new GroupBox();
            this.spinner = new TransparentSpinnerControl();
            this.QualifiersMarkers = new QualifierSelectionControl();
            this.groupBoxMappingQualifiers = new GroupBox();
            this.QualifiersMapping = new QualifierSelectionControl();
            this.groupBoxSource = new GroupBox();
            this.listBoxSource = new ListBoxEx();
            this.keywordBox = new KeywordEntryBox();
            this.lblSearchResult = new Label();
            this.toolTip1 = new ToolTip( this.components );
            this.groupBoxMarker.SuspendLayout();
            ( ( ISupportInitialize ) this.listBoxMarkerTypes ).BeginInit();
            this.groupBoxOrganism.SuspendLayout();
            ( ( ISupportInitialize ) this.listBoxSourceOrganism ).BeginInit();
            this.layoutMain.SuspendLayout();
            ( ( ISupportInitialize ) this.spinnerSearch ).BeginInit();
            this.groupBoxMarkerQualifiers.SuspendLayout();
            this.groupBoxMappingQualifiers.SuspendLayout();
            this.groupBoxSource.SuspendLayout();
            ( ( ISupportInitialize ) this.listBoxSource ).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new Point( 9, 7 );
            this.label2.Margin = new Padding( 9, 0, 3, 0 );
            this.label2.Name = "label2";
            this.label2.Size = new Size( 79, 13 );
            this.label2.TabIndex = 0;
            this.label2.Text = "Marker Names:";
            // 
            // groupBoxMarker
            // 
            this.layoutMain.SetColumnSpan( this.groupBoxMarker, 3 );
            this.groupBoxMarker.Controls.Add( this.listBoxMarkerTypes );
            this.groupBoxMarker.Dock = DockStyle.Fill;
            this.groupBoxMarker.Location = new Point( 3, 30 );
            this.groupBoxMarker.Name = "groupBoxMarker";
            this.groupBoxMarker.Size = new Size( 241, 166 );
            this.groupBoxMarker.TabIndex = 2;
            this.groupBoxMarker.TabStop = false;
            this.groupBoxMarker.Text = "Marker Type";
            // 
            // listBoxMarkerTypes
            // 
            this.listBoxMarkerTypes.Dock = DockStyle.Fill;
            this.listBoxMarkerTypes.Location = new Point( 3, 17 );
            this.listBoxMarkerTypes.Name = "listBoxMarkerTypes";
            this.listBoxMarkerTypes.SelectionMode = SelectionMode.MultiExtended;
            this.listBoxMarkerTypes.Size = new Size( 235, 146 );
            this.listBoxMarkerTypes.TabIndex = 1;
            this.listBoxMarkerTypes.SelectedIndexChanged += new EventHandler( this.listBoxMarkerTypes_SelectedIndexChanged );
            // 
            // groupBoxOrganism
            // 
            this.layoutMain.SetColumnSpan( this.groupBoxOrganism, 3 );
            this.groupBoxOrganism.Controls.Add( this.listBoxSourceOrganism );
            this.groupBoxOrganism.Dock = DockStyle.Fill;
            this.groupBoxOrganism.Location = new Point( 250, 30 );
            this.groupBoxOrganism.Name = "groupBoxOrganism";
            this.groupBoxOrganism.Size = new Size( 243, 166 );
            this.groupBoxOrganism.TabIndex = 3;
            this.groupBoxOrganism.TabStop = false;
            this.groupBoxOrganism.Text = "Source Organism";
            this.groupBoxOrganism.Enter += new EventHandler( this.groupBoxOrganism_Enter );
            // 
            // listBoxSourceOrganism
            // 
            this.listBoxSourceOrganism.Dock = DockStyle.Fill;
            this.listBoxSourceOrganism.Location = new Point( 3, 17 );
            this.listBoxSourceOrganism.Name = "listBoxSourceOrganism";
            this.listBoxSourceOrganism.SelectionMode = SelectionMode.MultiExtended;
            this.listBoxSourceOrganism.Size = new Size( 237, 146 );
            this.listBoxSourceOrganism.TabIndex = 2;
            this.listBoxSourceOrganism.SelectedIndexChanged += new EventHandler( this.listBoxSourceOrganism_SelectedIndexChanged );
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point( 500, 552 );
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size( 74, 23 );
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "Create";
            this.toolTip1.SetToolTip( this.buttonOK, "Create new track" );
            this.buttonOK.Click += new EventHandler( this.buttonOK_Click );
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point( 582, 552 );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size( 63, 23 );
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            // 
            // textBoxTrackName
            // 
            this.textBoxTrackName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.layoutMain.SetColumnSpan( this.textBoxTrackName, 7 );
            this.textBoxTrackName.Location = new Point( 104, 493 );
            this.textBoxTrackName.Margin = new Padding( 3, 3, 15, 3 );
            this.textBoxTrackName.Name = "textBoxTrackName";
            this.textBoxTrackName.Size = new Size( 529, 21 );
            this.textBoxTrackName.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new Point( 31, 496 );
            this.label1.Name = "label1";
            this.label1.Size = new Size( 67, 13 );
            this.label1.TabIndex = 9;
            this.label1.Text = "Track Name:";
            // 
            // restoreSessionControl1
            // 
            this.restoreSessionControl1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.restoreSessionControl1.IsHidden = true;
            this.restoreSessionControl1.Location = new Point( 569, 541 );
            this.restoreSessionControl1.Name = "restoreSessionControl1";
            this.restoreSessionControl1.SaveFromRoot = true;
            this.restoreSessionControl1.Size = new Size( 130, 23 );
            this.restoreSessionControl1.TabIndex = 13;
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = Settings.Default.HelpUrl + "/CreatingNewTracks.html";
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 9;
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 13.96763F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 8.836665F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 11.46549F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 11.46549F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 11.46549F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 11.46549F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 11.46549F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 9.5493F ) );
            this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 10.31894F ) );
            this.layoutMain.Controls.Add( this.spinnerSearch, 0, 5 );
            this.layoutMain.Controls.Add( this.buttonSearch, 5, 6 );
            this.layoutMain.Controls.Add( this.groupBoxMarker, 0, 1 );
            this.layoutMain.Controls.Add( this.groupBoxOrganism, 2, 1 );
            this.layoutMain.Controls.Add( this.buttonOK, 6, 6 );
            this.layoutMain.Controls.Add( this.label1, 0, 4 );
            this.layoutMain.Controls.Add( this.groupBoxMarkerQualifiers, 0, 2 );
            this.layoutMain.Controls.Add( this.groupBoxMappingQualifiers, 0, 3 );
            this.layoutMain.Controls.Add( this.textBoxTrackName, 1, 4 );
            this.layoutMain.Controls.Add( this.groupBoxSource, 6, 1 );
            this.layoutMain.Controls.Add( this.keywordBox, 1, 0 );
            this.layoutMain.Controls.Add( this.label2, 0, 0 );
            this.layoutMain.Controls.Add( this.lblSearchResult, 1, 5 );
            this.layoutMain.Controls.Add( this.buttonCancel, 7, 6 );
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point( 0, 0 );
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 7;
            this.layoutMain.RowStyles.Add( new RowStyle() );
            this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Percent, 37.2005F ) );
            this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Percent, 32.78688F ) );
            this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Percent, 30.01261F ) );
            this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Absolute, 26F ) );
            this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Absolute, 32F ) );
            this.layoutMain.RowStyles.Add( new RowStyle() );
            this.layoutMain.Size = new Size( 724, 578 );
            this.layoutMain.TabIndex = 14;
            // 
            // spinnerSearch
            // 
            this.spinnerSearch.Anchor = AnchorStyles.Right;
            this.spinnerSearch.Image = Resources.spinner_small;
            this.spinnerSearch.Location = new Point( 84, 523 );
            this.spinnerSearch.Margin = new Padding( 0 );
            this.spinnerSearch.Name = "spinnerSearch";
            this.spinnerSearch.Size = new Size( 17, 17 );
            this.spinnerSearch.TabIndex = 16;
            this.spinnerSearch.TabStop = false;
            this.spinnerSearch.Visible = false;
            // 
            // buttonSearch
            // 
            this.buttonSearch.AllowDrop = true;
            this.buttonSearch.Anchor = AnchorStyles.Bottom;
            this.buttonSearch.Location = new Point( 417, 552 );
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new Size( 74, 23 );
            this.buttonSearch.TabIndex = 15;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new EventHandler( this.buttonSearch_Click );
            // 
            // groupBoxMarkerQualifiers
            // 
            this.layoutMain.SetColumnSpan( this.groupBoxMarkerQualifiers, 9 );
            this.groupBoxMarkerQualifiers.Controls.Add( this.spinner );
            this.groupBoxMarkerQualifiers.Controls.Add( this.QualifiersMarkers );
            this.groupBoxMarkerQualifiers.Dock = DockStyle.Fill;
            this.groupBoxMarkerQualifiers.Location = new Point( 3, 202 );
            this.groupBoxMarkerQualifiers.Name = "groupBoxMarkerQualifiers";
            this.groupBoxMarkerQualifiers.Size = new Size( 718, 146 );
            this.groupBoxMarkerQualifiers.TabIndex = 5;
            this.groupBoxMarkerQualifiers.TabStop = false;
            this.groupBoxMarkerQualifiers.Text = "Marker Qualifiers";
            // 
            // spinner
            // 
            this.spinner.BackColor = Color.Transparent;
            this.spinner.FirstBladeColor = Color.Black;
            this.spinner.LastBladeColor = Color.WhiteSmoke;
            this.spinner.Location = new Point( 75, 25 );
            this.spinner.Name = "spinner";
            this.spinner.Size = new Size( 50, 50 );
            this.spinner.TabIndex = 19;
            this.spinner.Text = "transparentSpinnerControl1";
            // 
            // QualifiersMarkers
            // 
            this.QualifiersMarkers.Dock = DockStyle.Fill;
            this.QualifiersMarkers.Location = new Point( 3, 17 );
            this.QualifiersMarkers.Name = "QualifiersMarkers";
            this.QualifiersMarkers.Size = new Size( 712, 126 );
            this.QualifiersMarkers.TabIndex = 15;
            this.QualifiersMarkers.TitleQualifiersDialog = "Qualifiers";
            this.QualifiersMarkers.SelectedQualifiersChanged += new EventHandler( this.QualifiersMarkers_SelectedQualifiersChanged );
            // 
            // groupBoxMappingQualifiers
            // 
            this.layoutMain.SetColumnSpan( this.groupBoxMappingQualifiers, 9 );
            this.groupBoxMappingQualifiers.Controls.Add( this.QualifiersMapping );
            this.groupBoxMappingQualifiers.Dock = DockStyle.Fill;
            this.groupBoxMappingQualifiers.Location = new Point( 3, 354 );
            this.groupBoxMappingQualifiers.Name = "groupBoxMappingQualifiers";
            this.groupBoxMappingQualifiers.Size = new Size( 718, 133 );
            this.groupBoxMappingQualifiers.TabIndex = 6;
            this.groupBoxMappingQualifiers.TabStop = false;
            this.groupBoxMappingQualifiers.Text = "Mapping Qualifiers";
            // 
            // QualifiersMapping
            // 
            this.QualifiersMapping.Dock = DockStyle.Fill;
            this.QualifiersMapping.Location = new Point( 3, 17 );
            this.QualifiersMapping.Name = "QualifiersMapping";
            this.QualifiersMapping.Size = new Size( 712, 113 );
            this.QualifiersMapping.TabIndex = 16;
            this.QualifiersMapping.TitleQualifiersDialog = "Qualifiers";
            this.QualifiersMapping.SelectedQualifiersChanged += new EventHandler( this.QualifiersMapping_SelectedQualifiersChanged );
            // 
            // groupBoxSource
            // 
            this.layoutMain.SetColumnSpan( this.groupBoxSource, 3 );
            this.groupBoxSource.Controls.Add( this.listBoxSource );
            this.groupBoxSource.Dock = DockStyle.Fill;
            this.groupBoxSource.Location = new Point( 499, 30 );
            this.groupBoxSource.Name = "groupBoxSource";
            this.groupBoxSource.Size = new Size( 222, 166 );
            this.groupBoxSource.TabIndex = 12;
            this.groupBoxSource.TabStop = false;
            this.groupBoxSource.Text = "Source";
            // 
            // listBoxSource
            // 
            this.listBoxSource.Dock = DockStyle.Fill;
            this.listBoxSource.Location = new Point( 3, 17 );
            this.listBoxSource.Name = "listBoxSource";
            this.listBoxSource.SelectionMode = SelectionMode.MultiExtended;
            this.listBoxSource.Size = new Size( 216, 146 );
            this.listBoxSource.TabIndex = 4;
            this.listBoxSource.SelectedIndexChanged += new EventHandler( this.listBoxSource_SelectedIndexChanged );
            // 
            // keywordBox
            // 
            this.layoutMain.SetColumnSpan( this.keywordBox, 7 );
            this.keywordBox.Dock = DockStyle.Fill;
            this.keywordBox.Keywords = ( IList<string> ) resources.GetObject( "keywordBox.Keywords" );
            this.keywordBox.Location = new Point( 104, 3 );
            this.keywordBox.Margin = new Padding( 3, 3, 5, 3 );
            this.keywordBox.Name = "keywordBox";
            this.keywordBox.PopupFormPrompt = "Enter marker names, one per line or separated by comma:";
            this.keywordBox.PopupFormTitle = "Marker Names";
            this.keywordBox.Size = new Size( 539, 21 );
            this.keywordBox.TabIndex = 0;
            // 
            // lblSearchResult
            // 
            this.layoutMain.SetColumnSpan( this.lblSearchResult, 7 );
            this.lblSearchResult.Location = new Point( 104, 516 );
            this.lblSearchResult.MinimumSize = new Size( 0, 24 );
            this.lblSearchResult.Name = "lblSearchResult";
            this.lblSearchResult.Size = new Size( 541, 24 );
            this.lblSearchResult.TabIndex = 17;
            // 
            // CreateNewTrackForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size( 724, 578 );
            this.Controls.Add( this.layoutMain );
            this.Controls.Add( this.restoreSessionControl1 );
            this.Icon = ( Icon ) resources.GetObject( "$this.Icon" );
            this.Name = "CreateNewTrackForm";
            this.helpProvider1.SetShowHelp( this, true );
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Create New Track";
            this.Load += new EventHandler( this.GeneticMapFilter_Load );
            this.groupBoxMarker.ResumeLayout( false );
            ( ( ISupportInitialize ) this.listBoxMarkerTypes ).EndInit();
            this.groupBoxOrganism.ResumeLayout( false );
            ( ( ISupportInitialize ) this.listBoxSourceOrganism ).EndInit();
            this.layoutMain.ResumeLayout( false );
            this.layoutMain.PerformLayout();
            ( ( ISupportInitialize ) this.spinnerSearch ).EndInit();
            this.groupBoxMarkerQualifiers.ResumeLayout( false );
            this.groupBoxMappingQualifiers.ResumeLayout( false );
            this.groupBoxSource.ResumeLayout( false );
            ( ( ISupportInitialize ) this.listBoxSource ).EndInit();
            this.ResumeLayout( false );
        }
    }
}
