using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvvoLia.Features
{
    /// <summary>
    /// Handles writing Genome Feature File (gff) files for GenomicFeatures.
    /// </summary>
    public sealed class GffWriter : IDisposable
    {
        private readonly StreamWriter _sw;
        /// <summary>
        /// Sequence bytes are copied in chunks of this size, and each chunk becomes one output
        /// line.
        /// </summary>
        private const int FastaBufferSize = 120;

        /// <summary>
        /// Initializes a new instance of the GffWriter class.
        /// </summary>
        public GffWriter(Stream stream, GffHeader header)
        {
            // The writer owns the stream from here on; disposing or closing this object closes
            // that stream as well.
            _sw = new StreamWriter(stream);
            // The header is written at once, so it always comes before any feature line.
            _sw.Write(header);
        }        

        /// <summary>
        /// Initializes a new instance of the GffWriter class to write 
        /// with only sequence features.
        /// </summary>
        public GffWriter(Stream stream) : this(stream, new GffHeader())
        {
        }

        /// <summary>
        /// Initializes a new instance of the GffWriter class.
        /// Usage: var gffWriter = new GffWriter("myFil.gff3", new GffHeader(GffVersion.V3));
        /// </summary>
        public GffWriter(string path, GffHeader header) : 
            this(new FileStream(path, FileMode.Create), header) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the GffWriter class.
        /// Usage: var gffWriter = new GffWriter("myFil.gff");
        /// </summary>
        public GffWriter(string path) : this(new FileStream(path, FileMode.Create)) { }

        /// <summary>
        /// Writes the sequence features and at the end 
        /// written a sequence file header line (##FASTA) 
        /// followed by a dictionary of header, sequences items.
        /// </summary>
        public bool Write(IEnumerable<GffItem> items,
                          IDictionary<string, Stream> sequenceHeaderStreamPairs = null)
        {
            try
            {
                // Every feature line is written before the ##FASTA marker, because the format
                // places the sequence section last.
                foreach (GffItem item in items) _sw.WriteLine(item);

                // With null, only features are written and no ##FASTA marker appears.
                if (sequenceHeaderStreamPairs != null)
                {
                    var fasBuffer = new byte[FastaBufferSize];
                    _sw.WriteLine("##FASTA");
                    foreach (string str in sequenceHeaderStreamPairs.Keys)
                    {
                        _sw.WriteLine(">" + str);
                        int count;
                        Stream stream = sequenceHeaderStreamPairs[str];
                        while ((count = ReadChunk(stream, fasBuffer)) > 0)
                        {
                            // Bytes are decoded as UTF-16, so a chunk of 120 bytes gives a line of
                            // 60 characters; each chunk is filled before decoding, so a read with
                            // an odd count does not split a character.
                            string fasLine = Encoding.Unicode.GetString(fasBuffer, 0, count);
                            _sw.WriteLine(fasLine);
                        }
                        // Each sequence stream is disposed once its content has been copied, so
                        // the caller cannot reuse it.
                        stream.Dispose();
                    }
                }
            }
            catch
            {
                // Any exception during writing ends up here as false, so a partly written file
                // gives no other sign of failure.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a GffItem list to a GFF formatted stream.
        /// </summary>
        public void WriteItems(IEnumerable<GffItem> items)
        {
            // Items are written with no header check and no ##FASTA marker, so this call must come
            // before WriteSequence.
            foreach (var item in items) _sw.WriteLine(item);
        }

        /// <summary>
        /// Writes as sequence header, sequence as pairs of streams or from 
        /// a string containing all FASTA formatted streams.
        /// </summary>
        /// <param name="sequenceHeaderStreamPairs">specifies the 
        /// sequence headers and the respective sequence as stream pairs</param>
        public void WriteSequence(IDictionary<string, Stream> sequenceHeaderStreamPairs = null)
        {
            if (sequenceHeaderStreamPairs != null)
            {
                var fasBuffer = new byte[FastaBufferSize];
                // Every call writes its own ##FASTA marker, so calling this more than once gives
                // repeated markers.
                _sw.WriteLine("##FASTA");
                foreach (string str in sequenceHeaderStreamPairs.Keys)
                {
                    _sw.WriteLine(">" + str);
                    int count;
                    Stream stream = sequenceHeaderStreamPairs[str];
                    while ((count = ReadChunk(stream, fasBuffer)) > 0)
                    {
                        string fasLine = Encoding.Unicode.GetString(fasBuffer, 0, count);
                        _sw.WriteLine(fasLine);
                    }
                    stream.Dispose();
                }
            }
        }

        private static int ReadChunk(Stream stream, byte[] buffer)
        {
            int total = 0, n;
            while (total < buffer.Length && (n = stream.Read(buffer, total, buffer.Length - total)) > 0)
                total += n;
            return total;
        }

        /// <summary>
        /// Closes the underlying stream writer.
        /// </summary>
        public void Close()
        {
            _sw.Close();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the underlying stream writer.
        /// </summary>
        public void Dispose()
        {
            _sw.Dispose();
        }

        #endregion
    }
}
