/*
 * Holds one export row and renders it as CSV cell strings, with the reference feature's name
 * first.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.MultiMap
{
    public class MultiMapExportRow
    {
        public ILineFeature ReferenceFeature { get; set; }

        public IList<object> CellValues { get; set; }

        public MultiMapExportRow()
        {

        }

        public MultiMapExportRow(ILineFeature referenceFeature, IList<object> cellValues)
        {
            ReferenceFeature = referenceFeature;
            CellValues = cellValues;
        }

        public IEnumerable<string> ToCsvLine()
        {
            // A null feature gives an empty first cell.
            IEnumerable<string> cells = new[] { ReferenceFeature?.DisplayName ?? string.Empty };
            // With null CellValues the row is just the name cell.
            if (CellValues != null)
            {
                // Null values become empty cells, so later values keep their columns.
                cells = cells.Concat(CellValues.Select(sp => $"{sp?.ToString() ?? string.Empty}"));
            }
            return cells;
        }
    }
}
