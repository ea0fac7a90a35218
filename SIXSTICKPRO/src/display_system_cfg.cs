/*
 * Loads a line-oriented text configuration file into public fields and keeps every raw line so the
 * file can be rewritten later. display_init must run first: it remembers the path, reads a fixed
 * sequence of key:value lines in order, sets the matching field for each, and appends every line
 * to file_conten. The setters and change_default_cfg_name edit entries of file_conten, and
 * save_cfg_file truncates the same path and writes all entries back in their original order, so
 * untouched lines come back unchanged. A field whose key is not found on its expected line keeps
 * its initializer value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Timers;
using System.Windows.Forms;
namespace SIXSTICKPRO
{
    /**
     * 系统初始化参数配置
     * 建立原因：配置文件不断增加，原系统设计是放置在MainFrame.cs文件中，现随着复杂度的增加，将配置文件独立抽象为一个类，专门为提供配置文件操作服务。
     * 建立时间：2024.3.5
     */
    class display_system_cfg
    {
        /* 开启Console窗口 */
        public int AllocConsole = 0;
        /// <summary>
        /// Path given to display_init, and the only path save_cfg_file writes to, so saving must
        /// not happen before display_init has set it.
        /// </summary>
        private string g_patch;
        /// <summary>
        /// Holds the raw second line only briefly; display_init then overwrites it with the third
        /// line, so afterwards it holds the role line.
        /// </summary>
        public string role_info;

        public int sim_type;
        public int role;

        public int kac_flag;

        /* 角度方向反向 */
        public int roll_is_reverse = 0;
        public int pitch_is_reverse = 0;
        public int yaw_is_reverse = 0;

        /// <summary>
        /// Indexed by axis: [0] roll, [1] pitch, [2] throttle, [3] yaw; an entry is replaced by the
        /// position, 0 to 3, of the SERVER_CHANNEL line that names that axis.
        /// </summary>
        public int[] channel_index = new int[4] { 0, 1, 2, 4 };
        public int channel_max_rate = 1000;

        /* 串口连接配置项 */
        public string six_control_com;
        public string amc_aasd15_com;
        public string length_get_com;
        public string security_motor_com;
        public string servor_rc_com;
        public int servor_rc_com_burand = 115200;

        /* 默认控制配置文件名 */
        public string default_cfg_name;

        /* 本地IP和目标IP(与WIFI配置相关) */
        public string LOCAL_IP = "127.0.0.1";
        public string TARGET_IP = "127.0.0.1";
        /* 目标IP的端口号 */
        public int[] TARGET_SEND_PORT = new int[7];
        public int[] TARGET_RECV_PORT = new int[7];

        /* 电台串口号 */
        public string radio_port_com;
        /* 追踪指向串口传输 */
        public string headtrack_output_com;
        /* 来自IMU设备追踪识别的串口传输 */
        public string headtrack_input_com;
        /* 服务器电机串口号 */
        public string serial_polit_com;
        /* 是否使用摇杆通过串口发送数据 */
        public int need_serial_send_stick;

        /* 服务器下的舵机映射关系

            position_X   => CH1
            position_Y   => CH2  

            with_throttle => CH3
            with_yaw      => CH4   

            CH5 => Flight Mode Swap
        */

        public int[] servor_to_rc_channel_index = new int[5] { 0, 1, 2, 3, 4 };
        /// <summary>
        /// Entries 0 to 3 come from the four RCCH lines; entry 4 is never read from the file and
        /// keeps its initializer in both arrays.
        /// </summary>
        public int[] servor_to_rc_channel_direction = new int[5] { 1, 1, 1, 1, 1 };


        /** 
         * 受保护高度(m)预警系统
         */
        public int protect_speed_height;

        public float SIMULATE_M;

        public int SERVER_COMMUNICATE_TYPE;

        /// <summary>
        /// Each stream is opened and closed inside a single method call; nothing uses these fields
        /// between calls.
        /// </summary>
        private StreamReader re;
        private StreamWriter wr;

        /*
         * 导入控制参数配置文件
         */
        public void display_init(string patch)
        {

            g_patch = patch;

            // Lines are consumed strictly by position, so the file needs at least 33 lines in this
            // exact order; past the end ReadLine returns null and the following Contains call
            // throws. FileMode.Open throws if the file does not exist.
            re = new StreamReader(new FileStream(patch, FileMode.Open));

            /* 第一行 */
            String line = re.ReadLine();
            // Every line is stored whether or not it matches, so save_cfg_file can reproduce the
            // file; a second call to display_init appends another full set after the first,
            // doubling what save_cfg_file writes.
            file_conten.Add(line);
            if (line.Contains("AllocConsole"))
            {
                string[] txtage = line.Split(':');
                // Only the text after the first colon is parsed; a non-numeric value throws
                // FormatException.
                AllocConsole = int.Parse(txtage[1]);
            }

            /* 第二行 */
            line = re.ReadLine();
            role_info = line;
            file_conten.Add(line);
            /* 内部仿真并非电台模式 */
            if (role_info.Contains("sim_type:Local_Simulate_uav"))
            {   //模拟
                sim_type = 1;
            }
            else
            {  // 使用电台通信模式
                sim_type = 0;
            }

            /* 第三行 */
            line = re.ReadLine();
            role_info = line;
            file_conten.Add(line);
            if (role_info.Contains("role:Local_Device"))
            {//自发自收
                role = 0;
            }
            else if (role_info.Contains("role:Only_GND"))
            {//只有地面站
                role = 1;
            }
            else if (role_info.Contains("role:Only_UAV"))
            {//只有FC无人机
                role = 2;
            }

            /* 第四行 KAC飞控 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("KAC"))
            {
                string[] txtage = line.Split(':');
                kac_flag = int.Parse(txtage[1]);
            }

            /* 第五行 横滚是否被反向 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("roll_is_reverse:0"))
            {
                roll_is_reverse = 0;
            }
            else if (line.Contains("roll_is_reverse:1"))
            {
                roll_is_reverse = 1;
            }

            /* 第六行 俯仰是否被反向 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("pitch_is_reverse:0"))
            {
                pitch_is_reverse = 0;
            }
            else if (line.Contains("pitch_is_reverse:1"))
            {
                pitch_is_reverse = 1;
            }

            /* 第七行  航向是否被反向 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("yaw_is_reverse:0"))
            {
                yaw_is_reverse = 0;
            }
            else if (line.Contains("yaw_is_reverse:1"))
            {
                yaw_is_reverse = 1;
            }

            /* 第8行 仿真进度 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("SIMULATE_M"))
            {
                string[] txtage = line.Split(':');
                float SIMULATE_M;
                // Same split rule as the other numeric lines: the second colon field is parsed as
                // a float.
                SIMULATE_M = float.Parse(txtage[1]);
                this.SIMULATE_M = SIMULATE_M;
            }

            /* 第9行 六自由度上舵机的串口信息 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("six_control_com"))
            {
                string[] txtage = line.Split(':');
                // Only the piece between the first and second colon is kept, for example
                // six_control_com:COM5 gives COM5.
                six_control_com = txtage[1];
            }

            /* 第10行 ARM7上舵机板子的串口信息 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("amc_aasd15_com"))
            {
                string[] txtage = line.Split(':');
                amc_aasd15_com = txtage[1];
            }

            /* 第11行 ARM7上自定义长度计测量板子的串口信息 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("length_get_com"))
            {
                string[] txtage = line.Split(':');
                length_get_com = txtage[1];
            }

            /* 第12行 ARM7上安全电机信息 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("security_motor_com"))
            {
                string[] txtage = line.Split(':');
                security_motor_com = txtage[1];
            }


            /* 第13行 默认控制参数文件名字 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("default_cfg_name"))
            {
                string[] txtage = line.Split(':');
                default_cfg_name = txtage[1];

            }

            /* 第14行 服务舵机控制串口号 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("servor_rc_com"))
            {
                string[] txtage = line.Split(':');
                servor_rc_com = txtage[1];
                // An optional third field carries the baud rate: servor_rc_com:COM3:9600 sets
                // servor_rc_com to COM3 and servor_rc_com_burand to 9600; without it, 115200
                // remains.
                if (txtage.Length > 2)
                {
                    servor_rc_com_burand = int.Parse(txtage[2]);
                }

            }

            /* 第15行 电台COM串口信息 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("serial_radio_port"))
            {
                string[] txtage = line.Split(':');
                radio_port_com = txtage[1];
            }

            /* 第16行 头追踪输出数据端口 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("headtrack_output_com"))
            {
                string[] txtage = line.Split(':');
                headtrack_output_com = txtage[1];
            }

            /* 第17行 头追踪输入端口 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("headtrack_input_com"))
            {
                string[] txtage = line.Split(':');
                headtrack_input_com = txtage[1];
            }

            /* 18-21 行 */
            for (int i = 0; i < 4; i++)
            {
                line = re.ReadLine();
                file_conten.Add(line);
                // i is the line's position within this group of four. Example: if the first of the
                // four lines is SERVER_CHANNEL:YAW, channel_index[3] becomes 0. The value is
                // compared with ==, so extra spaces or lowercase do not match and leave that axis
                // at its default.
                if (line.Contains("SERVER_CHANNEL"))
                {
                    string[] txtage = line.Split(':');
                    if (txtage[1] == "YAW")
                    {
                        channel_index[3] = i;
                    }
                    if (txtage[1] == "THROTTLE")
                    {
                        channel_index[2] = i;
                    }
                    if (txtage[1] == "ROLL")
                    {
                        channel_index[0] = i;
                    }
                    if (txtage[1] == "PITCH")
                    {
                        channel_index[1] = i;
                    }
                }
            }

            /* 22 设置最大通道值(线性比例值) */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("SERVER_MAX_RATE"))
            {
                string[] txtage = line.Split(':');
                // Replaces the default of 1000 only when this line carries the key.
                channel_max_rate = int.Parse(txtage[1]);


            }


            /* 23 是否需要控制摇杆 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("need_serial_send_stick"))
            {
                string[] txtage = line.Split(':');
                need_serial_send_stick = int.Parse(txtage[1]);
            }
            /* 24 飞行速度受保护的高度配置 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("protect_speed_height"))
            {
                string[] txtage = line.Split(':');
                protect_speed_height = int.Parse(txtage[1]);
            }


            /* 25 SERVER_COMMUNICATE_TYPE:WIFI=0;SERIAL_PORT=1 */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("SERVER_COMMUNICATE_TYPE"))
            {
                string[] txtage = line.Split(':');
                SERVER_COMMUNICATE_TYPE = int.Parse(txtage[1]);

            }


            /* 26 LOCAL_IP */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("LOCAL_IP"))
            {
                string[] txtage = line.Split(':');
                LOCAL_IP = txtage[1];

            }

            /* 27 TARGET_IP */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("TARGET_IP"))
            {
                string[] txtage = line.Split(':');
                TARGET_IP = txtage[1];

            }

            /* 28 TARGET_SEND_PORT */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("TARGET_SEND_PORT"))
            {
                string[] txtage = line.Split(':');
                // Only slot 0 is filled from the file.
                TARGET_SEND_PORT[0] = int.Parse(txtage[1]);

            }

            /* 29 TARGET_RECV_PORT */
            line = re.ReadLine();
            file_conten.Add(line);
            if (line.Contains("TARGET_RECV_PORT"))
            {
                string[] txtage = line.Split(':');
                TARGET_RECV_PORT[0] = int.Parse(txtage[1]);

            }

            /* 30-33 行 */
            for (int i = 0; i < 4; i++)
            {
                line = re.ReadLine();
                file_conten.Add(line);
                if (line.Contains("RCCH"))
                {
                    string[] txtage = line.Split(':');
                    // The i-th line of the group sets entry i. For example, RCCH:2:-1 sets the
                    // index to 2 and the direction to -1 for that servo; without a third field,
                    // the direction keeps its initializer of 1.
                    servor_to_rc_channel_index[i] = int.Parse(txtage[1]);
                    if (txtage.Length > 2)
                    {
                        servor_to_rc_channel_direction[i] = int.Parse(txtage[2]);
                    }
                }
            }

            re.Close();


            /* 如此的顺序只能通过保证导入的配置文件格式是对的*/

        }
        /* 
          * 更改默认配置文件名
          */
        public void change_default_cfg_name(string cfg_file_name)
        {
            for (int i = 0; i < file_conten.Count; i++)
            {
                if (file_conten[i].Contains("default_cfg_name"))
                {
                    file_conten[i] = "default_cfg_name:" + cfg_file_name;
                }
            }

        }
        /*
         * 将配置文件保存在txt保存文件中
         */
        public void save_cfg_file()
        {
            //清空txt文件内容
            wr = new StreamWriter(new FileStream(g_patch, FileMode.Create));

            // FileMode.Create above truncates an existing file, so the file is replaced by exactly
            // the stored lines, in order; i holds the count, taken once before the loop.
            for (int i = file_conten.Count, j = 0; j < i; j++)
            {
                wr.WriteLine(file_conten[j]);
            }
            wr.Close();

        }


        /// <summary>
        /// Each getter returns the value from the last display_init or setter call.
        /// </summary>
        public int display_roll_is_reverse()
        {
            return this.roll_is_reverse;
        }
        public int display_pitch_is_reverse()
        {
            return this.pitch_is_reverse;
        }
        public int display_yaw_is_reverse()
        {
            return this.yaw_is_reverse;
        }

        /// <summary>
        /// The setters assume display_init has stored at least seven lines, otherwise the indexed
        /// write throws ArgumentOutOfRangeException; each call rewrites the whole file immediately.
        /// </summary>
        public void display_roll_is_reverse_set(int value)
        {
            this.roll_is_reverse = value;
            // Line 5 of the file holds the flag; the whole file is written back.
            file_conten[4] = "roll_is_reverse:" + value.ToString();
            save_cfg_file();
        }
        public void display_pitch_is_reverse_set(int value)
        {
            this.pitch_is_reverse = value;
            // Line 6 of the file holds the flag; the whole file is written back.
            file_conten[5] = "pitch_is_reverse:" + value.ToString();
            save_cfg_file();
        }

        public void display_yaw_is_reverse_set(int value)
        {
            this.yaw_is_reverse = value;
            // Line 7 of the file holds the flag; the whole file is written back.
            file_conten[6] = "yaw_is_reverse:" + value.ToString();
            save_cfg_file();
        }
        /// <summary>
        /// Declared last but initialized when the object is created, before any method runs; entry
        /// i holds line i+1 of the file as read.
        /// </summary>
        private IList<string> file_conten = new List<string>();
    }
}
