/*
 * Feeds a small bedGraph text through BedGraphParser, with null as the second argument to Parse. A
 * handler logs each callback as a string, and the test checks the order and content of those
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorveRel.Bed;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Reading a bedGraph stream into handler calls: browser and track lines, data lines under
    /// their chromosome, a bad line reported and skipped, and the end of the file.
    /// </summary>
    public class BedGraphParserTests
    {
        /// <summary>
        /// Each callback appends one entry. A browser line adds one entry per key and value pair it
        /// was split into.
        /// </summary>
        private class Recorder : IBedGraphParseHandler
        {
            public readonly List<string> Calls = new List<string>();
            public void GotBrowserInstructions(IDictionary<string, string> values)
            {
                foreach (var kv in values) Calls.Add($"browser {kv.Key}={kv.Value}");
            }
            public void GotHeader(BedGraphMetaData header) => Calls.Add("header");
            public void GotLine(string name, BedGraphLine chrom) => Calls.Add($"{name}:{chrom.Start}-{chrom.End}={chrom.Value}");
            public void ParsingComplete() => Calls.Add("complete");
            public void GotException(Exception exception) => Calls.Add("error");
        }

        [Fact]
        public void LinesReachTheHandlerInOrder_BadLineIsReportedAndSkipped()
        {
            // The comment and blank lines give no call. "chr1 10 20 x" has a non-numeric value and
            // gives "error" in place of a data line, after which parsing carries on to chr2.
            var text = "browser position chr1:1-100\ntrack type=bedGraph name=cov\n# note\nchr1\t0\t10\t1.5\nchr1 10 20 x\n\nchr2\t5\t9\t-2\n";
            var recorder = new Recorder();
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(text)))
                new BedGraphParser(recorder).Parse(stream, null);

            // The track line yields "header", and "complete" comes last.
            Assert.Equal(new[] { "browser position=chr1:1-100", "header", "chr1:0-10=1.5", "error", "chr2:5-9=-2", "complete" }, recorder.Calls.ToArray());
        }
    }
}
