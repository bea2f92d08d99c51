/*
 * Holds one track's connector count within a single map row, along with that track's id, name,
 * type and multi-map flag.
 */
using static NorveRel.CommonModels.Maps;
using Qualara.Db;

namespace Garvanor.Forms.Synteny
{
  public class MapCountColumn
  {
    public NumId TrackId {
      get;
      set;
    }


    public string TrackName {
      get;
      set;
    }


    public TrackType TrackType {
      get;
      set;
    }


    public bool IsMultiMap {
      get;
      set;
    }


    public int ConnectorCount {
      get;
      set;
    }
  }
}
