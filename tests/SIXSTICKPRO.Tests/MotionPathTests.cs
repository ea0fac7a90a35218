using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SIXSTICKPRO;
using Xunit;

/// <summary>
/// The main window as a try runs it behind the licence check: constructed with the launcher's
/// X-Plane arguments in a folder holding the shipped display_cfg.txt and Protocl_cfg.txt, started,
/// then run. The test plays the game (UDP 49001), CALDARIA (pipe and UDP 783), the 3D view (UDP 64)
/// and the oscilloscope (UDP 277).
/// </summary>
public sealed class MainWindow : IDisposable
{
    /// <summary>The program's source folder, beside the test's output.</summary>
    public static readonly string Sources = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "SIXSTICKPRO");
    /// <summary>
    /// Each fixture run gets its own temporary folder, so the config files the window rewrites are
    /// copies and never the source ones.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "sixstick-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// View and Scope stand for the 3D view and the oscilloscope on their ports. Game only sends,
    /// so it takes no fixed port.
    /// </summary>
    public readonly UdpPeer View = new UdpPeer(64);
    public readonly UdpPeer Scope = new UdpPeer(277);
    public readonly UdpPeer Game = new UdpPeer();
    /// <summary>The drone's radio on a serial pair; the window starts its drone link once, so its tests share it.</summary>
    public readonly Lazy<SerialPair> Drone = new Lazy<SerialPair>(() => new SerialPair("/tmp/ttyDRONE", "/tmp/ttyDRONE-device"));
    public Form1 Form;
    /// <summary>What the boxes 增益0-8 showed when start_all had run.</summary>
    public string[] GainBoxesAtStart;

    public MainWindow()
    {
        // The window reads and writes its config files in the working directory. So the shipped
        // files are copied into Folder, and Folder is made the current directory before Form1 is
        // built.
        Directory.CreateDirectory(Folder);
        foreach (string name in new[] { "display_cfg.txt", "Protocl_cfg.txt" })
            File.Copy(Path.Combine(Sources, name), Path.Combine(Folder, name));
        Environment.CurrentDirectory = Folder;
        var shown = new ManualResetEventSlim();
        // The form is created, started and run on one STA thread with its own message loop. Every
        // later Invoke from the tests is marshalled onto that thread.
        var ui = new Thread(() =>
        {
            Form = new Form1(new[] { "-PID_FILE_NAME", "XPLANE" });
            Form.start_all();
            // The first nine entries of tuning are the gain boxes 0 to 8. Their text is read right
            // after start_all, before the message loop runs and anything else can change it.
            GainBoxesAtStart = Field<List<(TextBox box, Func<float> value)>>("tuning").Take(9).Select(t => t.box.Text).ToArray();
            Form.v2.input_for_time_out_for_start = 0;   // skip the 20 s hold at the centre
            // Shown fires once, when the loop first shows the form, so the handler must be added
            // before Application.Run. The constructor then returns only when Invoke is usable.
            Form.Shown += (s, e) => shown.Set();
            Application.Run(Form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        // Background, so a loop that never ends cannot keep the test process alive.
        ui.IsBackground = true;
        ui.Start();
        // The 20 s bound fails the fixture instead of hanging every test in the collection.
        Assert.True(shown.Wait(20000));
    }

    /// <summary>X-Plane's DATA row 17: pitch, roll, heading.</summary>
    public void Attitude(float roll, float pitch = 0, float heading = 0)
    {
        // The packet is "DATA\0", then the int 17, then eight floats in the machine's byte order:
        // 5 + 4 + 32 = 41 bytes.
        byte[] packet = Encoding.ASCII.GetBytes("DATA\0").Concat(BitConverter.GetBytes(17))
            .Concat(new[] { pitch, roll, heading, 0f, 0f, 0f, 0f, 0f }.SelectMany(BitConverter.GetBytes)).ToArray();
        // The packet is sent again every 20 ms until the window's input_roll equals the sent roll,
        // since a datagram can be lost or arrive before the listener is up. The 500 ms after lets
        // the targets follow the new attitude.
        Poll.Until(() => { Game.Send(49001, packet); Thread.Sleep(20); return Form.v2.input_roll == roll; });
        Thread.Sleep(500);
    }

    /// <summary>CALDARIA's side of the pipe: one line per connection; like CALDARIA, it connects again when the closing one resets it.</summary>
    public string[] TargetLine()
    {
        // The filter tries < 5 lets the fifth IOException through, so a pipe that never serves a
        // line fails the test.
        for (int tries = 1; ; tries++)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", "ipc_length_target", PipeDirection.In))
                {
                    pipe.Connect(5000);
                    return new StreamReader(pipe).ReadLine().Split(' ');
                }
            }
            catch (IOException) when (tries < 5)
            {
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Token 0 is the word length_target; tokens 1 to 6 are the six actuator targets.
    /// </summary>
    public float[] Targets() => TargetLine().Skip(1).Take(6).Select(float.Parse).ToArray();

    public void Ui(Action action) => Form.Invoke(action);

    /// <summary>A button of the window, by its text.</summary>
    public Button Button(string text) => Find(Form, text);

    /// <summary>
    /// Depth first, in Controls order. The first button with the text wins, and null comes back
    /// when there is none.
    /// </summary>
    static Button Find(Control parent, string text) =>
        parent.Controls.Cast<Control>().Select(c => c is Button b && b.Text == text ? b : Find(c, text)).FirstOrDefault(b => b != null);

    /// <summary>Answers the file dialog that a button opened: types the path and opens it, or cancels (null).</summary>
    public void AnswerFileDialog(string path)
    {
        Form dialog = null;
        // OpenForms is read on the UI thread. The dialog is taken as the first modal form, so
        // nothing else modal may be open when this runs.
        Poll.Until(() => (dialog = (Form)Form.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal)))) != null);
        Ui(() =>
        {
            // The editable combo box is the path entry. AcceptButton opens the typed path, and
            // CancelButton closes the dialog without a file.
            if (path != null) dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ((Button)(path != null ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
        });
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field throws NullReferenceException
    /// here.
    /// </summary>
    public T Field<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

    public void Dispose()
    {
        View.Dispose();
        Scope.Dispose();
        Game.Dispose();
        // The serial pair is only disposed if a test created it, so none is made just to be
        // disposed.
        if (Drone.IsValueCreated) Drone.Value.Dispose();
    }
}

/// <summary>
/// One MainWindow is built for every class in this collection and disposed after the last of them.
/// Its state carries from test to test, so tests restore what they change.
/// </summary>
[CollectionDefinition("main window")]
public class MainWindowCollection : ICollectionFixture<MainWindow> { }

[Collection("main window")]
public class MotionPathTests
{
    readonly MainWindow w;

    public MotionPathTests(MainWindow window)
    {
        w = window;
    }

    [Fact]
    public void The_gain_boxes_show_the_default_gains_in_use_at_start()
    {
        Assert.Equal(new[] { "5", "5", "0", "0", "0", "10", "2", "0", "20" }, w.GainBoxesAtStart);
    }

    [Fact]
    public void Choosing_a_platform_copies_its_model_files_and_writes_the_device_file_the_start_reads()
    {
        // the program's folder as the build lays it out; the folders the choice writes to are in the
        // working folder, which is not the program's
        string program = AppDomain.CurrentDomain.BaseDirectory, folder = Environment.CurrentDirectory;
        string model = Path.Combine(program, "KAC_ALL", "DOF4_750");
        Directory.CreateDirectory(model);
        foreach (string file in Directory.GetFiles(Path.Combine(MainWindow.Sources, "..", "bin", "suite", "KAC_ALL", "DOF4_750")))
            File.Copy(file, Path.Combine(model, Path.GetFileName(file)), true);
        File.Copy(Path.Combine(folder, "display_cfg.txt"), Path.Combine(program, "display_cfg.txt"), true);
        // Both spellings are made because the file system is case-sensitive and the expected copy
        // sits under C:/temp/YFDOF.
        Directory.CreateDirectory(Path.Combine(folder, "c:", "temp"));
        Directory.CreateDirectory(Path.Combine(folder, "C:", "temp", "YFDOF"));
        try
        {
            device_selcet select = null;
            w.Ui(() => { select = new device_selcet(); select.Show(); });
            // BeginInvoke, not Invoke: the click raises modal message boxes, and Invoke would wait
            // until they closed.
            w.Form.BeginInvoke(new Action(() => select.Controls.OfType<Button>().First(b => b.Text == "传统立式4轴750瓦电机平台").PerformClick()));
            Poll.Until(() => (bool)w.Form.Invoke(new Func<bool>(() =>
            {
                // Every poll closes whatever is modal. The choice has finished once the select
                // form is disposed.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.Close();   // its message boxes
                return select.IsDisposed;
            })));
            string kac = File.ReadAllText(Path.Combine(model, "display_cfg_kac.txt"));
            Assert.Equal(kac, File.ReadAllText(Path.Combine(program, "display_cfg_kac.txt")));
            Assert.Equal("DOF4_750", File.ReadAllText(Form1.device_ini).Trim());   // start_all takes DOF4 from it
            Assert.Equal(kac, File.ReadAllText(Path.Combine(folder, "C:", "temp", "YFDOF", "display_cfg_kac.txt")));
        }
        finally
        {
            // c: was always created, so it is deleted without a check. C: is checked because on a
            // case-insensitive file system it is the same folder, already gone.
            Directory.Delete(Path.Combine(folder, "c:"), true);
            if (Directory.Exists(Path.Combine(folder, "C:"))) Directory.Delete(Path.Combine(folder, "C:"), true);
        }
    }

    [Fact]
    public void Telemetry_becomes_targets_on_the_pipe_and_roll_sides_move_opposite()
    {
        w.Attitude(20);
        string[] line = w.TargetLine();
        // 23 tokens: the name, six targets, further fields, and the stamp last at index 22.
        Assert.Equal(23, line.Length);
        Assert.Equal("length_target", line[0]);
        long stamp = long.Parse(line[22]);
        // Ticks are 100 ns, so ticks / 10 is microseconds since the Unix epoch. The stamp must be
        // no later than now and at most 2,000,000 µs, that is 2 s, old.
        Assert.InRange((DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10 - stamp, 0, 2000000);
        float[] right = w.Targets();
        w.Attitude(-20);
        float[] left = w.Targets();
        // Only sides beyond ±10 have their signs compared, so sides near zero cannot fail the
        // check. At least one side must get that far.
        Assert.Contains(right, t => Math.Abs(t) > 10);
        for (int i = 0; i < 6; i++)
            if (Math.Abs(right[i]) > 10)
                Assert.Equal(Math.Sign(right[i]), -Math.Sign(left[i]));
    }

    [Fact]
    public void A_caldaria_peer_on_783_gets_midsize_and_the_plane_or_car_choice_and_its_lengths_feed_back()
    {
        using (var stranger = new UdpPeer())
        {
            // another host on the shared port is neither counted as CALDARIA nor answered
            int before = w.Form.agent.map_client_data_num;
            stranger.Send(783, "R=1;Y=2;P=3;H=0;F=0;T=0");
            // 300 ms gives the window time to handle the datagram before the count is compared.
            Thread.Sleep(300);
            Assert.Equal(before, w.Form.agent.map_client_data_num);
        }
        using (var caldaria = new UdpPeer())
        {
            var heard = new List<string>();
            bool Hears(string word)
            {
                // Each poll sends a length frame again, so the window keeps hearing CALDARIA.
                // Replies pile up in heard until it is cleared.
                caldaria.Send(783, "length_data 1100 1200 1300 1400 1500 1600");
                while (caldaria.Received.TryTake(out byte[] data)) heard.Add(Encoding.Default.GetString(data));
                return heard.Contains(word);
            }
            Poll.Until(() => Hears("MIDSIZE"));
            Poll.Until(() => w.Form.v2.real_stick_length_src_tmp.SequenceEqual(new float[] { 1100, 1200, 1300, 1400, 1500, 1600 }));
            Assert.Equal(1, w.Form.agent.motor_flag);

            Poll.Until(() => Hears("UAV_FLAG"));   // the X-Plane game block flies
            Assert.Equal(1, w.Form.plane_flag);
            w.Form.source = "运动脚本";
            try
            {
                // This drops the earlier UAV_FLAG replies, so only a reply sent after the source
                // change can pass.
                heard.Clear();
                Poll.Until(() => Hears("CAR_FLAG"));
                Assert.Equal(0, w.Form.plane_flag);
            }
            finally
            {
                // The source goes back to the game protocol, since later tests on the shared
                // window drive the inputs through X-Plane.
                w.Form.source = "游戏协议";
            }
            heard.Clear();
            Poll.Until(() => Hears("UAV_FLAG"));
        }
    }

    [Fact]
    public void The_3d_view_gets_the_attitude_and_the_scope_the_channels()
    {
        w.Attitude(20, 2, 90);
        // This discards what was sent before the new attitude, so the next texts reflect 20, 2 and
        // 90.
        w.View.Drain();
        w.Scope.Drain();
        string view = w.View.NextText();
        string[] keys = view.Split(';').Select(pair => pair.Split('=')[0]).ToArray();
        Assert.Equal(new[] { "R", "Y", "P", "H", "F", "T" }, keys);
        // Substring(2) drops "R=" and leaves the roll value.
        Assert.NotEqual(0, float.Parse(view.Split(';')[0].Substring(2)));
        Assert.Equal("ROLL:20;PITCH:2;YAW:90;", w.Scope.NextText());
    }

    [Fact]
    public void A_typed_gain_changes_the_targets_and_a_saved_profile_restores_it()
    {
        w.Attitude(20);
        float before = w.Targets()[0];
        var boxes = w.Field<System.Collections.IList>("tuning");
        // The elements of tuning are value tuples, read through IList here. Item1 is the TextBox.
        TextBox gain0 = (TextBox)boxes[0].GetType().GetField("Item1").GetValue(boxes[0]);
        void Type(string text) => w.Form.Invoke((Action)(() =>
        {
            gain0.Text = text;
            // OnLeave is protected. Invoking it raises Leave as if focus had left the box, and
            // that is when the typed value takes effect.
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gain0, new object[] { EventArgs.Empty });
        }));
        // Gain 0 is tripled. With roll at 20, the first target must grow by more than 10 in size.
        Type((w.Form.v2.input_gen[0] * 3).ToString());
        Thread.Sleep(300);
        Assert.True(Math.Abs(w.Targets()[0]) > Math.Abs(before) + 10);

        float typed = w.Form.v2.input_gen[0];
        w.Form.Invoke((Action)(() => typeof(Form1).GetMethod("buttonSaveProfile_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.Form, new object[] { null, EventArgs.Empty })));
        // The box is typed again, so the reload has something to restore. The live gain must be 1
        // before the saved profile brings back the tripled one.
        Type("1");
        Assert.Equal(1, w.Form.v2.input_gen[0]);
        Assert.True(w.Form.v2.load_desk_info_file_init("XPLANE"));
        Assert.Equal(typed, w.Form.v2.input_gen[0]);
        Assert.Contains("default_cfg_name:XPLANE", File.ReadAllLines(Path.Combine(w.Folder, "display_cfg.txt")));
    }

    [Fact]
    public void Without_a_licence_file_the_start_is_not_reached()
    {
        Form1 form = null;
        var ui = new Thread(() =>
        {
            form = new Form1(new string[0]);
            Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Poll.Until(() => Application.OpenForms.OfType<License_load>().Any());
        License_load dialog = Application.OpenForms.OfType<License_load>().First();
        // With no licence the closed dialog ends the loop, and the thread exits. started false and
        // need_index -1 show that the start never ran.
        dialog.Invoke((Action)dialog.Close);
        Assert.True(ui.Join(10000));
        Assert.False(form.started);
        Assert.Equal(-1, form.protocol.need_index);
    }
}

/// <summary>The rules the motion path rests on.</summary>
public class MotionRulesTests
{
    static string Config(string block)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        // The block is wrapped in the start and end marker lines. The temporary file stays after
        // the test.
        File.WriteAllText(path, "-----------------start-----------------\n" + block + "-----------------end-----------------\n");
        return path;
    }

    [Fact]
    public void The_framer_waits_for_the_head_and_reads_fields_in_the_configured_byte_order()
    {
        var big = new ProtocolConfigLoader();
        // BIG frame: head AA 55, ten one-byte payload bytes, big-endian. HEIGHT is UINT16 at 0,
        // CARGEAR UINT32 at 2, ROLL FLOAT at 6.
        big.display_init(Config("name:BIG\nENABLE:false\nDATA_TYPE:GAME_COMMON_DATA\nRECEIVE_COM:UDP\nRECEIVE_PORT:49311\n" +
            "MAGIC_HEAD_WORD_NUM:2\nMAGIC_HEAD_WORD:AA:55\nPAYLOAD_SINGLE_SIZE:1\nPAYLOAD_NUM:10\nPAYLOAD_BIGORSMALL_FIRST:1\nMAGIC_END_WORD_NUM:0\n" +
            "IMU:HEIGHT:TYPE:UINT16:START:0:MIN:0:MAX:1\nIMU:CARGEAR:TYPE:UINT32:START:2:MIN:0:MAX:1\nIMU:ROLL:TYPE:FLOAT:START:6:MIN:0:MAX:1\n"), "BIG");
        var little = new ProtocolConfigLoader();
        little.display_init(Config("name:LITTLE\nENABLE:false\nDATA_TYPE:GAME_COMMON_DATA\nRECEIVE_COM:UDP\nRECEIVE_PORT:49312\n" +
            "MAGIC_HEAD_WORD_NUM:0\nPAYLOAD_SINGLE_SIZE:4\nPAYLOAD_NUM:2\nPAYLOAD_BIGORSMALL_FIRST:0\nMAGIC_END_WORD_NUM:0\n" +
            "IMU:CARGEAR:TYPE:UINT32:START:0:MIN:0:MAX:1\nIMU:ROLL:TYPE:FLOAT_RAD:START:4:MIN:0:MAX:1\n"), "LITTLE");
        protocl_common.imu_data[] b = big.protocl_Commons[big.need_index].t_imu_data;
        protocl_common.imu_data[] l = little.protocl_Commons[little.need_index].t_imu_data;
        using (var game = new UdpPeer())
        {
            // BitConverter gives the machine's little-endian order, so the bytes are reversed into
            // BIG's order.
            byte[] roll = BitConverter.GetBytes(12.5f).Reverse().ToArray();
            // bytes before the head are skipped; the head's first byte starts the frame
            game.Send(49311, new byte[] { 0x01, 0x02, 0xAA, 0x55, 0x12, 0x34, 0x00, 0x01, 0x02, 0x03 }.Concat(roll).ToArray());
            // LITTLE has no head: 7 as UINT32 at offset 0, then 3.14 as FLOAT_RAD at 4.
            game.Send(49312, BitConverter.GetBytes(7).Concat(BitConverter.GetBytes(3.14f)).ToArray());
            Poll.Until(() => b[0].f_data == 12.5f && l[0].f_data != 0);
            // The loader files fields in fixed slots: ROLL at 0, HEIGHT at 3, CARGEAR at 33.
            Assert.Equal(0x1234, b[3].f_data);
            Assert.Equal(0x00010203, b[33].f_data);
            Assert.Equal(7, l[33].f_data);
            // 3.14 rad × 180 / π ≈ 179.909 degrees.
            Assert.Equal(180 * 3.14 / Math.PI, l[0].f_data, 3);   // radians, read to two decimals

            // a datagram larger than the free space is dropped whole: its byte 2048 would land where reading starts
            byte[] oversize = new byte[3000];
            new byte[] { 0xAA, 0x55, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(99f).Reverse()).ToArray().CopyTo(oversize, 2048);
            game.Send(49311, oversize);
            Thread.Sleep(300);
            // Roll still shows 12.5, so the 99 in the oversize datagram was never read.
            Assert.Equal(12.5f, b[0].f_data);
        }
    }

    [Fact]
    public void The_end_word_and_the_direction_keys_are_read_whatever_the_end_word_count()
    {
        var loader = new ProtocolConfigLoader();
        loader.display_init(Config("name:KEYS\nENABLE:false\nFRONT_LEFT:3\nBYTE_STREAM:BIG\nHIGH_DIRECTION:1\nVT_DIRECTION:-1\n" +
            "MAGIC_END_WORD_NUM:2\nMAGIC_END_WORD:0D:0A\n"), "NONE");
        // The block lands at index 0 even though the requested name NONE is not its own.
        protocl_common keys = loader.protocl_Commons[0];
        Assert.Equal(3, keys.FRONT_LEFT);
        Assert.Equal("BIG", keys.BYTE_STREAM);
        Assert.Equal(1, keys.HIGH_DIRECTION);
        Assert.Equal(-1, keys.VT_DIRECTION);
        Assert.Equal(new byte[] { 0x0D, 0x0A }, keys.MAGIC_END_WORD.Take(2).ToArray());
    }

    [Fact]
    public void A_stick_field_is_centred_between_its_min_and_max()
    {
        var loader = new ProtocolConfigLoader();
        loader.display_init(Config("name:STICK\nENABLE:false\nDATA_TYPE:STICK_LENGTH_DATA\nRECEIVE_COM:UDP\nRECEIVE_PORT:49313\n" +
            "MAGIC_HEAD_WORD_NUM:2\nMAGIC_HEAD_WORD:AA:55\nPAYLOAD_SINGLE_SIZE:2\nPAYLOAD_NUM:1\nPAYLOAD_BIGORSMALL_FIRST:0\nMAGIC_END_WORD_NUM:0\n" +
            "GET_STICK_1:1:TYPE:UINT16:START:0:MIN:3E8:MAX:7D0\n"), "STICK");
        protocl_common.stick_data stick = loader.protocl_Commons[loader.need_index].t_stick_data[0];
        using (var radio = new UdpPeer())
        {
            radio.Send(49313, new byte[] { 0xAA, 0x55, 0x06, 0xD6 });   // 1750 of 1000..2000
            Poll.Until(() => stick.f_data != 0);
            // Centre (1000 + 2000) / 2 = 1500, half range 500: (1750 - 1500) / 500 = 0.5.
            Assert.Equal(0.5f, stick.f_data, 3);
        }
    }

    [Fact]
    public void The_config_is_read_by_position_and_a_reverse_flag_is_saved_in_its_own_line()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        string source = Path.Combine(MainWindow.Sources, "display_cfg.txt");
        List<string> lines = File.ReadAllLines(source).ToList();
        lines[3] = "KAC:0";
        lines[6] = "yaw_is_reverse:1";
        lines[8] = "six_control_com:/tmp/ttySIX";
        File.WriteAllLines(path, lines);
        var cfg = new display_system_cfg();
        cfg.display_init(path);
        Assert.Equal(0, cfg.kac_flag);
        Assert.Equal(1, cfg.yaw_is_reverse);
        Assert.Equal(0, cfg.roll_is_reverse);
        Assert.Equal("/tmp/ttySIX", cfg.six_control_com);
        Assert.Equal("default", cfg.default_cfg_name);

        cfg.display_roll_is_reverse_set(1);
        string[] saved = File.ReadAllLines(path);
        Assert.Equal(lines.Count, saved.Length);
        Assert.Equal("roll_is_reverse:1", saved[4]);
        Assert.Equal(lines.Where((l, i) => i != 4), saved.Where((l, i) => i != 4));
        var again = new display_system_cfg();
        again.display_init(path);
        Assert.Equal(1, again.roll_is_reverse);
        Assert.Equal(1, again.yaw_is_reverse);
    }

    [Fact]
    public void Targets_are_clamped_to_the_travel_and_command_1_parks_them_low()
    {
        var v2 = new sixsticks_v2 { input_for_time_out_for_start = 0 };
        // A gain of 500 with roll at 80 drives the sides far past the travel, so the clamp shows
        // at ±550.
        v2.set_gen_value(0, "500");
        v2.input_roll = 80;
        v2.start_timer_main_dof6();
        Assert.Contains(550f, v2.real_stick_length_target_tmp);
        Assert.Contains(-550f, v2.real_stick_length_target_tmp);
        Assert.All(v2.real_stick_length_target_tmp, t => Assert.InRange(t, -550, 550));
        v2.input_cmd = 1;
        v2.start_timer_main_dof6();
        Assert.All(v2.real_stick_length_target_tmp, t => Assert.Equal(-450, t));
    }
}
