using System.Collections.Generic;
using System.Linq;
using NorveRel.Export;

namespace EvtaTo.ExportEngine.Web{
    /// <summary>
    /// Contains utilities for converting to and from the various wrapper instances.
    /// </summary>
    public static class WrapperUtils
    {
        /// <summary>
        /// Converts an <see cref="IEnumerable{IExportDataColumn}"/> into an <see cref="IEnumerable{ExportDataColumnWrapper}"/>.
        /// </summary>
        /// <param name="columns">The columns to warp.</param>
        /// <returns>A wrapped enumeration.</returns>
        public static IEnumerable<ExportDataColumnWrapper> WrapColumns(IEnumerable<IExportDataColumn> columns)
        {
            // A null input yields an empty list, never null.
            var newCols = new List<ExportDataColumnWrapper>();
            if (columns != null)
            {
                // Wrapping happens eagerly, so an unsupported parameter type throws here rather
                // than during later enumeration.
                newCols.AddRange(columns.Select(ExportDataColumnWrapper.CreateColumnWrapper));
            }

            return newCols;
        }
    }
}
