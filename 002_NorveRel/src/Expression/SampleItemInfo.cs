using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Expression
{
  /// <summary>
  /// Simple structure for sample item with cluster.
  /// </summary>
  public class SampleItemInfo
  {
    public NumId SampleId { get; set; }
    /// <summary>
    /// Null means the sample is in no cluster.
    /// </summary>
    public int? Cluster { get; set; }
    public SampleItemInfo()
    {
    }
  }
}
