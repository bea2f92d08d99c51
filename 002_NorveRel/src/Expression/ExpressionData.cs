/*
 * Wraps a LinkedDictionary from string keys to double values, which is null until set.
 */
using Qualara.Collections.Generic;

namespace NorveRel.Expression
{
  public class ExpressionData
  {
    public LinkedDictionary<string, double> LinkedDictionary { get; set; }

    public ExpressionData()
    {
    }
  }
}
