/*
 * Runs the motion chain behind the main window. Form1_Load gates start-up on a license file and a
 * platform choice, then start_all loads configuration, opens the protocol and the agent link, and
 * starts the named-pipe servers and a background thread calling tick every 20 ms. Each tick takes
 * input from a replay frame or the active source and runs the sixsticks_v2 steps in a fixed order.
 * It then publishes the targets four ways: as pipe_line for pipe clients, as a roll/yaw/pitch text
 * to the agent, as channel text over UDP to the scope, and, when the servo port is open, as a
 * serial frame. The tick thread, pipe threads and status timer share these fields without locks;
 * pipe_line is swapped for a new string each tick, so a pipe reader sees one whole line.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;

namespace SIXSTICKPRO
{
    /// <summary>
    /// 主窗口：许可证和平台检查后启动运动链路——协议数据输入 sixsticks_v2，每 20ms 计算一次，
    /// 目标长度经命名管道给 CALDARIA，平台姿态给 3D 视图，通道数据给示波器
    /// </summary>
    public partial class Form1 : Form
    {
        const int sticks_num = 6;
        internal sixsticks_v2 v2 = new sixsticks_v2();
        internal display_system_cfg cfg = new display_system_cfg();
        internal motor_agent agent = new motor_agent();
        internal myserial serial = new myserial();
        internal ProtocolConfigLoader protocol = new ProtocolConfigLoader();
        internal VisionTracker vision = new VisionTracker();
        internal StickDataFrame stick_frame = new StickDataFrame();
        internal ui_agent ui = new ui_agent();
        internal string pipe_line;
        internal int plane_flag = 0;
        /// <summary>
        /// Set in start_all when Device.ini contains "DOF4"; it selects both the 4-DOF step and the
        /// 4-DOF target array in tick.
        /// </summary>
        internal bool dof4;
        /// <summary>device_selcet 写入的平台型号（与它写入的路径相同）</summary>
        internal const string device_ini = "c://temp//Device.ini";
        /// <summary>
        /// Set only at the end of start_all; Form1_Load skips every check when it is already true,
        /// and FormClosed forces exit only when it is true.
        /// </summary>
        internal bool started;
        readonly string license_path = Environment.CurrentDirectory + @"\License\license.dat";
        /// <summary>
        /// Unbound sender used only by send_scope, which sends to port 277 on loopback.
        /// </summary>
        readonly UdpClient scope = new UdpClient();

        // 启动参数（-KEY value）
        internal string need_cv_enable;
        internal string need_screen_enable;
        internal string need_voiced_run;
        internal float? drone_m;

        public Form1(string[] args)
        {
            InitializeComponent();
            // 各线程直接更新状态控件
            Control.CheckForIllegalCrossThreadCalls = false;
            for (int i = 0; i < args.Length; i++)
            {
                string key = args[i];
                // A key takes the next argument as its value unless that argument starts with "-",
                // otherwise "1". For example, "-NEED_CV_ENABLE -PID_FILE_NAME rbr" gives
                // need_cv_enable "1" and PID_FILE_NAME "rbr"; unknown keys are skipped.
                string value = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "1";
                switch (key)
                {
                    case "-PID_FILE_NAME": v2.PID_FILE_NAME = value; break;
                    case "-NEED_DEFAULT_DRGONE_M": drone_m = float.Parse(value); break;
                    case "-NEED_CV_ENABLE": need_cv_enable = value; break;
                    case "-NEED_SCREEN_ENABLE": need_screen_enable = value; break;
                    // The chained assignment gives the same value to both need_voiced_run and the
                    // tracker's VOICE_RUN_FLAG.
                    case "-NEED_VOICED_RUN": need_voiced_run = vision.VOICE_RUN_FLAG = value; break;
                }
            }
            add_tuning_controls();
            add_source_controls();
            add_record_controls();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // 调用者已在检查之后自行启动（测试、试运行）
            if (started)
            {
                return;
            }
            // 许可证：没有 License\license.dat 时让用户购买或加载，仍然没有就退出
            if (!File.Exists(license_path))
            {
                using (License_load license = new License_load())
                {
                    license.ShowDialog(this);
                }
                // Checked again after the dialog, so closing it without adding a license closes
                // the form before anything starts.
                if (!File.Exists(license_path))
                {
                    Close();
                    return;
                }
            }
            // 平台类型：没有 Device.ini 时先选择平台
            if (!File.Exists(device_ini))
            {
                // There is no second check here; if no file is written, start_all reads the
                // platform as not DOF4.
                using (device_selcet select = new device_selcet())
                {
                    select.ShowDialog(this);
                }
            }
            start_all();
        }

        /// <summary>
        /// 读配置和增益文件，打开游戏协议，连接 CALDARIA，启动管道和 20ms 的计算循环
        /// </summary>
        public void start_all()
        {
            cfg.display_init(Environment.CurrentDirectory + @"\display_cfg.txt");
            // The literal "default" means no game was given on the command line, so the display
            // configuration's default name is used.
            string game = v2.PID_FILE_NAME != "default" ? v2.PID_FILE_NAME : cfg.default_cfg_name;
            v2.load_desk_info_file_init(game);
            dof4 = File.Exists(device_ini) && File.ReadAllText(device_ini).Contains("DOF4");
            protocol.get_cfg_ini(game);
            // need_index -1 means no protocol is selected; read_protocol and send_scope return
            // early in that case.
            if (protocol.need_index != -1)
            {
                protocol.protocl_Commons[protocol.need_index].Label = labelProtocol;
                protocol.protocl_Commons[protocol.need_index].textbox = textProtocolPort;
            }
            agent.udp_init();
            agent.start_thread_init_for_goto_the_central();
            // The actuator serial port opens only when kac_flag is 0 and a real port name is
            // configured.
            if (cfg.kac_flag == 0 && is_port(cfg.six_control_com))
            {
                serial.open_serial_sixstick(cfg.six_control_com, 115200);
            }
            // 屏幕识别的阻尼：启动参数，否则显示配置的 SIMULATE_M
            vision.set_cv_modem_m(drone_m ?? cfg.SIMULATE_M);
            // 显示配置里的遥控串口，或启动参数要求的屏幕识别，替代游戏协议作为输入
            if (is_port(cfg.servor_rc_com))
            {
                start_source("遥控", cfg.servor_rc_com);
            }
            if (need_cv_enable == "1" || need_screen_enable == "1")
            {
                start_source("屏幕识别", "");
            }
            // The lambda reads pipe_line when a client connects, so each reader gets the line from
            // the latest tick.
            new Thread(() => pipe_server("ipc_length_target", () => pipe_line)) { IsBackground = true }.Start();
            new Thread(() => pipe_server("ipc_fft_show_target", fft_line)) { IsBackground = true }.Start();
            if (need_voiced_run == "1")
            {
                start_sound();
            }
            // 先算一次：没有增益文件时 sixsticks_v2 在这一次里设好默认增益，下面的文本框显示的就是它们
            tick();
            new Thread(tick_loop) { IsBackground = true }.Start();
            checkRollReverse.Checked = cfg.roll_is_reverse == 1;
            checkPitchReverse.Checked = cfg.pitch_is_reverse == 1;
            checkYawReverse.Checked = cfg.yaw_is_reverse == 1;
            show_tuning_values();
            timerStatus.Start();
            started = true;
        }

        /// <summary>
        /// Empty, null and the literal "NULL" all mean no port is configured.
        /// </summary>
        static bool is_port(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "NULL";
        }

        /// <summary>
        /// 命名管道：每次连接读一行（CALDARIA 读目标，C_CHART 读 FFT）
        /// </summary>
        private void pipe_server(string name, Func<string> line_of)
        {
            while (true)
            {
                // A new server instance is created for each client, so only one client is served
                // at a time; disposing it after the write closes that client's connection.
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(name))
                {
                    pipe.WaitForConnection();
                    byte[] line = Encoding.UTF8.GetBytes(line_of() + "\n");
                    try
                    {
                        // A client that disconnects mid-write raises IOException, which is ignored
                        // so the loop can wait for the next client.
                        pipe.Write(line, 0, line.Length);
                        pipe.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void tick_loop()
        {
            while (true)
            {
                tick();
                // The sleep follows the tick, so the period is 20 ms plus the time the tick takes.
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// 一次计算：输入、sixsticks_v2 的各步、输出
        /// </summary>
        internal void tick()
        {
            if (!replay_frame())
            {
                read_source();
            }
            choose_plane();
            // Actuator feedback from the agent is passed in before the steps, which run in this
            // order on the current tick's input.
            v2.get_agent_frame(agent.real_stick_length_src_tmp);

            v2.accel_happend_run_main();
            v2.calculc_input_forward_back();
            v2.calculc_input_left_right();
            v2.calculc_input_up_and_down();
            v2.calculc_input_roll_accel();
            v2.calculc_input_pitch_accel();
            v2.tringle_reset_flag_run();
            v2.judje_is_crashed();
            v2.calc_hspeed_tanxin();
            v2.start_timer_main_for_zhendon(plane_flag, 0);
            if (dof4)
            {
                v2.start_timer_main_dof4();
            }
            else
            {
                v2.start_timer_main_dof6();
            }
            v2.get_gear_zhendong();

            float[] target = dof4 ? v2.real_stick_length_target_tmp_dof4 : v2.real_stick_length_target_tmp;
            // Ticks count 100 ns, so dividing by 10 gives microseconds since the Unix epoch; one
            // second, 10,000,000 ticks, becomes 1,000,000.
            long time_stamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10;
            // Space-separated fields: the targets to one decimal, robot speed, energy, throttle
            // vibration as an integer, the high-frequency values, the wheel-slip values, then the
            // timestamp.
            pipe_line = "length_target " + string.Join(" ", target.Select(t => t.ToString("F1")))
                + " " + v2.target_robo_speed + " " + v2.target_robo_energy + " " + (int)v2.temp_throttle_frequence_zhendong
                + " " + string.Join(" ", v2.temp_high_frequence_zhendong.Select(z => z.ToString("F1")))
                + " " + string.Join(" ", v2.real_stick_agc_zhendong.Select(a => a.ToString("F1")))
                + " " + time_stamp;
            agent.send_target_roll_yaw_pitch_data("R=" + v2.calc_roll_target.ToString("F3") + ";Y=" + v2.calc_yaw_target.ToString("F3")
                + ";P=" + v2.calc_pitch_target.ToString("F3") + ";H=" + v2.calc_height_target.ToString("F3")
                + ";F=" + v2.calc_forward_target.ToString("F3") + ";T=" + v2.calc_transe_target.ToString("F3"));
            send_scope();
            record(target[0]);
            if (serial.serialPort_servor.IsOpen)
            {
                // 串口舵机板：每个电缸一个字节，-550..550 对应 0..255
                byte[] stick = target.Select(t => (byte)((t + 550) * 255 / 1100)).ToArray();
                byte[] frame = stick_frame.amc_get_data_form_stick_length(stick);
                serial.serialPort_servor.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// 选中的协议：各通道按名字给 sixsticks_v2 的输入；电缸长度类数据直接给目标
        /// </summary>
        private void read_protocol()
        {
            if (protocol.need_index == -1)
            {
                return;
            }
            protocl_common p = protocol.protocl_Commons[protocol.need_index];
            foreach (protocl_common.imu_data imu in p.t_imu_data)
            {
                if (imu.enable == 0)
                {
                    continue;
                }
                float v = imu.f_data;
                switch (imu.name)
                {
                    // Roll, pitch and yaw are negated when their reverse flag is 1; the other
                    // channels pass through unchanged.
                    case "ROLL": v2.input_roll = cfg.roll_is_reverse == 1 ? -v : v; break;
                    case "PITCH": v2.input_pitch = cfg.pitch_is_reverse == 1 ? -v : v; break;
                    case "YAW": v2.input_yaw = cfg.yaw_is_reverse == 1 ? -v : v; break;
                    case "HEIGHT": v2.input_height = v; break;
                    case "FSPEED": v2.input_fspeed = v; break;
                    case "XACCEL": v2.input_faccel = v; break;
                    case "YSPEED": v2.input_yspeed = v; break;
                    case "THROTLE": v2.input_throttle = v; break;
                    case "HSPEED": v2.input_hspeed = v; break;
                    case "THROTLE_MAX": v2.input_throttle_max = v; break;
                    case "CARGEAR": v2.input_GEAR_RATE = v; break;
                    // 车轮打滑：前左 0、前右 1、后右 3、后左 4
                    case "WHEEL_SPLIT_FL": v2.input_real_stick_agc_zhendong_target[0] = v; break;
                    case "WHEEL_SPLIT_FR": v2.input_real_stick_agc_zhendong_target[1] = v; break;
                    case "WHEEL_SPLIT_BR": v2.input_real_stick_agc_zhendong_target[3] = v; break;
                    case "WHEEL_SPLIT_BL": v2.input_real_stick_agc_zhendong_target[4] = v; break;
                }
            }
            if (p.DATA_TYPE == "STICK_LENGTH_DATA" || p.DATA_TYPE == "Actuators6_STICK_LENGTH_DATA")
            {
                // stick_put_in tells sixsticks_v2 that the protocol supplies actuator lengths
                // directly.
                v2.stick_put_in = 1;
                for (int i = 0; i < sticks_num; i++)
                {
                    // f_data is scaled by get_max_value, and the int cast truncates toward zero;
                    // if that returns 500, an f_data of 0.5 gives 250.
                    v2.real_stick_length_put_in[i] = (int)(p.t_stick_data[i].f_data * v2.get_max_value());
                }
            }
        }

        /// <summary>
        /// 选中协议的通道以 "名字:值;" 发给示波器
        /// </summary>
        private void send_scope()
        {
            if (protocol.need_index == -1)
            {
                return;
            }
            // InvariantCulture keeps "." as the decimal point on any locale, for example
            // "ROLL:1.5;PITCH:-0.2;"; disabled channels are left out.
            string text = string.Concat(protocol.protocl_Commons[protocol.need_index].t_imu_data
                .Where(imu => imu.enable != 0).Select(imu => imu.name + ":" + imu.f_data.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";"));
            byte[] data = Encoding.UTF8.GetBytes(text);
            scope.Send(data, data.Length, "127.0.0.1", 277);
        }

        private void timerStatus_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread and reads arrays the tick thread is writing, so a row may mix
            // values from two ticks.
            labelLink.Text = "CALDARIA：" + (agent.motor_flag == 1 ? "已连接" : "未连接");
            listActuators.BeginUpdate();
            listActuators.Items.Clear();
            for (int i = 0; i < sticks_num; i++)
            {
                // Shows only the 6-DOF target array, even when dof4 is set.
                listActuators.Items.Add($"{i + 1}  目标 {v2.real_stick_length_target_tmp[i]:F1}  反馈 {agent.real_stick_length_src_tmp[i]}  位置 {agent.position_int[i]}");
            }
            listActuators.EndUpdate();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // 关窗即结束进程，不等还在阻塞读写的线程
            if (started)
            {
                // Environment.Exit also ends the background pipe and tick threads; if the form
                // closes before start-up finished, it closes normally.
                Environment.Exit(0);
            }
        }
    }
}
