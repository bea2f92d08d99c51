/*
 * Collects the per-track connector counts for one map, keyed by track name, plus a flat
 * TrackColumns list that MapSetCountRow.InitColumns fills in its shared column order.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;

namespace Garvanor.Forms.Synteny
{
  public class MapCountRow
  {
    public NumId MapId {
      get;
      set;
    }


    public string MapName {
      get;
      set;
    }


    public int TotalConnectorCount {
      get;
      set;
    }


    public IDictionary<string, MapCountColumn> Tracks {
      get;
      set;
    }


    /// <summary>
    /// The attribute tells JetBrains code analysis that the property is used even though no code
    /// references it directly.
    /// </summary>
    [UsedImplicitly]
    public IList<int> TrackColumns {
      get;
      set;
    }


    public MapCountRow()
    {
      Tracks = new LinkedDictionary<string, MapCountColumn>();
      TotalConnectorCount = 0;
    }
  }
}
