using System;
using System.IO;
using System.Threading;
using NorveRel.Common;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// A keepalive stream as the server writes it while a payload is computed, read back as the
    /// client reads it.
    /// </summary>
    public class KeepaliveStreamTests
    {
        /// <summary>
        /// A memory stream whose writer can be stopped: once Stopped, the next write ends the
        /// writing thread, so no keepalive thread outlives the test.
        /// </summary>
        private class StoppableStream : MemoryStream
        {
            public volatile bool Stopped;

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (Stopped)
                    Thread.CurrentThread.Abort();
                lock (this)
                    base.Write(buffer, offset, count);
            }

            public byte[] Written()
            {
                lock (this)
                    return ToArray();
            }
        }

        [Fact]
        public void APayloadThatFailsEndsTheKeepalivesBeforeTheErrorGoesOn()
        {
            var stream = new StoppableStream();
            try
            {
                Func<byte[]> failingPayload = () =>
                {
                    Thread.Sleep(30);
                    throw new InvalidOperationException("no payload");
                };

                Assert.Throws<InvalidOperationException>(() => KeepaliveStreamUtils.WriteKeepAlive(stream, failingPayload, 10));

                var written = stream.Written();
                var reader = new MemoryStream(written);
                KeepaliveStreamUtils.WaitForKeepAlive(reader);
                Assert.Equal(written.Length, reader.Position);
                Thread.Sleep(50);
                Assert.Equal(written.Length, stream.Written().Length);
            }
            finally
            {
                stream.Stopped = true;
            }
        }

        private class ClosedStream : MemoryStream
        {
            public override void Write(byte[] buffer, int offset, int count) => throw new IOException("client gone");
        }

        [Fact]
        public void AClientThatHasGoneFailsTheWriteInsteadOfTheProcess()
        {
            // No payload, so only the keepalive thread writes to the stream.
            Func<byte[]> payload = () =>
            {
                Thread.Sleep(30);
                return null;
            };
            Assert.Throws<IOException>(() => KeepaliveStreamUtils.WriteKeepAlive(new ClosedStream(), payload, 10));
        }
    }
}
