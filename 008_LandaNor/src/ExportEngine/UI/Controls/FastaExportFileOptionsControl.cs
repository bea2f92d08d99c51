/*
 * Edits FASTA export settings: a header built from a prefix, header columns, a separator and a
 * suffix, plus the sequence column, a split-lines flag and a line length. The ExportFileOptions
 * getter reads the current control values into a new FastaExportFileOptions, and its setter pushes
 * an options object back into the controls. Header columns move between two panels as draggable
 * labels managed by a DraggableLabelController, while the sequence column is picked from a lookup
 * of SEQUENCE-category columns. User edits raise ExportOptionsChanged, and the prefix-column and
 * sequence labels turn red when their choice is missing. ExportUiFactory must be set before any
 * column list is assigned, because every column setter asks it for captions.
 */
using Qualara.Common;
using Qualara.GUI;
using NorveRel.Export;
using TorleNex.Common;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace LandaNor.ExportEngine.UI.Controls
{
  /// <summary>
  /// Displays controls to set <see cref="FastaExportFileOptions"/>.
  /// </summary>
  [Description( "Displays controls to set options for exporting in FASTA format." )]
  public partial class FastaExportFileOptionsControl : XtraUserControl, ISavedStateProvider
  {
    /// <summary>
    /// Row type bound to the lookup: DisplayMember shows DisplayName, and ValueMember makes the
    /// lookup's EditValue the DataColumn itself.
    /// </summary>
    private class SequenceColumnData
    {
      public IExportDataColumn DataColumn { get; set; }
      public string DisplayName { get; set; }
    }

    private static readonly Color ERROR_TEXT_COLOR = Color.Red;
    /// <summary>
    /// Line length that ClearControls restores; the designer starts the spin edit at 10, which is
    /// also its minimum.
    /// </summary>
    private const int DEFAULT_LINE_LENGTH = 60;

    /// <summary>
    /// Source of captions for labels and lookup rows; the column setters call GetCaption on it
    /// without a null check.
    /// </summary>
    private IExportUiFactory exportUiFactory;

    /// <summary>
    /// Creates captions for the individual columns.
    /// </summary>
    [Description( "Creates captions for the individual columns." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public IExportUiFactory ExportUiFactory
    {
      get
      {
        return exportUiFactory;
      }
      set
      {
        exportUiFactory = value;
      }
    }

    /// <summary>
    /// The columns available for use in the header.
    /// </summary>
    [Description( "The columns available for use in the header." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public IList<IExportDataColumn> AvailableHeaderColumns
    {
      get
      {
        List<IExportDataColumn> availableHeaderColumns = new List<IExportDataColumn>();

        // Returns clones of the columns behind the labels still in the unselected panel, so
        // callers cannot change the instances the labels hold.
        foreach ( DraggableLabel draggableLabel in draggableLabelController.AvailableLabels )
        {
          availableHeaderColumns.Add( ( draggableLabel.Value as IExportDataColumn ).Clone() as IExportDataColumn );
        }

        return availableHeaderColumns;
      }
      set
      {
        // Replaces the whole available set; a null value leaves no available labels. Each column
        // is cloned and given a caption from the factory.
        List<DraggableLabel> draggableLabels = new List<DraggableLabel>();

        if ( value != null )
        {
          foreach ( IExportDataColumn exportDataColumn in value )
          {
            IExportDataColumn clone = exportDataColumn.Clone() as IExportDataColumn;
            draggableLabels.Add( new DraggableLabel( clone, exportUiFactory.GetCaption( clone ) ) );
          }
        }

        draggableLabelController.AvailableLabels = draggableLabels;
      }
    }

    /// <summary>
    /// The columns that can be selected as the sequence column.
    /// </summary>
    [Description( "The columns that can be selected as the sequence column." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public IList<IExportDataColumn> AvailableSequenceColumns
    {
      get
      {
        List<IExportDataColumn> availableSequenceColumns = new List<IExportDataColumn>();
        // The data source is assigned only by the setter below, as a List<SequenceColumnData>;
        // before that it is null and an empty list comes back.
        IList<SequenceColumnData> data = lookUpSequenceColumn.DataSource as IList<SequenceColumnData>;

        if ( data == null )
          return availableSequenceColumns;

        foreach ( SequenceColumnData datum in data )
        {
          availableSequenceColumns.Add( datum.DataColumn.Clone() as IExportDataColumn );
        }

        return availableSequenceColumns;
      }
      set
      {
        // The current selection is read before the data source is swapped so it can be put back on
        // the new rows.
        IExportDataColumn selectedSequenceColumn = SequenceColumn;
        List<IExportDataColumn> exportDataColumns = new List<IExportDataColumn>();

        if ( value != null )
        {
          exportDataColumns.AddRange( value.Select( c => c.Clone() as IExportDataColumn ) );
        }

        List<SequenceColumnData> sequenceColumnData = new List<SequenceColumnData>();

        foreach ( IExportDataColumn exportDataColumn in exportDataColumns )
        {
          // Only SEQUENCE-category columns become lookup rows; other categories are dropped.
          if ( exportDataColumn.Category != ExportDataColumnCategory.SEQUENCE )
            continue;

          sequenceColumnData.Add( new SequenceColumnData()
          {
            DataColumn = exportDataColumn,
            DisplayName = exportUiFactory.GetCaption( exportDataColumn ),
          } );
        }

        // With no current selection and exactly one candidate, that candidate is selected.
        // Example: three columns given, one of category SEQUENCE, so it becomes the selection.
        if ( selectedSequenceColumn == null && sequenceColumnData.Count == 1 )
          selectedSequenceColumn = sequenceColumnData[ 0 ].DataColumn;

        lookUpSequenceColumn.DataSource = sequenceColumnData;

        //Prevent event handling
        handleSelectedSequenceColumnChanged = false;
        lookUpSequenceColumn.EditValue = selectedSequenceColumn;
        handleSelectedSequenceColumnChanged = true;
      }
    }

    /// <summary>
    /// The export file options to use.
    /// </summary>
    [Description( "The export file options to use." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public ExportFileOptions ExportFileOptions
    {
      get
      {
        // A new object is built on every read; the column-valued properties it reads already
        // return clones.
        return new FastaExportFileOptions()
        {
          Prefix = Prefix,
          HeaderColumns = SelectedHeaderColumns,
          Separator = Separator,
          Suffix = Suffix,
          SequenceColumn = SequenceColumn,
          SplitLines = SplitLines,
          LineLength = LineLength
        };
      }
      set
      {
        // Any options that are not FastaExportFileOptions, including null, reset the controls to
        // their defaults instead.
        FastaExportFileOptions options = value as FastaExportFileOptions;

        if ( options == null )
        {
          ClearControls();
          return;
        }

        // Each setter that changes a control fires that control's change event, so
        // ExportOptionsChanged can be raised several times during one assignment.
        Prefix = options.Prefix;
        SelectedHeaderColumns = options.HeaderColumns;
        Separator = options.Separator;
        Suffix = options.Suffix;
        SequenceColumn = options.SequenceColumn;
        SplitLines = options.SplitLines;
        LineLength = options.LineLength;

        // Falls back to the single candidate when the options carry no sequence column.
        if ( options.SequenceColumn == null && AvailableSequenceColumns.Count == 1 )
          SequenceColumn = AvailableSequenceColumns[ 0 ];
      }
    }

    /// <summary>
    /// The prefix to use in the header.
    /// </summary>
    [Description( "The prefix to use in the header." )]
    [DefaultValue( "" )]
    public string Prefix
    {
      get
      {
        return textPrefix.Text;
      }
      set
      {
        // Skips unchanged text so TextChanged, and with it ExportOptionsChanged, does not fire.
        if ( textPrefix.Text.Equals( value ) )
          return;

        textPrefix.Text = value;
      }
    }

    /// <summary>
    /// The columns to include in the header.
    /// </summary>
    [Description( "The columns to include in the header." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public IList<IExportDataColumn> SelectedHeaderColumns
    {
      get
      {
        List<IExportDataColumn> selectedHeaderColumns = new List<IExportDataColumn>();
        IList<DraggableLabel> selectedLabels = draggableLabelController.SelectedLabels;

        // The controller may report no selected labels; this yields an empty list.
        if ( selectedLabels == null )
          return selectedHeaderColumns;

        foreach ( DraggableLabel draggableLabel in selectedLabels )
        {
          selectedHeaderColumns.Add( ( draggableLabel.Value as IExportDataColumn ).Clone() as IExportDataColumn );
        }

        return selectedHeaderColumns;
      }
      set
      {
        // Replaces every selected label; ClearControls passes null to leave the selected panel
        // empty.
        List<DraggableLabel> draggableLabels = new List<DraggableLabel>();

        if ( value != null )
        {
          foreach ( IExportDataColumn headerColumn in value )
          {
            IExportDataColumn clone = headerColumn.Clone() as IExportDataColumn;
            draggableLabels.Add( new DraggableLabel( clone, exportUiFactory.GetCaption( clone ) ) );
          }
        }

        draggableLabelController.SelectedLabels = draggableLabels;
      }
    }

    /// <summary>
    /// The separator to use inbetween column names in the header.
    /// </summary>
    [Description( "The separator to use inbetween column names in the header." )]
    [DefaultValue( "" )]
    public string Separator
    {
      get
      {
        return textSeparator.Text;
      }
      set
      {
        if ( textSeparator.Text.Equals( value ) )
          return;

        textSeparator.Text = value;
      }
    }

    /// <summary>
    /// The suffix to use in the header.
    /// </summary>
    [Description( "The suffix to use in the header." )]
    [DefaultValue( "" )]
    public string Suffix
    {
      get
      {
        return textSuffix.Text;
      }
      set
      {
        if ( textSuffix.Text.Equals( value ) )
          return;

        textSuffix.Text = value;
      }
    }

    /// <summary>
    /// The column that includes the sequence.
    /// </summary>
    [Description( "The column that includes the sequence." )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    [Browsable( false )]
    public IExportDataColumn SequenceColumn
    {
      get
      {
        // Returns a clone of the lookup value, or null when nothing is selected.
        return ( lookUpSequenceColumn.EditValue as IExportDataColumn )?.Clone() as IExportDataColumn;
      }
      set
      {
        // Stores a clone, so later changes to the caller's column do not reach the lookup.
        lookUpSequenceColumn.EditValue = value?.Clone() as IExportDataColumn;
      }
    }

    /// <summary>
    /// Whether or not the exporter should split lines after a certain number of characters.
    /// </summary>
    [Description( "Whether or not the exporter should split lines after a certain number of characters." )]
    [DefaultValue( true )]
    public bool SplitLines
    {
      get
      {
        return checkEditSplitLines.Checked;
      }
      set
      {
        checkEditSplitLines.Checked = value;
      }
    }

    /// <summary>
    /// The maximum number of characters per line, not including header lines. If <see cref="SplitLines"/> is true, then the exporter should split lines after a line is longer than <see cref="LineLength"/> characters.
    /// </summary>
    [Description( "The maximum number of characters per line, not including header lines. If SplitLines is true, then the exporter should split lines after a line is longer than LineLength characters." )]
    public int LineLength
    {
      get
      {
        // Read back by parsing the spin edit value rather than casting it.
        return ParseLineLength();
      }
      set
      {
        // Skips the assignment when the parsed value already matches, so no change event fires.
        if ( ParseLineLength() == value )
          return;

        spinEditLineLength.EditValue = value;
      }
    }

    /// <summary>
    /// A public delegate field rather than an event; OnExportFileOptionsChanged invokes it after
    /// every change handler below.
    /// </summary>
    [Description( "Handles the export options changed event" )]
    public EventHandler<EventArgs> ExportOptionsChanged;

    /// <summary>
    /// Owns the labels in panelSelectedColumns and panelUnselectedColumns; disposed from the
    /// Disposed handler.
    /// </summary>
    private readonly DraggableLabelController draggableLabelController;
    /// <summary>
    /// Taken after InitializeComponent so the check methods can restore the normal colour after
    /// showing an error.
    /// </summary>
    private readonly Color defaultLabelForeColor;
    /// <summary>
    /// Cleared only while the AvailableSequenceColumns setter re-applies the previous selection.
    /// </summary>
    private bool handleSelectedSequenceColumnChanged = true;

    public FastaExportFileOptionsControl()
    {
      InitializeComponent();

      // Matches the enabled state to the designer's initial checked value.
      CheckSplitLines();

      // Binds the members before any data source is assigned.
      SetupLookupSequenceColumn();

      // Needs the panels created by InitializeComponent; every header-column property uses it, so
      // it must exist before them.
      draggableLabelController = new DraggableLabelController( this, panelSelectedColumns, panelUnselectedColumns );
      draggableLabelController.LabelsChanged += DraggableLabelController_LabelsChanged;

      defaultLabelForeColor = labelSequence.ForeColor;

      this.Disposed += FastaExportFileOptionsControl_Disposed;
    }

    private void FastaExportFileOptionsControl_Disposed( object sender, EventArgs e )
    {
      draggableLabelController.Dispose();
    }

    private void ClearControls()
    {
      // Goes through the public setters, so each value that actually changes raises
      // ExportOptionsChanged.
      SelectedHeaderColumns = null;
      Separator = string.Empty;
      SequenceColumn = null;
      Prefix = string.Empty;
      Suffix = string.Empty;
      SplitLines = true;
      LineLength = DEFAULT_LINE_LENGTH;
    }

    private void checkEditSplitLines_CheckedChanged( object sender, EventArgs e )
    {
      CheckSplitLines();
      OnExportFileOptionsChanged();
    }

    private void CheckSplitLines()
    {
      // Unchecking only disables the spin edit and its label; LineLength still returns the entered
      // value.
      if ( checkEditSplitLines.Checked )
      {
        spinEditLineLength.Enabled = true;
        labelChars.Enabled = true;
      }
      else
      {
        spinEditLineLength.Enabled = false;
        labelChars.Enabled = false;
      }
    }

    private int ParseLineLength()
    {
      // The decimal value's text, such as "60", parses to 60; a failed parse leaves 0.
      int lineLength = 0;
      int.TryParse( spinEditLineLength.EditValue.ToString(), NumberStyles.AllowThousands, null, out lineLength );
      return lineLength;
    }

    private void textPrefix_TextChanged( object sender, EventArgs e )
    {
      OnExportFileOptionsChanged();
    }

    private void textSeparator_TextChanged( object sender, EventArgs e )
    {
      OnExportFileOptionsChanged();
    }

    private void textSuffix_TextChanged( object sender, EventArgs e )
    {
      OnExportFileOptionsChanged();
    }

    private void spinEditLineLength_EditValueChanged( object sender, EventArgs e )
    {
      OnExportFileOptionsChanged();
    }

    private void lookUpSequenceColumn_EditValueChanged( object sender, EventArgs e )
    {
      // Skipped during the data-source swap so no check or notification runs for the re-applied
      // selection.
      if ( !handleSelectedSequenceColumnChanged )
        return;

      CheckSequenceColumn();
      OnExportFileOptionsChanged();
    }

    private void CheckSequenceColumn()
    {
      // Red when nothing is selected or the selection is not among the current candidates, such as
      // a restored column absent from the new data.
      labelSequence.ForeColor = SequenceColumn == null || !AvailableSequenceColumns.Contains( SequenceColumn ) ?
        ERROR_TEXT_COLOR :
        defaultLabelForeColor;
    }

    private void OnExportFileOptionsChanged()
    {
      // Null-conditional, so changes made before anyone subscribes are simply not reported.
      ExportOptionsChanged?.Invoke( this, EventArgs.Empty );
    }

    private void SetupLookupSequenceColumn()
    {
      lookUpSequenceColumn.DisplayMember = nameof( SequenceColumnData.DisplayName );
      lookUpSequenceColumn.ValueMember = nameof( SequenceColumnData.DataColumn );

      // The popup shows only the DisplayName column, captioned "Name".
      lookUpSequenceColumn.Properties.Columns.Clear();
      lookUpSequenceColumn.Properties.Columns.Add( new LookUpColumnInfo( nameof( SequenceColumnData.DisplayName ), "Name" ) );
    }

    private void DraggableLabelController_LabelsChanged( object sender, EventArgs e )
    {
      CheckHeaderColumns();
      OnExportFileOptionsChanged();
    }

    /// <summary>
    /// Sets the warning colours once for values assigned before the control is shown.
    /// </summary>
    private void FastaExportFileOptionsControl_Load( object sender, EventArgs e )
    {
      CheckSequenceColumn();
      CheckHeaderColumns();
    }

    private void CheckHeaderColumns()
    {
      // Red while no header column is selected.
      labelColumns.ForeColor = SelectedHeaderColumns.Count > 0 ?
        defaultLabelForeColor :
        ERROR_TEXT_COLOR;
    }

    /// <summary>
    /// Writes six lines in fixed order: split flag, line length, separator, prefix, suffix,
    /// sequence column name (empty when none). Header columns are not saved. Example: True, 60,
    /// "|", "", "", "Seq". Always returns true.
    /// </summary>
    public bool CollectControlState( out object state )
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine( SplitLines.ToString() );
      sb.AppendLine( LineLength.ToString() );
      sb.AppendLine( Separator );
      sb.AppendLine( Prefix );
      sb.AppendLine( Suffix );
      string sequenceColumnString = SequenceColumn?.Name ?? string.Empty;
      sb.AppendLine( sequenceColumnString );
      state = sb.ToString();
      return true;
    }

    public void RestoreControlState( object state )
    {
      // A null or empty state leaves every control unchanged.
      string stateString = state?.ToString();

      if ( string.IsNullOrEmpty( stateString ) )
        return;

      List<string> lines = stateString.ReadLines().ToList();

      if ( lines.Count == 0 )
        return;

      bool splitLines;
      // A value that fails to parse becomes false, and the line length below becomes 0.
      bool.TryParse( lines[ 0 ], out splitLines );
      SplitLines = splitLines;

      int lineLength;
      int.TryParse( lines[ 1 ], out lineLength );
      LineLength = lineLength;

      // Indexes follow the order written by CollectControlState.
      Separator = lines[ 2 ];
      Prefix = lines[ 3 ];
      Suffix = lines[ 4 ];

      string sequenceColumnString = lines[ 5 ];

      // The column is matched by name only when several candidates exist; with one, the
      // AvailableSequenceColumns setter has already selected it. No match sets the selection to
      // null.
      IList<IExportDataColumn> availableSequenceColumns = AvailableSequenceColumns;

      if ( availableSequenceColumns.Count > 1 )
      {
        SequenceColumn = availableSequenceColumns.FirstOrDefault( c => c.Name.Equals( sequenceColumnString ) );
      }
    }
  }
}
