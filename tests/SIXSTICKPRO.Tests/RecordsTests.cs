using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using NAudio.Dsp;
using NAudio.Wave;
using SIXSTICKPRO;
using Xunit;

/// <summary>Recording and replay, the FFT chart, the profile upload, run from the main window.</summary>
[Collection("main window")]
public class RecordsTests
{
    readonly MainWindow w;

    public RecordsTests(MainWindow window)
    {
        w = window;
    }

    /// <summary>
    /// bin / 64 cycles per sample lands in that bin of a 64-point transform. 128 samples fill two
    /// windows.
    /// </summary>
    static float[] Sine(int bin, int count) => Enumerable.Range(0, count).Select(i => (float)(100 * Math.Sin(2 * Math.PI * bin * i / 64))).ToArray();

    /// <summary>
    /// Bins 1 to 31, skipping the constant bin 0. The bin with the largest magnitude wins.
    /// </summary>
    static int Peak(double[] magnitudes) => Enumerable.Range(1, 31).OrderByDescending(i => magnitudes[i]).First();

    [Fact]
    public void A_recording_of_a_few_ticks_replays_into_the_same_inputs_and_logs_status_lines()
    {
        w.Attitude(20, 2, 90);
        w.Form.start_record();
        Thread.Sleep(300);
        // Both recorders stop, and the 100 ms lets the files close before they are read.
        w.Form.recoder.Stop_Recoder();
        w.Form.recoder.Stop_Game_Recoder();
        Thread.Sleep(100);
        string mpx = Directory.GetFiles(Path.Combine(w.Folder, "MPX_FILE"), "*.MPX").OrderBy(f => f).Last();
        byte[] frames = File.ReadAllBytes(mpx);
        // Frames are 60 bytes long: at least five, so 300 bytes, and no partial frame.
        Assert.True(frames.Length >= 5 * 60 && frames.Length % 60 == 0);
        string[] log = File.ReadAllLines(Path.ChangeExtension(mpx, ".csv"));
        Assert.StartsWith("time,roll,pitch,yaw", log[0]);
        Assert.Contains(",20.000,2.000,90.000,", log[1]);
        Assert.EndsWith(",XPLANE", log[1]);

        // The live roll goes to -20 first, so the replayed 20 cannot be mistaken for the game's
        // input.
        w.Attitude(-20);
        w.Form.BeginInvoke(new Action(() => w.Button("回放").PerformClick()));
        w.AnswerFileDialog(mpx);
        Poll.Until(() => w.Form.v2.input_roll == 20 && w.Form.v2.input_pitch == 2 && w.Form.v2.input_yaw == 90);
        Poll.Until(() => !w.Form.replaying);

        // 回放 again after the replay ended, the dialog cancelled: the game drives the inputs again
        w.Form.BeginInvoke(new Action(() => w.Button("回放").PerformClick()));
        w.AnswerFileDialog(null);
        Thread.Sleep(200);
        Assert.False(w.Form.replaying);
        // Attitude polls until input_roll is -5, so this only passes if the game drives the inputs
        // again.
        w.Attitude(-5);
    }

    [Fact]
    public void The_fft_chart_shows_a_fed_sine_with_its_peak_in_its_bin()
    {
        C_CHART chart = null;
        w.Ui(() => { chart = new C_CHART(); chart.Show(); });
        try
        {
            var series = ((Chart)typeof(C_CHART).GetField("chart1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart)).Series[0];
            foreach (float sample in Sine(8, 128)) w.Form.recoder.set_fft_fifo(sample);
            Poll.Until(() => Peak(series.Points.Select(p => p.YValues[0]).ToArray()) == 8);
            // 32 points: half of the 64-point transform.
            Assert.Equal(32, series.Points.Count);
        }
        finally
        {
            w.Ui(chart.Close);
        }
    }

    [Fact]
    public void The_profile_upload_posts_the_multipart_body()
    {
        using (var server = new HttpCatcher())
        {
            // http_proxy sends the client's requests through the catcher, so the POST is captured
            // with its full URL.
            Environment.SetEnvironmentVariable("http_proxy", server.Proxy);
            w.Form.v2.save_file("XPLANE");
            w.Ui(() => w.Button("上传增益文件").PerformClick());
            string post = server.Next();
            Assert.StartsWith("POST http://updates.example/P2PSPEAK/binup.php", post);
            Assert.Contains("Content-Disposition: form-data; name=\"folderName\"\r\n\r\nXPLANE\r\n", post);
            Assert.Contains("name=\"binFile\"; filename=\"XPLANE.bin\"", post);
            Assert.Contains("multipart/form-data; boundary=", post);
        }
    }

    /// <summary>
    /// Static and free of captures so DoCallBack can run it in the other domain. The folder comes
    /// as domain data because statics are per domain.
    /// </summary>
    public static void Crash()
    {
        Environment.CurrentDirectory = (string)AppDomain.CurrentDomain.GetData("folder");
        MethodInfo handler = typeof(Form1).Assembly.GetType("SIXSTICKPRO.Program").GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
        handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("tick lost")) });
    }

    [Fact]
    public void An_exception_from_the_ui_thread_is_appended_to_ErrorLog_and_posted()
    {
        using (var server = new HttpCatcher())
        {
            Environment.SetEnvironmentVariable("http_proxy", server.Proxy);
            string folder = Path.Combine(w.Folder, "crash");
            Directory.CreateDirectory(folder);
            // The handler must append: this line has to stay at the start.
            File.WriteAllText(Path.Combine(folder, "ErrorLog.txt"), "earlier\r\n");
            // the handler ends the application's message loops, so it runs in a domain of its own
            AppDomain domain = AppDomain.CreateDomain("crash", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("folder", folder);
            domain.DoCallBack(Crash);
            AppDomain.Unload(domain);
            Environment.CurrentDirectory = w.Folder;   // the process has one working directory
            string log = File.ReadAllText(Path.Combine(folder, "ErrorLog.txt"));
            Assert.StartsWith("earlier\r\n", log);
            Assert.Contains("错误信息: tick lost", log);
            string post = server.Next();
            Assert.StartsWith("POST http://errorlog.example/upload/ERROR.php", post);
            // The message travels URL-escaped in the posted body.
            Assert.Contains(Uri.EscapeDataString("tick lost"), post);
        }
    }
}

/// <summary>The rules recording, the chart and the engine sound rest on.</summary>
public class RecordRulesTests
{
    [Fact]
    public void Mpx_frames_are_read_by_their_header_and_length()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(new byte[] { 1, 2, 3, 4 });                                 // not a header: skipped
        writer.Write(new byte[] { 0x55, 0xAA, 0x01, 0x00 });                     // fixed frame
        // The length counts the whole frame: a 4-byte header, a 4-byte length and 13 floats give 4
        // + 4 + 52 = 60.
        writer.Write(60);
        for (int i = 0; i < 13; i++) writer.Write(i + 0.5f);
        writer.Write(new byte[] { 0x55, 0xAA, 0x01, 0x01 });                     // variable frame, 4 payload bytes
        // Variable frame: 4 + 4 + 4 payload bytes = 12.
        writer.Write(12);
        writer.Write(new byte[] { 9, 8, 7, 6 });
        writer.Write(new byte[] { 0x55, 0xAA, 0x01, 0x00 });                     // a fixed frame of the wrong length
        // 61 is not the fixed 60, so no third frame is read and -1 comes back.
        writer.Write(61);
        writer.Write(new byte[8]);
        var recoder = new FileRecoder { br = new BinaryReader(new MemoryStream(stream.ToArray())), sizeInBytes = stream.Length };
        Assert.Equal(1, recoder.Read_a_Frame());
        Assert.Equal(0.5f, BitConverter.ToSingle(recoder.FrameBlock1, 0));
        Assert.Equal(12.5f, BitConverter.ToSingle(recoder.FrameBlock13, 0));
        Assert.Equal(2, recoder.Read_a_Frame());
        Assert.Equal(new byte[] { 9, 8, 7, 6 }, recoder.PayloadBuffer);
        Assert.Equal(-1, recoder.Read_a_Frame());
    }

    [Fact]
    public void The_fft_window_is_computed_again_from_the_next_64_samples()
    {
        var recoder = new FileRecoder();
        foreach (float sample in Enumerable.Range(0, 64).Select(i => (float)Math.Sin(2 * Math.PI * 4 * i / 64))) recoder.set_fft_fifo(sample);
        foreach (float sample in Enumerable.Range(0, 64).Select(i => (float)Math.Sin(2 * Math.PI * 10 * i / 64))) recoder.set_fft_fifo(sample);
        // The peak sits at 10, not 4, so the second 64 samples replaced the first.
        Assert.Equal(10, Enumerable.Range(1, 31).OrderByDescending(i => recoder.fft_ret[i]).First());
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    [Fact]
    public void The_engine_synth_keeps_up_with_playback_and_raises_the_pitch_with_the_rpm()
    {
        // a tone of 8 samples a period at 44.1 kHz as the engine sample; the synthesis runs up to
        // the sound device's buffer
        string wav = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N") + ".wav");
        using (var writer = new WaveFileWriter(wav, new WaveFormat(44100, 16, 1)))
            for (int i = 0; i < 44100; i++) writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * i / 8)));
        var synth = new SingleSampleEngineSynth { VehicleType = 1 };
        var sample = new AudioFileReader(wav);
        var buffer = new BufferedWaveProvider(sample.WaveFormat) { BufferDuration = TimeSpan.FromSeconds(1) };
        Set(synth, "sourceSample", sample);
        Set(synth, "outputBuffer", buffer);
        Set(synth, "lowPassFilter", BiQuadFilter.LowPassFilter(44100, 2000, 1));
        Set(synth, "highPassFilter", BiQuadFilter.HighPassFilter(44100, 100, 1));
        // SynthesisLoop is private and runs until the process ends, so it gets a background
        // thread.
        new Thread(() => typeof(SingleSampleEngineSynth).GetMethod("SynthesisLoop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(synth, null)) { IsBackground = true }.Start();
        Thread.Sleep(100);
        double Crossings(float rpm)
        {
            synth.SetTargetRpm(rpm);
            // Clear, let the new rpm take hold for 300 ms, clear again, then measure only the 200
            // ms made afterwards.
            buffer.ClearBuffer();
            Thread.Sleep(300);
            buffer.ClearBuffer();
            Thread.Sleep(200);
            Assert.True(buffer.BufferedDuration.TotalMilliseconds >= 150);   // 200 ms later, nearly as much is queued
            // AudioFileReader yields 32-bit float samples, 4 bytes each.
            float[] samples = new float[buffer.BufferedBytes / 4];
            byte[] bytes = new byte[samples.Length * 4];
            buffer.Read(bytes, 0, bytes.Length);
            Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
            Assert.True(samples.Length > 500);
            // Sign changes per sample grow with the pitch; the sample rate cancels in the high /
            // low ratio.
            return Enumerable.Range(1, samples.Length - 1).Count(i => Math.Sign(samples[i]) != Math.Sign(samples[i - 1])) / (double)samples.Length;
        }
        double low = Crossings(1500), high = Crossings(4500);
        Assert.InRange(high / low, 2, 4);   // three times the rpm, three times the pitch
        synth.VehicleType = 0;   // a car's engine
        low = Crossings(1500);
        high = Crossings(4500);
        Assert.InRange(high / low, 2, 4);
    }
}
