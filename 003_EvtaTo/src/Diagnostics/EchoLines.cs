using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ServiceStack;

namespace EvtaTo.Diagnostics
{
    /// <summary>
    /// Asks the API server to write the given lines back, one at a time, waiting between them.
    /// The answer is the stream of the lines, each ended by a NUL, as StringListInputStream reads
    /// them.
    /// </summary>
    [Api("Echoes the given lines with a delay between them.")]
    [DataContract]
    public class EchoLines : IReturn<Stream>
    {
        [DataMember(Order = 1)]
        public IList<string> Lines { get; set; }

        [DataMember(Order = 2)]
        public int DelayBetweenLinesMillis { get; set; }
    }
}
