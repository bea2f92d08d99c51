/*
 * Holds a track's name and id together with its mapset id.
 */
namespace WwwShared.Common
{
  using Qualara.Db;

  public struct TrackShortSearchInfo
  {
    public string TrackName { get; set; }
    public NumId TrackId { get; set; }
    public NumId MapSetId { get; set; }
  }
}
