using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Qualara.IO;
using Qualara.Threading;

namespace EvtaTo.Util
{
    /// <summary>
    /// Reads the objects that an <see cref="ObjectOutputStream{T}"/> wrote: a 4-byte object count,
    /// -1 when the writer did not know it, then the objects, each read by the given reader. With
    /// an unknown count the objects run to the end of the stream. Enumeration stops early when the
    /// task is cancelled.
    /// </summary>
    public class ObjectInputStream<T> : IEnumerable<T>, IDisposable
    {
        private readonly Stream stream;
        private readonly Func<Stream, T> reader;
        private readonly ICancellableTask status;
        private readonly bool streamOwner;

        /// <summary>The number of objects in the stream, or -1 when the writer did not know it.</summary>
        public int Count { get; }

        public ObjectInputStream(Stream inputStream, Func<Stream, T> reader, ICancellableTask status = null, bool streamOwner = true)
        {
            stream = inputStream;
            this.reader = reader;
            this.status = status;
            this.streamOwner = streamOwner;
            var countBytes = new byte[4];
            stream.ReadBuffer(countBytes);
            Count = BitConverter.ToInt32(countBytes, 0);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; Count < 0 || i < Count; i++)
            {
                if (status != null && status.IsCancelled())
                    yield break;
                if (Count < 0 && stream.CanSeek && stream.Position >= stream.Length)
                    yield break;
                T item;
                try
                {
                    item = reader(stream);
                }
                catch (EndOfStreamException) when (Count < 0)
                {
                    yield break;
                }
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            if (streamOwner)
                stream.Dispose();
        }
    }

    /// <summary>
    /// Writes objects for an <see cref="ObjectInputStream{T}"/>: the object count first (-1 when
    /// it is not known), then each object through the given writer.
    /// </summary>
    public class ObjectOutputStream<T> : IDisposable
    {
        private readonly Stream stream;
        private readonly Action<T, Stream> writer;
        private readonly bool closeStreamWhenDone;

        public ObjectOutputStream(Stream outputStream, Action<T, Stream> writer, int objectCount = -1, bool closeStreamWhenDone = true)
        {
            stream = outputStream;
            this.writer = writer;
            this.closeStreamWhenDone = closeStreamWhenDone;
            stream.WriteBuffer(BitConverter.GetBytes(objectCount));
        }

        public void Write(T item)
        {
            writer(item, stream);
        }

        public void Dispose()
        {
            stream.Flush();
            if (closeStreamWhenDone)
                stream.Dispose();
        }
    }

    /// <summary>
    /// An <see cref="ObjectInputStream{T}"/> whose objects are protocol buffers, each with its
    /// length before it, as the other parts of such answers are.
    /// </summary>
    public class ProtobufObjectInputStream<T> : ObjectInputStream<T>
    {
        public ProtobufObjectInputStream(Stream inputStream, ICancellableTask status = null, bool streamOwner = true)
            : base(inputStream, s => ProtoBuf.Serializer.DeserializeWithLengthPrefix<T>(s, ProtoBuf.PrefixStyle.Base128), status, streamOwner)
        {
        }
    }
}
