/*
 * Holds whole-file summary statistics: bases covered, minimum and maximum values, and the sum and
 * sum of squares of the data, from which a mean and variance can be derived. ToString formats them
 * as a readable header block.
 */
using System.Text;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
  public sealed class TotalSummary
  {
    public long BasesCovered { get; set; }
    public double MinVal { get; set; }
    public double MaxVal { get; set; }
    public double SumData { get; set; }
    public double SumSquares { get; set; }

    public override string ToString()
    {
      var builder = new StringBuilder();

      builder.AppendLine("--------------------------------------------------");
      builder.AppendLine("Total Summary Header");
      builder.AppendLine("--------------------------------------------------");
      builder.AppendFormat(" - Bases covered: {0}\n", BasesCovered);
      builder.AppendFormat(" - Min val: {0}\n", MinVal);
      builder.AppendFormat(" - Max val: {0}\n", MaxVal);
      builder.AppendFormat(" - Sum data: {0}\n", SumData);
      builder.AppendFormat(" - Sum squares: {0}\n", SumSquares);

      return builder.ToString();
    }
  }
}
