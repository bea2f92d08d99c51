using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Expression
{
  public class ExperimentsListModel : ObservableList<SampleItem>
  {

    public event EventHandler ItemsMarked;

    public ExperimentsListModel(IEnumerable<SampleItem> items) : base(items)
    {
    }

    public ExperimentsListModel()
    {
    }

    /// <summary>
    /// Marks item to given cluster.
    /// </summary>
    /// <param name="items">items to change cluster</param>
    /// <param name="cluster">new cluster to mark</param>
    /// <param name="exclusive">if cluster should be used exlusive (not assigned to other items too)</param>
    public void MarkItems(IEnumerable<SampleItem> items, int? cluster, bool exclusive)
    {
      // mark control clusters to same item
      if (cluster.HasValue && exclusive)
      {
        // With an exclusive cluster, every listed item gets it and every other item in this list
        // is cleared; items not in this list are ignored.
        var hSet = new HashSet<SampleItem>(items);
        foreach (var item in this)
        {
          if (hSet.Contains(item))
            item.Cluster = cluster;
          else
            item.Cluster = null;
        }
      }
      else
        foreach (var item in items)
          item.Cluster = cluster;

      // Raised once per call even if nothing changed.
      OnItemsMarked(EventArgs.Empty);
    }

    public void OnItemsMarked(EventArgs e)
    {
      var handler = ItemsMarked;
      if (handler != null)
        handler(this, e);
    }
  }

}
