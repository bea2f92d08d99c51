/*
 * Plain settable record of one quant run's identifiers, display and rendering settings, log base,
 * qualifiers and file path.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.QuantModels
{
    public class QuantRun
    {
        public const string E = "e";

        public NumId QuantRunId { get; set; }

        public NumId RunId { get; set; }
        public TrackStyle TrackStyle { get; set; }

        public RenderType RenderType { get; set; }

        public string LogBase { get; set; }

        public double LogBaseDouble { get; set; }

        public string DisplayName { get; set; }

        public NumId DecrId { get; set; }

        public string Description { get; set; }

        public System.DateTime DateModified { get; set; }

        public IDictionary<string, string> Qualifiers { get; set; }

        public string FilePath { get; set; }

        public QuantRun()
        {
            // New runs default to TWO_VALUED rendering until a caller assigns another RenderType.
            RenderType = RenderType.TWO_VALUED;
        }
    }
}
