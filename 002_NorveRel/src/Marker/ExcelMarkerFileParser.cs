/*
 * Reads a spreadsheet of marker positions into one map-info entry per map name, each holding its
 * row mappings and the range they span. ParseFile first opens the file briefly so that a file held
 * open elsewhere gives a readable error. It then hands the table to ParseDataTable and turns any
 * exception from that step into a single error message. ParseDataTable walks the rows in order,
 * collecting warnings and errors tagged with row numbers, and stops at the first row it cannot
 * parse. It still returns the maps gathered up to that point, sorted by name.
 */
using Qualara.Common.Excel;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Session;
using Qualara.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.GUI;

namespace NorveRel.Marker
{
    public class ExcelMarkerFileParser : IFileParser
    {
        /// <summary>
        /// Passed through unchanged into the result built by ParseDataTable.
        /// </summary>
        public LoadedMatches LoadedMatches { get; set; }
        public ISessionLogger Logger { get; set; }

        public ParsedMapFileResult ParseFile(string filePath,
            IParseStatus status)
        {
            // Opening the file with a plain reader and reading one line detects a file that is
            // locked elsewhere. That failure is rethrown with advice to close the file, unlike
            // parse failures below, which are returned as messages.
            if (File.Exists(filePath))
            {
                try
                {
                    using (var sr = new StreamReader(filePath))
                    {
                        sr.ReadLine();
                    }
                }
                catch (System.Exception ex)
                {
                    throw new QualaraException("Could not open file \"" + filePath +
                                           "\"; make sure to close the file in Excel before trying to open it in Garvanor.",
                        ex);
                }
            }

            ParsedMapFileResult result = null;
            try
            {
                result = ParseDataTable(new QualaraExcel(filePath).GetData(), filePath, LoadedMatches);
            }
            catch (System.Exception exception)
            {
                var messages  = new List<FileParseMessage> {
                    new FileParseMessage(0, ErrorSeverity.Error, exception.Message)
                };
                result = new ParsedMapFileResult(new List<ExternalMapInfo>(), messages, filePath, 
                    true, null, null);
            }

            return result;
        }

        /// <summary>
        /// Column 0 is the map name, 1 the marker name and 2 the start; optional columns 3, 4 and 5
        /// are the end, track name and colour. Every return path builds a result, even when no rows
        /// are usable.
        /// </summary>
        [NotNull]
        public static ParsedMapFileResult ParseDataTable(DataTable data, string filePath, LoadedMatches loadedMatches = null) {
            var parseMessages = new List<FileParseMessage>();
            // Fewer than three columns cannot supply map, marker and start, so the whole table is
            // rejected with an empty map list.
            if (data.Columns.Count < 3)
            {
                parseMessages.Add(new FileParseMessage(0, ErrorSeverity.Error,
                    "Excel file should contain at least 3 columns: " +
                     "MapName, FeatureName, Start, End(optional), TrackName(optional), Color(optional, name or RGB code in format 255,0,0 or #FF0000)"));
                return new ParsedMapFileResult(new List<ExternalMapInfo>(), parseMessages, filePath, true, null, null);
            }

            // Rows without a track name fall into a track named after the file, e.g.
            // "markers.xlsx" gives "markers"; "File" is used when that name comes out empty.
            var defaultMarkerSet = Path.GetFileNameWithoutExtension(filePath);
            if (string.IsNullOrEmpty(defaultMarkerSet))
            {
                defaultMarkerSet = "File";
            }
            var lineNo = 0;
            // -1 means no run of blank rows is open; otherwise it holds the row number where the
            // current run began.
            var blankStartLineNo = -1;
            Dictionary<string, ExternalMarkerMapInfo> markerMapInfoMap = new Dictionary<string, ExternalMarkerMapInfo>();
            // The decimal separator is guessed once from the table before the loop, so every row's
            // positions are parsed with the same separator.
            char decimalSeparator = CsvDataLoader.GuessDecimalSeparator(data.Rows, 2, 2);
            // Holds the first colour seen for each marker name. A name later seen with a different
            // colour, including no colour, goes into the duplicate set and is reported once after
            // the loop.
            var mappingNamesColors = new Dictionary<string, Color?>();
            var duplicateMappingNames = new HashSet<string>();
            foreach (DataRow row in data.Rows)
            {
                // Row numbers start at 1 and blank rows are counted too, so message numbers follow
                // the table's row order.
                lineNo++;
                var items = row.ItemArray;
                if (items.Length < 3)
                {
                    parseMessages.Add(new FileParseMessage(lineNo, ErrorSeverity.Error,
                        "Not enough values in row"));
                    // Errors stop the loop with break rather than continue: rows after the first
                    // bad one are not read, but maps from earlier rows are still returned.
                    break;
                }

                {
                    bool isEmptyLine = true;
                    for (int iCol = 0; iCol < items.Length; iCol++)
                    {
                        if (row[iCol] != null && !string.IsNullOrEmpty(row[iCol].ToString()))
                        {
                            isEmptyLine = false;
                            break;
                        }
                    }

                    // A row counts as blank when every cell is null or renders as an empty string;
                    // only the row where the run starts is recorded.
                    if (isEmptyLine)
                    {
                        if (blankStartLineNo == -1)
                        {
                            blankStartLineNo = lineNo;
                        }

                        continue;
                    }

                    if (blankStartLineNo != -1)
                    {
                        if (lineNo - blankStartLineNo > 1)
                        {
                            parseMessages.Add(new FileParseMessage(lineNo,
                                ErrorSeverity.Warning, "Skipping empty lines {0}..{1}",
                                blankStartLineNo, (lineNo - 1)));
                        }
                        else
                        {
                            parseMessages.Add(new FileParseMessage(lineNo,
                                ErrorSeverity.Warning, "Skipping empty line {0}", blankStartLineNo));
                        }

                        blankStartLineNo = -1;
                    }
                }

                var mapName = row[0].ToString().Trim();
                var mappingName = row[1].ToString().Trim();
                var start = row[2].ToString();
                // using a proper GDAT csv file reader, these will be null if not present
                var endStr = items.Length > 3 ? row[3].ToString().Trim() : null;
                var trackName = items.Length > 4 ? row[4].ToString().Trim() : null;
                // Colour is parsed only when a sixth column exists; otherwise the marker has no
                // colour.
                var color = items.Length <= 5 ? null : GraphUtil.RgbColorFromString(row[5].ToString());

                Color? previousColor;
                if (mappingNamesColors.TryGetValue(mappingName, out previousColor))
                {
                    if (!Equals(previousColor, color)) { //if marker has multiple colors assigned
                        duplicateMappingNames.Add(mappingName);
                    }
                }
                else
                {
                    mappingNamesColors.Add(mappingName, color);
                }

                double startPos = 0;
                if (!QualaraUtil.TryParseDouble(start, decimalSeparator, ref startPos))
                {
                    parseMessages.Add(new FileParseMessage(lineNo, ErrorSeverity.Error,
                        "Cannot parse start position \"{0}\"", start));
                    break;
                }

                // Without an end value the marker is a point, with end equal to start. An end that
                // is present but cannot be parsed stops parsing, just like a bad start.
                double endPos = startPos;
                if (!string.IsNullOrEmpty(endStr))
                {
                    if (!QualaraUtil.TryParseDouble(endStr, decimalSeparator, ref endPos))
                    {
                        parseMessages.Add(new FileParseMessage(lineNo, ErrorSeverity.Error,
                            "Cannot parse end position \"{0}\"", endStr));
                        break;
                    }
                }

                var markerMap = new Mapping {
                    MapName = mapName,
                    StartPos = startPos,
                    MappingName = mappingName,
                    EndPos = endPos,
                    LineNo = lineNo,
                    TrackName = string.IsNullOrEmpty(trackName) ? defaultMarkerSet : trackName,
                    Color = color
                };


                // Start and end may come in either order, and the map range uses the smaller and
                // the larger. For example, start 50 with end 20 extends the map over 20..50, while
                // the Mapping keeps its values as given.
                var rangeStart = Math.Min(markerMap.StartPos, markerMap.EndPos);
                var end = Math.Max(markerMap.StartPos, markerMap.EndPos);

                // Map names are grouped case-insensitively after trimming, so "Chr1" and "chr1 "
                // share one entry, which keeps the spelling from the first such row.
                var mapNameKey = markerMap.MapName.Trim().ToLowerInvariant();
                ExternalMarkerMapInfo mapInfo;
                if (!markerMapInfoMap.TryGetValue(mapNameKey, out mapInfo))
                {
                    mapInfo = new ExternalMarkerMapInfo {
                        StartPos = rangeStart,
                        EndPos = end,
                        MapName = markerMap.MapName
                    };
                    markerMapInfoMap[mapNameKey] = mapInfo;
                }
                else
                {
                    mapInfo.StartPos = Math.Min(mapInfo.StartPos, rangeStart);
                    mapInfo.EndPos = Math.Max(mapInfo.EndPos, end);
                }

                mapInfo.Mappings.Add(markerMap);
            }

            if(duplicateMappingNames.Any()){
                parseMessages.Add(new FileParseMessage(-1,
                    ErrorSeverity.Warning, "There are markers with the same name but different assigned colors: "
                                               + string.Join(",",duplicateMappingNames)));
            }

            foreach (var keyValuePair in markerMapInfoMap)
            {
                // A map whose range has zero width is widened on each side by one percent of its
                // position, e.g. 200..200 becomes 198..202. A map at position 0 stays zero-width
                // because the delta is 0.
                if (Math.Abs(keyValuePair.Value.StartPos - keyValuePair.Value.EndPos) < 1e-9)
                {
                    double delta = Math.Abs(keyValuePair.Value.StartPos / 100.0);
                    keyValuePair.Value.StartPos -= delta;
                    keyValuePair.Value.EndPos += delta;
                }
            }

            // Maps are returned sorted by name rather than in the order their rows first appeared.
            var mapInfoList = new List<ExternalMapInfo>(markerMapInfoMap.Values.Cast<ExternalMapInfo>());
            mapInfoList.Sort(ExternalMapInfo.CompareByName);

            return new ParsedMapFileResult(mapInfoList, parseMessages, filePath, true,
                loadedMatches: loadedMatches);
        }
    }
}
