/*
 * Client-side data access for sequences over ServiceStack JSON calls, plus a writer that uploads a
 * new sequence in packets. WebSequenceDao sends typed requests through the inherited Send and
 * decodes fragment or compressed streams. WebUploadSequenceDao hands out a WebSequenceWriter,
 * which buffers written text, then compresses and sends it in packets of up to 4 MiB. The first
 * packet creates the record and returns its id, later packets append at an offset, and Close
 * either finalizes or cancels. The writer's metadata object is the caller's own variable, so the
 * caller sees GenomeDnaId and SequenceLength as they are filled in.
 */
using Qualara.Db;
using System.IO;
using System.Collections.Generic;
using Qualara.Common;
using EvtaTo.Tree;
using Qualara.IO;
using Qualara.Exceptions;
using ServiceStack;
using System.Linq;
using ServiceStack.Text;
using System.Net;
using System;
using NorveRel.CommonModels;
using Qualara.IO.Compression;
using NorveRel.Sequence;

namespace EvtaTo.Sequence
{
    public class WebSequenceDao : QualaraWebDao, ISequenceDao
    {
        /// <summary>
        /// Uses a JSON client for the calls this DAO sends.
        /// </summary>
        protected override ServiceClientBase CreateClient()
        {
            return new JsonServiceClient();
        }

        /// <summary>
        /// Sends all ranges in one request and reads the returned pairs of interval and sequence.
        /// Returns null when the service gives no stream.
        /// </summary>
        public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> nucRanges)
        {
            var req = new Sequence.GetSequenceFragments { GenomeDnaId = genomeDnaId };
            // Null or invalid ranges are filtered out by SetNucRanges before sending.
            req.SetNucRanges(nucRanges);
            var fragmentStream = Send<Stream, Sequence.GetSequenceFragments>(req);
            if (fragmentStream == null)
                return null;
            // The returned stream is read inside a using block on
            // DecompressBinaryStream(fragmentStream), and ToList runs before that block is
            // disposed. So all fragments are read before the wrapper is disposed.
            using (QualaraUtil.DecompressBinaryStream(fragmentStream))
                return SeqFragmentStreamUtils.ReadFragments(fragmentStream).ToList();
        }

        public int GetSequenceLength(NumId genomeDnaId)
        {
            var req = new GetGenomeDnaSeqLength { GenomeDnaId = genomeDnaId };
            var res = Send<GetGenomeDnaSeqLengthResponse, GetGenomeDnaSeqLength>(req);
            // Throws NullReferenceException if Send returns no response object.
            return res.Length;
        }

        /// <summary>
        /// Fetches a range as a compressed stream and returns the decompressed text. It first tries
        /// the typed client. If that throws, or returns no stream, it repeats the call as a plain
        /// HTTP GET.
        /// </summary>
        private string DecompressDnaStream(SeqFragmentRequest request)
        {
            try
            {
                using (Stream responseStream = Send<Stream, SeqFragmentRequest>(request))
                {
                    if (responseStream != null)
                        return QualaraUtil.DecompressStream(responseStream);
                }
            }
            catch { }

            ServiceClientBase crsClient = GetClient();
            // The URL comes from the client's base URI plus the request's GET route in the
            // client's format. So the same route is hit without the typed client.
            WebRequest webReq = WebRequest.Create(crsClient.BaseUri + request.ToUrl("GET", crsClient.Format));
            webReq.Method = "GET";
            webReq.ContentType = "application/octet-stream";

            using (WebResponse webResponse = webReq.GetResponse())
            {
                // An error response becomes a QualaraException instead of being decompressed.
                if (webResponse.IsErrorResponse())
                    throw new QualaraException("Got a response exception: " + webResponse);
                return QualaraUtil.DecompressStream(webResponse.GetResponseStream());
            }
        }
    }

    public class WebUploadSequenceDao : QualaraWebDao
    {
        /// <summary>
        /// metadata is passed by ref so the writer's constructor can replace the caller's variable
        /// with its working copy.
        /// </summary>
        public ISequenceWriter InsertSequence(ref SequenceMetadata metadata)
        {
            return new WebSequenceWriter(GetCrsClient(), ref metadata);
        }
    }

    /// <summary>
    /// Streams a new sequence to the server in compressed packets. Write buffers text, and full
    /// packets go out as soon as the buffer holds more than one packet's worth. Close(true) sends
    /// the rest and marks the last packet final. Close(false) or Dispose cancels the upload on the
    /// server.
    /// </summary>
    internal class WebSequenceWriter : ISequenceWriter
    {
        /// <summary>
        /// Uncompressed packet size: 4 MiB, which is 4194304 bytes.
        /// </summary>
        private const int PACKET_SIZE = 4 * 1024 * 1024;

        private readonly IQualaraWebClient client;
        private readonly SequenceMetadata metadata;
        /// <summary>
        /// Uncompressed bytes written but not yet sent. It is pre-sized to one packet.
        /// </summary>
        private readonly List<byte> buffer;

        /// <summary>
        /// Id the server assigned on the first packet. It stays null until then, and Cancel sends
        /// nothing while it is null.
        /// </summary>
        private NumId? genomeDnaId = null;
        /// <summary>
        /// Running count of uncompressed bytes sent. It is used as DataOffset for the next packet.
        /// </summary>
        private int sequenceLength;

        public bool IsClosed { get; private set; }

        public WebSequenceWriter(IQualaraWebClient client, ref SequenceMetadata metadata)
        {
            // The copy replaces the caller's variable through ref. The caller and the writer then
            // share one object that Send updates as packets go out.
            metadata = metadata.Copy();
            // Cleared so that Send starts with StartSequenceUpload even if the caller's metadata
            // already had an id.
            metadata.GenomeDnaId = null;
            metadata.SequenceLength = 0;
            this.client = client;
            this.metadata = metadata;
            this.buffer = new List<byte>(PACKET_SIZE);
        }

        public void Write(string value)
        {
            ThrowIfClosed();
            // ASCII encoding turns any non-ASCII character into '?'.
            buffer.AddRange(System.Text.Encoding.ASCII.GetBytes(value));
            Upload(false);
        }

        /// <summary>
        /// A second call after the writer is closed does nothing.
        /// </summary>
        public void Close(bool commit)
        {
            if (IsClosed)
                return;

            if (commit)
            {
                // If the buffer is empty here, Upload sends no packet, so no request carries
                // IsFinal = true.
                Upload(true);
                IsClosed = true;
            }
            else
                Cancel();
        }

        public void Dispose()
        {
            Close(false);
        }

        private void Cancel()
        {
            if (genomeDnaId == null)
                return;

            try
            {
                // Only a writer that has received an id from the server gets here, so the server
                // knows which upload to drop.
                var request = new CancelSequenceUpload { GenomeDnaId = genomeDnaId.Value };
                client.Send<SequenceUploadResponse, CancelSequenceUpload>(request);
            }
            finally
            {
                // Set even if the cancel request throws, so the writer is closed either way.
                IsClosed = true;
            }
        }

        /// <summary>
        /// Sends whole packets from the front of the buffer, then removes what was sent. Without
        /// finalize it sends only while more than one packet remains after pos, so at most one
        /// packet's worth stays buffered. For example, 10 MiB buffered sends two 4 MiB packets and
        /// keeps 2 MiB, while exactly 8 MiB sends one packet and keeps 4 MiB. With finalize the
        /// same 10 MiB goes out as 4, 4 and 2 MiB, and only the last packet is marked final.
        /// </summary>
        private void Upload(bool finalize)
        {
            int pos = 0;
            while (pos < buffer.Count - PACKET_SIZE || finalize && pos < buffer.Count)
            {
                int count = Math.Min(PACKET_SIZE, buffer.Count - pos);
                Send(pos, count, finalize && pos + count == buffer.Count);
                pos += count;
            }
            // Runs only after every send succeeded. If a send throws, the buffer keeps all its
            // bytes.
            buffer.RemoveRange(0, pos);
        }

        /// <summary>
        /// Copies the slice, compresses it and picks the request by whether an id exists yet. The
        /// reply is checked before the running length is advanced.
        /// </summary>
        private void Send(int offset, int size, bool final)
        {
            byte[] packet = new byte[size];
            buffer.CopyTo(offset, packet, 0, size);

            SequenceUploadResponse res;
            // No id yet means this is the first packet, which carries the full metadata.
            if (metadata.GenomeDnaId == null)
            {
                var request = new StartSequenceUpload
                {
                    Metadata = metadata,
                    CompressedData = Compress(packet),
                    IsFinal = final
                };
                res = client.Send<SequenceUploadResponse, StartSequenceUpload>(request);
            }
            else
            {
                var request = new ContinueSequenceUpload
                {
                    GenomeDnaId = metadata.GenomeDnaId.Value,
                    CompressedData = Compress(packet),
                    DataOffset = sequenceLength,
                    IsFinal = final
                };
                res = client.Send<SequenceUploadResponse, ContinueSequenceUpload>(request);
            }
            if (!res.Success.HasValue)
                throw new Exception("Upload failed: Invalid server response");
            // A false reply closes the writer, so later Write calls throw and Close returns at
            // once.
            if (res.Success == false)
            {
                IsClosed = true;
                throw new Exception("Upload failed: Internal server error");
            }

            if (genomeDnaId == null)
            {
                // The first successful reply must carry the new id; without it later packets could
                // not be addressed.
                if (res.GenomeDnaId == null)
                    throw new Exception("Upload failed: GenomeDnaId was not returned");
                genomeDnaId = res.GenomeDnaId;
                metadata.GenomeDnaId = genomeDnaId;
            }

            // size is the uncompressed length of this packet, so the shared metadata reports the
            // plain sequence length.
            sequenceLength += size;
            metadata.SequenceLength = sequenceLength;
        }

        private static byte[] Compress(byte[] data)
        {
            // Every packet uses the default DNA compression type.
            return DnaCompression.Compress(data, DnaCompressionType.Default);
        }

        private void ThrowIfClosed()
        {
            if (IsClosed)
                throw new System.InvalidOperationException(GetType().FullName + ": operation on closed object");
        }
    }
}
