/*
 * Reads a line-based ortholog file and turns it into calls on an IOrthHandler. The file is made of
 * blocks, each a run of '#name: value' directive lines followed by 'from,to' connection lines.
 * Parse moves through three phases. The first connection line after directives passes the header
 * built so far to HandleHeader. The first directive after connections, or the end of input, calls
 * FinishTrackBlock. GetDirectiveName classifies each line, HandleError either throws or logs
 * depending on Strict, and progress and cancellation are polled through the optional task at most
 * once per REPORT_INTERVAL_MILLIS.
 */
using System;
using System.IO;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;

namespace NorveRel.Orth
{
    /// <summary>
    /// Parses ortholog input files in simple annot format.  This is to be used
    /// only for files written by the writer in SimpleAnnotOrthWriter.
    /// </summary>
    public class SimpleAnnotOrthParser : IOrthParser
    {
        private enum ParsePhase
        {
            Nothing, ReadHeader, ReadConnections
        }
        /// <summary>
        /// Records which part of a block the previous line belonged to; it decides when the
        /// handler's block callbacks fire.
        /// </summary>
        private ParsePhase parsePhase;

        public IErrorLogger ErrorLogger { get; set; }
        /// <summary>
        /// For a line whose first non-blank character is '#', returns the directive name and sets
        /// directiveValue; for any other line it returns null. For '  # fromMap : ABC ' the name is
        /// 'fromMap' and the value 'ABC'. The value is trimmed of colons too, so '#toMap:: X' gives
        /// 'X'. An empty name, as in '#: x', also gives null, so that line is parsed as a
        /// connection.
        /// </summary>
        private string GetDirectiveName(string line, out string directiveValue)
        {
            string s = line.TrimStart();
            directiveValue = null;
            if (s.Length > 0 && s[0] == '#') // it's a directive
            {
                s = line.TrimStart(' ', '#', '\t');
                // A directive line must contain a colon; without one the whole trimmed line is
                // returned as the name, so it is reported as an unknown directive.
                if (s.IndexOf(':') < 0)
                    return line.Trim();
                string dir = s.Substring(0, s.IndexOf(':'));
                dir = dir.TrimEnd(' ', ':', '\t');
                directiveValue = s.Substring(s.IndexOf(':'));
                directiveValue = directiveValue.Trim(' ', ':', '\t');
                return dir == "" ? null : dir;
            }
            return null; // wasn't a directive
        }

        /// <summary>
        /// If true, stop processing when the parser encounters illegal data. If
        /// false (the default), report the error and keep going.
        /// </summary>
        public bool Strict { get; set; }

        public int CurrentLineNumber { get; private set; }

        /// <summary>
        /// this is how often the parser reports progress, in milliseconds.
        /// </summary>
        public const int REPORT_INTERVAL_MILLIS = 1000;

        public SimpleAnnotOrthParser()
        {
            Strict = false;
        }

        public bool Parse(Stream inputStream, IOrthHandler handler, Qualara.Threading.ICancellableTask status = null)
        {
            // Disposing the reader also closes inputStream.
            using (StreamReader reader = new StreamReader(inputStream))
            {
                CurrentLineNumber = 0;
                var header = new OrthHeader();
                var timer = System.Diagnostics.Stopwatch.StartNew();
                bool canReportProgress = status != null;
                long inputLength = 0L;
                if (canReportProgress)
                {
                    // Reading Position and Length throws on streams that cannot seek; the catch,
                    // or a zero length, turns progress reports off while cancellation polling
                    // stays on.
                    try
                    {
                        var x = inputStream.Position;
                        inputLength = inputStream.Length;
                        if (inputLength <= 0L)
                            canReportProgress = false;
                    }
                    catch
                    {
                        // no position/length? no progress reports
                        canReportProgress = false;
                    }
                }
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        if (canReportProgress)
                            status.Progress = new Qualara.Threading.ProgressInfo(REPORT_INTERVAL_MILLIS, REPORT_INTERVAL_MILLIS);
                        break;
                    }
                    // Cancellation is only checked once per interval; breaking out still closes an
                    // open block and Parse returns true.
                    if (status != null && timer.ElapsedMilliseconds > REPORT_INTERVAL_MILLIS)
                    {
                        timer.Restart();
                        if (status.IsCancelled())
                            break;
                        if (canReportProgress)
                        {
                            // Progress is in thousandths of the bytes consumed, so position 250 of
                            // 1000 gives 250. The position belongs to the underlying stream, which
                            // StreamReader reads ahead in buffered chunks, so it runs ahead of the
                            // lines parsed.
                            status.Progress = new Qualara.Threading.ProgressInfo(
                                (int)((inputStream.Position * 1000L) / inputLength),
                                REPORT_INTERVAL_MILLIS);
                        }
                    }
                    string directiveValue;
                    ++CurrentLineNumber;
                    string directiveName = GetDirectiveName(line, out directiveValue);
                    if (directiveName != null) // line is a directive
                    {
                        // Leaving the connection phase closes the previous block. The header keeps
                        // values from earlier blocks unless a new directive overwrites them, and
                        // unknown directives also switch the phase.
                        if (parsePhase != ParsePhase.ReadHeader)
                        {
                            if (parsePhase == ParsePhase.ReadConnections) // this is another block of connections
                                handler.FinishTrackBlock();
                            parsePhase = ParsePhase.ReadHeader;
                        }
                        if (directiveName.Equals("fromMapSet", StringComparison.InvariantCultureIgnoreCase))
                            header.MapSetAccessionFrom = directiveValue;
                        else if (directiveName.Equals("fromMap", StringComparison.InvariantCultureIgnoreCase))
                            header.MapAccessionFrom = directiveValue;
                        else if (directiveName.Equals("fromTrack", StringComparison.InvariantCultureIgnoreCase))
                            header.TrackNameFrom = directiveValue;
                        else if (directiveName.Equals("toMapSet", StringComparison.InvariantCultureIgnoreCase))
                            header.MapSetAccessionTo = directiveValue;
                        else if (directiveName.Equals("toMap", StringComparison.InvariantCultureIgnoreCase))
                            header.MapAccessionTo = directiveValue;
                        else if (directiveName.Equals("toTrack", StringComparison.InvariantCultureIgnoreCase))
                            header.TrackNameTo = directiveValue;
                        else
                            HandleError(CurrentLineNumber, "Unknown directive on line " + CurrentLineNumber + ": \"" + line + "\"");
                    }
                    else
                    {
                        if (parsePhase != ParsePhase.ReadConnections)
                        {
                            // Connection lines that come before any directive reach the handler
                            // with no header call.
                            if (parsePhase == ParsePhase.ReadHeader)
                                handler.HandleHeader(header);
                            parsePhase = ParsePhase.ReadConnections;
                        }
                        // A line needs exactly one comma: a blank line or 'a,b,c' is reported as
                        // invalid, while 'a,' gives an empty NameTo.
                        string[] split = line.Split(',');
                        if (split.Length == 2)
                            handler.HandleLine(new OrthNamePair { NameFrom = split[0].Trim(' ', '\t'), NameTo = split[1].Trim(' ', '\t') });
                        else
                            HandleError(CurrentLineNumber, "Invalid ortholog format on line " + CurrentLineNumber + ": expected a line of the form \"gene1,gene2\" but got \"" + line + "\"");
                    }
                }
                if (parsePhase == ParsePhase.ReadConnections)
                    handler.FinishTrackBlock();
            }
            return true;
        }
        
        /// <summary>
        /// In Strict mode the ParseException ends Parse; otherwise the message goes to ErrorLogger,
        /// or is dropped if none is set.
        /// </summary>
        private void HandleError(int lineNo, string message, Exception ex = null)
        {
            if (Strict)
                throw new ParseException(lineNo, message, ex);
            else if (ErrorLogger != null)
                ErrorLogger.LogError(message, ex);
        }
  
    }   
}
