using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// A local HTTP listener that answers 200 to every request and keeps each one (request line,
/// headers and body as text). Set as http_proxy, it receives what the code posts to its fixed URL.
/// </summary>
public sealed class HttpCatcher : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

    public HttpCatcher()
    {
        listener.Start();
        // Clients are served one at a time.
        new Thread(() =>
        {
            try
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var text = new StringBuilder();
                        var buffer = new byte[65536];
                        int length = -1;
                        // Content-Length counts bytes, so the text so far is measured in UTF-8
                        // bytes. Length stays -1 until the headers end.
                        while (length < 0 || Encoding.UTF8.GetByteCount(text.ToString()) < length)
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            // A closed connection ends the request with whatever arrived.
                            if (n == 0) break;
                            text.Append(Encoding.UTF8.GetString(buffer, 0, n));
                            string all = text.ToString();
                            int end = all.IndexOf("\r\n\r\n");
                            if (end >= 0 && length < 0)
                            {
                                int at = all.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                                // The total is the header end, plus 4 for the blank line, plus
                                // Content-Length, and 15 is the size of "Content-Length:". Without
                                // that header the request ends at the blank line.
                                length = end + 4 + (at >= 0 ? int.Parse(all.Substring(at + 15, all.IndexOf('\r', at) - at - 15).Trim()) : 0);
                            }
                        }
                        // The reply closes the connection, so each connection carries one request.
                        byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                        stream.Write(ok, 0, ok.Length);
                        Requests.Add(text.ToString());
                    }
            }
            catch { }
        }) { IsBackground = true }.Start();
    }

    public string Proxy => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

    public string Next(int ms = 10000)
    {
        if (Requests.TryTake(out string request, ms)) return request;
        throw new TimeoutException("no HTTP request arrived");
    }

    /// <summary>
    /// Stopping the listener makes the accept throw, which ends the loop thread.
    /// </summary>
    public void Dispose() => listener.Stop();
}
