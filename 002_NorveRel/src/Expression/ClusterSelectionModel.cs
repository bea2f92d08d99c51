/*
 * Tracks which two cluster numbers act as control and treatment, and which colors clusters are
 * drawn in. It raises ClustersChanged when either number changes. It raises ClusterColorsChanged
 * when the color list is replaced or, if the list is observable, edited. The defaults are control
 * 0 and treatment 1 with an observable list built from the four default colors, so those clusters
 * start green and red.
 */
using Qualara.Collections.Generic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace NorveRel.Expression
{
  public class ClusterSelectionModel
  {
    public event EventHandler ClustersChanged;
    public event ListChangedEventHandler ClusterColorsChanged;

    /// <summary>
    /// Shared and read-only, so each instance edits its own list built from it.
    /// </summary>
    public static readonly IList<Color> DEFAULT_CLUSTER_COLORS = new List<Color> { Color.Green, Color.Red, Color.Blue, Color.DarkOrange }.AsReadOnly();

    int? xCluster;
    int? yCluster;

    public int? ControlCluster
    {
      get 
      { 
        return xCluster; 
      }
      set 
      {
        // Nullable comparison, so setting the same value, including null to null, raises nothing.
        if (xCluster == value)
          return;
        xCluster = value;
        OnClustersChanged(new EventArgs());
      }
    }

    public int? TreatmentCluster
    {
      get
      {
        return yCluster;
      }
      set
      {
        if (yCluster == value)
          return;
        yCluster = value;
        OnClustersChanged(new EventArgs());
      }
    }

    // can be null
    public IList<Color> clusterColors;
    public IList<Color> ClusterColors
    {
      get { return clusterColors; }
      // Uses reference comparison. The handler moves from the old list to the new one only where
      // each implements IObservableList, and listeners get a Reset even when the new value is
      // null.
      set
      {
        if (clusterColors == value)
          return;
        var obsData = clusterColors as IObservableList;
        if (obsData != null)
          obsData.ListChanged -= clusterColors_ListChanged;

        clusterColors = value;

        obsData = clusterColors as IObservableList;
        if (obsData != null)
          obsData.ListChanged += clusterColors_ListChanged;

        OnClusterColorsChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
      }
    }

    public ClusterSelectionModel()
    {
      xCluster = 0;
      yCluster = 1;
      ClusterColors = new ObservableList<Color>(DEFAULT_CLUSTER_COLORS);
    }

    /// <summary>
    /// Both numbers are updated before notifying, so listeners get a single ClustersChanged event
    /// even when both change and always see a consistent pair.
    /// </summary>
    public void SetClusters(int controlCluster, int treatmentCluster)
    {
      var changed = false;
      if (xCluster != controlCluster)
      {
        xCluster = controlCluster;
        changed = true;
      }
      if (yCluster != treatmentCluster)
      {
        yCluster = treatmentCluster;
        changed = true;
      }

      if (changed)
        OnClustersChanged(new EventArgs());
    }

    /// <summary>
    /// Falls back to black for a null list or an index outside it. With the defaults, index 3 gives
    /// DarkOrange and 4 gives Black.
    /// </summary>
    public Color GetSafeClusterColor(int index)
    {
      if (ClusterColors == null || index < 0 || index >= ClusterColors.Count)
        return Color.Black;
      return ClusterColors[index];
    }

    protected virtual void OnClustersChanged(EventArgs e)
    {
      var handler = ClustersChanged;
      if (handler != null)
        handler(this, e);
    }

    /// <summary>
    /// Forwards the list's own change arguments, so edits arrive as the list reports them rather
    /// than as a Reset.
    /// </summary>
    private void clusterColors_ListChanged(object sender, ListChangedEventArgs e)
    {
      OnClusterColorsChanged(e);
    }

    protected virtual void OnClusterColorsChanged(ListChangedEventArgs e)
    {
      var handler = ClusterColorsChanged;
      if (handler != null)
        handler(this, e);
    }
  }
}
