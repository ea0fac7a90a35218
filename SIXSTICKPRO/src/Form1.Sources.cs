using System.Net;
using System.Net.Sockets;

namespace SIXSTICKPRO
{
    /// <summary>
    /// 其他运动来源：遥控、无人机链路、自动驾驶、飞行模拟、过山车、运动脚本、屏幕识别、键盘链接和 Python 脚本。
    /// 选中的来源在每次计算时给 sixsticks_v2 的输入，和游戏协议一样
    /// </summary>
    public partial class Form1
    {
        internal DroneLinkController drone = new DroneLinkController();
        internal auto_fly auto = new auto_fly();
        internal SimConnectClient flight = new SimConnectClient();
        internal NOLIMITS coaster;
        internal Motion_Timer script = new Motion_Timer();
        internal KeyBoardCodec keyboard = new KeyBoardCodec();
        internal py_runtime python;
        internal third_api api = new third_api();
        internal string source = "游戏协议";
        bool drone_started;
        /// <summary>
        /// These strings are matched literally in source_default_arg, start_source, read_source and
        /// choose_plane, so renaming one means changing all of them.
        /// </summary>
        static readonly string[] source_names = { "游戏协议", "遥控", "无人机", "自动驾驶", "飞行模拟", "过山车", "运动脚本", "屏幕识别", "键盘", "Python脚本" };
        ComboBox comboSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        TextBox textSourceArg = new TextBox { Width = 240 };
        Label labelSource = new Label { AutoSize = true, Margin = new Padding(3, 8, 12, 0) };
        ComboBox comboDronePort = new ComboBox { Width = 120 };

        private void add_source_controls()
        {
            comboSource.Items.AddRange(source_names);
            // Sources without a case get an empty argument.
            comboSource.SelectedIndexChanged += (s, e) => textSourceArg.Text = source_default_arg((string)comboSource.SelectedItem);
            Button start = new Button { Text = "启动来源", AutoSize = true };
            start.Click += (s, e) =>
            {
                // Parse and socket errors from any source end up in labelSource instead of closing
                // the form.
                try
                {
                    start_source((string)comboSource.SelectedItem, textSourceArg.Text);
                }
                catch (Exception ex)
                {
                    // 例如只在 Windows 上有的 user32、WMI 调用
                    labelSource.Text = ex.Message;
                }
            };
            panelSources.Controls.AddRange(new Control[] { comboSource, textSourceArg, start, labelSource });
            // 无人机：一键起飞、降落、返航
            string[] commands = { "起飞", "降落", "返航" };
            for (int i = 0; i < commands.Length; i++)
            {
                // This copies the loop variable so each button passes its own index, not the value
                // after the loop.
                int index = i;
                Button command = new Button { Text = commands[i], AutoSize = true };
                command.Click += (s, e) => drone_command(index);
                panelSources.Controls.Add(command);
            }
            drone.listbox = comboDronePort;
            panelSources.Controls.Add(comboDronePort);
            // Box order must match names and the drone field assignments below.
            TextBox[] boxes = new TextBox[8];
            string[] names = { "横滚", "俯仰", "航向", "高度", "升降速度", "前向加速度", "前向速度", "横向速度" };
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = new TextBox { Width = 60, ReadOnly = true };
                panelSources.Controls.Add(new Label { Text = names[i], AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
                panelSources.Controls.Add(boxes[i]);
            }
            drone.roll = boxes[0];
            drone.pitch = boxes[1];
            drone.yaw = boxes[2];
            drone.height = boxes[3];
            drone.height_speed = boxes[4];
            drone.forward_accela = boxes[5];
            drone.x_speed = boxes[6];
            drone.y_speed = boxes[7];
        }

        private string source_default_arg(string name)
        {
            switch (name)
            {
                case "遥控": return cfg.servor_rc_com;
                // A radio port that looks like a serial port is used as is. Otherwise the first
                // receive port is offered as a UDP port.
                case "无人机": return is_port(cfg.radio_port_com) ? cfg.radio_port_com : cfg.TARGET_RECV_PORT[0].ToString();
                case "自动驾驶": return cfg.TARGET_SEND_PORT[0].ToString();
                case "过山车": return "127.0.0.1:15151";
                case "运动脚本": return Environment.CurrentDirectory + @"\运动脚本.txt";
                case "Python脚本": return Environment.CurrentDirectory + @"\示例.py";
            }
            return "";
        }

        /// <summary>
        /// 启动一个来源并让它给输入；arg 是串口、端口、地址或文件
        /// </summary>
        internal void start_source(string name, string arg)
        {
            switch (name)
            {
                case "遥控":
                    string[] com = arg.Split(':');
                    // For example "COM3:115200" opens COM3 at 115200. Without a colon the baud
                    // comes from cfg. A non-numeric baud throws into the button handler.
                    serial.open_servor_stick(com[0], com.Length > 1 ? int.Parse(com[1]) : cfg.servor_rc_com_burand);
                    break;
                case "无人机":
                    start_drone(arg);
                    v2.set_inner_cfg_arg_mode = 3;
                    break;
                case "自动驾驶":
                    auto.local_Simulate_Client = new UdpClient(new IPEndPoint(IPAddress.Parse(cfg.LOCAL_IP), int.Parse(arg)));
                    // Port 0 here marks that no route client has sent anything yet. read_auto_fly
                    // only reports once Receive has filled in a real sender.
                    auto.remotePoint_map_client = new IPEndPoint(IPAddress.Any, 0);
                    new Thread(auto.thread_for_auto_fly) { IsBackground = true }.Start();
                    new Thread(auto_fly_receive) { IsBackground = true }.Start();
                    break;
                case "飞行模拟":
                    flight.start_start_thread_init(Handle);
                    break;
                case "过山车":
                    string[] address = arg.Split(':');
                    // The arg must be host:port. A missing colon or a bad port throws, and the
                    // button handler shows the message.
                    coaster = new NOLIMITS(address[0], int.Parse(address[1]));
                    new Thread(coaster.Start) { IsBackground = true }.Start();
                    break;
                case "运动脚本":
                    script.motion_init(arg);
                    break;
                case "键盘":
                    keyboard.regesster_hot_key(Handle);
                    keyboard.start_thread_get_copyboard();
                    break;
                case "Python脚本":
                    // The runtime is created once and reused. The early return leaves source and
                    // labelSource as they were, so the previously selected source keeps feeding
                    // the inputs.
                    if (python == null)
                    {
                        python = new py_runtime();
                        python.py_engine_init(v2, api);
                        python.fileRecoder = recoder;
                    }
                    python.run(arg);
                    return;
            }
            // Reached only when the start above did not throw, so a failed start leaves the old
            // source active.
            source = name;
            labelSource.Text = name;
        }

        /// <summary>
        /// 无人机链路：数字为 UDP 转发端口，否则为串口名，空则在 Windows 上找 "VCOM For Protocol"
        /// </summary>
        private void start_drone(string arg)
        {
            // The link starts only once per run. A later start with a different arg is ignored
            // here, but start_source still switches to the drone source.
            if (drone_started)
            {
                return;
            }
            drone_started = true;
            drone.need_serial_send_stick = cfg.need_serial_send_stick;
            drone.get_rate_rate(1, 1, 1, 1);
            // A digit-only arg is taken as a UDP port before the serial-port check is tried.
            if (int.TryParse(arg, out int port))
            {
                drone.Localclient_xplane = new UdpClient(new IPEndPoint(IPAddress.Parse(cfg.LOCAL_IP), port));
                drone.start_udp_read_auto_fly();
            }
            else if (is_port(arg))
            {
                drone.set_serial_port(arg);
            }
            else
            {
                drone.start_for_get_rc_vcom();
            }
            new Thread(drone.ui_update) { IsBackground = true }.Start();
            // 每 1ms 读一次链路，每 10ms 看一次 OSD 是否还在更新
            UltraHighAccurateTimer poll = new UltraHighAccurateTimer() { Interval = 1 };
            int polls = 0;
            poll.Tick += sender =>
            {
                if (drone.Localclient_xplane != null)
                {
                    drone.parse_osd_data_form_udp();
                }
                // Mono 的 SerialPort.Read 读 0 个字节也要等到有数据，所以在 Mono 上有数据才读
                else if (Type.GetType("Mono.Runtime") == null || !drone.serial.IsOpen || drone.serial.BytesToRead > 0)
                {
                    drone.uav_info_run_main();
                }
                if (++polls % 10 == 0)
                {
                    drone.osd_watch_dog();
                }
            };
            poll.Start();
        }

        private void drone_command(int index)
        {
            // Exactly one flag is set and the others are cleared: 0 takes off, 1 lands, 2 returns
            // home.
            drone.one_key_take_off = index == 0 ? 1 : 0;
            drone.one_key_go_landing = index == 1 ? 1 : 0;
            drone.one_key_go_home = index == 2 ? 1 : 0;
        }

        /// <summary>
        /// 航线客户端的命令，每条回一个状态帧
        /// </summary>
        private void auto_fly_receive()
        {
            // Receive blocks, and the loop has no exit. As a background thread it does not keep
            // the process alive.
            while (true)
            {
                byte[] data = auto.local_Simulate_Client.Receive(ref auto.remotePoint_map_client);
                auto.pro_byte_arry_cmd(data);
                auto.send_uav_data(auto.send_status((byte)auto.auto_fly_status));
            }
        }

        /// <summary>
        /// 选中来源的输出给 sixsticks_v2 的输入
        /// </summary>
        private void read_source()
        {
            // Any other source name leaves the inputs at their last values.
            switch (source)
            {
                case "游戏协议":
                    read_protocol();
                    break;
                case "遥控":
                    set_attitude(serial.f_dji_roll, serial.f_dji_pitch, serial.f_dji_yaw);
                    v2.input_height = serial.f_dji_heght;
                    break;
                case "无人机":
                case "自动驾驶":
                    set_attitude(drone.f_dji_roll, drone.f_dji_pitch, drone.f_dji_yaw);
                    v2.input_height = drone.f_dji_heght;
                    v2.input_hspeed = drone.f_dji_up_down_speed;
                    v2.input_fspeed = drone.f_dji_forward_speed;
                    v2.input_faccel = drone.f_dji_forward_speed_accela;
                    v2.input_yspeed = drone.f_dji_yaw_speed;
                    v2.longtidue = drone.dji_longtitude;
                    v2.latidue = drone.dji_artitude;
                    if (source == "自动驾驶")
                    {
                        // This runs after the drone's channels would be used, so for autopilot the
                        // channels passed to fkv1_update_channel are the autopilot's stick values.
                        read_auto_fly();
                    }
                    drone.fkv1_update_channel(v2.input_roll_channel, v2.input_pitch_channel, v2.input_throttle_channel, v2.input_yaw_channel, 0, 0);
                    break;
                case "飞行模拟":
                    set_attitude((float)flight.roll, (float)flight.pitch, (float)flight.Yaw);
                    v2.input_height = (float)flight.height;
                    v2.input_fspeed = (float)flight.speed;
                    v2.input_throttle = (float)flight.Rpm;
                    v2.input_GEAR_RATE = (float)flight.GEAR_RATE;
                    v2.input_flap_rate = (float)flight.flap_rate;
                    v2.input_reverse_trust = (float)flight.reverse_trust;
                    break;
                case "过山车":
                    set_attitude(coaster.roll, coaster.pitch, coaster.yaw);
                    v2.input_height = coaster.height;
                    v2.input_fspeed = coaster.speed;
                    v2.input_faccel = coaster.G_Force_z;
                    v2.input_yspeed = coaster.G_Force_x;
                    v2.input_hspeed = coaster.G_Force_y;
                    break;
                case "运动脚本":
                    set_attitude(script.roll, script.pitch, script.Yaw);
                    break;
                case "屏幕识别":
                    // A full primary-screen bitmap is captured on every cycle and disposed right
                    // after use.
                    using (Bitmap screen = capture_screen())
                    {
                        vision.show_bitmap(screen, vision.CV_TYPE);
                    }
                    set_attitude(vision.roll_cv, vision.pith_cv, vision.YawCommand);
                    break;
                case "键盘":
                    // The channel is centred on 3000 with 1000 per unit: 3000 gives 0, 4000 gives
                    // 1 and 2000 gives -1.
                    v2.input_roll_channel = (keyboard.rc_chnanel[0] - 3000) / 1000f;
                    v2.input_pitch_channel = (keyboard.rc_chnanel[1] - 3000) / 1000f;
                    v2.input_throttle_channel = (keyboard.rc_chnanel[2] - 3000) / 1000f;
                    v2.input_yaw_channel = (keyboard.rc_chnanel[3] - 3000) / 1000f;
                    break;
            }
        }

        /// <summary>
        /// 飞行的来源（X-Plane 的游戏协议、飞行模拟、无人机、自动驾驶、带 -NEED_DEFAULT_DRGONE_M 的屏幕识别）按飞机，
        /// 其余按车；CALDARIA 在线时每个周期都把选择告诉它（UAV_FLAG / CAR_FLAG），发送窗口丢掉的下个周期再发
        /// </summary>
        private void choose_plane()
        {
            // need_index -1 means no protocol is chosen, and it is checked before the list is
            // indexed.
            bool flying = source == "飞行模拟" || source == "无人机" || source == "自动驾驶" || (source == "屏幕识别" && drone_m != null)
                || (source == "游戏协议" && protocol.need_index != -1 && protocol.protocl_Commons[protocol.need_index].name.Contains("XPLANE"));
            plane_flag = flying ? 1 : 0;
            if (agent.motor_flag > 0)
            {
                agent.send_motor_data(plane_flag == 1 ? "UAV_FLAG" : "CAR_FLAG");
            }
        }

        /// <summary>
        /// Reversal is applied only here. Keyboard and autopilot channels do not pass through this
        /// and ignore the reverse boxes.
        /// </summary>
        private void set_attitude(float roll, float pitch, float yaw)
        {
            v2.input_roll = cfg.roll_is_reverse == 1 ? -roll : roll;
            v2.input_pitch = cfg.pitch_is_reverse == 1 ? -pitch : pitch;
            v2.input_yaw = cfg.yaw_is_reverse == 1 ? -yaw : yaw;
        }

        /// <summary>
        /// 自动驾驶：无人机的位置进，杆量出；有航线客户端时上报位置
        /// </summary>
        private void read_auto_fly()
        {
            auto.Longitude_simulate_output = drone.dji_longtitude;
            auto.Latitude_simulate_output = drone.dji_artitude;
            auto.height_simulate_output = drone.f_dji_heght;
            auto.yaw_simulate_output = drone.f_dji_yaw;
            auto.motor_status = drone.motor_status;
            // 桨停着时，无人机所在的位置就是返航点
            if (auto.motor_status == 0)
            {
                auto.Longitude_home_output = drone.dji_longtitude;
                auto.Latitude_home_output = drone.dji_artitude;
            }
            v2.input_roll_channel = auto.roll_rate_rate_auto_fly;
            v2.input_pitch_channel = auto.pitch_rate_rate_auto_fly;
            v2.input_throttle_channel = auto.speed_rate_rate_auto_fly;
            v2.input_yaw_channel = auto.yaw_rate_rate_auto_fly;
            // 请求起桨（桨停着）或停桨（桨转着）
            if (auto.motor_status_out_put == 1)
            {
                drone_command(auto.motor_status == 0 ? 0 : 1);
            }
            // Stays 0 until the first command arrives in auto_fly_receive.
            if (auto.remotePoint_map_client.Port != 0)
            {
                auto.send_uav_data(auto.get_uav_report(drone.dji_longtitude, drone.dji_artitude, drone.f_dji_yaw, drone.f_dji_heght, auto.Longitude_home_output, auto.Latitude_home_output));
            }
        }

        private Bitmap capture_screen()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // The caller owns and must dispose the returned bitmap.
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return bitmap;
        }

        /// <summary>
        /// 飞行模拟的消息和键盘热键交给各自的类
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == SimConnectClient.WM_USER_SIMCONNECT)
            {
                flight.WndProc(ref m);
            }
            else if (m.Msg == 0x0312)
            {
                keyboard.WndProc(ref m);
            }
            // Both handled messages still go on to the default handling.
            base.WndProc(ref m);
        }
    }
}
