/*
 * Serves one connection at a time on a loopback port. A background loop reads the request line and
 * headers, records the target, writes a 200 response with the body from respond, and closes the
 * connection. Dispose stops the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CEActFileInsertion.Tests
{
    /// <summary>
    /// A minimal HTTP server on 127.0.0.1 that answers every request with what respond makes of the
    /// request target, and keeps the targets it was asked for.
    /// </summary>
    public class LocalServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Url reads after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public LocalServer(Func<string, byte[]> respond)
        {
            this.listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    using (TcpClient client = await this.listener.AcceptTcpClientAsync())
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream);
                        // From GET /report.pdf HTTP/1.1 the target is /report.pdf; a proxy request
                        // carries the full URL there instead.
                        string target = reader.ReadLine().Split(' ')[1];
                        // Headers are read up to the blank line and dropped.
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }

                        // Locked because the test thread reads Requests while this loop adds to
                        // it.
                        lock (this.Requests)
                        {
                            this.Requests.Add(target);
                        }

                        byte[] body = respond(target);
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                        stream.Write(body);
                    }
                }
            });
        }

        public List<string> Requests { get; } = new List<string>();

        public string Url
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)this.listener.LocalEndpoint).Port + "/"; }
        }

        public void Dispose()
        {
            this.listener.Stop();
        }
    }
}
