/*
 * Pairs a sample's NumId with its coordinates, and the array length is not fixed here.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;

namespace NorveRel.Expression
{
  public class SamplePoint
  {
    public NumId SampleId { get; set; }
    public double[] Coordinates { get; set; }
    public SamplePoint()
    {
    }
  }
}
