/*
 * Gathers one MapCountRow per map of a set and turns their track dictionaries into aligned count
 * columns. Callers fill MapRows and each row's Tracks first, then call InitColumns, which builds
 * the sorted track-name list and gives every row a TrackColumns list in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Forms.Synteny
{
  public class MapSetCountRow
  {
    public IList<string> OrderedTrackNames;

    public int TotalCount {
      get;
      set;
    }

    public IDictionary<NumId, MapCountRow> MapRows {
      get;
      set;
    }


    /// <summary>
    ///  assumption all map rows are filled in
    /// </summary>
    public bool IsLoaded {
      get;
      set;
    }


    public MapSetCountRow()
    {
      MapRows = new LinkedDictionary<NumId, MapCountRow>();
      TotalCount = 0;
      IsLoaded = false;
    }

    /// <summary>
    /// depends on MapRow.Tracks being filled in so that columns can be fill out
    /// </summary>
    public void InitColumns()
    {
      // Runs only once: a non-null name list means columns were already built, so rows added
      // afterwards get no TrackColumns.
      if (OrderedTrackNames != null)
        return;

      // Each track name appears once even if many rows share it; the natural sort places "T2"
      // before "T10".
      OrderedTrackNames = MapRows.SelectMany(mr => mr.Value.Tracks.Keys).Distinct().ToList();
      OrderedTrackNames.Sort(QualaraUtil.NATURAL_STRING_COMPARER);

      foreach (var mapRow in MapRows.Values)
      {
        mapRow.TrackColumns = new List<int>(OrderedTrackNames.Count);
        foreach (var track in OrderedTrackNames)
        {
          MapCountColumn col;
          // A row without this track gets 0, so every row's list has one entry per column.
          if (mapRow.Tracks.TryGetValue(track, out col))
            mapRow.TrackColumns.Add(col.ConnectorCount);
          else
            mapRow.TrackColumns.Add(0);
        }
      }
    }
  }
}
