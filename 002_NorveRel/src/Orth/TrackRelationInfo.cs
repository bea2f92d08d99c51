/*
 * Plain holder of a track relation's two track ids, relation count and analysis name.
 */
using Qualara.Db;

namespace NorveRel.Orth {

  public class TrackRelationInfo : ITrackRelationInfo {
    public NumId FromTrackId { get; set; }
    public NumId ToTrackId { get; set; }
    public int Count { get; set; }
    public string Analysis { get; set; }
  }

}
