/*
 * Holds the REST contracts for reading and uploading DNA sequences. SeqFragmentRequest is the base
 * for requests that return a raw range of a sequence. SequenceStreamResult writes a sequence
 * string back, either compressed or as one byte per character. Uploads send StartSequenceUpload
 * for the first packet and ContinueSequenceUpload for each later one, with CancelSequenceUpload to
 * abort. All three upload requests answer with SequenceUploadResponse.
 */
using System.IO;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Sequence;
using EvtaTo.Rest;
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Web;

namespace EvtaTo.Sequence
{
    /// <summary>
    /// Abstract base for range requests. Subclasses add their own key, and data member order 1 is
    /// left free for it.
    /// </summary>
    [DataContract]
    public abstract class SeqFragmentRequest : IReturn<Stream>
    {
        [ApiMember(Description = "Start position; 0 - based")]
        [DataMember(Order = 2, IsRequired = true)]
        public int StartNuc { get; set; }

        [ApiMember(Description = "End position; 0 - based")]
        [DataMember(Order = 3, IsRequired = true)]
        public int EndNuc { get; set; }

        /// <summary>
        /// When false, the sequence is written uncompressed at one byte per character.
        /// </summary>
        [ApiMember(Description = "If true, compresses the sequence before writing it to the output stream")]
        [DataMember(Order = 4, IsRequired = false)]
        public bool Compress { get; set; }
    }

    // Shared result class. Since most other DAO methods return Streams, we can load the sequence into a string and then
    // stream it out as ASCII.
    public class SequenceStreamResult : IStreamWriter, IHasOptions
    {
        private readonly string seq;
        private readonly bool compress;

        public System.Collections.Generic.IDictionary<string, string> Options { get; private set; }

        public SequenceStreamResult(string seq, bool compress)
        {
            this.seq = seq;
            this.compress = compress;
            this.Options = new System.Collections.Generic.Dictionary<string, string>() { { "Content-Type", "application/octet-stream" } };
        }

        public void WriteTo(Stream responseStream)
        {
            // Compressed output goes through QualaraUtil, so the reader must decompress it the same
            // way.
            if (compress)
                QualaraUtil.CompressToAsciiStream(responseStream, seq);
            else
            {
                // Each char is cast to a byte, which keeps only its low 8 bits. The output is
                // therefore exact only for single-byte characters such as nucleotide letters.
                foreach (char ch in seq)
                    responseStream.WriteByte((byte)ch);
            }
            // Flushes so the whole body is pushed out before ServiceStack finishes the response.
            responseStream.Flush();
        }
    }

    /// <summary>
    /// First upload packet. The server creates the record from Metadata and returns its new
    /// GenomeDnaId.
    /// </summary>
    [Api("Insert new DNA sequence object")]
    [Route("/sequence/upload/start")]
    [DataContract]
    public class StartSequenceUpload
    {
        [DataMember(Order = 1)]
        public SequenceMetadata Metadata { get; set; }

        /// <summary>
        /// One packet of sequence bytes compressed with DnaCompression, as WebSequenceWriter sends
        /// it.
        /// </summary>
        [DataMember(Order = 2)]
        public byte[] CompressedData { get; set; }

        /// <summary>
        /// True when this packet is the last one of the sequence.
        /// </summary>
        [DataMember(Order = 3)]
        public bool IsFinal { get; set; }
    }

    /// <summary>
    /// Appends a later packet to the record that the first packet created.
    /// </summary>
    [Api("Continue DNA sequence upload after initial insert")]
    [Route("/sequence/upload/continue")]
    [DataContract]
    public class ContinueSequenceUpload
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order = 2)]
        public byte[] CompressedData { get; set; }

        /// <summary>
        /// Count of uncompressed bytes already sent, so the server knows where this packet starts.
        /// For example, after two 4 MiB packets it is 8388608.
        /// </summary>
        [DataMember(Order = 3)]
        public int DataOffset { get; set; }

        [DataMember(Order = 4)]
        public bool IsFinal { get; set; }
    }

    /// <summary>
    /// Aborts an upload that already has a GenomeDnaId.
    /// </summary>
    [Api("Cancel DNA sequence upload currently in progress")]
    [Route("/sequence/upload/cancel")]
    [DataContract]
    public class CancelSequenceUpload
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }
    }

    /// <summary>
    /// Answer to all three upload requests.
    /// </summary>
    [DataContract]
    public class SequenceUploadResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Filled in on the response to the first packet, and read by the writer only then.
        /// </summary>
        [DataMember(Order = 2)]
        public NumId? GenomeDnaId { get; set; }

        /// <summary>
        /// Nullable: WebSequenceWriter treats null as an invalid reply and false as a server
        /// failure.
        /// </summary>
        [DataMember(Order = 3)]
        public bool? Success { get; set; }
    }
}
