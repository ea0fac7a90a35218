using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Net;
using System.Net.Sockets;


namespace OscilloscopeTool.Models
{
    public class PipeDataService
    {
        /// <summary>
        /// The latest parsed sample; each datagram replaces it with a new dictionary.
        /// </summary>
        public Dictionary<string, double> g_channel_data = null;


        private readonly string _pipeName;
        private NamedPipeClientStream _pipeServer;
        private UdpClient _udpClient;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRunning;
        public event EventHandler<PipeDataEventArgs> DataReceived;

        public PipeDataService(string pipeName)
        {
            _pipeName = pipeName;
        }

        public async Task StartAsync()
        {
            if (_isRunning) return;

            _isRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();

            // 启动管道服务
            await Task.Run(() => ListenForConnections(_cancellationTokenSource.Token));
        }

        public async Task StopAsync()
        {
            _isRunning = false;
            // Cancelling before the socket is closed means the error the closed socket raises in
            // the loop is followed by a token check that ends it.
            _cancellationTokenSource?.Cancel();
            _pipeServer?.Dispose();
            // Closing the socket ends the blocked Receive and frees port 277 for the next start.
            _udpClient?.Close();
            await Task.CompletedTask;
        }

        private async Task ListenForConnections(CancellationToken cancellationToken)
        {
            // Bound to the loopback address, so only local senders reach it; if the port is taken
            // the constructor throws and the exception comes out of StartAsync.
            UdpClient udpClient = _udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"),277));

            IPEndPoint ipep = null;

            while (!cancellationToken.IsCancellationRequested)
            {
            #pragma warning disable CS8600
            #pragma warning disable CS8625
                if (ipep == null)
                {
                    // The first pass only creates the endpoint; Receive then overwrites it with
                    // each sender's address.
                    ipep = new IPEndPoint(IPAddress.Any, 0);
                }
                else if (udpClient != null)
                {
                    try
                    {
                        // Receive blocks and does not see the token; StopAsync closes the socket,
                        // which ends it.
                        byte[] receivedBuffer = udpClient.Receive(ref ipep);
                        // For example, "ch1:1.5;CH2: -0.25" yields CH1 = 1.5 and CH2 = -0.25.
                        string protocolData = Encoding.UTF8.GetString(receivedBuffer);
                        g_channel_data = ParseProtocolData(protocolData);
                        // Handlers get the same dictionary instance as g_channel_data, not a copy.
                        DataReceived?.Invoke(this, new PipeDataEventArgs(g_channel_data));

                    }
                    catch (Exception)
                    {
                    }

                }
            #pragma warning restore CS8600
            #pragma warning restore CS8625


            }
        }


        // 解析Protocol
        private Dictionary<string, double> ParseProtocolData(string protocolData)
        {
            var channelData = new Dictionary<string, double>();

            if (string.IsNullOrWhiteSpace(protocolData))
                return channelData;

            try
            {
                // Dropping empty entries lets a trailing or doubled ';' pass.
                var pairs = protocolData.Split(';',StringSplitOptions.RemoveEmptyEntries);
                foreach (var pair in pairs)
                {
                    var parts = pair.Split(':'); 
                    // A pair without exactly one ':' is skipped, as is a value that fails to
                    // parse.
                    if (parts.Length == 2)
                    {
                        // Names are upper-cased so they match the channel names.
                        var channelName = parts[0].Trim().ToUpper();
                        // The number has '.' decimals whatever the culture, as the sender writes
                        // it.
                        if (double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        {
                            // A repeated name keeps its last value.
                            channelData[channelName] = value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return channelData;
        }
        

        public void Dispose()
        {
            // StopAsync completes synchronously, so this wait returns at once.
            StopAsync().Wait(1000);
        }
    }

    public class PipeDataEventArgs : EventArgs
    {
        public Dictionary<string, double> ChannelData { get; }

        public PipeDataEventArgs(Dictionary<string, double> channelData)
        {
            ChannelData = channelData;
        }
    }

}
