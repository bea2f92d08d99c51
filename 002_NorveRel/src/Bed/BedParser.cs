using System;
using Qualara.Exceptions;
using Qualara.IO;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Qualara.Common;

namespace NorveRel.Bed
{
    /// <summary>
    /// Parser for BED files.
    /// </summary>
    public class BedParser
    {
        /// <summary>
        /// Gets or sets the message logger.
        /// </summary>
        /// <value>
        /// The message logger.
        /// </value>
        public IMessageLogger Logger { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parser will skip the lines that contains error.
        /// </summary>
        /// <value>
        /// <c>true</c> if if the parser will skip lines that contains error; otherwise, <c>false</c>.
        /// </value>
        public bool SkipInvalidLines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cds range is parsed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the thick start and end will be parsed as a seperate gene feature; otherwise, <c>false</c>.
        /// </value>
        public bool ParseThickRange { get; set; }

        /// <summary>
        /// Returns null if cancelled; a column-count mismatch always throws even when
        /// SkipInvalidLines is set, because that check runs before the skip logic.
        /// </summary>
        public BedFile ParseFromStream(Stream inStream)
        {
            var trackHeaders = new List<string>();
            var records = new List<BedFile.BedRecord>();
            var parseHeaders = true;
            var fieldCount = 0;
            var separator = ' ';
            string line;

            var lineNo = 0;
            var badCount = 0;

            // leaveOpen is true, so the caller still owns and disposes inStream; BOM detection may
            // override ASCII.
            using (var reader = new StreamReader(inStream, Encoding.ASCII, true, 4 * 1024, true))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    lineNo++;
                    // Check cancellation flag and return if necessary
                    if (CancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Blank and "#" lines are skipped everywhere, including before the headers.
                    if (string.IsNullOrEmpty(line) || line.StartsWith("#"))
                        continue;

                    string[] columns;
                    if (parseHeaders)
                    {
                        // skip bed headers until non-empty and non-comment line reached
                        columns = line.Split(separator);
                        // The header check uses a space split, so a tab-separated "track" line
                        // with no spaces is not recognised as a header.
                        if (columns[0] == "browser" || columns[0] == "track")
                        {
                            trackHeaders.Add(line);
                            continue;
                        }

                        // now, we must parse the actual bed lines
                        parseHeaders = false;

                        // detect separator from whether first three columns of the line
                        // under examination are tab separated
                        var tabColumns = line.Split('\t');
                        // The separator is fixed from the first data line and used for the rest of
                        // the file.
                        var space3ColsOk = columns.Length > 2 &&
                            int.TryParse(columns[1], out int space3ColStart) &&
                            int.TryParse(columns[2], out int space3ColEnd);
                        var tab3ColsOk = tabColumns.Length > 2 &&
                            int.TryParse(tabColumns[1], out int tab3ColStart) &&
                            int.TryParse(tabColumns[2], out int tab3ColEnd);
                        if (tab3ColsOk)
                        {
                            // use the tab separator unless the space separated columns
                            // are valid as well and there are more of them
                            if (!space3ColsOk || tabColumns.Length > columns.Length)
                            {
                                columns = tabColumns;
                                separator = '\t';
                            }
                        }

                        // get example table width and set global field count
                        fieldCount = columns.Length;

                        // At least chromosome, start and end columns are required.
                        if (fieldCount < 3)
                        {
                            throw new ParseException(lineNo, "Number of columns is less than minimum required (3)");
                        }
                    }
                    else
                    {
                        // check for BED file corruption -- non-conforming table format
                        columns = line.Split(separator);
                        if (columns.Length != fieldCount)
                        {
                            var msg = string.Format(
                                "Line {0}: Number of columns is inconsistent " +
                                "(expected {1} but found {2})", lineNo, fieldCount, columns.Length);
                            throw new QualaraException(msg);
                        }
                    }

                    if (SkipInvalidLines)
                    {
                        try
                        {
                            var record = BedFile.BedRecord.CreateFromBedLineColumns(columns, lineNo, ParseThickRange);
                            records.Add(record);
                        }
                        catch (Exception exc)
                        {
                            Logger?.WriteLine(MessageType.Error, string.Format("LineNo: {0}, {1}", lineNo, exc.FullMessage()));
                            badCount++;
                        }
                    }
                    else
                    {
                        var record = BedFile.BedRecord.CreateFromBedLineColumns(columns, lineNo, ParseThickRange);
                        records.Add(record);
                    }
                }
            }

            // A null header list means the file had no browser or track lines.
            return new BedFile(trackHeaders.Count > 0 ? trackHeaders : null, records, badCount);
        }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;
    }
}
