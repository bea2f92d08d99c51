/*
 * Holds one marker's map, chromosome and start-end span and writes them as one comma-separated
 * export row.
 */
using Qualara.Db;
using System.Data.SQLite;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
    public class MarkerPositionModel : IExportModel
    {
        public string MapName { get; set; }
        public string ChromName { get; set; }
        public string MarkerName { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        /// <summary>
        /// The doubles are formatted by interpolation, so the current culture decides the decimal
        /// separator.
        /// </summary>
        public string ToExportString() { return $"{MapName},{ChromName},{MarkerName},{Start},{End}"; }
    }
}
