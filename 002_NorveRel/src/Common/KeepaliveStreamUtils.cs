using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Qualara.Common.ByteString;

namespace NorveRel.Common
{
    /// <summary>
    /// Utilities for performing "long calculation and transfer over the web" stream creation.
    /// The streaming request is performed by the client that requests the large-sized payload.
    /// The endpoint that processes the request responds to the client with an ASCII keepalive text stream
    /// while the payload is being computed, so that timeouts of intermediate proxies, load balancers
    /// and sockets do not expire.
    /// After the processing is finished, a begin token is written, followed by the final payload.
    /// We define payload as a set of bytes, which format is not known to any intermediates and is
    /// only implied and known by the client and server code of the particular endpoint.
    /// </summary>
    public static class KeepaliveStreamUtils
    {
        /// <summary>
        /// Both tokens must have the same byte length, because WaitForKeepAlive reads fixed blocks
        /// of KEEPALIVE_TOKEN's length and compares each block with both tokens.
        /// </summary>
        public static readonly byte[] KEEPALIVE_TOKEN = new ByteString("::: Waiting for keepalive...\n").ToByteArray();

        public static readonly byte[] BEGIN_TOKEN = new ByteString("::: Writing final payload...\n").ToByteArray();

        /// <summary>
        /// Writes data to outputStream, when data is ready and waits while data is not ready.
        /// </summary>
        /// <param name="waitThenWrite">A function which waits while actual data available and then    
        /// returns an action to be invoked with the keep alive OutputStream.</param>
        /// <param name="keepAliveIntervalMillis">Keepalive periodic time timeout in milliseconds (default
        /// is 5 seconds).</param>
        public static void WriteKeepAlive(
            Stream outputStream,
            Func<Action<Stream>> waitThenWrite,
            int keepAliveIntervalMillis = 5000)
        {
            object syncObject = new object();
            bool done = false;
            ExceptionDispatchInfo writeError = null;

            // The background thread owns all writes until it ends, so the stream is never written
            // from two threads at once.
            Thread thread = new Thread(
                () =>
                {
                    // A failed write (the client gone) ends the thread and is thrown again on the
                    // calling thread, so it fails the request instead of the process.
                    try
                    {
                        while(true)
                        {
                            // A token is written before the done flag is checked, so at least one
                            // keepalive always comes before BEGIN_TOKEN.
                            outputStream.Write(KEEPALIVE_TOKEN, 0, KEEPALIVE_TOKEN.Length);
                            lock(syncObject)
                            {
                                if(done)
                                {
                                    break;
                                }

                                // Waiting on the monitor lets PulseAll end the interval early
                                // instead of sleeping the full period.
                                Monitor.Wait(syncObject, keepAliveIntervalMillis);
                            }
                        }
                        outputStream.Write(BEGIN_TOKEN, 0, BEGIN_TOKEN.Length);
                    }
                    catch(Exception e)
                    {
                        writeError = ExceptionDispatchInfo.Capture(e);
                    }
                });

            thread.Start();

            // If waitThenWrite throws, done is still set and the keepalive thread ends before the
            // exception goes on.
            Action<Stream> lastWriteFinalData;
            try
            {
                lastWriteFinalData = waitThenWrite.Invoke();
            }
            finally
            {
                lock(syncObject)
                {
                    done = true;
                    Monitor.PulseAll(syncObject);
                }

                // Joining makes sure BEGIN_TOKEN is fully written before the payload, so the client
                // sees the marker first.
                thread.Join();
            }

            writeError?.Throw();

            // A null action still produces the begin marker, followed by no payload.
            lastWriteFinalData?.Invoke(outputStream);
        }

        public static void WriteKeepAlive(
            Stream outputStream,
            Func<byte[]> getPayload,
            int keepAliveIntervalMillis = 5000)
        {
            WriteKeepAlive(
                outputStream,
                () =>
                {
                    var payload = getPayload();
                    // A null payload becomes a null action, so only the begin token is written.
                    return payload == null ? null : s => s.Write(payload, 0, payload.Length);
                },
                keepAliveIntervalMillis);
        }

        /// <summary>
        /// Receives keepalive tokens from the inputStream while response still in process;
        /// returns once the begin token has been read, leaving the payload in the stream.
        /// </summary>
        public static void WaitForKeepAlive(Stream inputStream)
        {
            var buffer = new byte[KEEPALIVE_TOKEN.Length];
            do
            {
                var offset = 0;
                var remaining = buffer.Length;
                // Stream.Read can return fewer bytes than asked for, so it loops until one full
                // token-sized block is read.
                while(remaining > 0)
                {
                    var count = inputStream.Read(buffer, offset, remaining);
                    if(count == 0)
                    {
                        throw new EndOfStreamException("Premature end of keepalive stream");
                    }

                    offset += count;
                    remaining -= count;
                }
            } while(KEEPALIVE_TOKEN.SequenceEqual(buffer));

            if(BEGIN_TOKEN.SequenceEqual(buffer))
            {
                return;
            }

            // Any block that is neither token, such as a payload without a begin marker, is
            // reported here with its text.
            throw new IOException("Expected KEEPALIVE_TOKEN or BEGIN_TOKEN, but got " + new ByteString(buffer));
        }
    }
}
