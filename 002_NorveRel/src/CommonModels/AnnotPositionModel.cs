/*
 * Holds one annotation's map, chromosome and coordinate span and turns them into one
 * comma-separated export row.
 */
using Qualara.Db;
using System.Data.SQLite;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
    public class AnnotPositionModel : IExportModel
    {
        public string MapName { get; set; }
        public int AnnotId { get; set; }
        public string ChromName { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        /// <summary>
        /// Columns run map, chromosome, annotation id, start, end, and values are written as is,
        /// without quoting.
        /// </summary>
        public string ToExportString() { return $"{MapName},{ChromName},{AnnotId},{Start},{End}"; }
    }
}
