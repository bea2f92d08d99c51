/*
 * Shows the hits of the model's selected hit info as a grid of genome spans, and keeps the grid
 * selection and the model's selected hit in step in both directions. Changes from the model arrive
 * through model_SelectionChanged, and user clicks go back out through gridHits_SelectionChanged to
 * Model.Select. The shared handleEvents flag is cleared while either direction is being applied,
 * so the selection events raised by that update are ignored rather than echoed back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorveRel.Plate;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using TorleNex.Grid;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms.BlastRun
{
  [Description("Displays a list of hits, allowing the user to select one. "
    + "Currently, this control simply hosts a grid, but we could add "
    + "more stuff in the future.")]
  public partial class HitListControl : XtraUserControl
  {
    private BlastAlignmentModel _model;
    /// <summary>
    /// False while this control is itself changing the grid or the model; both event handlers
    /// return early then.
    /// </summary>
    private bool handleEvents;

    // ------  Constructors  ------ //
    public HitListControl()
    {
      InitializeComponent();
      handleEvents = true;
    }

    // ------  Properties  ------ //
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public BlastAlignmentModel Model
    {
      get { return _model; }
      set
      {
        // Only a different instance triggers work; assigning the same model again neither
        // resubscribes nor rebuilds the list.
        if(!ReferenceEquals(_model, value))
        {
          // Unsubscribe from the old model first so it no longer drives this control after being
          // replaced.
          if(_model != null)
            _model.SelectionChanged -= model_SelectionChanged;

          _model = value;

          if(_model != null)
            _model.SelectionChanged += model_SelectionChanged;

          RefreshHits();
        }
      }
    }

    /// <summary>
    /// Shows/hides the grid's spinner.
    /// </summary>
    [Description("Shows/hides the grid's spinner")]
    [DefaultValue(false)]
    public bool SpinnerVisible
    {
      get { return gridHits.SpinnerVisible; }
      set { gridHits.SpinnerVisible = value; }
    }

    // ------  Event Listeners  ------ //
    private void HitListControl_Load(object sender, EventArgs e)
    {
      // Skipped in the designer so the data source and column docking are only set up at run time.
      if(GuiUtils.IsDesignMode(this))
        return;

      gridHits.DataSource = new QuickSearchDataSourceEx
      {
        ItemType = typeof(BlastHit),
        Fields = new QuickSearchGrid.FieldList
        {
          new QuickSearchGrid.FieldInfo(
            "SpanStartText", "From", typeof(string), true, null),
          new QuickSearchGrid.FieldInfo(
            "SpanEndText", "To", typeof(string), true, null)
        }
      };
      gridHits.DockColumn("SpanStartText", DockStyle.Left);
      gridHits.DockColumn("SpanEndText", DockStyle.Right);
    }

    private void model_SelectionChanged(object sender, BlastSelectEventArgs e)
    {
      if(!handleEvents) return;

      // A map change takes precedence: rebuilding the list also reselects the hit, so the hit
      // branch is only needed when the map stayed the same.
      if(e.ChangedItems.HasFlag(BlastSelectEventArgs.Items.Map))
        RefreshHits();
      else if(e.ChangedItems.HasFlag(BlastSelectEventArgs.Items.Hit))
        UpdateSelectedHit();
    }

    private void RefreshHits()
    {
      handleEvents = false;
      try
      {
        var hits = new List<BlastHitSpan>();
        if(Model != null && Model.SelectedHitInfo != null)
        {
          hits.AddRange(Model.SelectedHitInfo.Hits.Select(
            hit => new BlastHitSpan(hit)));
          // Sorted by the left end of each overall genome span so hits appear in genome order.
          hits.Sort((h1, h2) => h1.GenomeSpan.Left.CompareTo(h2.GenomeSpan.Left));
        }
        gridHits.Items = hits;
        // The grid's items were just replaced, so the model's selected hit has to be found again
        // in the new list.
        UpdateSelectedHit();
      }
      finally
      {
        handleEvents = true;
      }
    }

    private void UpdateSelectedHit()
    {
      handleEvents = false;
      try
      {
        var hit = Model?.SelectedHit;
        if(hit == null)
        {
          gridHits.SelectNone();
          return;
        }

        // The row is found by equality between the model's hit and each span's wrapped Hit.
        var hits = gridHits.Items as IList<BlastHitSpan>;
        if(hits != null)
        {
          gridHits.SelectedRowIndexes = new List<int> { hits.IndexOf(hs =>
            Equals(hs.Hit, hit))};
        }
      }
      finally
      {
        handleEvents = true;
      }
    }

    private void gridHits_SelectionChanged(object sender, EventArgs e)
    {
      if(!handleEvents || Model == null)
        return;

      handleEvents = false;
      try
      {
        // Only the first selected row is used; an empty selection leaves the model's selection
        // unchanged.
        var selectedHits = gridHits.GetSelectedItems<BlastHitSpan>();
        if(selectedHits != null)
        {
          var selectedHit = selectedHits.FirstOrDefault();
          // The current map is kept and only the hit changes.
          if(selectedHit != null)
            Model.Select(Model.SelectedMap, selectedHit.Hit, null);
        }
      }
      finally
      {
        handleEvents = true;
      }
    }
  }

  /// <summary>
  /// Wraps one hit with its overall genome span and the From/To text shown in the grid.
  /// </summary>
  public class BlastHitSpan
  {
    // ------  Properties  ------ //
    public BlastHit Hit { get; private set; }
    public Interval GenomeSpan { get; private set; }
    public string SpanStartText { get; private set; }
    public string SpanEndText { get; private set; }

    internal BlastHitSpan(BlastHit hit)
    {
      Hit = hit;
      // Starts empty and grows by each HSP in turn; a hit with no HSPs keeps this empty interval.
      GenomeSpan = new Interval();
      // There may gaps between HSPs, but we want the overall span of the hit
      foreach(var hsp in hit.Hsps)
        GenomeSpan.GrowOri(new Interval(hsp.GenomeSpan.Left, hsp.GenomeSpan.Right));
      // Format the text, using good old C#
      SpanStartText = $"{GenomeSpan.Start:N0} bp";
      // With comma grouping, 9,999 gives "9,999 bp" (8 characters) and stays in bp, while 10,000
      // gives "10,000 bp" (9 characters) and becomes "0.01 M bp".
      SpanEndText = $"{GenomeSpan.End:N0} bp";
      // Both ends switch together so the two columns share a unit. The number without its unit
      // may be 5 characters at most, so 1,234,567 is then shown as "1.2346 M bp".
      if(SpanStartText.Length > 5 + " bp".Length || SpanEndText.Length > 5 + " bp".Length)
      {
        // Format using Mbp instead
        SpanStartText = $"{GenomeSpan.Start / 1000000.0:G5} M bp";
        SpanEndText = $"{GenomeSpan.End / 1000000.0:G5} M bp";
      }
    }
  }
}
