using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using NorveRel.Files;
using Qualara.BrowserExtensibleData;

namespace NorveRel.Bed
{
    /// <summary>
    /// Reads a bedGraph stream line by line and reports it to a handler: "browser" lines as
    /// instructions (first word the key, the rest the value), the "track" line as the header, each
    /// data line (chrom, 0-based start, end, value) under its chromosome name, then the end of the
    /// file. A bad line goes to the handler's GotException and is skipped; a read failure goes there
    /// too and ends the reading, as does a cancelled status, without completing.
    /// </summary>
    public class BedGraphParser
    {
        private readonly IBedGraphParseHandler handler;

        public BedGraphParser(IBedGraphParseHandler handler)
        {
            this.handler = handler;
        }

        public void Parse(Stream stream, IParseStatus status)
        {
            try
            {
                using (var reader = new StreamReader(stream, Encoding.ASCII, true, 4 * 1024, true))
                {
                    string line;
                    int lineNo = 0;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lineNo++;
                        if (status != null && status.CancellationToken.IsCancellationRequested)
                            return;
                        line = line.Trim();
                        if (line.Length == 0 || line.StartsWith("#"))
                            continue;
                        if (line.StartsWith("browser", StringComparison.Ordinal))
                        {
                            var parts = line.Substring("browser".Length).Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                            var values = new Dictionary<string, string>();
                            if (parts.Length > 0)
                                values[parts[0]] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                            handler.GotBrowserInstructions(values);
                            continue;
                        }
                        if (line.StartsWith("track", StringComparison.Ordinal))
                        {
                            handler.GotHeader(new BedGraphMetaData());
                            continue;
                        }
                        if (line.StartsWith("fixedStep", StringComparison.Ordinal) || line.StartsWith("variableStep", StringComparison.Ordinal))
                        {
                            // A Wiggle file: WigReader reads the rest, 1-based, handed on as 0-based bedGraph lines.
                            using (var wig = new WigReader(new MemoryStream(Encoding.ASCII.GetBytes(line + "\n" + reader.ReadToEnd()))))
                                foreach (var section in wig.Read())
                                    foreach (var item in section)
                                    {
                                        if (status != null && status.CancellationToken.IsCancellationRequested)
                                            return;
                                        handler.GotLine(section.Key, new BedGraphLine { Start = item.Start - 1, End = item.End - 1, Value = item.Value });
                                    }
                            break;
                        }
                        var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        int start, end;
                        double value;
                        if (fields.Length < 4
                            || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out start)
                            || !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out end)
                            || !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            handler.GotException(new FormatException($"Line {lineNo} is not a bedGraph data line: {line}"));
                            continue;
                        }
                        handler.GotLine(fields[0], new BedGraphLine { Start = start, End = end, Value = value });
                    }
                }
                handler.ParsingComplete();
            }
            catch (Exception e)
            {
                handler.GotException(e);
            }
        }
    }
}
