using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>A UDP listener on 127.0.0.1 that keeps what arrives.</summary>
public sealed class UdpPeer : IDisposable
{
    public readonly UdpClient Client;
    public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();

    public UdpPeer(int port = 0)
    {
        // Port 0 takes a free port, and Port reports the one bound.
        Client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        new Thread(() =>
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            try { while (true) Received.Add(Client.Receive(ref from)); } catch { }
        }) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)Client.Client.LocalEndPoint).Port;

    public void Send(int port, byte[] data) => Client.Send(data, data.Length, "127.0.0.1", port);

    /// <summary>
    /// Text is encoded with Encoding.Default, the same encoding NextText decodes with.
    /// </summary>
    public void Send(int port, string text) => Send(port, Encoding.Default.GetBytes(text));

    public byte[] Next(int ms = 5000)
    {
        if (Received.TryTake(out var data, ms)) return data;
        throw new TimeoutException("nothing arrived on UDP " + Port);
    }

    public string NextText(int ms = 5000) => Encoding.Default.GetString(Next(ms));

    /// <summary>
    /// This discards everything queued so far.
    /// </summary>
    public void Drain() { while (Received.TryTake(out _)) { } }

    /// <summary>
    /// Closing makes Receive throw, which ends the receive thread.
    /// </summary>
    public void Dispose() => Client.Close();
}
