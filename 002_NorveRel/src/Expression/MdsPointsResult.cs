/*
 * Bundles the per-sample points returned by GetMdsPoints with per-NumId AverageBin maps for the
 * control and treatment sides.
 */
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Expression
{
  public class MdsPointsResult
  {
    public IList<SamplePoint> Points { get; set; }

    public IDictionary<NumId, AverageBin> ControlAverages { get; set; }

    public IDictionary<NumId, AverageBin> TreatmentAverages { get; set; }
    public MdsPointsResult()
    {
    }
  }
}
