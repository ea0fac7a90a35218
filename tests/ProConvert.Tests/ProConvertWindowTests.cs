using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using StewartPlat;
using ProConvert;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One Form1 behind the licence check, as Program starts it with a count, on its own UI thread.</summary>
public sealed class ProConvertWindow : IDisposable
{
    public readonly UdpPeer Board = new UdpPeer(7408);   // plat.xml DriverEx
    public readonly UdpPeer Forward = new UdpPeer(9900); // appset udp转发端口
    public readonly UdpPeer Game = new UdpPeer();
    public readonly SerialPair Gyro = new SerialPair("/dev/ttyUSB90", "/tmp/ttyUSB90-device"); // 陀螺仪.xml
    public const int ServicePort = 9801;                 // appset udp服务端口
    public readonly byte[] StartFrame;
    public Form1 Form;

    public ProConvertWindow()
    {
        // The start script sends its frame while the window opens, so the board is read before
        // waiting for Shown.
        var shown = Open(f => Form = f);
        StartFrame = Board.Next(15000);
        Assert.True(shown.Wait(15000));
    }

    /// <summary>Runs a Form1 on its own UI thread; the event is set when it is shown.</summary>
    public static ManualResetEventSlim Open(Action<Form1> made)
    {
        var shown = new ManualResetEventSlim();
        // STA thread with its own message loop; background, so it never keeps the test process
        // alive.
        var ui = new Thread(() =>
        {
            var form = new Form1(5);
            made(form);
            // Hooked after made(form), so the caller already holds the form when Shown fires.
            form.Shown += (s, e) => shown.Set();
            Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        return shown;
    }

    /// <summary>
    /// Form1's controls and handlers are private, so they are reached by reflection.
    /// </summary>
    public object Field(string name) =>
        typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

    /// <summary>
    /// Read on the UI thread through Invoke, as Windows Forms controls require.
    /// </summary>
    public string Text(string name) => (string)Form.Invoke(new Func<string>(() => (string)Field(name).GetType().GetProperty("Text").GetValue(Field(name))));

    public object Call(string method, params object[] args) => Form.Invoke(new Func<object>(() =>
        typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args)));

    public string Command(string text)
    {
        // Stale replies are dropped first, so the text read is the answer to this command.
        Game.Drain();
        Game.Send(ServicePort, text);
        return Game.NextText();
    }

    public void Dispose()
    {
        // Close must run on the form's own thread.
        Form.Invoke(new Action(Form.Close));
        Board.Dispose();
        Forward.Dispose();
        Game.Dispose();
        Gyro.Dispose();
    }
}

/// <summary>
/// All tests share one window and its fixed ports, which is also why test parallelization is off.
/// </summary>
public class ProConvertWindowTests : IClassFixture<ProConvertWindow>
{
    readonly ProConvertWindow w;

    public ProConvertWindowTests(ProConvertWindow window)
    {
        w = window;
        // Frames left over from an earlier test are dropped.
        w.Board.Drain();
        w.Forward.Drain();
    }

    /// <summary>
    /// A board frame is 50 bytes starting 0x55 0xAA; the six leg targets are big-endian ints from
    /// byte 20, four bytes apart.
    /// </summary>
    static int[] Pulses(byte[] frame)
    {
        Assert.Equal(0x55, frame[0]);
        Assert.Equal(0xAA, frame[1]);
        Assert.Equal(0x14, frame[4]);
        Assert.Equal(1, frame[7]);
        Assert.Equal(50, frame.Length);
        return Enumerable.Range(0, 6).Select(i => BigEndian(frame, 20 + 4 * i)).ToArray();
    }

    static int BigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

    /// <summary>
    /// 3000 pulses per millimetre of leg length, rounded: a 100 mm leg gives 300000.
    /// </summary>
    static int[] Expected(params double[] pose) =>
        Algo.Get6dof(Platform.Current.Parameter, pose).Select(mm => (int)Math.Round(3000 * mm)).ToArray();

    [Fact]
    public void Start_script_sends_the_neutral_pose_to_the_board()
    {
        Assert.Equal(Enumerable.Repeat(300000, 6), Pulses(w.StartFrame));
        Assert.Equal(1, BigEndian(w.StartFrame, 12));
        // Bytes 16 to 19 carry the move time; the start script uses 50.
        Assert.Equal(50, BigEndian(w.StartFrame, 16));
    }

    [Fact]
    public void Udp_command_runs_is_answered_forwarded_and_shown()
    {
        string reply = w.Command("A6 0 5 0 0 0 0");
        Assert.Matches(@"^\d+:ok\r\n$", reply);
        string forwarded;
        do forwarded = Encoding.Default.GetString(w.Forward.Next()); // packets of earlier tests may still arrive
        while (forwarded != "A6 0 5 0 0 0 0" && w.Forward.Received.Count > 0);
        Assert.Equal("A6 0 5 0 0 0 0", forwarded);
        int[] legs = Pulses(w.Board.Next());
        Assert.Equal(Expected(0, 5, 0, 0, 0, 0), legs);
        // The pose moves the legs unevenly, so a frame repeating one value fails here.
        Assert.NotEqual(legs[0], legs[2]);
        // N2 in the current culture, as the form formats it.
        Poll.Until(() => w.Text("txtry") == 5.0.ToString("N2"));

        int errors = int.Parse(w.Text("lblerrcnt"));
        Assert.Matches(@"^\d+:err\r\n$", w.Command("XYZ 1 2"));
        // An unknown verb is answered err and adds exactly one to the error counter.
        Poll.Until(() => int.Parse(w.Text("lblerrcnt")) == errors + 1);
    }

    [Fact]
    public void Hash_command_runs_the_named_script_only_inside_the_script_folder()
    {
        Assert.EndsWith(":ok\r\n", w.Command("#启动"));
        Assert.Equal(Enumerable.Repeat(300000, 6), Pulses(w.Board.Next()));
        // A name leading out of the script folder is refused.
        Assert.EndsWith(":err\r\n", w.Command("#../配置/plat"));
    }

    [Fact]
    public void At_command_goes_to_the_platform_and_stop_holds_it_until_start()
    {
        Assert.EndsWith(":ok\r\n", w.Command("@A6:0,0,0,0,0,3#"));
        Assert.Equal(Expected(0, 0, 0, 0, 0, 3), Pulses(w.Board.Next()));

        w.Command("@stop#");
        // After @stop every platform command is refused until @start.
        Assert.EndsWith(":err\r\n", w.Command("@A6:0,0,0,0,0,3#"));
        w.Command("@start#");
        w.Command("@A6:0,0,45,0,0,0#");
        // 45 on the third axis comes out held at 30.
        Assert.Equal(Expected(0, 0, 30, 0, 0, 0), Pulses(w.Board.Next()));
    }

    [Fact]
    public void Script_verbs_move_by_pose_length_and_time()
    {
        var me = Executor.My;
        // C6M gives six leg lengths in mm with the move time last, L sets every leg to 1 mm, and
        // RST sends all legs to zero over 3000.
        Assert.True(me.ExecuteScript("C6M 10 20 30 40 50 60 400\nTM 0\nL 1 1 1 1 1 1\nRST"));
        byte[] c6m = w.Board.Next();
        Assert.Equal(new[] { 30000, 60000, 90000, 120000, 150000, 180000 }, Pulses(c6m));
        Assert.Equal(400, BigEndian(c6m, 16));
        Assert.Equal(Enumerable.Repeat(3000, 6), Pulses(w.Board.Next()));
        byte[] rst = w.Board.Next();
        Assert.Equal(new int[6], Pulses(rst));
        Assert.Equal(3000, BigEndian(rst, 16));
    }

    [Fact]
    public void Xplane_and_dcs_packets_become_poses()
    {
        try
        {
            Executor.数据协议 = ProtocalEnum.xplane;
            // "DATA", one byte left zero, then one 36-byte record: an int index followed by eight
            // floats.
            var data = new byte[5 + 36];
            Encoding.ASCII.GetBytes("DATA").CopyTo(data, 0);
            BitConverter.GetBytes(17).CopyTo(data, 5);
            BitConverter.GetBytes(4f).CopyTo(data, 9);
            BitConverter.GetBytes(-3f).CopyTo(data, 13);
            w.Game.Send(ProConvertWindow.ServicePort, data);
            // The record's first two floats become the first two pose values.
            Assert.Equal(Expected(4, -3, 0, 0, 0, 0), Pulses(w.Board.Next()));
            Poll.Until(() => w.Text("txtrx") == 4.0.ToString("N2") && w.Text("txtry") == (-3.0).ToString("N2"));

            Executor.数据协议 = ProtocalEnum.dcs;
            w.Game.Send(ProConvertWindow.ServicePort, ":1=2,1,0,0,0,6,");
            // Of the six values after the equals sign, the sixth lands on the third axis.
            Assert.Equal(Expected(2, 1, 6, 0, 0, 0), Pulses(w.Board.Next()));
        }
        finally { Executor.数据协议 = ProtocalEnum.默认; }
    }

    [Fact]
    public void A_script_with_crlf_line_ends_runs_its_lines_and_nothing_between_them()
    {
        int errors = 0;
        EventHandler error = (s, e) => errors++;
        Executor.My.ExecuteErr += error;
        try
        {
            // Neither \r nor the empty text after the last \n may run as a command.
            Executor.My.ExecuteScript("A6 0 3 0 0 0 0\r\nA6 0 0 0 0 0 0\r\n");
            Assert.Equal(Expected(0, 3, 0, 0, 0, 0), Pulses(w.Board.Next()));
            Assert.Equal(Expected(0, 0, 0, 0, 0, 0), Pulses(w.Board.Next()));
            // Long enough for a stray command to fail and raise ExecuteErr.
            Thread.Sleep(3 * Platform.Current.MoveTime + 200);
            Assert.Equal(0, errors);
        }
        finally
        {
            Executor.My.ExecuteErr -= error;
        }
    }

    [Fact]
    public void A_board_reply_raises_the_response_event()
    {
        byte[] got = null;
        EventHandler h = (s, e) => got = (byte[])s;
        Platform.Current.ResponseEvent += h;
        try
        {
            // Sent to 8411; the event's sender must be these exact bytes.
            var reply = new byte[] { 0x55, 0xAA, 0, 0, 0x14, 0x02, 0, 1, 0xFF, 0xFF, 0, 0 };
            w.Game.Send(8411, reply);
            Poll.Until(() => got != null);
            Assert.Equal(reply, got);
        }
        finally { Platform.Current.ResponseEvent -= h; }
    }

    [Fact]
    public void Gyro_frame_on_the_serial_port_becomes_the_platform_command()
    {
        w.Call("cmbport_SelectedIndexChanged", null, EventArgs.Empty);   // the user picks the open port again
        var frame = new byte[11];
        frame[0] = 0x55; frame[1] = 0x53;
        BitConverter.GetBytes((short)(-1820)).CopyTo(frame, 4); // rx = +10 degrees
        BitConverter.GetBytes((short)910).CopyTo(frame, 6);     // ry = +5 degrees
        // The checksum is the low byte of the sum of the first ten bytes.
        frame[10] = (byte)frame.Take(10).Sum(b => b);
        using (var device = w.Gyro.OpenDevice())
            device.Write(frame, 0, frame.Length);
        // 陀螺仪.xml: Rx and Ry enabled, not reversed, height 50 (clamped to Z 10)
        Assert.Equal(Expected(10, 910 / 32768.0 * 180, 0, 0, 0, 10), Pulses(w.Board.Next()));
        Poll.Until(() => w.Text("lblrx") == 10.0.ToString("N2"));
    }

    [Fact]
    public void Action_file_loads_into_the_grid_and_its_rows_drive_the_platform()
    {
        string act = Path.Combine(Path.GetTempPath(), "pc_test.act"), xml = Path.Combine(Path.GetTempPath(), "pc_test.xml");
        // T100 makes the total time 100 ms and I50 the row step 50 ms; each further line is one
        // row of six values.
        File.WriteAllLines(act, new[] { "T100", "I50", "10-20-30-40-50-60", "1-2-3-4-5-6" });
        Assert.True(new ActFile2(act).Savexml(xml));
        var grid = (DataGridView)w.Field("grid");
        // The .act file and the xml saved from it must load alike.
        foreach (string file in new[] { act, xml })
        {
            w.Call("loadfile", file);
            Assert.Equal(2, (int)w.Form.Invoke(new Func<int>(() => grid.Rows.Count)));
            var loaded = (ActFile2)w.Field("curactfile");
            Assert.Equal(TimeSpan.FromMilliseconds(50), loaded.actdata.Rows[1]["时间"]);
            Assert.Equal(TimeSpan.FromMilliseconds(100), loaded.Timelen);
            loaded.seteffect(0, 7);
            Assert.Equal(new byte[] { 10, 20, 30, 40, 50, 60, 7 }, loaded.getdata6(0));
            // The three-axis form keeps the first three values and the effect byte.
            Assert.Equal(new byte[] { 10, 20, 30, 7 }, loaded.getdata3(0));
        }
        w.Call("lblcnt_Click", null, EventArgs.Empty);
        Assert.EndsWith(":ok\r\n", w.Command("@C6:10,20,30,40,50,60#"));
        Assert.Equal(new[] { 30000, 60000, 90000, 120000, 150000, 180000 }, Pulses(w.Board.Next()));
        Assert.EndsWith(":ok\r\n", w.Command("@C6:1,2,3,4,5,6#"));
        Assert.Equal(new[] { 3000, 6000, 9000, 12000, 15000, 18000 }, Pulses(w.Board.Next()));
        // The second command matches row 1, which is expected to end up selected.
        Poll.Until(() => (bool)w.Form.Invoke(new Func<bool>(() => grid.Rows[1].Selected)));
    }

    [Fact]
    public void A_bad_command_is_answered_err_and_counted_once_and_a_foreign_sender_gets_err()
    {
        int errors = int.Parse(w.Text("lblerrcnt"));
        Assert.EndsWith(":err\r\n", w.Command("@A6:abc#"));
        Assert.EndsWith(":err\r\n", w.Command("@A3:1,2#"));
        Poll.Until(() => int.Parse(w.Text("lblerrcnt")) == errors + 2);
        // The pause shows the two errors are counted once each and not again later.
        Thread.Sleep(300);
        Assert.Equal(errors + 2, int.Parse(w.Text("lblerrcnt")));

        Assert.EndsWith(":ok\r\n", w.Command("@A6:0,0,0,0,0,2#"));
        w.Board.Next();
        w.Forward.Drain();
        using (var stranger = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.2"), 0)))
        {
            stranger.Client.ReceiveTimeout = 5000;
            byte[] cmd = Encoding.Default.GetBytes("@A6:0,0,0,0,0,4#");
            stranger.Send(cmd, cmd.Length, "127.0.0.1", ProConvertWindow.ServicePort);
            var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            Assert.EndsWith(":err\r\n", Encoding.Default.GetString(stranger.Receive(ref from)));
        }
        Assert.Throws<TimeoutException>(() => w.Board.Next(500));
        Assert.Throws<TimeoutException>(() => w.Forward.Next(100));
    }

    [Fact]
    public void Closing_runs_the_end_script()
    {
        // Called directly, so the end script runs while the shared window stays open.
        w.Call("Form1_FormClosing", w.Form, new FormClosingEventArgs(CloseReason.UserClosing, false));
        byte[] rst = w.Board.Next();
        Assert.Equal(new int[6], Pulses(rst));
        // The end script sends every leg to zero over 3000.
        Assert.Equal(3000, BigEndian(rst, 16));
    }
}
