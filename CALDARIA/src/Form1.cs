/*
 * Runs the motion rig's main window: the constructor loads the positional settings file, and
 * Form1_Load builds six motor_ctrl objects from the per-axis config arrays. It starts one
 * background thread per motor and, if enabled, sets up the switch-and-fan box. agent_loop then
 * runs every ten milliseconds. It copies targets, vibration and mode flags from motor_agent into
 * each motor, and it passes positions back to the agent and the simulator. Buttons, agent flags
 * and the gravity view all change behaviour the same way, by writing work_mod on every motor.
 * Motor and agent fields are read and written from several threads and the UI timer.
 */
using System.Runtime.InteropServices;

namespace CALDARIA
{
    /// <summary>
    /// 主窗口：读取配置，建立 6 个电缸驱动器和风扇开关盒的通讯，启动与 SIXSTICKPRO 的链路，
    /// 并在后台循环里把目标、震动和模式交给驱动器，把位置回传
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// The config arrays have seven slots, and only the switch-and-fan box uses slot 6, so
        /// loops bounded by this value never touch it.
        /// </summary>
        const int sticks_num = 6;
        internal display_system_cfg cfg = new display_system_cfg();
        internal motor_agent agent = new motor_agent();
        internal motor_ctrl[] motors = new motor_ctrl[sticks_num];
        internal SWITCH_AND_FANS switch_and_fans = new SWITCH_AND_FANS();
        internal myserial serial = new myserial();
        internal DataView dataView = new DataView();
        internal SIMULATE_DEBUG simulate = new SIMULATE_DEBUG();
        /// <summary>
        /// Created on the UI thread by show_gravity. agent_loop checks it for null and IsDisposed
        /// on every tick before copying torque data into it.
        /// </summary>
        internal Form2 gravity_form;

        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        public Form1(string[] args)
        {
            InitializeComponent();
            // 驱动器和风扇的线程会直接读写控件
            Control.CheckForIllegalCrossThreadCalls = false;
            // The path is relative, so it resolves against the current working directory. Any
            // parse error in display_init throws out of this constructor before the window exists.
            cfg.display_init("display_cfg_kac.txt");
            if (cfg.AllocConsole == 1)
            {
                AllocConsole();
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            dataView.DataGridView_init(grid);
            // 串口方式：配置里的 6 个端口，每个驱动器轮流试到自己的那个
            foreach (string name in new[] { cfg.modbus_com_1, cfg.modbus_com_2, cfg.modbus_com_3, cfg.modbus_com_4, cfg.modbus_com_5, cfg.modbus_com_6 })
            {
                comboPorts.Items.Add(name);
                serial.add_a_serial();
            }
            serial.gen_SerialPort();

            // Each motor is fully configured before its thread starts, so start_motor reads
            // settled values.
            for (int i = 0; i < sticks_num; i++)
            {
                motor_ctrl m = motors[i] = new motor_ctrl();
                m.id = (byte)cfg.SERVER_ID[i];
                m.cycle_step = cfg.cycle_step[i];
                m.cycle_length = cfg.cycle_length[i];
                m.min_length = cfg.min_length[i];
                m.max_length = cfg.max_length[i];
                m.direction = cfg.direction[i];
                m.gear_ratio = cfg.gear_ratio[i];
                m.find_zero_max_torque = cfg.find_zero_max_torque[i];
                m.Find_Zero_Static_Speed = cfg.Find_Zero_Static_Speed;
                m.Back_to_Zero_Static_Speed = cfg.Back_to_Zero_Static_Speed;
                m.Back_to_Central_Static_Speed = cfg.Back_to_Central_Static_Speed;
                m.speed_agc = cfg.speed_agc;
                m.time_for_speed_up = cfg.time_for_speed_up;
                // The OFFEST values are separate fields, so a six-element array is built on every
                // pass just to pick entry i.
                m.offest = new[] { cfg.OFFEST_1, cfg.OFFEST_2, cfg.OFFEST_3, cfg.OFFEST_4, cfg.OFFEST_5, cfg.OFFEST_6 }[i];
                m.PROTECT_RATE = cfg.PROTECT_RATE;
                m.bypass_flag = cfg.bypass[i];
                m.current_index = i;
                m.set_min_size(cfg.MIN_SIZE);
                m.set_pid_init(cfg.MotoCTR_P, cfg.MotoCTR_I, cfg.MotoCTR_D);
                m.modbusMaster.type = cfg.COMMUNICATE_TYPE;
                // A C# for-loop variable is shared by all iterations, so without this copy a
                // thread could start with a later or out-of-range i.
                int index = i;
                new Thread(() => start_motor(index)) { IsBackground = true }.Start();
            }

            // The box takes its serial and UDP settings from slot 6 of the per-axis arrays.
            if (cfg.SWITCH_AND_FANS == 1)
            {
                switch_and_fans.modbusMaster.type = cfg.SWITCH_COMMUNICATE_TYPE;
                if (cfg.SWITCH_COMMUNICATE_TYPE == 0)
                {
                    switch_and_fans.modbusMaster.motor_init(serial.SerialPort, comboPorts, cfg.baudrate[6], cfg.parity[6]);
                }
                else
                {
                    switch_and_fans.modbusMaster.motor_udp_init(cfg.LOCAL_IP, cfg.TARGET_RECV_PORT[6], cfg.TARGET_IP, cfg.TARGET_SEND_PORT[6]);
                }
                switch_and_fans.textBox_1 = textFan1;
                switch_and_fans.textBox_2 = textFan2;
                switch_and_fans.start_thread_of_switch_find_its_port();
            }

            // udp_init binds loopback port 784 and starts the receive, status and pipe threads.
            // agent_loop starts after it, even though motors may still be searching for their
            // ports.
            agent.udp_init();
            new Thread(agent_loop) { IsBackground = true }.Start();
            timerStatus.Start();
        }

        /// <summary>
        /// 一个驱动器：建立通讯，找到驱动器后启动它的控制线程
        /// </summary>
        private void start_motor(int i)
        {
            // There is no retry limit: the thread polls find_serial_port every 10 ms until
            // is_online becomes nonzero, and only then calls timer_init.
            motor_ctrl m = motors[i];
            if (cfg.COMMUNICATE_TYPE == 0)
            {
                m.modbusMaster.motor_init(serial.SerialPort, comboPorts, cfg.baudrate[i], cfg.parity[i]);
            }
            else
            {
                m.modbusMaster.motor_udp_init(cfg.LOCAL_IP, cfg.TARGET_RECV_PORT[i], cfg.TARGET_IP, cfg.TARGET_SEND_PORT[i]);
            }
            while (m.is_online == 0)
            {
                m.find_serial_port();
                Thread.Sleep(10);
            }
            m.timer_init();
        }

        /// <summary>
        /// 每 10ms：目标、震动和标志交给驱动器；位置和正常工作（跟随目标）的驱动器个数回传；处理 MINSIZE/MIDSIZE 和重心查看
        /// </summary>
        private void agent_loop()
        {
            while (true)
            {
                // A fresh array is used on every tick because send_motor_length_data rescales it
                // in place.
                float[] position = new float[sticks_num];
                int normal_num = 0;
                for (int i = 0; i < sticks_num; i++)
                {
                    motor_ctrl m = motors[i];
                    // With simulation on, simulate writes the target through the ref. Otherwise
                    // the value comes from the agent's pipe frames.
                    if (simulate.DEBUG_FLAG == 1)
                    {
                        simulate.update_target_current(i, ref m.target_length);
                    }
                    else
                    {
                        m.target_length = agent.length_target[i];
                    }
                    // For space-separated frames the agent folds and caps this value to 0..100.
                    // The "ZHENGDONG:n" path is not capped, and the short cast can wrap large
                    // values.
                    m.target_zhendong = (short)agent.zhendong_target[i];
                    m.zhendong_agc_target = agent.zhendong_agc_target[i];
                    m.engine_zhendong = agent.engine_zhendong;
                    m.uav_mod_flag = agent.uav_mod_flag;
                    m.uav_gear_mod_flag = agent.uav_gear_mod_flag;
                    m.uav_ground_mod_flag = agent.uav_ground_mod_flag;
                    // position_int is what the agent's receive thread puts into its ACK packets.
                    agent.position_int[i] = (int)m.position;
                    position[i] = m.position;
                    if (m.work_mod == m.MODE_NORMAL_MOD)
                    {
                        normal_num++;
                    }
                }
                agent.motor_normal_flag = normal_num;
                // The clone keeps simulate's copy separate from the array that
                // send_motor_length_data later overwrites.
                simulate.update_current_length((float[])position.Clone(), cfg.min_length, cfg.max_length);

                // The flag is cleared before acting, so each command is handled once. A value of 1
                // comes from "MINSIZE" and 2 from "MIDSIZE", which maps to the go-to-centre mode.
                if (agent.minsize_flag == 1)
                {
                    agent.minsize_flag = 0;
                    set_work_mod(motors[0].MODE_MINSIZE);
                }
                else if (agent.minsize_flag == 2)
                {
                    agent.minsize_flag = 0;
                    set_work_mod(motors[0].MODE_GO_TO_CENTRL_MOD);
                }
                if (agent.show_gravity_form == 1)
                {
                    agent.show_gravity_form = 0;
                    // Creating and showing a form has to happen on the UI thread, hence
                    // BeginInvoke. The flag is cleared first so only one request is queued.
                    BeginInvoke(new Action(() => show_gravity(null, null)));
                }
                if (gravity_form != null && !gravity_form.IsDisposed)
                {
                    // This runs on the loop's background thread, not the UI thread.
                    update_gravity();
                }

                // This call must come last in the tick because it rescales position in place.
                // While agent.motor_flag is 0 each send sleeps for one second, so the loop slows
                // to about once a second until packets arrive.
                agent.send_motor_length_data(position, cfg.min_length, cfg.max_length);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The mode constant is always read from motors[0] and applied to all six motors.
        /// </summary>
        private void set_work_mod(int mode)
        {
            foreach (motor_ctrl m in motors)
            {
                m.work_mod = mode;
            }
        }

        private void update_gravity()
        {
            // The arrays are in motor order. Array.Copy takes data[i].Length elements, so each
            // torque_list must be at least that long or the copy throws.
            int[][] data = { gravity_form.data_1, gravity_form.data_2, gravity_form.data_3, gravity_form.data_4, gravity_form.data_5, gravity_form.data_6 };
            for (int i = 0; i < sticks_num; i++)
            {
                Array.Copy(motors[i].torque_list, data[i], data[i].Length);
            }
            gravity_form.data1_length_get = motors[0].torque_get_index;
            gravity_form.data2_length_get = motors[1].torque_get_index;
            gravity_form.data3_length_get = motors[2].torque_get_index;
            gravity_form.data4_length_get = motors[3].torque_get_index;
            gravity_form.data5_length_get = motors[4].torque_get_index;
            gravity_form.data6_length_get = motors[5].torque_get_index;
            gravity_form.Invalidate();
        }

        private void show_gravity(object sender, EventArgs e)
        {
            // All motors switch to the gravity-check mode before the form appears. An existing
            // form is reused unless it was disposed.
            set_work_mod(motors[0].MODE_CHECK_G_CENTRAL);
            if (gravity_form == null || gravity_form.IsDisposed)
            {
                gravity_form = new Form2();
            }
            gravity_form.Show();
        }

        /// <summary>
        /// Negative rpm drives the other way. For example, a speed box value of 300 gives +300 for
        /// up and −300 for down, cast to short.
        /// </summary>
        private void jog(int rpm)
        {
            foreach (motor_ctrl m in motors)
            {
                m.target_rpm = (short)rpm;
                m.work_mod = m.MODE_JOG_MOD;
            }
        }

        private void btnJogUp_Click(object sender, EventArgs e)
        {
            jog((int)numJogSpeed.Value);
        }

        private void btnJogDown_Click(object sender, EventArgs e)
        {
            jog(-(int)numJogSpeed.Value);
        }

        private void btnFindZero_Click(object sender, EventArgs e)
        {
            set_work_mod(motors[0].MODE_FIND_ZERO_MOD);
        }

        private void btnCentre_Click(object sender, EventArgs e)
        {
            set_work_mod(motors[0].MODE_GO_TO_CENTRL_MOD);
        }

        private void btnPark_Click(object sender, EventArgs e)
        {
            set_work_mod(motors[0].MODE_MINSIZE);
        }

        private void btnSimulate_Click(object sender, EventArgs e)
        {
            simulate.target_direction_init();
            // The label reflects DEBUG_FLAG as it stands after target_direction_init.
            btnSimulate.Text = simulate.DEBUG_FLAG == 1 ? "仿真：开" : "仿真：关";
        }

        private void timerStatus_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread and rebuilds the list each tick: one line per motor, plus a
            // fan-box line when that box is enabled. BeginUpdate and EndUpdate keep it to one
            // redraw.
            listStatus.BeginUpdate();
            listStatus.Items.Clear();
            foreach (motor_ctrl m in motors)
            {
                listStatus.Items.Add($"ID {m.id}  {m.get_mod_string()}  位置 {m.position:F1}  速度 {m.rpm}  转矩 {m.torque}  错误 {m.ERROR}  在线 {m.is_online}  使能 {m.is_enable}  零点 {m.find_zero_flag}");
            }
            if (cfg.SWITCH_AND_FANS == 1)
            {
                listStatus.Items.Add($"风扇开关盒  在线 {switch_and_fans.is_online}  风扇 {switch_and_fans.pwm_rate_1} {switch_and_fans.pwm_rate_2}  开关 {switch_and_fans.switch_1} {switch_and_fans.switch_2}");
            }
            listStatus.EndUpdate();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // 关窗即结束进程，不等还在阻塞读写的线程
            Environment.Exit(0);
        }
    }
}
