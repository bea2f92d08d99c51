using System;
using System.Collections.Generic;
using System.IO;

namespace NorveRel.VCF
{
    /// <summary>
    /// Receives what a VCF parser reads: the header, then each data line with its line number,
    /// and each problem found. A false answer asks the parser to stop.
    /// </summary>
    public interface IVcfHandler : IDisposable
    {
        bool HandleHeader(VcfHeader header);
        bool HandleLine(VcfLine vcfLine, long lineNo);
        bool HandleError(VcfParsingErrorInfo error);
    }

    /// <summary>
    /// Reads a VCF stream into an <see cref="IVcfHandler"/>, keeping only the named samples (all
    /// of them when none are named) and the parts that the flags ask for.
    /// </summary>
    public interface IVcfParser : IDisposable
    {
        IList<string> SampleNames { get; set; }
        bool Lenient { get; set; }
        bool ParseSnpId { get; set; }
        bool ParseCoverage { get; set; }
        bool ParseIndels { get; set; }
        void Parse(Stream inputStream, IVcfHandler handler, bool leaveOpen = false);
    }
}
