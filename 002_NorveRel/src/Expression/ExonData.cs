/*
 * Holds a list of exon intervals, and Exons stays null until assigned.
 */
using Qualara.Common;
using System.Collections.Generic;

namespace NorveRel.Expression
{
  public class ExonData
  {
    public IList<Interval> Exons { get; set; }

    public ExonData()
    {
    }
  }
}
