/*
 * Builds the table behind a multimap export: one row per distinct reference-line feature, with
 * column 0 holding the reference coordinate and column i + 1 the coordinate on connected line i.
 * UpdateLines creates or reshapes the rows and records which lines still lack connector data.
 * GetMissingConnectorSets lists the reference-to-line pairs that are still needed.
 * UpdateConnectors takes fetched connector sets, fills the matching columns and removes the lines
 * it found from the missing list. SyncRoot guards this shared state, and IsBusy is true while the
 * missing list is non-empty.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Highlight;
using JetBrains.Annotations;

namespace NorveRel.MultiMap {
    /// <summary>
    /// Base for building a "structure" representation of the data for exporting from the Multimap.
    /// Main usage is to allow for a preview/limited quantity of rows, duplicate features being combined
    /// into a shared set and column per each track in the multimap.
    ///
    /// Two main usages:
    ///
    ///  * For the UI, we do not want to maintain this complex structure all the time, but in order
    ///    to show previews need to partly build it.
    ///    In that context, there is a concept of a vawe of missingness, whereby a simple row structure
    ///    is built initially based on the reference line features, then by calls from the UI asking for
    ///    "previews" of a given number of rows, pieces will be added to the structure as it's given
    ///    connecting lines and the "wave" spreads in both directions.  If an infinite wave was obtained,
    ///    it would contain the whole structure.
    ///    
    ///  * In the export library, we want to build the whole structure each time, and we do that by limited
    ///    the wave to an infinite size, so that it samples all the data... this is quite efficient in memory
    ///    and processing if there are not a huge number of tracks per map in question (ie tests are).
    ///
    /// </summary>
    public class MultiMapExportModel {
        /// <summary>
        /// Public lock object; UpdateLines, GetMissingConnectorSets and UpdateConnectors all lock
        /// it, so outside code can take the same lock to read Rows while no update runs.
        /// </summary>
        public readonly object SyncRoot = new object();
        /// <summary>
        /// Visible span used to filter reference features; null means no filtering. A change of
        /// span makes UpdateLines rebuild the rows from scratch.
        /// </summary>
        private IntervalD _referenceSpan = null;

        /// <summary>
        /// Connected lines in column order: line i fills CellValues[i + 1] of every row.
        /// </summary>
        private IList<IVarietyLine> _connectedLines;
        /// <summary>
        /// Lines whose connectors have not been merged yet; holds the reference line itself when
        /// that line has no features.
        /// </summary>
        private IList<IVarietyLine> _missingLines;

        /// <summary>
        /// Null until the first UpdateLines call; UpdateConnectors writes into these rows in place.
        /// </summary>
        private IList<MultiMapExportRow> _rows;

        /// <summary>
        /// At most MAX_SAMPLE_VALUES feature display names, kept for the preview.
        /// </summary>
        private SampleValuesCollection _sampleFeatureNames;
        private SampleValuesCollection _sampleCellValues;

        // used for UI to show a preview of the multimap
        private const int MAX_SAMPLE_VALUES = 5;
        /// <summary>
        /// Joins several coordinates that fall in one cell, e.g. 100 and 250 become "100;250".
        /// </summary>
        private const string POSITION_SEPARATOR = ";";

        /// <summary>
        /// Hands out a clone, so the stored span that UpdateLines compares against is not returned
        /// itself.
        /// </summary>
        public IntervalD ReferenceSpan => (IntervalD)_referenceSpan?.Clone();

        public IVarietyLine ReferenceLine { get; private set; }

        /// <summary>
        /// Array snapshot of the column lines, taken without the lock.
        /// </summary>
        public IList<IVarietyLine> ConnectedLines => _connectedLines?.ToArray();

        /// <summary>
        /// Snapshot copy; the live list shrinks as UpdateConnectors removes found lines.
        /// </summary>
        public IList<IVarietyLine> MissingLines => _missingLines?.ToArray();

        public IList<MultiMapExportRow> Rows => _rows;

        /// <summary>
        /// Passes startRow and startRow + count - 1 to Slice, e.g. start 10 and count 5 give 10 and
        /// 14.
        /// </summary>
        public IList<MultiMapExportRow> GetPreviewRows(int startRow, int count)
        {
            return Rows.Slice(startRow, startRow + count - 1);
        }

        [CanBeNull]
        public ICollection<string> SampleFeatureNames => _sampleFeatureNames;

        [CanBeNull]
        public ICollection<string> SampleCellValues => _sampleCellValues;

        /// <summary>
        /// False once the missing list is empty or absent.
        /// </summary>
        public bool IsBusy => _missingLines != null && _missingLines.Count > 0;

        /// <summary>
        /// Virtual hook for the reference column: by default the feature's Left coordinate in
        /// display units. Returning null drops the feature from the rows.
        /// </summary>
        protected virtual object ExtractRefCellValue(IVarietyLine referenceLine, ILineFeature feature)
        {
            return ToDisplayCoordValue(referenceLine, feature.Left);
        }

        /// <summary>
        /// Virtual hook for connected columns; reverse picks the From end when the connector runs
        /// from the connected line to the reference, so the value is taken at the connected line's
        /// end.
        /// </summary>
        protected virtual object ExtractConnectedCellValue(
            IVarietyLine connectedLine, ILineConnector connector, bool reverse)
        {
            return ToDisplayCoordValue(
                connectedLine, reverse ? connector.FromCoordUnits : connector.ToCoordUnits);
        }

        /// <summary>
        /// Sets the reference line, connected columns and span while keeping as much row data as it
        /// can. A new reference line, a new span or no connected lines rebuild the rows from
        /// scratch and mark every connected line missing. Otherwise old column contents move to
        /// their new positions and only newly added lines are marked missing.
        /// </summary>
        public void UpdateLines(
            IVarietyLine newReferenceLine, IList<IVarietyLine> newConnectedLines,
            IntervalD newReferenceSpan = null)
        {
            // remove reference line if present in the list of connected lines
            if (newConnectedLines != null && newReferenceLine != null)
            {
                // Filtering here keeps the reference line from also becoming a column against
                // itself.
                newConnectedLines = newConnectedLines
                                    .Where(line => !Equals(newReferenceLine, line))
                                    .ToArray();
            }

            // move definitions to local variables
            var newMissingLines = new List<IVarietyLine>();

            // All state changes happen under SyncRoot; the finally block publishes the new lines,
            // span and missing list even after the early return.
            lock (SyncRoot)
            {
                try
                {
                    // Carry forward lines that were still missing and remain in use, so their
                    // connectors are still fetched.
                    if (_missingLines != null)
                    {
                        newMissingLines.AddRange(_missingLines.Where(
                            line => Equals(line, newReferenceLine) ||
                                    (newConnectedLines != null && newConnectedLines.Contains(line))));
                    }

                    // One column per connected line, plus column 0 for the reference.
                    int newColumnCount = newConnectedLines?.Count ?? 0;

                    // Old rows were built for a different feature set or span, so any of these
                    // changes discards them: BuildEmptyRows makes fresh rows and every connected
                    // line must be fetched again.
                    if (!Equals(newReferenceLine, this.ReferenceLine) ||
                        !Equals(newReferenceSpan, _referenceSpan) ||
                        newConnectedLines == null || newConnectedLines.Count == 0)
                    {
                        newMissingLines = new List<IVarietyLine>();
                        BuildEmptyRows(newMissingLines, newReferenceLine, newColumnCount, newReferenceSpan);
                        if (newConnectedLines != null)
                        {
                            newMissingLines.AddRange(newConnectedLines);
                        }

                        return;
                    }
                    else
                    if (newReferenceLine?.Features != null)
                    {
                        // Same lines and span but no rows yet: build the reference column now; the
                        // connected columns stay empty until UpdateConnectors fills them.
                        if (_rows == null || _rows.Count == 0)
                        {
                            BuildEmptyRows(newMissingLines, newReferenceLine, newColumnCount, newReferenceSpan);
                            newMissingLines.Remove(newReferenceLine);
                        }
                    }

                    int oldColumnCount = _connectedLines?.Count ?? 0;
                    // connectedLinesMap[i] holds the old column of new line i, or -1 if the line
                    // is new. E.g. old [A, B] and new [B, C] give [1, -1]: C becomes missing and
                    // B's data moves from cell 2 to cell 1.
                    int[] connectedLinesMap = new int[newColumnCount];

                    // A changed column count means the old rows no longer fit the new width.
                    bool shouldRebuildFromReference =
                        _rows == null || (newColumnCount != oldColumnCount);

                    for (int i = 0; i < newColumnCount; i++)
                    {
                        IVarietyLine newConnectedLine = newConnectedLines[i];
                        int entryFromOldConnectedLines = _connectedLines?.IndexOf(newConnectedLine) ?? -1;
                        connectedLinesMap[i] = entryFromOldConnectedLines;
                        // A line not seen before has no data in any row, so it must be fetched and
                        // the rows reshaped.
                        if (entryFromOldConnectedLines == -1)
                        {
                            newMissingLines.Add(newConnectedLine);
                            shouldRebuildFromReference = true;
                        }
                        else
                        if (entryFromOldConnectedLines != i)
                        {
                            // Same line in a different position: its data has to move.
                            shouldRebuildFromReference = true;
                        }
                    }

                    if (shouldRebuildFromReference)
                    {
                        // Reshape existing rows: the reference cell is kept, each retained line's
                        // cell is copied from its old position, and new columns stay null.
                        if (_rows != null)
                        {
                            // it's more or less identical to the old data (no new features to bring us onto the wave...)
                            // so we need to still copy it but put it into the right columns.
                            var newRows = new List<MultiMapExportRow>(_rows.Count);
                            foreach (var row in _rows)
                            {
                                var newRow = new MultiMapExportRow(
                                    row.ReferenceFeature, new object[newColumnCount + 1]);

                                newRow.CellValues[0] = row.CellValues[0];

                                for (int i = 0; i < newConnectedLines.Count; i++)
                                {
                                    int connectedLinesMapIndex = connectedLinesMap[i];
                                    // The bound check keeps a map entry from reading past the old
                                    // row width.
                                    if (connectedLinesMapIndex >= 0 && connectedLinesMapIndex < oldColumnCount)
                                    {
                                        newRow.CellValues[i + 1] = row.CellValues[connectedLinesMapIndex + 1];
                                    }
                                }

                                newRows.Add(newRow);
                            }

                            _rows = newRows;
                        }
                        else
                        {
                            // No rows to reshape, so build the reference column from scratch.
                            BuildEmptyRows(newMissingLines, newReferenceLine, newColumnCount, newReferenceSpan);
                        }
                    }
                }
                finally
                {
                    // copy things over
                    this.ReferenceLine = newReferenceLine;
                    this._connectedLines = newConnectedLines;
                    this._missingLines = newMissingLines;
                    this._referenceSpan = newReferenceSpan;

                    // Sample cell values gain the connected lines' display names; a clone is
                    // filled and then assigned, so the collection already exposed through
                    // SampleCellValues is not changed.
                    if (newConnectedLines != null)
                    {
                        SampleValuesCollection sampleValues = _sampleCellValues == null
                                                                  ? new SampleValuesCollection(MAX_SAMPLE_VALUES)
                                                                  : (SampleValuesCollection)_sampleCellValues.Clone();
                        sampleValues.AddRange(newConnectedLines.Select(line => line.DisplayName));
                        this._sampleCellValues = sampleValues;
                    }
                }
            }
        }

        /// <summary>
        /// Starts with no reference, no columns and null rows; the first UpdateLines call builds
        /// the rows.
        /// </summary>
        public MultiMapExportModel()
        {
            _missingLines = new List<IVarietyLine>();
            _connectedLines = new List<IVarietyLine>();
            ReferenceLine = null;
            _rows = null;
        }

        /// <summary>
        /// Builds one row per distinct reference feature inside the span, with empty connected
        /// cells, and replaces the rows and both sample collections. Features sharing an item
        /// highlight share a row, their reference values merged into one joined string. A reference
        /// line without features yields no rows and is added to the missing list instead.
        /// </summary>
        private void BuildEmptyRows(
            IList<IVarietyLine> newMissingLines, IVarietyLine referenceLine, int columnCount,
            IntervalD referenceSpan)
        {
            if (referenceLine?.Features == null)
            {
                _rows = new List<MultiMapExportRow>();
                newMissingLines.Add(referenceLine);
                return;
            }

            //remove (if present)
            newMissingLines.Remove(referenceLine); //keep, always missing connecting lines to itself

            var newRows = new List<MultiMapExportRow>(referenceLine.Features.Count);


            SampleValuesCollection sampleFeatureNames = new SampleValuesCollection(MAX_SAMPLE_VALUES);
            SampleValuesCollection sampleCellValues = new SampleValuesCollection(MAX_SAMPLE_VALUES);
            // Maps each highlight to the row it went into; later features with an equal highlight
            // are combined into that row.
            var highlightToExportRow = new Dictionary<IItemHighlight, int>(referenceLine.Features.Count);
            // Rows whose reference cell has become a list, to be joined into one string after the
            // loop.
            var exportRowWithList = new List<int>();
            
            for (int i=0; i < referenceLine.Features.Count; i++)
            {
                ILineFeature feature = referenceLine.Features[i];

                double left, right;
                // Put the smaller coordinate in left before the span test, since Left can exceed
                // Right.
                if (feature.Left <= feature.Right)
                {
                    left = feature.Left;
                    right = feature.Right;
                }
                else
                {
                    left = feature.Right;
                    right = feature.Left;
                }
                // filter features in the reference line by what's in the visible area
                if (referenceSpan != null && referenceSpan.IsValid && !referenceSpan.Touches(left, right))
                {
                    continue;
                }

                object refCellValue = ExtractRefCellValue(referenceLine, feature);
                if (refCellValue != null)
                {
                    IItemHighlight highlight = feature.ToItemHighlight();
                    // A highlight seen before means a duplicate feature: merge its coordinate into
                    // the existing row instead of adding one.
                    if (highlightToExportRow.TryGetValue(highlight, out int rowIndex))
                    {
                        var row = newRows[rowIndex];
                        object cellValue = row.CellValues[0];
                        if (cellValue == null)
                        {
                            cellValue = refCellValue;
                            sampleCellValues.Add(cellValue.ToString());
                        }
                        else
                        if (cellValue is IList<object> list)
                        {
                            // Third and later values are added only if not already present.
                            if (!list.Contains(refCellValue))
                            {
                                list.Add(refCellValue);
                            }
                        }
                        else
                        {
                            // The second value turns the cell into a list, and the row index is
                            // recorded only here because later values take the list branch. E.g.
                            // 100 then 100 give [100, 100], which JoinCellValues reduces to "100".
                            cellValue = new List<object> {cellValue, refCellValue};
                            exportRowWithList.Add(rowIndex);
                        }

                        row.CellValues[0] = cellValue;
                    }
                    else
                    {
                        var newRow = new MultiMapExportRow
                        {
                            ReferenceFeature = feature,
                            CellValues = new object[columnCount + 1]
                        };
                        newRow.CellValues[0] = refCellValue;
                        // Index taken before Add, so it equals the new row's position.
                        highlightToExportRow[highlight] = newRows.Count;
                        newRows.Add(newRow);
                        sampleFeatureNames.Add(feature.DisplayName);
                    }
                }
            }

            // Turn each list into a single string, e.g. [100, 250] into "100;250", and add it to
            // the sample cell values.
            foreach (int index in exportRowWithList)
            {
                MultiMapExportRow row = newRows[index];
                if (row.CellValues[0] is IList<object> list)
                {
                    // Concatenate list
                    object cv = JoinCellValues(list);
                    row.CellValues[0] = cv;
                    if (cv != null)
                    {
                        sampleCellValues.Add(cv.ToString());
                    }
                }
            }

            // Rows and both sample collections are replaced together; every caller already holds
            // SyncRoot.
            _rows = newRows;
            _sampleFeatureNames = sampleFeatureNames;
            _sampleCellValues = sampleCellValues;
        }

        /// <summary>
        /// Base-pair lines show coordinates one higher, e.g. 0 becomes 1; other units and a null
        /// line pass through unchanged.
        /// </summary>
        private double ToDisplayCoordValue(IVarietyLine line, double coord)
        {
            if (line == null || line.DistanceUnit != CommonModels.Maps.DistanceUnitTypes.BP_DU)
            {
                return coord;
            }

            return coord + 1;
        }

        /// <summary>
        /// Returns null for an empty sequence, the item itself for a single item, and otherwise a
        /// string of the distinct items in first-seen order joined with POSITION_SEPARATOR, e.g. 5,
        /// 7, 5 give "5;7".
        /// </summary>
        private object JoinCellValues(IEnumerable<object> list)
        {
            using (var iter = list.GetEnumerator())
            {
                if (!iter.MoveNext()) return null;
                object first = iter.Current;
                if (!iter.MoveNext()) return first;
                var keyList = new List<object> {first};
                var result = new StringBuilder();
                result.Append(first);
                do
                {
                    object next = iter.Current;
                    if (!keyList.Contains(next))
                    {
                        result.Append(POSITION_SEPARATOR);
                        result.Append(next);
                        keyList.Add(next);
                    }
                } while (iter.MoveNext());

                return result.ToString();
            }
        }

        /// <summary>
        /// Lists (reference, line) pairs for each missing line other than the reference; empty when
        /// there is no reference line or it has no features.
        /// </summary>
        public ICollection<KeyValuePair<IVarietyLine, IVarietyLine>> GetMissingConnectorSets()
        {
            lock (SyncRoot)
            {
                var result = new List<KeyValuePair<IVarietyLine, IVarietyLine>>();

                if (ReferenceLine == null || _missingLines == null)
                {
                    return result;
                }

                if (ReferenceLine.Features == null)
                {
                    return result;
                }

                foreach (IVarietyLine otherLine in _missingLines)
                {
                    if (!Equals(ReferenceLine, otherLine))
                    {
                        result.Add(new KeyValuePair<IVarietyLine, IVarietyLine>(ReferenceLine, otherLine));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Match retrieved connectors into cells
        /// </summary>
        /// <param name="connectors"></param>
        public virtual void UpdateConnectors(IList<ConnectorSet> connectors)
        {
            // Fills connected columns from the given connector sets; a set must join the reference
            // line to one connected line, in either direction. Lines that received a set are
            // removed from the missing list.
            lock (SyncRoot)
            {
                if (ReferenceLine == null || _connectedLines == null || _connectedLines.Count == 0)
                {
                    return;
                }

                // At most one entry per column, so each parallel task below owns a distinct column
                // index and no two tasks write the same cell.
                var lineConnectorPairs = new List<LineToUpdate>(_connectedLines.Count);
                for (var i=0; i < _connectedLines.Count; i++)
                {
                    IVarietyLine line = _connectedLines[i];
                    // Only the first matching set for a line is used.
                    ConnectorSet connector = connectors.FirstOrDefault(s => s.Matches(this.ReferenceLine, line));
                    if (connector != null)
                    {
                        lineConnectorPairs.Add(new LineToUpdate(connector, i));
                    }
                }

                // Concurrent bag because the parallel tasks add to it at the same time.
                var foundLines = new ConcurrentBag<IVarietyLine>();
                // Runs while SyncRoot is held, so an UpdateLines call on another thread cannot
                // swap the rows or columns mid-fill.
                Parallel.ForEach(lineConnectorPairs, tuple =>
                {
                    int connectedLineIndex = tuple.ConnectedLineIndex;
                    if (connectedLineIndex < 0 || connectedLineIndex >= _connectedLines.Count)
                    {
                        return;
                    }

                    IVarietyLine line = _connectedLines[connectedLineIndex];
                    ConnectorSet connector = tuple.ConnectorSet;

                    bool reverse;

                    // Decide orientation; a set without the reference line at either end, or whose
                    // other end is not this column's line, is skipped.
                    if (Equals(connector.FromLine, this.ReferenceLine))
                    {
                        if (!Equals(connector.ToLine, line))
                        {
                            return;
                        }

                        reverse = false;
                        foundLines.Add(connector.ToLine);
                    }
                    else // toLine == refLine
                    if (Equals(connector.ToLine, this.ReferenceLine))
                    {
                        if (!Equals(connector.FromLine, line))
                        {
                            return;
                        }

                        reverse = true;
                        foundLines.Add(connector.FromLine);
                    }
                    else
                    {
                        return;
                    }

                    // Every row is visited; a cell is written only when the set has connectors for
                    // that row's feature highlight, so existing values survive otherwise.
                    foreach (MultiMapExportRow exportRow in this.Rows)
                    {
                        if (exportRow.ReferenceFeature != null)
                        {
                            var highlight = exportRow.ReferenceFeature.ToItemHighlight();
                            object cellValue = null;
                            if (connector.ConnectorsByFeature.TryGetValue(highlight, out IEnumerable<ILineConnector> connectorsMatch) &&
                                connectorsMatch != null)
                            {
                                IList<ILineConnector> lineConnectors = Qualara.Common.QualaraUtil
                                                                      .CastList<ILineConnector>(connectorsMatch);
                                int connectorsLen = lineConnectors.Count;
                                // Zero connectors leave the cell unset, one gives a plain value,
                                // several give a joined string of the distinct non-null values.
                                switch (connectorsLen)
                                {
                                    case 0:
                                        break;
                                    case 1:
                                        cellValue = ExtractConnectedCellValue(line, lineConnectors[0], reverse);
                                        break;
                                    default:
                                    {
                                        IEnumerable<object> cellValues =
                                            lineConnectors.Select(
                                                           lc => ExtractConnectedCellValue(line, lc, reverse))
                                                      .Where(v => v != null);
                                        cellValue = JoinCellValues(cellValues.Distinct());
                                    }
                                        break;
                                }
                            }

                            if (cellValue != null)
                            {
                                // Column 0 holds the reference, hence the + 1.
                                exportRow.CellValues[connectedLineIndex + 1] = cellValue;
                            }
                        }
                    }
                });

                // Only lines matched in a valid orientation leave the missing list; the rest stay
                // and appear again in GetMissingConnectorSets.
                _missingLines.RemoveRange(foundLines);
            }
        }

        /// <summary>
        /// Pairs a connector set with the column index it fills.
        /// </summary>
        private struct LineToUpdate
        {
            public readonly ConnectorSet ConnectorSet;
            public readonly int ConnectedLineIndex;

            public LineToUpdate(ConnectorSet connectorSet, int connectedLineIndex)
            {
                this.ConnectorSet = connectorSet;
                ConnectedLineIndex = connectedLineIndex;
            }
        }
    }
}
