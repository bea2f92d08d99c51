/*
 * Holds a named span and writes it as a name, start, end export row.
 */
using Qualara.Db;
using System.Data.SQLite;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
    public class TrackExportModel : IExportModel
    {
        public string Name { get; set; }
        public double Start { get; set; }
        public double End { get; set; }

        /// <summary>
        /// Values are written as is, without quoting.
        /// </summary>
        public string ToExportString() { return $"{Name},{Start},{End}"; }
    }
}
