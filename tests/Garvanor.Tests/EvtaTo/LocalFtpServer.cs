/*
 * Runs a small FTP server for tests. The constructor binds a loopback listener to port 0 so the
 * system picks a free port, builds BaseUrl from that port, and starts a background thread that
 * serves one control connection at a time. Serve answers each command line with a fixed reply.
 * PASV opens a fresh data listener, which the next NLST, LIST or RETR accepts once, writes to and
 * stops. File contents come from the dictionary given, keyed by bare file name, and are sent as
 * UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Garvanor.Tests.EvtaTo
{
    /// <summary>
    /// An FTP server on 127.0.0.1 at a free port holding the test's files in one directory: it
    /// answers the commands a client needs to list it (NLST, LIST) and fetch a file (SIZE, RETR),
    /// in passive mode.
    /// </summary>
    internal sealed class LocalFtpServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IDictionary<string, string> files;

        public string BaseUrl { get; }

        public LocalFtpServer(IDictionary<string, string> files)
        {
            this.files = files;
            listener.Start();
            BaseUrl = "ftp://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port;
            // The catch sits outside the loop, so any exception leaving AcceptTcpClient or Serve
            // ends the thread, including the one Dispose causes by stopping the listener.
            // Connections are served one after another, so a second client waits until the first
            // quits or closes.
            new Thread(() => { try { while (true) Serve(listener.AcceptTcpClient()); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // FTP replies end in CRLF. AutoFlush sends each reply at once, because the client
                // waits for it before sending its next command.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                // Transfers read this, so a client must send PASV before each NLST, LIST or RETR.
                TcpListener data = null;
                writer.WriteLine("220 ready");
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string command = line.Split(' ')[0].ToUpperInvariant();
                    // arg is everything after the first space. For example, "RETR pub/a.txt" gives
                    // "pub/a.txt", and a bare command gives "".
                    string arg = line.Length > command.Length ? line.Substring(command.Length + 1) : "";
                    // Only the last path segment is looked up, so "pub/a.txt" and "a.txt" name the
                    // same file. Directories are not kept, which is why CWD always succeeds.
                    string name = arg.Split('/').Last();
                    switch (command)
                    {
                        case "USER": writer.WriteLine("331 password"); break;
                        case "PASS": writer.WriteLine("230 in"); break;
                        case "PWD": writer.WriteLine("257 \"/\""); break;
                        case "CWD": writer.WriteLine("250 ok"); break;
                        case "TYPE": writer.WriteLine("200 ok"); break;
                        case "QUIT": writer.WriteLine("221 bye"); return;
                        case "SIZE":
                            // SIZE counts UTF-8 bytes, the same bytes RETR sends, so the two
                            // agree. For example, a file holding "é" gives 213 2.
                            writer.WriteLine(files.ContainsKey(name) ? "213 " + Encoding.UTF8.GetByteCount(files[name]) : "550 no");
                            break;
                        case "PASV":
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            int port = ((IPEndPoint) data.LocalEndpoint).Port;
                            // The port goes out as a high byte and a low byte. For example, port
                            // 50000 gives 195,80, since 195*256 + 80 = 50000.
                            writer.WriteLine($"227 passive (127,0,0,1,{port / 256},{port % 256})");
                            break;
                        case "NLST":
                        case "LIST":
                        case "RETR":
                            // An unknown file is refused before the 150 reply, so the data
                            // listener is never accepted on for it.
                            if (command == "RETR" && !files.ContainsKey(name)) { writer.WriteLine("550 no"); break; }
                            writer.WriteLine("150 data");
                            // This blocks until the client connects to the port that PASV
                            // announced.
                            using (var connection = data.AcceptTcpClient())
                            {
                                string text = command == "RETR" ? files[name]
                                    : string.Concat(files.Keys.Select(k => (command == "LIST" ? "-rw-r--r-- 1 u g 10 Jan 1 00:00 " : "") + k + "\r\n"));
                                var bytes = Encoding.UTF8.GetBytes(text);
                                connection.GetStream().Write(bytes, 0, bytes.Length);
                            }
                            // The data connection is already closed here, which marks the end of
                            // the data for the client. The 226 reply follows it, and the next
                            // transfer needs a new PASV.
                            data.Stop();
                            writer.WriteLine("226 done");
                            break;
                        default: writer.WriteLine("502 not here"); break;
                    }
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
