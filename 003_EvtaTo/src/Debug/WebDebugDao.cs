using Qualara.IO;
using Qualara.Threading;

namespace EvtaTo.Debug {
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// To access web service Debug operations
    /// </summary>
    public class WebDebugDao  : QualaraWebDao{
        /// <summary>
        /// Calls REST service to echo all lines with some delay.
        /// </summary>
        /// <param name="lines">lines to echo</param>
        /// <param name="delayBetweenLines">milliseconds</param>
        /// <param name="status"></param>
        /// <returns>The same lines is returned separetely</returns>
        public IList<string> EchoLines(IList<string> lines, int delayBetweenLines, ICancellableTask status = null){
            // The response stream is handed to StringListInputStream, and disposing that reader
            // ends the use of the stream.
            var stream = 
                GetClient()
                    .Send<Stream>(new EvtaTo.Diagnostics.EchoLines {
                        DelayBetweenLinesMillis = delayBetweenLines,
						Lines = lines
                });
            var result = new List<string>();
            using(
                var sis = new StringListInputStream(stream, status, true)
                ){
                // All the lines are read before returning, so the delays between lines add to the
                // call time. status lets the read be cancelled.
                result.AddRange(sis);
            }
            
            return result;
        }
    }
}
