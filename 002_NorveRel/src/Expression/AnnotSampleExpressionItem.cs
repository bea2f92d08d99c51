/*
 * Holds one annotated sample's name, tissue, stage and expression value as a plain data object;
 * the constructor fills all four, and public setters let callers overwrite any of them later.
 */
using System.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Statistics;
using Qualara.Threading;

namespace NorveRel.Expression
{
    public class AnnotSampleExpressionItem
    {
        public string SampleName { get; set; }
        public string Tissue { get; set; }
        public string Stage { get; set; }
        public float ExprValue { get; set; }

        private readonly IDictionary<string, string> Quals = new Dictionary<string, string>();

        public AnnotSampleExpressionItem(string sampleName, string tissue, string stage, float exprValue)
        {
            SampleName = sampleName;
            Tissue = tissue;
            Stage = stage;
            ExprValue = exprValue;
            Quals["Dummy"] = tissue + "_" + stage;
        }
    }
}
