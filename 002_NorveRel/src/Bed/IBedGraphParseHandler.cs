using System;
using System.Collections.Generic;

namespace NorveRel.Bed
{
    /// <summary>
    /// What a reader of a bedGraph file reports, in file order: the browser lines, the track
    /// header, each data line under its chromosome name, and the end of the file or an error.
    /// </summary>
    public interface IBedGraphParseHandler
    {
        void GotBrowserInstructions(IDictionary<string, string> values);
        void GotHeader(BedGraphMetaData header);
        void GotLine(string name, BedGraphLine chrom);
        void ParsingComplete();
        void GotException(Exception exception);
    }

    /// <summary>
    /// One data line of a bedGraph file: a 0-based start, an end and the value over that range.
    /// </summary>
    public class BedGraphLine
    {
        public int Start { get; set; }
        public int End { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// The track line that heads a bedGraph file.
    /// </summary>
    public class BedGraphMetaData
    {
    }
}
