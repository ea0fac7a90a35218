using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using OscilloscopeTool.Models;
using Xunit;

public class ScopeDataTests
{
    static readonly string[] Names = { "ROLL", "PITCH", "YAW" };

    /// <summary>A machine whose culture writes decimals with a comma.</summary>
    public ScopeDataTests() => CultureInfo.CurrentCulture = new CultureInfo("de-DE");

    [Fact]
    public async Task A_datagram_on_277_is_handed_on_and_the_port_is_freed_on_stop()
    {
        var service = new PipeDataService("ipc_disp_raw_data");
        var received = new BlockingCollection<Dictionary<string, double>>();
        service.DataReceived += (s, e) => received.Add(e.ChannelData);
        using var sender = new UdpClient();
        // Two runs: the second start must bind port 277 again after the stop.
        for (int run = 0; run < 2; run++)
        {
            // Not awaited, since it runs until StopAsync; the delay gives it time to bind port
            // 277.
            _ = service.StartAsync();
            await Task.Delay(200);
            // Names are upper-cased and trimmed; an entry without a colon, with a non-number or
            // with two colons is dropped. Under de-DE, 1.5 must still read as one and a half.
            byte[] datagram = Encoding.UTF8.GetBytes("roll: 1.5;bad;PITCH:x;yaw:-2;A:1:2");
            sender.Send(datagram, datagram.Length, "127.0.0.1", 277);
            Assert.True(received.TryTake(out var channels, 5000));
            Assert.Equal(new Dictionary<string, double> { ["ROLL"] = 1.5, ["YAW"] = -2 }, channels);
            // The event carries the same dictionary the service keeps as its latest data.
            Assert.Same(channels, service.g_channel_data);
            await service.StopAsync();
            await Task.Delay(200);
            while (received.TryTake(out _)) { }   // closing the socket may end Receive with an empty datagram
        }
    }

    [Fact]
    public async Task A_recording_plays_back_with_the_same_channel_names_and_values()
    {
        string file = Path.Combine(Path.GetTempPath(), "scope-recording.csv");
        var recorder = new DataRecorder { ChannelNames = Names };
        recorder.StartRecording(file);
        var start = new DateTime(2026, 1, 2, 3, 4, 5, 6);
        for (int i = 0; i < 3; i++)
            recorder.RecordData(new Dictionary<string, double> { ["ROLL"] = i, ["YAW"] = -i / 4.0, ["OTHER"] = 9 }, start.AddMilliseconds(10 * i));
        recorder.StopRecording();
        // Columns follow ChannelNames in their order, after the timestamp.
        Assert.Equal("Timestamp,ROLL,PITCH,YAW", File.ReadLines(file).First());

        var player = new DataPlayer();
        Assert.True(await player.LoadPlaybackFile(file));
        var played = new BlockingCollection<DataRecord>();
        player.DataPlayback += (s, r) => played.Add(r);
        player.StartPlayback(100);
        var records = Enumerable.Range(0, 3).Select(_ => { Assert.True(played.TryTake(out var r, 2000)); return r; }).ToList();
        Assert.Equal(new[] { 0.0, 1, 2 }, records.Select(r => r.ChannelData["ROLL"]));
        Assert.Equal(new[] { 0.0, -0.25, -0.5 }, records.Select(r => r.ChannelData["YAW"]));
        Assert.All(records, r => Assert.Equal(Names, r.ChannelData.Keys));
        Assert.All(records, r => Assert.True(double.IsNaN(r.ChannelData["PITCH"])));   // not in the samples
        // Millisecond steps survive the file: the third sample is 20 ms after the first.
        Assert.Equal(start.AddMilliseconds(20), records[2].Timestamp);
        player.Dispose();
    }
}
