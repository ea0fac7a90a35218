using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;
using SIXSTICKPRO;
using Xunit;

/// <summary>The other motion sources, each started from the main window as a user picks it, its peer played here.</summary>
[Collection("main window")]
public class SourcesTests
{
    readonly MainWindow w;

    public SourcesTests(MainWindow window)
    {
        w = window;
    }

    /// <summary>
    /// Sources are started on the window's UI thread, as a pick in the window would be.
    /// </summary>
    void Start(string source, string arg) => w.Ui(() => w.Form.start_source(source, arg));

    void Back()
    {
        // This sets the source straight back to the game protocol. The 100 ms pause gives the
        // switch time to take hold before the next test.
        w.Form.source = "游戏协议";
        Thread.Sleep(100);
    }

    /// <summary>A V1 frame as the drone's radio sends it: header, length, CRC8, route, command, payload, CRC16.</summary>
    internal static byte[] V1(byte cmd_set, byte cmd_id, byte[] payload)
    {
        // The frame is header, length, CRC8, two route bytes, three zero bytes, command set and
        // id, payload, then CRC16, so its size is 11 + payload + 2. A one-byte payload makes a
        // 14-byte frame.
        int length = payload.Length + 13;
        byte[] frame = new byte[length];
        frame[0] = 0x55;
        frame[1] = (byte)length;
        // The length is 10 bits. Bits 8 and 9 go in the low two bits of byte 2, so a frame stays
        // under 1024 bytes.
        frame[2] = (byte)(((length >> 8) & 0x03) | 0x04);
        // CRC8 covers the first three bytes only.
        frame[3] = DroneLinkController.CRC8_MAXIM(frame, 3);
        frame[4] = 0x0E;
        frame[5] = 0x0A;
        frame[9] = cmd_set;
        frame[10] = cmd_id;
        payload.CopyTo(frame, 11);
        // CRC16 covers everything before it, payload included, so it is written last.
        DroneLinkController.CRC16_CCiTT(frame, length - 2).CopyTo(frame, length - 2);
        return frame;
    }

    /// <summary>Reads V1 frames from the device's end until one matches.</summary>
    static byte[] ReadFrame(Stream device, Func<byte[], bool> wanted)
    {
        var buffer = new List<byte>();
        DateTime end = DateTime.Now.AddSeconds(10);
        while (DateTime.Now < end)
        {
            // A read of -1 means no byte yet, and the loop retries until the 10 s deadline.
            int b = device.ReadByte();
            if (b < 0) continue;
            buffer.Add((byte)b);
            while (buffer.Count > 0 && buffer[0] != 0x55) buffer.RemoveAt(0);
            // Bytes 1 and 2 give the whole frame's length, so a frame is complete when the buffer
            // reaches it. The take-off frame is 14 + 0 * 256. Checksums are not checked here, and
            // frames the predicate rejects are dropped.
            if (buffer.Count >= 3 && buffer.Count == buffer[1] + (buffer[2] & 0x03) * 256)
            {
                byte[] frame = buffer.ToArray();
                buffer.Clear();
                if (wanted(frame)) return frame;
            }
        }
        throw new TimeoutException("no such frame from the drone link");
    }

    [Fact]
    public void Drone_link_frames_become_inputs_and_the_take_off_button_sends_its_frame()
    {
        using (FileStream device = w.Drone.Value.OpenDevice())
        {
            Start("无人机", w.Drone.Value.Port);
            // the radio pushes its attitude (03/44) every 20 ms: pitch, roll, yaw, height in tenths, LE
            byte[] osd = V1(0x03, 0x44, new short[] { 125, -40, 900, -30 }.SelectMany(BitConverter.GetBytes).ToArray());
            // noise: a frame whose checksum does not match, its values not to be taken
            byte[] bad = V1(0x03, 0x44, new short[] { 300, 300, 300, 300 }.SelectMany(BitConverter.GetBytes).ToArray());
            // Flipping the last byte breaks the CRC16, so these 300s must never reach the inputs.
            bad[bad.Length - 1] ^= 0xFF;
            bool pushing = true;
            // Good and bad frames go out every 20 ms until the finally stops the thread, which
            // happens before the device closes.
            new Thread(() => { while (pushing) { device.Write(osd, 0, osd.Length); device.Write(bad, 0, bad.Length); Thread.Sleep(20); } }) { IsBackground = true }.Start();
            try
            {
                // yaw and height are the frame's; pitch and roll are too, but once a drone's position push (03/43)
                // has started the link's smoothing timer, that timer steps them towards the frame's values
                Poll.Until(() => w.Form.v2.input_yaw == 90f && w.Form.v2.input_height == 3f && w.Form.v2.input_pitch > 0 && w.Form.v2.input_roll < 0);
                // Twenty looks 10 ms apart span about ten bad frames, and the raw yaw must stay at
                // the good frame's 900.
                for (int i = 0; i < 20; i++, Thread.Sleep(10)) Assert.Equal(900, w.Form.drone.dji_yaw);
                w.Ui(w.Button("起飞").PerformClick);
                // The take-off command is 03/2A with 1 as its first payload byte. Other frames
                // from the link are skipped.
                byte[] command = ReadFrame(device, f => f[9] == 0x03 && f[10] == 0x2A && f[11] == 0x01);
                Assert.Equal(new byte[] { 0x0A, 0x03 }, command.Skip(4).Take(2).ToArray());
            }
            finally
            {
                // Clearing the take-off request keeps the next test from starting with one
                // pending.
                w.Form.drone.one_key_take_off = 0;
                pushing = false;
                Back();
            }
        }
    }

    /// <summary>The drone's position push (03/43): longitude and latitude in radians, flags at 32 (bit 3: motors on).</summary>
    static byte[] Osd(double longitude, double latitude, byte flags)
    {
        // Longitude sits at 0 and latitude at 8, as little-endian doubles, and the rest stays
        // zero. For example, 113.90 degrees goes out as about 1.988 radians.
        var payload = new byte[40];
        BitConverter.GetBytes(longitude * Math.PI / 180).CopyTo(payload, 0);
        BitConverter.GetBytes(latitude * Math.PI / 180).CopyTo(payload, 8);
        payload[32] = flags;
        return V1(0x03, 0x43, payload);
    }

    [Fact]
    public void An_autopilot_tour_asks_for_the_motors_then_flies_from_the_drones_home()
    {
        using (FileStream device = w.Drone.Value.OpenDevice())
        {
            Start("无人机", w.Drone.Value.Port);   // the autopilot's positions come from the drone link
            int port = w.Form.cfg.TARGET_SEND_PORT[0];
            Start("自动驾驶", port.ToString());
            byte motors = 0;
            bool pushing = true;
            // The thread reads motors on every push, so setting it later changes the next frames.
            new Thread(() => { while (pushing) { byte[] osd = Osd(113.90, 22.50, motors); device.Write(osd, 0, osd.Length); Thread.Sleep(20); } }) { IsBackground = true }.Start();
            try
            {
                using (var planner = new UdpPeer())
                {
                    // Status replies are 5 bytes with type 3 at byte 1. Other datagrams among the
                    // next 50 are skipped, and each wait gives up after 5 s.
                    byte[] Status() => Enumerable.Range(0, 50).Select(i => planner.Next()).First(f => f.Length == 5 && f[1] == 3);
                    // The last byte asks for the tour. The reply echoes it when accepted and
                    // carries 0 when refused.
                    byte[] tour = { 0x55, 3, 1, 0, 2 };
                    planner.Send(port, tour);
                    Assert.Equal(new byte[] { 0x55, 3, 1, 0, 0 }, Status());   // no route yet: refused

                    // The header is followed by two waypoints of four doubles each: longitude,
                    // latitude, 30, and 0 or 90. That makes 4 + 64 = 68 bytes.
                    byte[] mission = new byte[] { 0x55, 1, 2, 0 }
                        .Concat(new[] { 113.90, 22.50, 30, 0, 113.91, 22.51, 30, 90 }.SelectMany(BitConverter.GetBytes)).ToArray();
                    planner.Send(port, mission);
                    // Waiting for the reply keeps the count from being read before the mission is
                    // taken in.
                    Status();
                    Assert.Equal(2, w.Form.auto.list_mark.Count);
                    planner.Send(port, tour);
                    Assert.Equal(2, Status()[4]);
                    Poll.Until(() => w.Form.drone.one_key_take_off == 1);   // motors off: it asks for them
                    Poll.Until(() => Math.Abs(w.Form.drone.dji_longtitude - 113.90) < 1e-6);   // the drone link has its position
                    // Reports sent before the link had the position are dropped, so the one read
                    // next is fresh.
                    Thread.Sleep(100);
                    planner.Drain();
                    // Reports are 68 bytes: a 4-byte header, with home longitude at 36 and
                    // latitude at 44.
                    byte[] report = Enumerable.Range(0, 50).Select(i => planner.Next()).First(f => f.Length == 68);
                    Assert.Equal(new byte[] { 0x55, 4, 2, 0 }, report.Take(4).ToArray());
                    Assert.Equal(113.90, BitConverter.ToDouble(report, 36), 6);   // home: where the drone stands with its motors off
                    Assert.Equal(22.50, BitConverter.ToDouble(report, 44), 6);

                    // Setting bit 3 turns the motors on.
                    motors = 0x08;
                    // Channels rest at 1024. Any of the first four moving off it means the tour
                    // flies.
                    Poll.Until(() => w.Form.drone.dji_channel.Take(4).Any(c => c != 1024));   // the tour flies
                }
            }
            finally
            {
                // The pushes stop first, then both one-key requests the autopilot may have raised
                // are cleared.
                pushing = false;
                Back();
                w.Form.drone.one_key_take_off = 0;
                w.Form.drone.one_key_go_landing = 0;
            }
        }
    }

    [Fact]
    public void The_flight_simulators_values_reach_the_inputs_through_the_window_message()
    {
        SimConnect.Variables["PLANE BANK DEGREES"] = 12.5;
        SimConnect.Variables["PLANE PITCH DEGREES"] = -3;
        SimConnect.Variables["PLANE ALTITUDE"] = 1503;
        SimConnect.Variables["GROUND ALTITUDE"] = 1000;
        SimConnect.Variables["ON ANY RUNWAY"] = 1;   // motion starts after the aircraft has stood still on a runway
        SimConnect.Variables["GPS GROUND SPEED"] = 40;   // rolling: not yet
        SimConnect.Running = true;
        try
        {
            Start("飞行模拟", "");
            // The counter grows by 11 a round, so this waits for 1500 rounds (16,500) while the
            // aircraft still rolls. The enable flag must stay 0 throughout.
            Poll.Until(() => w.Form.flight.msfs_get_data_cnt > 11 * 1500, 30);
            Assert.Equal(0, w.Form.flight.enabele);
            Assert.Equal(0, w.Form.v2.input_roll);
            SimConnect.Variables["GPS GROUND SPEED"] = 0;
            // The count at standstill is the point the later assertion measures from.
            uint stopped = w.Form.flight.msfs_get_data_cnt;
            // Roll and pitch arrive with their signs flipped: bank 12.5 reads as roll -12.5, and
            // pitch -3 reads as 3.
            Poll.Until(() => w.Form.v2.input_roll == -12.5f && w.Form.v2.input_pitch == 3f && w.Form.v2.input_height == 500f, 30);
            Assert.True(w.Form.flight.msfs_get_data_cnt - stopped > 11 * 1000);   // a thousand rounds standing still
            Assert.Equal(1, w.Form.flight.msfs_connect);
        }
        finally
        {
            // Running is static and would outlive this test.
            SimConnect.Running = false;
            Back();
        }
    }

    [Fact]
    public void A_ride_simulators_reply_gives_the_attitude()
    {
        // Port 0 lets the OS pick a free port, and the source is pointed at it below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var server = new Thread(() =>
        {
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    // NoDelay lets the first half of a reply go out before the second is written.
                    client.NoDelay = true;
                    // Each request is 10 bytes starting with 'N'. Anything else, or a short read,
                    // ends the server.
                    byte[] request = new byte[10];
                    byte[] ok = { 0x4E, 0, 1, 0, 0, 0, 0, 0, 0, 0x4C };   // a reply without data
                    byte[] reply = new byte[86];   // 'N', type, request id, data size 76, data, 'L'
                    reply[0] = 0x4E;
                    reply[8] = 76;
                    reply[85] = 0x4C;
                    // A unit quaternion for angle a about x is (sin a/2, 0, 0, cos a/2). Fifteen
                    // degrees gives about 0.259 and 0.966, which reads as 30.
                    double half = 15 * Math.PI / 180;   // 30 degrees about x: pitch
                    // Speed 12 goes at 41, the quaternion x, y, z, w at 57 to 69, then 0.1, 1 and
                    // 0.3.
                    float[] values = { 12, (float)Math.Sin(half), 0, 0, (float)Math.Cos(half), 0.1f, 1, 0.3f };
                    int[] at = { 41, 57, 61, 65, 69, 73, 77, 81 };
                    for (int i = 0; i < values.Length; i++)
                        BitConverter.GetBytes(values[i]).Reverse().ToArray().CopyTo(reply, at[i]);
                    while (stream.Read(request, 0, 10) == 10 && request[0] == 0x4E)
                    {
                        stream.Write(ok, 0, ok.Length);
                        stream.Write(reply, 0, 45);   // TCP may hand a reply over in pieces
                        Thread.Sleep(5);
                        stream.Write(reply, 45, 41);
                    }
                }
            }
            catch (IOException) { }
        }) { IsBackground = true };
        server.Start();
        try
        {
            Start("过山车", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Poll.Until(() => Math.Abs(w.Form.v2.input_pitch - 30) < 0.5f && w.Form.v2.input_fspeed == 12 && w.Form.v2.input_height == 5);
            Assert.Equal(0, w.Form.v2.input_roll, 2);
            Assert.Equal(0.3f, w.Form.v2.input_faccel);
        }
        finally
        {
            Back();
            w.Form.coaster.Stop();
            // Closing the connection ends the server thread through the caught IOException.
            listener.Stop();
        }
    }

    [Fact]
    public void The_shipped_motion_script_moves_roll_at_its_second_and_ends_level()
    {
        string path = Path.Combine(MainWindow.Sources, "运动脚本.txt");
        // The clock starts before the script, so the wait below counts from its launch.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Start("运动脚本", path);
        try
        {
            // At 0.7 s roll has not moved yet.
            Thread.Sleep(700);
            Assert.Equal(0, w.Form.v2.input_roll, 1);
            Poll.Until(() => w.Form.v2.input_roll > 5, 3);
            // The last task ends at 8 s, and waiting to 8.5 s leaves half a second of margin.
            // Math.Max keeps the sleep from going negative if that time has already passed.
            Thread.Sleep(Math.Max(0, 8500 - (int)clock.ElapsedMilliseconds));   // its last task runs from 6 s for 2 s
            Func<bool> level = () => new[] { w.Form.v2.input_roll, w.Form.v2.input_pitch, w.Form.v2.input_yaw }.All(a => Math.Abs(a) < 0.5);
            Poll.Until(level, 5);
            float[] settled = w.Form.v2.real_stick_length_target_tmp.ToArray();   // what ipc_length_target serves
            // Ten checks 200 ms apart keep the motion level and settled for 2 s.
            for (int k = 0; k < 10; k++, Thread.Sleep(200))
            {
                Assert.True(level());
                Assert.Equal(settled, w.Form.v2.real_stick_length_target_tmp, (a, b) => Math.Abs(a - b) < 0.5);   // and stay
            }
        }
        finally
        {
            Back();
        }
    }

    [Fact]
    public void Screen_vision_follows_a_bright_region_on_the_screen()
    {
        Form screen = null;
        Panel bright = null;
        w.Ui(() =>
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // A dark full-screen window that stays on top, with a 200 by 120 white panel in its
            // middle, gives the source one bright region.
            screen = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = bounds, BackColor = Color.FromArgb(40, 40, 40), TopMost = true };
            bright = new Panel { BackColor = Color.White, Bounds = new Rectangle(bounds.Width / 2 - 100, bounds.Height / 2 - 60, 200, 120) };
            screen.Controls.Add(bright);
            screen.Show();
        });
        try
        {
            // Half a second lets the window paint before the source starts, and one more second
            // lets the source find the panel where it is.
            Thread.Sleep(500);
            Start("屏幕识别", "");
            Thread.Sleep(1000);
            // Moving 300 right and 200 up must read as roll below -1 and pitch above 1.
            w.Ui(() => bright.Location = new Point(bright.Left + 300, bright.Top - 200));
            Poll.Until(() => w.Form.v2.input_roll < -1 && w.Form.v2.input_pitch > 1);
        }
        finally
        {
            Back();
            // The form was made on the UI thread, so it is closed there too.
            w.Ui(screen.Close);
        }
    }

    [Fact]
    public void A_python_script_started_from_the_window_sends_its_frame()
    {
        using (var listener = new UdpPeer())
        {
            string script = Path.Combine(w.Folder, "send.py");
            // The expected text formats yaw and flag with three decimals, as the script sends
            // them.
            File.WriteAllText(script, $"set_remote_start('127.0.0.1', {listener.Port})\nsend_frame('yaw ' + py_get_yaw() + ' flag ' + py_get_flag())\n");
            Start("Python脚本", script);
            // The script gets up to 20 s to run.
            Assert.Equal("yaw " + w.Form.v2.input_yaw.ToString("F3") + " flag " + w.Form.recoder.need_windows_change.ToString("F3"), listener.NextText(20000));
            // There is no Back here, because the source is expected to return to the game protocol
            // by itself once the script ends.
            Assert.Equal("游戏协议", w.Form.source);
        }
    }
}

/// <summary>The rules the other sources rest on.</summary>
public class SourceRulesTests
{
    [Fact]
    public void V1_checksums_match_their_reference_values_and_check_out_over_a_whole_frame()
    {
        byte[] digits = System.Text.Encoding.ASCII.GetBytes("123456789");
        Assert.Equal(0xFB, DroneLinkController.CRC8_MAXIM(digits, 9));
        Assert.Equal(new byte[] { 0x09, 0x71 }, DroneLinkController.CRC16_CCiTT(digits, 9));
        byte[] frame = SourcesTests.V1(0x03, 0x2A, new byte[] { 1 });
        // A CRC appended to its data checks to zero. CRC8 over bytes 0 to 3 takes in its own byte,
        // and CRC16 over the whole frame gives two zero bytes.
        Assert.Equal(0, DroneLinkController.CRC8_MAXIM(frame, 4));
        Assert.Equal(new byte[2], DroneLinkController.CRC16_CCiTT(frame, frame.Length));
    }

    [Fact]
    public void The_script_parser_reads_the_start_and_each_axis_and_needs_a_start()
    {
        // One minute 30 seconds reads as 90000 ms. Roll is not named, so its duration stays 0.
        var result = Motion_Timer.VideoCommandParser.ParseVideoCommand("视频开始后1分30秒，pitch转动5.5度，持续2秒，yaw转动5度，持续1秒");
        Assert.Equal(90000, result.StartTimeMs);
        Assert.Equal(5.5f, result.PitchAngle);
        Assert.Equal(2000, result.PitchDurationMs);
        Assert.Equal(1000, result.YawDurationMs);
        Assert.Equal(0, result.RollDurationMs);
        // Without a start time the line is refused.
        Assert.Throws<ArgumentException>(() => Motion_Timer.VideoCommandParser.ParseVideoCommand("roll转动15度，持续3秒"));
    }

    [Fact]
    public void A_quaternion_turns_into_roll_pitch_and_yaw()
    {
        float Half(double degrees) => (float)Math.Sin(degrees * Math.PI / 360);
        float Cos(double degrees) => (float)Math.Cos(degrees * Math.PI / 360);
        // Half and Cos give the sine and cosine of half the angle. Ninety degrees about y is (0,
        // 0.707, 0, 0.707), which reads as yaw 90.
        NOLIMITS.QuaternionToEuler_Convert(0, Half(90), 0, Cos(90), out float roll, out float pitch, out float yaw);
        Assert.Equal(90, yaw, 3);
        // roll about z is taken from level at 180 and quartered: 170 reads as -2.5
        NOLIMITS.QuaternionToEuler_Convert(0, 0, Half(170), Cos(170), out roll, out pitch, out yaw);
        Assert.Equal(-2.5f, roll, 3);
    }
}
