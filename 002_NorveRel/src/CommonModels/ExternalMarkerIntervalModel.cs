/*
 * A marker interval whose GetSource returns the source text given at construction; marker id,
 * start, end and optional score go to the base.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class ExternalMarkerIntervalModel : MarkerIntervalModel
    {
        private readonly string source;

        public ExternalMarkerIntervalModel(NumId markerId, double start, double end, double? score, string source) :
            base(markerId, start, end, score)
        {
            this.source = source;
        }

        public override string GetSource()
        {
            return source;
        }
    }
}
