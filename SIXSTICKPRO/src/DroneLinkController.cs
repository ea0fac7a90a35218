/*
 * Passes stick commands to a remote controller over a serial port or UDP and decodes the telemetry
 * frames it sends back. Incoming bytes from the serial port (uav_info_run_main) or from the UDP
 * receive thread (uav_info_run_main_get_data_form_udp) go into the circular fifo. put_v1_data_in
 * then rebuilds one frame at a time in frame, checking a header CRC8 and a trailing CRC16. The
 * callers dispatch each finished frame on its cmd_set and cmd_id bytes to decoders that fill the
 * attitude, speed and height fields. Outgoing, fkv1_update_channel turns normalised inputs into
 * dji_channel and server_channel_target values, the packing helpers build payloads, and
 * v1_calcuate wraps each payload in the same frame format before it is written to the port or
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Media;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Management;
using System.IO.Ports;
using System.Threading;

namespace SIXSTICKPRO
{
    /// <summary>
    /// Its state is shared between the caller, the port scanning thread, the UDP receive thread and
    /// the attitude timer callback, so fields such as the fifo indices, frame and the telemetry
    /// values are read and written from more than one thread.
    /// </summary>
    class DroneLinkController
    {
        /// <summary>
        /// Maps a port name such as COM5 to the text before it in the device name. It is cleared
        /// and rebuilt on every scan in getPortDeviceName.
        /// </summary>
        private Dictionary<string, string> coms = new Dictionary<string, string>();
        /// <summary>
        /// Parser state for put_v1_data_in, always one of the E_ constants below. Callers must set
        /// it back to E_IDEL after reading a finished frame.
        /// </summary>
        public byte status = 0;
        /// <summary>
        /// Number of bytes of the current frame already stored in frame. It is also the index where
        /// the next byte goes.
        /// </summary>
        public ushort curent_length = 0;
        /// <summary>
        /// Byte count that ends the current parser state: PACKET_HEADER_SIZE while reading the
        /// header, then the length field of the frame.
        /// </summary>
        public ushort target_length = 0;
        /// <summary>
        /// Every frame starts with this byte. While idle, the parser drops every other byte.
        /// </summary>
        public const byte HEADER_MAGIC_WORD = (85);
        /// <summary>
        /// Upper bound on the decoded frame length. Because the length field is 10 bits wide, a
        /// decoded length is at most 1023.
        /// </summary>
        public const uint MAX_FRAME_LENGTH = (15*1024);
        /// <summary>
        /// Bytes 0–10 as v1_calcuate builds them: magic, two length bytes, header CRC8, sender,
        /// receiver, three fixed bytes, cmd_set, cmd_id. The payload starts at index 11.
        /// </summary>
        public const ushort PACKET_HEADER_SIZE = 11;
        public const byte E_IDEL   = 0;
        public const byte E_HEAD    = 1;
        public const byte E_PLAYLOAD  = 2;
        public const byte E_RECEIVE_DONE =  3;
        /// <summary>
        /// Both fifo indices wrap at this value, so only the first MAX_FIFO_LENGTH bytes of the
        /// fifo array are used.
        /// </summary>
        public const uint MAX_FIFO_LENGTH = (40*1024);
        //FIFO
        public byte[] fifo = new byte[10*MAX_FIFO_LENGTH];
        /// <summary>
        /// Holds the frame being assembled. The handlers read it once status is E_RECEIVE_DONE, and
        /// the next frame overwrites it in place.
        /// </summary>
        public byte[] frame = new byte[10 * MAX_FRAME_LENGTH];
        //串口
        public System.IO.Ports.SerialPort serial = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Combo box that getPortDeviceName refills with every port it finds. It must be set before
        /// the scanning thread starts.
        /// </summary>
        public ComboBox listbox;
        /// <summary>
        /// While 0, Thread_for_get_rc_status keeps scanning for the controller port. It becomes 1
        /// once the port opens, and any serial error puts it back to 0.
        /// </summary>
        public int rc_status = 0;
        /// <summary>
        /// Write index into fifo, advanced by write_a_data.
        /// </summary>
        public UInt32 write = 0;
        /// <summary>
        /// Read index into fifo, advanced by read_a_data. The fifo is empty when it equals write.
        /// </summary>
        public UInt32 read = 0;
        //DJI相关
        public float dji_pitch;//Pitch轴角度
        /// <summary>
        /// Raw roll that calc_roll_and_pitch moves toward dji_roll_tmp. It is divided by 10 to give
        /// f_dji_roll.
        /// </summary>
        public float dji_roll;// Roll轴角度
        public short dji_yaw;//  //航向角
        public short dji_yaw_speed;//yaw轴角度
        public short dji_height; //高度
        public short dji_speed_x;
        public short dji_speed_y;
        public short dji_speed_z;
        public short dji_speed_forward;
        public short sji_speed_accela;
        public double dji_longtitude;
        public double dji_artitude;
        public int motor_status;
        public float f_dji_pitch;//浮点Pitch轴角度
        public float f_dji_roll;// 浮点Roll轴角度
        public float f_dji_yaw;// 浮点航向角
        public float f_dji_yaw_last;// 浮点航向角保存
        public float f_dji_yaw_speed;// 浮点航向角速度
        public float f_dji_up_down_speed; //上下速度
        public float f_dji_forward_speed;//前向速度
        public float f_dji_forward_speed_accela;
        public float f_dji_forward_speed_last;
        public float f_dji_hengxiang_speed; ////横向速度
        public float f_dji_heght;// 浮点高度
        public float f_dji_pitch_init = 0;//表示PITCH轴标准位置
        public float f_dji_roll_init = 0;//表示ROLL轴标准位置
        public float f_dji_yaw_init = 0;//表示yaw轴标准位置
        public int init_flag = 0;//初始化
        public TextBox roll;
        public TextBox pitch;
        public TextBox yaw;
        public TextBox height;
        public TextBox height_speed;
        public TextBox forward_accela;
        public TextBox x_speed;
        public TextBox y_speed;
        /// <summary>
        /// Set to 1 by each telemetry decoder and cleared by osd_watch_dog after enough calls pass
        /// with no new frame.
        /// </summary>
        public int is_online = 0;
        /// <summary>
        /// Counts decoded telemetry frames. osd_watch_dog compares it against osd_num_last.
        /// </summary>
        public int osd_num = 0;
        private int osd_num_last = 0;
        private int oas_no_change_time = 0;
        /// <summary>
        /// Reloaded to 100 each time a remote stick frame is accepted.
        /// </summary>
        public int get_remote_watch_dog = 0;
        public int get_remote_num = 0;

        /// <summary>
        /// Stick channels centred on 1024. Entries 0–4 are written by fkv1_update_channel and
        /// entries 0–3 by udp_get_stick_form_remote_openflay. stick_data_ass packs entries 0–6.
        /// </summary>
        public ushort[] dji_channel = new ushort[] {
                                                        1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024};
        /// <summary>
        /// Targets centred on 3000 that fkv1_update_channel computes. The slot for each axis comes
        /// from server_index.
        /// </summary>
        public ushort[] server_channel_target = new ushort[] {
                                                        3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000};

        /// <summary>
        /// Values last received from the remote over UDP, centred on 3000.
        /// </summary>
        public ushort[] server_channel = new ushort[] {
                                                        3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000,
					                                    3000};
        /// <summary>
        /// Nine signed offsets, one per server channel, all starting at zero.
        /// </summary>
        public short[] server_channel_offest = new short[9];

        /// <summary>
        /// Entries 0–3 are filled from controller replies by get_stick_form_device.
        /// </summary>
        public ushort[] dji_channel_read = new ushort[] {
                                                        1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024};
        public ushort[] dji_channel_read_last = new ushort[] {
                                                        1024,
					                                    1024,
					                                    1024,
					                                    1024,
					                                    1024};
        public int[] dji_channel_read_change_change_direction = new int[] {
                                                        1,
					                                    1,
					                                    1,
					                                    1,
					                                    1};
        public int[] dji_channel_cail_step = new int[5];
        public ushort[] dji_channel_cail_index = new ushort[] {
                                                        3,
					                                    2,
					                                    1,
					                                    0,
					                                    1};
        /// <summary>
        /// If this flag, server_channel_cali_flag_once or server_channel_lock_central is nonzero,
        /// remote stick frames are ignored.
        /// </summary>
        public int server_channel_cali_flag = 0;
        public int server_channel_cali_handle_flag = 0;
        public int server_channel_cali_flag_once = 0;
        //锁中位
        public int server_channel_lock_central = 0;
        //每通道最大值
        public int[] server_index = new int[] {0, 1, 2, 3};
        /// <summary>
        /// Offset from 3000 at full deflection. An input of 1.0 at rate 1 gives a target of 4000,
        /// and -1.0 gives 2000.
        /// </summary>
        public int server_max = 1000;

        //区分
        private int channe_roll = 0;
        /// <summary>
        /// These hold stick offsets from 1024 that fkv1_update_channel computes with a span of 660.
        /// </summary>
        private int channe_pitch = 0;
        private int channe_throlt = 0;
        private int channe_yaw = 0;
        private int channe_gimable_pitch = 0;
        private float channe_roll_rate = 0;
        private float channe_yaw_rate = 0;

        /// <summary>
        /// Socket used by the receive thread and by udp_send_stick. It must be assigned before
        /// start_udp_read_auto_fly is called.
        /// </summary>
        public UdpClient Localclient_xplane;
        /// <summary>
        /// Endpoint of the last datagram received. Every UDP reply goes here, and it stays null
        /// until the first datagram arrives.
        /// </summary>
        public IPEndPoint remote_ip;
        private Thread thread_ip_rec_xplane;

        private Thread dji_data_ui_update;



        /// <summary>
        /// Stores the four axis scaling rates. fkv1_update_channel later clamps them to [-1, 1] in
        /// place.
        /// </summary>
        public void get_rate_rate(float roll_to_dji_rate_in, float pitch_to_dji_rate_in,
                                  float throlt_to_dji_rate_in, float yaw_to_dji_rate_in)
        {
            roll_to_dji_rate = roll_to_dji_rate_in;
            pitch_to_dji_rate = pitch_to_dji_rate_in;
            throlt_to_dji_rate = throlt_to_dji_rate_in;
            yaw_to_dji_rate = yaw_to_dji_rate_in;
        }
        /// <summary>
        /// Converts normalised inputs into both channel sets. For example, a roll input of 0.5 at
        /// rate 1 gives channe_roll 330, so dji_channel[0] is 1354 and the roll target is 3500.
        /// Pitch is subtracted, so a pitch input of 0.5 gives a pitch target of 2500.
        /// </summary>
        public void fkv1_update_channel(float channe_roll_in, float channe_pitch_in, float channe_throlt_in, float channe_yaw_in,
                                        float gimable_rate_in, int manule_type)
        {
            // While namule_flag is 1, only calls with a nonzero manule_type get through, so every
            // other call leaves all channels at their earlier values.
            if(namule_flag == 1 && manule_type == 0)//急降急升接管通道
            {
                return;
            }

            // The rates used here are the stored values before this call clamps them. A rate above
            // 1 set by get_rate_rate still scales the dji_channel values once.
            channe_roll = (int)(channe_roll_in * 660 * roll_to_dji_rate);
            channe_pitch = (int)(channe_pitch_in * 660 * pitch_to_dji_rate);
            channe_throlt = (int)(channe_throlt_in * 660 * throlt_to_dji_rate);
            channe_yaw = (int)(channe_yaw_in * 660 * yaw_to_dji_rate);
            channe_gimable_pitch = (int)(gimable_rate_in * 660);

            // The raw roll and yaw inputs are kept for get_osd_info_form_dji_device, which uses
            // them to limit the reported roll and set the yaw speed in mode 0.
            channe_roll_rate = channe_roll_in;
            channe_yaw_rate = channe_yaw_in;

            dji_channel[0] = (UInt16)(1024 + channe_roll);
            dji_channel[1] = (UInt16)(1024 + channe_pitch);
            dji_channel[2] = (UInt16)(1024 + channe_throlt);
            dji_channel[3] = (UInt16)(1024 + channe_yaw);
            dji_channel[4] = (UInt16)(1024 + channe_gimable_pitch);

            // The clamped rates are written back to the fields, so they apply to the server
            // targets below and to every later call.
            if(roll_to_dji_rate >= 1)
            {
                roll_to_dji_rate = 1;
            }
            if (pitch_to_dji_rate >= 1)
            {
                pitch_to_dji_rate = 1;
            }
            if (throlt_to_dji_rate >= 1)
            {
                throlt_to_dji_rate = 1;
            }
            if (yaw_to_dji_rate >= 1)
            {
                yaw_to_dji_rate = 1;
            }
            if (roll_to_dji_rate <= -1)
            {
                roll_to_dji_rate = -1;
            }
            if (pitch_to_dji_rate <= -1)
            {
                pitch_to_dji_rate = -1;
            }
            if (throlt_to_dji_rate <= -1)
            { 
                throlt_to_dji_rate = -1;
            }
            if (yaw_to_dji_rate <= -1)
            {
                yaw_to_dji_rate = -1;
            }
            // server_index picks the slot, so the axis-to-slot mapping can be changed without
            // editing this method.
            server_channel_target[server_index[0]] = (UInt16)(3000 + (int)(channe_roll_in * server_max * roll_to_dji_rate));
            server_channel_target[server_index[1]] = (UInt16)(3000 - (int)(channe_pitch_in * server_max * pitch_to_dji_rate));
            server_channel_target[server_index[2]] = (UInt16)(3000 + (int)(channe_throlt_in * server_max * throlt_to_dji_rate));
            server_channel_target[server_index[3]] = (UInt16)(3000 + (int)(channe_yaw_in * server_max * yaw_to_dji_rate));

        }

        //云台控制
        private byte[] gimable_control(UInt16 pitch_stick)
        {
            // Builds a 9-byte payload: the pitch value low byte first, then two fields fixed at
            // 1024, then three constant bytes.
            short none_default_data = 1024;
            UInt16 none_default = (UInt16)(none_default_data);
            byte[] target = new byte[9] {
             (byte)(pitch_stick & 0xff),
               (byte)((pitch_stick >> 8) & 0xff),
               (byte)(none_default & 0xff),
               (byte)((none_default >> 8) & 0xff), 
               (byte)(none_default & 0xff),
               (byte)((none_default >> 8) & 0xff), 
               0xf,
               0x80, 
               0x0,
    };
            return target;
        }

        //DJI Stick数据拼接
        private byte[] stick_data_ass(int channe_roll, int channe_pitch, int channe_throlt, int channe_yaw)
        {
            //1）	可读取遥控器摇杆位置；
            //2）	可控制飞行器的姿态（俯仰角、横滚角、偏航角）；
            //3）	可控制飞行器的全向飞行速度和转弯角速度；
            //4）	可准确的控制PSDK的云台俯仰角位置。
            //遥控器的摇杆位置用1024来表示中间位置，代表摇杆回中；
            //大于1684表示，代表摇杆的最大值；
            //小于364表示，代表摇杆的最小值；
            byte[] target = new byte[13] {
                0,
                (byte) (dji_channel[0] & 0x00ff ),
                (byte)(((dji_channel[0] >> 8) & 0x07) | ((dji_channel[1] << 3) & 0xf8)),
                (byte)(((dji_channel[1] >> 5) & 0x3f) | ((dji_channel[2] << 6) & 0xc0)),
                (byte)((dji_channel[2] >> 2) & 0xff),
                (byte)(((dji_channel[2] >> 10) & 0x01) | ((dji_channel[3] << 1) & 0xfe)),
                (byte)(((dji_channel[3] >> 7) & 0x0f) | ((dji_channel[4] << 4) & 0xf0)),
                (byte)(((dji_channel[4] >> 4) & 0x7f) | ((dji_channel[5] << 7) & 0x80)),
                (byte)((dji_channel[5] >> 1) & 0xff),
                (byte)(((dji_channel[5] >> 9) & 0x03) | ((dji_channel[6] << 2) & 0xfc)),
                (byte)((dji_channel[6] >> 6) & 0x1f),
                0x0,
                0x02,
            };
            return target;
        }

        //远端透传摇杆数据
        private byte[] stick_data_remote_openflay(int channe_roll, int channe_pitch, int channe_throlt, int channe_yaw,
                                                  int dji_channel_roll, int dji_channel_pitch, int dji_channel_throlt, int dji_channel_yaw)
        {
            // The layout is a zero byte and then eight 16-bit values, low byte first: four server
            // channel values, then four stick channel values. Only the low 16 bits of each int are
            // kept. udp_get_stick_form_remote_openflay reads back the same layout at offsets 12
            // and 20.
            byte[] target = new byte[17] {
                0x0,
                (byte)(channe_roll),
                (byte)(channe_roll >> 8),
                (byte)(channe_pitch),
                (byte)(channe_pitch >> 8),
                (byte)(channe_throlt),
                (byte)(channe_throlt >> 8),
                (byte)(channe_yaw),
                (byte)(channe_yaw >> 8),
                (byte)(dji_channel_roll),
                (byte)(dji_channel_roll >> 8),
                (byte)(dji_channel_pitch ),
                (byte)(dji_channel_pitch >> 8),
                (byte)(dji_channel_throlt ),
                (byte)(dji_channel_throlt >> 8),
                (byte)(dji_channel_yaw),
                (byte)(dji_channel_yaw >> 8),
            };
            return target;
        }

        /// <summary>
        /// Runs the receive loop on a background thread, so it does not keep the process alive.
        /// </summary>
        public void start_udp_read_auto_fly() {
            thread_ip_rec_xplane = new Thread(new ThreadStart(Receive_msg_form_autofly)) { IsBackground = true };
            thread_ip_rec_xplane.Start();
        }

        /// <summary>
        /// Blocks on Receive forever. Each datagram is only queued into the fifo here, and parsing
        /// happens when parse_osd_data_form_udp is called.
        /// </summary>
        private void Receive_msg_form_autofly() {
            IPEndPoint RemoteIpEndPoint = null;
            while (true) {
                // On the first pass this creates an any-address endpoint for Receive to fill in,
                // then loops back.
                if (RemoteIpEndPoint == null) {
                    RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    continue;
                }

                byte[] receivebytes__;
                try
                {
                    receivebytes__ = Localclient_xplane.Receive(ref RemoteIpEndPoint);
                }
                catch (SocketException)
                {
                    // 远端关闭端口（连接被重置）：继续等下一包
                    continue;
                }
                // Updated for every datagram, so replies always go to the most recent sender.
                remote_ip = RemoteIpEndPoint;
                if (receivebytes__.Length != 0) {
                    uav_info_run_main_get_data_form_udp(receivebytes__, receivebytes__.Length);
                }
            }
        }
        /// <summary>
        /// When 1, every serial poll that handles serial data also writes a stick frame.
        /// </summary>
        public int need_serial_send_stick = 0;
        /// <summary>
        /// Counts serial polls. When it reaches need_serial_send_stick_read_max_num, the gimbal,
        /// stick-read and one-key commands are sent and the count restarts.
        /// </summary>
        public int need_serial_send_stick_read_max_cnt = 0;
        public int need_serial_send_stick_read_max_num = 20;//20ms读一包数据
        public int drone_mod_flag = 0;//0表示真实控制模式，1表示模拟控制模式
        public int dji_connect_flag = 0;//0表示设备未连接，1表示设备已经连接
        public int send_data_num = 0;
        public int receive_data_num = 0;
        /// <summary>
        /// While one of these flags is 1, the matching command goes out on every third try, because
        /// all three senders share the counter cnt.
        /// </summary>
        public int one_key_take_off = 0;//一键起飞条件
        public int one_key_go_landing = 0;//一键降落条件
        public int one_key_go_home = 0;//一键返航条件
        public int namule_flag = 0;

        /// <summary>
        /// Returns 0 when the fifo is empty, which looks the same as a 0 data byte, so callers
        /// check u16_get_can_read_length first.
        /// </summary>
        public byte read_a_data()
        {
            byte temp = 0;
            if (u16_get_can_read_length() == 0)
            {
                return temp;
            }
            temp = fifo[read];
            read++;//移动指针
            if (read >= MAX_FIFO_LENGTH)//移动后超限处理
            {
                read = 0;//重置读指针
            }
            return temp;
        }
        
        /// <summary>
        /// Treats MAX_FIFO_LENGTH - 1 stored bytes as full, so write never catches up with read. A
        /// byte that arrives while the fifo is full is dropped without notice.
        /// </summary>
        private void write_a_data(byte data)
        {
            if (u16_get_can_read_length() == (MAX_FIFO_LENGTH - 1))//数据已满
            {
                return;
            }
            fifo[write] = data;//
            write++;//移动指针
            if (write >= MAX_FIFO_LENGTH)//移动后超限处理
            {
                write = 0;//重置写指针
            }//fifo管理
        }
        
        /// <summary>
        /// Copies the first length bytes of data. length must not be larger than data.Length.
        /// </summary>
        public void write_a_arry(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                write_a_data(data[i]);
            }
        }

        /// <summary>
        /// Returns the number of stored bytes, counting across the wrap. For example, with read at
        /// 40950 and write at 10 it returns 40960 - 40950 + 10 = 20. The largest possible value,
        /// 40959, fits in a ushort.
        /// </summary>
        public ushort u16_get_can_read_length()//返回芯片可以读的数据 长度
        {
            UInt32 write_temp;
            UInt32 read_temp;
            write_temp = write;
            read_temp = read;//防止计算时，长度发送变化，
            if (write_temp >= read_temp)
            {
                return (ushort)(write_temp - read_temp);
            }
            else
            {
                return (ushort)(MAX_FIFO_LENGTH - read_temp + write_temp);
            }
        }

        /// <summary>
        /// Starts the once-a-second port scanning loop on a background thread.
        /// </summary>
        public void start_for_get_rc_vcom()
        {
            Thread wifi_thread_ = new Thread(Thread_for_get_rc_status) { IsBackground = true };
            wifi_thread_.Start();
        }

        /// <summary>
        /// Scans only while rc_status is 0, so an open port is left alone until an error resets the
        /// flag. Exceptions from the WMI query or from a duplicate key are logged, and the next
        /// scan retries.
        /// </summary>
        private void Thread_for_get_rc_status()
        {
            while (true)
            {
                if (rc_status == 0)
                {
                    try
                    {
                        getPortDeviceName();
                    }
                    catch
                    {
                        Console.WriteLine("系统缺库，请更新系统");
                    }
                    
                }
                Thread.Sleep(1000);
            }

        }

        /// <summary>
        /// Lists Plug and Play devices whose name contains "(COM" through WMI. For example, "USB
        /// Serial Device (COM5)" gives the key "COM5" and the description "USB Serial Device". The
        /// parsing assumes the name ends in ")" and has a space before "(". A duplicate port name
        /// makes coms.Add throw.
        /// </summary>
        public void getPortDeviceName()
        {
            coms.Clear();
            using (ManagementObjectSearcher search = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%(COM%'"))
            {
                foreach (ManagementBaseObject item in search.Get())
                {
                    if (item.Properties["Name"].Value != null)
                    {
                        string deviceName = item.Properties["Name"].Value.ToString();
                        int begin = deviceName.IndexOf("(");
                        int end = deviceName.IndexOf(")");
                        string portName = deviceName.Substring(begin + 1, deviceName.Length - begin - 2);
                        string portinformation = deviceName.Substring(0, begin - 1);
                        Console.WriteLine("key:" + portName + ",name:" + portinformation + ",deviceName:" + deviceName);
                        coms.Add(portName, portinformation);
                    }
                }

                // n tracks the combo box index of the current entry, so the matching port can be
                // selected.
                listbox.Items.Clear();
                int n = 0;
                foreach (KeyValuePair<string, string> kvp in coms)
                {
                    listbox.Items.Add(kvp.Key + " " + kvp.Value);
                    // The first entry whose description contains "VCOM For Protocol" is opened on
                    // the serial field at 115200 baud, one stop bit and no parity. The scan stops
                    // there, whether the open succeeds or fails.
                    if (kvp.Value.Contains("VCOM For Protocol"))
                    {
                        try
                        {//DJI_VCOM 设备发现
                            serial.StopBits = System.IO.Ports.StopBits.One;
                            serial.Parity = Parity.None;
                            serial.PortName = kvp.Key;
                            serial.BaudRate = 115200;
                            serial.Open();
                            listbox.SelectedIndex = n;
                            // If Open throws, this line is skipped and rc_status stays 0, so the
                            // next scan retries.
                            rc_status = 1;
                            return;
                        }
                        catch (Exception e2)
                        {
                            Console.WriteLine(e2.Message, "RC串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }
                    n++;
                }
            }
        }

        //设置串口打开
        public void set_serial_port(string name)
        {
            // Opens the named port at 57600 baud. Unlike the automatic scan, this leaves rc_status
            // unchanged, and a failure is only logged.
            try
            {
                serial.StopBits = System.IO.Ports.StopBits.One;
                serial.Parity = Parity.None;
                serial.PortName = name;
                serial.BaudRate = 57600;
                serial.Open();

            }
            catch (Exception e2)
            {
                Console.WriteLine(e2.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        
        /// <summary>
        /// Byte 9 of the header. It is only meaningful while status is E_RECEIVE_DONE.
        /// </summary>
        public byte get_cmd_set()
        {
            return frame[9];
        }
        
        public byte get_cmd_id()
        {
            return frame[10];
        }
        
        /// <summary>
        /// Prefixes "V1" and appends each byte as two lowercase hex digits.
        /// </summary>
        string print_v1(byte[] frame, int length)
        {
            string temp = "V1";
            for (int i = 0; i < length; i++)
            {
                temp = temp + " " + frame[i].ToString("x2");
            }
            return temp;
        }
        
        void debug_v1()
        {
            Console.Write(print_v1(frame, cop_get_frame_length()));
        }

        void debug_data(byte[] frame, int frame_length)
        {
            Console.Write(print_v1(frame, frame_length));
        }

        /// <summary>
        /// The length is the low 10 bits of bytes 1–2. The flag bit that v1_calcuate sets in byte 2
        /// is masked off. For example, bytes 0x1E, 0x04 give 30.
        /// </summary>
        public ushort cop_get_frame_length()
        {
            return (ushort)(frame[1] + (frame[2] & 0x03) * 256);
        }
        
        /// <summary>
        /// Bitwise CRC8, shifted right so the lowest bit goes first, with start value 0x77 and no
        /// final inversion. In this form, running it over the data plus its own CRC byte gives 0,
        /// which is the check put_v1_data_in uses on the header.
        /// </summary>
        public static byte CRC8_MAXIM(byte[] buff, int length)
        {
            int crc8 = 0x77;
            int tmp = 0x8C;
            for (int i = 0; i < length; ++i)
            {
                crc8 = crc8 ^ (buff[i] & 0xFF);
                for (int j = 0; j < 8; ++j)
                {
                    if ((crc8 & 1) != 0)
                        crc8 = (crc8 >> 1) ^ tmp;
                    else
                        crc8 >>= 1;
                }
            }
            crc8 = crc8 ^ 0x00;

            return (byte)crc8;
        }

        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it returns the 16-bit result from
        /// BitConverter.GetBytes, which is low byte first on little-endian hosts, and that is the
        /// order v1_calcuate stores it in.
        /// </summary>
        public static byte[] CRC16_CCiTT(byte[] buff, int length)
        {
            if (buff == null || buff.Length == 0) return null;

            UInt16 init_value;
            init_value = 0x3692;
            for (int j = 0; j < length; j++)
            {
                init_value = (UInt16)(init_value ^ buff[j]);
                for (int i = 0; i < 8; i++)
                {
                    if ((init_value & 0x0001) > 0)
                    {
                        init_value = (UInt16)((init_value >> 1) ^ 0x8408);
                    }
                    else
                    {
                        init_value = (UInt16)(init_value >> 1);
                    }
                }
            }
            return BitConverter.GetBytes(init_value);
        }

        /// <summary>
        /// Total length is 11 header bytes, plus the payload, plus 2 CRC bytes. A 17-byte payload
        /// gives a 30-byte frame, stored as 0x1E and 0x04 in bytes 1–2. Payloads over 1010 bytes do
        /// not fit in the 10-bit length field.
        /// </summary>
        private byte[] v1_calcuate(byte sender, byte receiver, byte cmd_set, byte cmd_id, byte[] data)
        {
            int length_ = data.Length + 13;
            byte[] frame_ = new byte[length_];
            frame_[0] = HEADER_MAGIC_WORD;
            frame_[1] = (byte)(length_ & 0xff);
            frame_[2] = (byte)(((length_ >> 8) & 0x03) | (0x04));
            // The header CRC covers only the magic byte and the two length bytes. It is computed
            // before the remaining bytes are filled in.
            byte crc8 = CRC8_MAXIM(frame_, 3);
            frame_[3] = crc8;
            frame_[4] = sender;
            frame_[5] = (byte)(receiver & 0xff);
            frame_[6]= 0xA1;
            frame_[7]= 0x72;
            frame_[8] = 0x40;
            frame_[9] = (byte)(cmd_set & 0xff);
            frame_[10]= (byte)(cmd_id & 0xff);
            for (int i = 0; i < data.Length; i++)
            {
                frame_[11 + i] = data[i];
            }
            // The CRC16 covers every byte except the last two, so it must be computed after the
            // payload is copied in.
            byte[] crc16_ = CRC16_CCiTT(frame_, (length_ - 2));
            frame_[length_ - 2] = crc16_[0];
            frame_[length_ - 1] = crc16_[1];
            return frame_;
        }

        public TextBox roll_to_dji_ui;
        //angle_pitch_rate
        public TextBox pitch_to_dji_ui;
        //angle_throlt_rate
        public TextBox throlt_to_dji_ui;
        //angle_yaw_rate
        public TextBox yaw_to_dji_ui;

        //roll_rate
        public float roll_to_dji_rate;
        //pitch_rate
        public float pitch_to_dji_rate;
        //throlt_rate
        public float throlt_to_dji_rate;
        //yaw_rate
        public float yaw_to_dji_rate;



        /// <summary>
        /// Never returns. It copies the telemetry fields into the text boxes every 50 ms, so it has
        /// to be run on its own thread.
        /// </summary>
        public void ui_update()
        {
            while (true)
            {
                roll.Text = f_dji_roll.ToString();
                pitch.Text = f_dji_pitch.ToString();
                yaw.Text = f_dji_yaw.ToString();

                height.Text = f_dji_heght.ToString();
                height_speed.Text = f_dji_up_down_speed.ToString();

                forward_accela.Text = f_dji_forward_speed_accela.ToString();
                x_speed.Text = f_dji_forward_speed.ToString();
                y_speed.Text = dji_speed_y.ToString();
                Thread.Sleep(50);
            }


        }

        /// <summary>
        /// Empties the fifo for the UDP path. The return value reflects only the last matching
        /// frame handled in this pass: 1 for frames 0x03/0x43 or 0x03/0x44, and 0 for frames 0/0x0F
        /// or 0x09/0x43.
        /// </summary>
        public int parse_osd_data_form_udp()
        {
            ushort length = u16_get_can_read_length();
            int has_osd = 0;
            while (length > 0)
            {
                // 读取一包数据，加到buf中，尽量保证读空
                put_v1_data_in(read_a_data());

                if (status == E_RECEIVE_DONE)//解出来一包数据了
                {
                    if ((get_cmd_set() == 0) && (get_cmd_id() == 0x0F))
                    {//推送Pitch轴和Roll轴位置
                        has_osd = 0;
                        // Each of these frames is answered with the current sticks through
                        // udp_send_stick, which needs remote_ip and Localclient_xplane to be set.
                        udp_send_stick();
                    }

                    if ((get_cmd_set() == 0x09) && (get_cmd_id() == 0x43))
                    {//推送Pitch轴和Roll轴位置
                        has_osd = 0;
                        udp_send_stick();
                    }
                    else if ((get_cmd_set() == 0x03) && (get_cmd_id() == 0x43))
                    {      //解帧到osd内容
                        has_osd = 1;
                        // The frame is decoded first, then copied into osd_frame, so
                        // udp_send_remote_osd_push forwards the newest telemetry frame.
                        get_osd_info_form_dji_device(frame, drone_mod_flag);
                        get_osd_frame(frame);
                        udp_send_stick();
                    }
                    else if ((get_cmd_set() == 0x03) && (get_cmd_id() == 0x44))
                    {
                        has_osd = 1;
                        get_osd_info_form_radio_device(frame);
                    }
                    // Needed because put_v1_data_in ignores every byte while status is
                    // E_RECEIVE_DONE. Without this reset, parsing would stop after the first
                    // frame.
                    status = E_IDEL;//发往上面的数据包括Pitch轴姿态数据
                }
                // The length is read again so that bytes queued by another thread during the loop
                // are also handled.
                length = u16_get_can_read_length();
            }
            return has_osd;
        }
        public int get_dji_data_num = 0;
        int data_form_udp_or_come = 0;//0，什么也不做， 1 为uart 2为udp
        /// <summary>
        /// Only queues the datagram and marks UDP as the last source. This marking stops
        /// uav_info_run_main from handling the fifo until serial bytes arrive again.
        /// </summary>
        public void uav_info_run_main_get_data_form_udp(byte[] data, int legth)
        {
            get_dji_data_num += legth;
            write_a_arry(data, legth);
            data_form_udp_or_come = 2;
        }
        byte[] serial_buffer_for_dji_device = new byte[20 * 1024];
        /// <summary>
        /// Reads four 16-bit values, low byte first, at payload offsets 13, 16, 19 and 22, which
        /// are three bytes apart.
        /// </summary>
        private void get_stick_form_device(byte[] frame)
        {
            int data_start = 12;
            dji_channel_read[0] = (UInt16)(frame[data_start + 1] + frame[data_start + 2] * 256);
            dji_channel_read[1] = (UInt16)(frame[data_start + 4] + frame[data_start + 5] * 256);
            dji_channel_read[2] = (UInt16)(frame[data_start + 7] + frame[data_start + 8] * 256);
            dji_channel_read[3] = (UInt16)(frame[data_start + 10] + frame[data_start + 11] * 256);
        }
        private int cnt = 0;
        DateTime date_last_1 = new DateTime();
        DateTime date_last_2 = new DateTime();
        /// <summary>
        /// Polls the serial port and returns three flags. Index 0 is set for any recognised frame
        /// except the stick reply, index 1 for 0x09/0x43 and telemetry frames, and index 2 only for
        /// telemetry frames 0x03/0x43 and 0x03/0x44. If no serial data has arrived since the last
        /// UDP datagram, it returns all zeros without parsing.
        /// </summary>
        public int[] uav_info_run_main()
        {
            int[] info_arry = new int[3];
            if (serial.IsOpen)
            {
                try
                {
                    // Reads every byte that is available, so at most 20 KB may be waiting in the
                    // driver buffer.
                    int temp_len = serial.BytesToRead;
                    serial.Read(serial_buffer_for_dji_device, 0, temp_len);
                    receive_data_num += temp_len;
                    if (temp_len > 0)
                    {
                        data_form_udp_or_come = 1;
                    }
                    write_a_arry(serial_buffer_for_dji_device, temp_len);
                    get_dji_data_num += temp_len;
                }
                catch (Exception e3)
                {
                    // 关闭串口，重连线程才能再次打开它
                    serial.Close();
                    // Because rc_status goes back to 0, the scanning thread opens the port again.
                    rc_status = 0;
                    dji_connect_flag = 0;
                    Console.WriteLine(e3.Message, "出错提示");
                }

                if (data_form_udp_or_come == 1)
                {
                    if (need_serial_send_stick == 1)
                    {
                        serial_send_stick();
                    }
                    // With the default of 20, the gimbal, stick-read and one-key commands go out
                    // on every twentieth poll that has serial data.
                    if (need_serial_send_stick_read_max_cnt >= need_serial_send_stick_read_max_num)
                    {
                        need_serial_send_stick_read_max_cnt = 0;
                        serial_send_gimable();
                        serial_send_gimable_continue();
                        serial_read_stick_value();
                        if (one_key_take_off == 1)
                        {
                            serial_send_motor_on_and_takeoff();
                        }
                        if (one_key_go_landing == 1)
                        {
                            serial_send_landing();
                        }
                        if (one_key_go_home == 1)
                        {
                            serial_send_go_home();
                        }
                    }
                    need_serial_send_stick_read_max_cnt++;
                    ushort length = u16_get_can_read_length();
                    while (length > 0)
                    {
                        // 读取一包数据，加到buf中，尽量保证读空
                        put_v1_data_in(read_a_data());
                        if (status == E_RECEIVE_DONE)
                        {//解出来一包数据了
                            // Any frame that passes both CRC checks marks the link as connected.
                            dji_connect_flag = 1;
                            if ((get_cmd_set() == 0) && (get_cmd_id() == 0x0F))
                            {//推送Pitch轴和Roll轴位置
                                info_arry[0] = 1;
                            }

                            if ((get_cmd_set() == 0x09) && (get_cmd_id() == 0x43))
                            {//推送Pitch轴和Roll轴位置
                                info_arry[0] = 1;
                                info_arry[1] = 1;
                            }
                            else if ((get_cmd_set() == 0x03) && (get_cmd_id() == 0x43))
                            {      //解帧到osd内容
                                info_arry[0] = 1;
                                info_arry[1] = 1;
                                info_arry[2] = 1;
                                get_osd_info_form_dji_device(frame, drone_mod_flag);
                                get_osd_frame(frame);
                            }
                            else if ((get_cmd_set() == 0x03) && (get_cmd_id() == 0x44))
                            {
                                info_arry[0] = 1;
                                info_arry[1] = 1;
                                info_arry[2] = 1;
                                get_osd_info_form_radio_device(frame);
                            }
                            else if ((get_cmd_set() == 0x06) && (get_cmd_id() == 0x01))
                            {
                                // This is the reply to the request that serial_read_stick_value
                                // sends.
                                get_stick_form_device(frame);
                            }
                            else if ((get_cmd_set() == 0x06) && (get_cmd_id() == 0x1E))
                            {
                                info_arry[0] = 1;
                            }
                            status = E_IDEL;
                        }
                        length = u16_get_can_read_length();
                    }
                    return info_arry;

                }
            }
            else
            {
                // A closed port resets both flags, so the scanning thread starts looking for the
                // controller again.
                rc_status = 0;
                dji_connect_flag = 0;
            }
            return info_arry;
        }

        /// <summary>
        /// Wraps the 17-byte remote payload into a 30-byte frame with the same address and command
        /// bytes as the stick frame. Nothing is sent until remote_ip is known. Send errors are
        /// logged and not rethrown.
        /// </summary>
        public void udp_send_remote_openflay_stick(UdpClient Localclient_remote_openflay, int channe_roll, int channe_pitch,
                                                   int channe_throlt, int channe_yaw,
                                                   int dji_channel_roll, int dji_channel_pitch,
                                   int dji_channel_throlt, int dji_channel_yaw)
        {
            if(remote_ip != null)
            {
                byte[] temp = stick_data_remote_openflay(channe_roll, channe_pitch, channe_throlt, channe_yaw,dji_channel_roll, dji_channel_pitch,
                                   dji_channel_throlt, dji_channel_yaw);
                byte[] buff = v1_calcuate(0x0A, 0x0E, 0x01, 0x02, temp);
                try
                {
                    Localclient_remote_openflay.Send(buff, buff.Length, remote_ip);
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("udp_send_remote_openflay_stick 发送UDP数据包时发生错误: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Forwards the last stored telemetry frame unchanged. Until get_osd_frame runs, this is
        /// the initial 500 zero bytes.
        /// </summary>
        public void udp_send_remote_osd_push(UdpClient Localclient_remote_openflay)
        {
            if(remote_ip != null)
            {
                try
                {
                    Localclient_remote_openflay.Send(osd_frame, osd_frame.Length, remote_ip);
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("udp_send_remote_osd_push 发送UDP数据包时发生错误: " + ex.Message);
                }
                
            }
        }

        /// <summary>
        /// Reads the layout that stick_data_remote_openflay builds once v1_calcuate has wrapped it.
        /// The payload starts at 11, and its leading zero byte puts the server values at 12–19 and
        /// the stick values at 20–27. These overwrite dji_channel[0..3] directly.
        /// </summary>
        public void udp_get_stick_form_remote_openflay(byte[] frame)
        {
            if(server_channel_cali_flag == 0 && server_channel_cali_flag_once == 0 && server_channel_lock_central == 0)
            {
                get_remote_num++;
                get_remote_watch_dog = 100;
                //server_port
                int server_start_cnt = 12;
                server_channel[0] = (UInt16)(frame[server_start_cnt + 0] + frame[server_start_cnt + 1] * 256);
                server_channel[1] = (UInt16)(frame[server_start_cnt + 2] + frame[server_start_cnt + 3] * 256);
                server_channel[2] = (UInt16)(frame[server_start_cnt + 4] + frame[server_start_cnt + 5] * 256);
                server_channel[3] = (UInt16)(frame[server_start_cnt + 6] + frame[server_start_cnt + 7] * 256);
                //dji_port
                server_start_cnt = 20;
                dji_channel[0] = (UInt16)(frame[server_start_cnt + 0] + frame[server_start_cnt + 1] * 256);
                dji_channel[1] = (UInt16)(frame[server_start_cnt + 2] + frame[server_start_cnt + 3] * 256);
                dji_channel[2] = (UInt16)(frame[server_start_cnt + 4] + frame[server_start_cnt + 5] * 256);
                dji_channel[3] = (UInt16)(frame[server_start_cnt + 6] + frame[server_start_cnt + 7] * 256);

                // Logs only every fiftieth accepted frame to keep console output low.
                if(get_remote_num % 50 == 0)
                {
                    Console.WriteLine("收到远程遥控盒子杆量: " + server_channel[0].ToString() + " " + server_channel[1].ToString() + " "
                         + server_channel[2].ToString() + " " + server_channel[3].ToString() + " ");
                    Console.WriteLine("收到远程直通设备杆量: " + dji_channel[0].ToString() + " " + dji_channel[1].ToString() + " "
                                 + dji_channel[2].ToString() + " " + dji_channel[3].ToString() + " ");
                }
                
            }
        }
        /// <summary>
        /// Sends a 26-byte stick frame built from dji_channel to remote_ip. There is no try block,
        /// so socket errors reach the caller.
        /// </summary>
        private void udp_send_stick()
        {
            byte[] temp = stick_data_ass(channe_roll, channe_pitch, channe_throlt, channe_yaw);
            byte[] buff = v1_calcuate(0x0A, 0x0E, 0x01, 0x02, temp);
            Localclient_xplane.Send(buff, buff.Length, remote_ip);
        }

        /// <summary>
        /// Sends payload 0x01 with command 0x03/0x2A. cnt goes 1, 2, 3, and only on 3 is the frame
        /// written and cnt reset. landing and go-home use the same counter, with payloads 0x02 and
        /// 0x06.
        /// </summary>
        public void serial_send_motor_on_and_takeoff()
        {
            if (serial.IsOpen)
            {
                cnt++;
                if (cnt > 2)
                {
                    cnt = 0;
                    try
                    {
                        byte[] temp = new byte[1] { 0x01 };
                        byte[] buff = v1_calcuate(0x0A, 0x03, 0x03, 0x2A, temp);
                        serial.Write(buff, 0, buff.Length);
                    }

                    catch
                    {
                        Console.WriteLine("RC 设备断开");
                        rc_status = 0;
                        dji_connect_flag = 0;
                    }
                }
            }
            else
            {
                dji_connect_flag = 0;
                rc_status = 0;
            }
        }
        public void serial_send_landing()
        {
            if (serial.IsOpen)
            {
                cnt++;
                if (cnt > 2)
                {
                    cnt = 0;
                    try
                    {
                        byte[] temp = new byte[1] { 0x02 };
                        byte[] buff = v1_calcuate(0x0A, 0x03, 0x03, 0x2A, temp);
                        serial.Write(buff, 0, buff.Length);
                    }

                    catch
                    {
                        Console.WriteLine("RC 设备断开");
                        rc_status = 0;
                        dji_connect_flag = 0;
                    }
                }
            }
            else
            {
                dji_connect_flag = 0;
                rc_status = 0;
            }
        }

        public void serial_send_go_home()
        {
            if (serial.IsOpen)
            {
                cnt++;
                if (cnt > 2)
                {
                    cnt = 0;
                    try
                    {
                        byte[] temp = new byte[1] { 0x06 };
                        byte[] buff = v1_calcuate(0x0A, 0x03, 0x03, 0x2A, temp);
                        serial.Write(buff, 0, buff.Length);
                    }

                    catch
                    {
                        Console.WriteLine("RC 设备断开");
                        rc_status = 0;
                        dji_connect_flag = 0;
                    }
                }
            }
            else
            {
                dji_connect_flag = 0;
                rc_status = 0;
            }
        }

        /// <summary>
        /// An empty payload gives a 13-byte request. The controller answers with a 0x06/0x01 frame,
        /// which get_stick_form_device decodes.
        /// </summary>
        private void serial_read_stick_value()
        {
            if (serial.IsOpen)
            {
                try
                {
                    byte[] temp = new byte[] { };
                    byte[] buff = v1_calcuate(0x0A, 0x06, 0x06, 0x01, temp);
                    serial.Write(buff, 0, buff.Length);
                }

                catch
                {
                    Console.WriteLine("RC 设备断开");
                    rc_status = 0;
                    dji_connect_flag = 0;
                }
            }
            else
            {
                dji_connect_flag = 0;
                rc_status = 0;
            }
        }

        /// <summary>
        /// Sends one of two fixed payloads only when channel 4 is above 1624 or below 424. Between
        /// those values, nothing is written.
        /// </summary>
        private void serial_send_gimable()
        {
            if (serial.IsOpen)
            { 
                try
                {
                    if (dji_channel[4] > 600 + 1024)
                    {
                        byte[] temp = new byte[2] { 0x4C, 0x0C };
                        byte[] buff = v1_calcuate(0x02, 0x04, 0x04, 0x4C, temp);
                        serial.Write(buff, 0, buff.Length);
                    }
                    else if (dji_channel[4] < 424)
                    {
                        byte[] temp = new byte[2] { 0x4C, 0x04 };
                        byte[] buff = v1_calcuate(0x02, 0x04, 0x04, 0x4C, temp);
                        serial.Write(buff, 0, buff.Length);
                    }
                }

                catch
                {
                    Console.WriteLine("RC 设备断开");
                    rc_status = 0;
                    dji_connect_flag = 0;
                }
            }
            else
            {
                rc_status = 0;
                dji_connect_flag = 0;
            }
        }

        /// <summary>
        /// Sends a speed that is zero at centre. For example, channel 4 at 1354 gives (1024 - 1354)
        /// / 1.3 = -253.8, which the cast truncates to -253 and stores low byte first at payload
        /// bytes 4–5.
        /// </summary>
        private void serial_send_gimable_continue()
        {
            if (serial.IsOpen)
            {
                try
                {
                    const float gain = 1.3f;
                    short pitch_speed = (short)((1024 - dji_channel[4]) / gain);
                    byte[] temp = new byte[8] { 0x0, 0x00, 0x00, 0x00,
                        (byte)(pitch_speed& 0xff), (byte)(pitch_speed >> 8), 0x80,0x00 };
                    byte[] buff = v1_calcuate(0x02, 0x04, 0x04, 0x0C, temp);
                    serial.Write(buff, 0, buff.Length);
                }

                catch
                {
                    Console.WriteLine("RC 设备断开");
                    rc_status = 0;
                    dji_connect_flag = 0;
                }
            }
            else
            {
                rc_status = 0;
                dji_connect_flag = 0;
            }
        }

        /// <summary>
        /// Sends twelve zero bytes with the same addresses and command as the stick frame.
        /// </summary>
        private void serial_send_central_stick()
        {
            if (serial.IsOpen)
            {
                try
                {
                    byte[] temp = new byte[12] { 0x00, 0x00,0x00, 0x00,
                        0x00, 0x00, 0x00,0x00,
                        0x00, 0x00, 0x00,0x00};
                    byte[] buff = v1_calcuate(0x0A, 0x0E, 0x01, 0x02, temp);
                    serial.Write(buff, 0, buff.Length);
                }

                catch
                {
                    Console.WriteLine("RC 设备断开");
                    rc_status = 0;
                    dji_connect_flag = 0;
                }
            }
            else
            {
                rc_status = 0;
                dji_connect_flag = 0;
            }
        }

        /// <summary>
        /// Same frame as udp_send_stick, but written to the serial port. send_data_num counts the
        /// bytes written.
        /// </summary>
        private void serial_send_stick()
        {
            if (serial.IsOpen)
            {
                try
                {
                    byte[] temp = stick_data_ass(channe_roll, channe_pitch, channe_throlt, channe_yaw);
                    byte[] buff = v1_calcuate(0x0A, 0x0E, 0x01, 0x02, temp);
                    send_data_num += buff.Length;
                    serial.Write(buff, 0, buff.Length);

                }

                catch
                {
                    Console.WriteLine("RC 设备断开");
                    rc_status = 0;
                    dji_connect_flag = 0;
                }
            }
            else
            {
                rc_status = 0;
                dji_connect_flag = 0;
            }
        }

        /// <summary>
        /// Limits the magnitude to |input_max| and keeps the sign of input_data. For example, -300
        /// with a limit of 200 gives 200 * (300 / -300) = -200. A zero input never reaches the
        /// division because it cannot exceed any limit.
        /// </summary>
        private float calc_with_input(float input_data, float input_max)
        {
            if (Math.Abs(input_data) > Math.Abs(input_max))
            {
                return (Math.Abs(input_max) * (Math.Abs(input_data) / input_data));//与input 符号一致
            }
            else
            {
                return input_data;
            }
        }
        short dji_pitch_tmp;//Pitch轴角度
        short dji_roll_tmp;// Roll轴角度
        double dji_speed_forward_temp = 0;//dji_前向速度临时变量，速度模拟用
        /// <summary>
        /// Runs on every tick of the timer. In mode 0, pitch and roll move toward the last decoded
        /// values by a step that grows with forward speed. At speed 0, pitch moves 0.02 and roll
        /// 0.005 per tick. In other modes they are copied directly.
        /// </summary>
        void calc_roll_and_pitch(object sender)
        {
            // Keeps the flag set, so get_osd_info_form_dji_device never starts a second timer.
            timer_flag = 1;
            if (drone_mod_flag == 0)
            {//模拟数值
                if (dji_pitch > dji_pitch_tmp)
                {
                    dji_pitch = (float)(dji_pitch - (dji_speed_forward_temp + 1) / 50);
                }
                if (dji_pitch < dji_pitch_tmp)
                {
                    dji_pitch = (float)(dji_pitch + (dji_speed_forward_temp + 1) / 50);
                }
                if (dji_roll > dji_roll_tmp)
                {
                    dji_roll = (float)(dji_roll - (dji_speed_forward_temp + 1) / 200);
                }
                if (dji_roll < dji_roll_tmp)
                {
                    dji_roll = (float)(dji_roll + (dji_speed_forward_temp + 1) / 200);
                }
            }
            else
            {//真实数据内容
                dji_pitch = dji_pitch_tmp;
                dji_roll = dji_roll_tmp;
            }

            // Yaw is recomputed here from the latest decoded value, so these three outputs follow
            // the timer and not only the frame rate.
            f_dji_pitch = dji_pitch / 10;
            f_dji_roll = dji_roll / 10;
            f_dji_yaw = ((float)(dji_yaw)) / 10;//航向角
        }
        int timer_flag = 0;
        /// <summary>
        /// Creates a timer with Interval 1 that calls calc_roll_and_pitch.
        /// get_osd_info_form_dji_device starts it once.
        /// </summary>
        public void start_high_timer_speed_calc_late()
        {
            UltraHighAccurateTimer timer =
            new UltraHighAccurateTimer() { Interval = 1 };
            timer.Tick += new UltraHighAccurateTimer.ManualTimerEventHandler(calc_roll_and_pitch);
            timer.Start();
        }

        /// <summary>
        /// Returns bit 3 of the status byte. For example, 0x08 gives 1 and 0x10 gives 0.
        /// </summary>
        int get_motor_on(byte data)
        {
            return ((data >> (3)) & 0x01);
        }
        public int frame_delay = 0;
        private void get_osd_info_form_radio_device(byte[] frame)
        {
            // Payload of four signed 16-bit values, low byte first: pitch, roll, yaw and height.
            // Pitch and roll are written to the outputs directly here, while the other decoder
            // passes them through the timer.
            int data_start = 11;
            dji_pitch_tmp = (short)(frame[data_start + 0] + frame[data_start + 1] * 256);
            dji_roll_tmp = (short)(frame[data_start + 2] + frame[data_start + 3] * 256);
            dji_yaw = (short)(frame[data_start + 4] + frame[data_start + 5] * 256);
            dji_height = (short)(frame[data_start + 6] + frame[data_start + 7] * 256);

            f_dji_pitch = ((float)(dji_pitch_tmp)) / 10;
            f_dji_roll = ((float)(dji_roll_tmp)) / 10;
            f_dji_yaw = ((float)(dji_yaw)) / 10;//航向角
            
            // dji_speed_z is not in this payload, so this keeps the value from the last 0x03/0x43
            // frame.
            f_dji_up_down_speed = (-1) * dji_speed_z;//上下速度,向下速度为正数值
            // Height is negated here and divided by 10, unlike the other decoder.
            f_dji_heght = ((float)(-1) * dji_height) / 10;
            f_dji_forward_speed = (float)dji_speed_forward_temp;//前向速度
            f_dji_hengxiang_speed = 0;//横向速度

            DateTime date_now = DateTime.Now;   //调用系统的时间类
            TimeSpan time_span_1 = date_now - date_last_1; //计算时间间隔；
            TimeSpan time_span_2 = date_now - date_last_2; //计算时间间隔；
            // TimeSpan.Milliseconds is only the millisecond component (0–999), so gaps of a second
            // or more wrap around.
            frame_delay = time_span_2.Milliseconds;
            int departtime = time_span_1.Milliseconds;                           //转换为毫秒
            // Acceleration is only updated when more than 20 ms have passed. For example, a speed
            // change from 5 to 6 over 40 ms gives 1 / 0.04 = 25.
            if (departtime > 20 )
            {
                f_dji_forward_speed_accela = (f_dji_forward_speed - f_dji_forward_speed_last) / (departtime / 1000.0f);
                f_dji_forward_speed_last = f_dji_forward_speed;
                date_last_1 = date_now;
            }

            // These updates mark a fresh frame and reset osd_watch_dog's no-change count.
            is_online = 1;
            osd_num++;
            oas_no_change_time = 0;
            date_last_2 = date_now;
        }

        /// <summary>
        /// Copies exactly the number of bytes the length field gives, including the CRC bytes, so
        /// osd_frame can be forwarded as a complete frame.
        /// </summary>
        private void get_osd_frame(byte[] frame)
        {
            ushort length_ = (ushort)(frame[1] + (frame[2] & 0x03) * 256);
            osd_frame = new byte[length_];
            for (int i = 0; i < length_; i++)
            {
                osd_frame[i] = frame[i];
            }
        }

        public byte[] osd_frame = new byte[500];
        /// <summary>
        /// Payload from offset 11: two 8-byte doubles converted from radians to degrees, then
        /// signed 16-bit height, x, y and z speeds, pitch, roll and yaw, and a status byte at +32.
        /// Forward speed is the length of the x/y vector, so 300 and 400 give 500.
        /// </summary>
        public void get_osd_info_form_dji_device(byte[] frame, int drone_flag)
        {
            int data_start = 11;
            byte[] temp_1 = new byte[8] { frame[data_start+0], frame[data_start + 1], frame[data_start + 2], frame[data_start + 3],
                                        frame[data_start+4], frame[data_start + 5], frame[data_start + 6], frame[data_start + 7] };
            byte[] temp_2 = new byte[8] { frame[data_start+8], frame[data_start + 9], frame[data_start + 10], frame[data_start + 11], 
                                        frame[data_start+12], frame[data_start + 13], frame[data_start + 14], frame[data_start + 15] };
            dji_longtitude = ((double)(BitConverter.ToDouble(temp_1))) * 360 / (Math.PI * 2);//deg,deg
            dji_artitude = ((double)(BitConverter.ToDouble(temp_2))) * 360 / (Math.PI * 2);//deg,deg
            dji_height = (short)(frame[data_start + 16] + frame[data_start + 17] * 256);//cm
            // These are locals, so the class fields dji_speed_x and dji_speed_y are not changed
            // here.
            short dji_speed_x = (short)(frame[data_start + 18] + frame[data_start + 19] * 256);//cm/s
            short dji_speed_y = (short)(frame[data_start + 20] + frame[data_start + 21] * 256);//cm/s
            dji_speed_z = (short)(frame[data_start + 22] + frame[data_start + 23] * 256);//cm/s
            dji_pitch_tmp = (short)(frame[data_start + 24] + frame[data_start + 25] * 256);
            dji_roll_tmp = (short)(frame[data_start + 26] + frame[data_start + 27] * 256);
            dji_yaw = (short)(frame[data_start + 28] + frame[data_start + 29] * 256);
            dji_speed_forward_temp = Math.Sqrt((dji_speed_x * dji_speed_x) + (dji_speed_y * dji_speed_y));

            if (frame[data_start + 32] >= 0x1A)
            {//大桨推满的值为0x19,手动状态显示 0x1A
                motor_status = 1;
            }else
            {
                motor_status = 0;
            }
            // motor_status ends up holding bit 3 of the status byte, as returned by get_motor_on.
            motor_status = get_motor_on(frame[data_start + 32]);
            //int,32Bit  0：RC_STICK_MODE 0-遥控器摇杆量控制模式，1-速度控制模式  1：SPORT_MODE 0-非运动模式，1-运动模式  2：COURSE_LOCK_MODE 0-';1'航点锁定  3:MOTOR_ON  0-电机关闭，1-电机开启 
            //4：IS_LANDING   0-非着陆过程，1-着陆过程  5：LANDING_CONFIRMED   0-未确认着陆，1-已确认着陆  6：GO_HOME 0-没有返航，1-返航过程  7：NEAR_GROUND 0-飞行高度大于1m，1-飞行高度小于1m  8：IS_BRAKING 0-没有刹车，1-正在刹车  9：IS_USER_DEV 0-，1-用户自定义飞行器  10：RC_THURST_MODE 0-，1-遥控器油门位置 控制模式  11：RC_MODE_SWITCH 0-遥控器姿态通道控制命令为姿态角度，1-遥控器姿态通道控制命令为角速度 12：SKY_END 0-
            //13：LANDING_STOP 0-位处于着陆制动过程中，1-着陆制动过程已经结束

            if (timer_flag == 0)
            {
                // The first telemetry frame starts the attitude timer.
                timer_flag = 1;
                start_high_timer_speed_calc_late();
            }

            // In mode 0, roll is limited to 250 times the last roll input. For example, input 0.4
            // gives a limit of 100, so a decoded roll of 180 becomes 100. Yaw speed is 50 times
            // the yaw input.
            if(drone_flag == 0)
            {
                if (Math.Abs(dji_height) < 0.1)
                {//着陆时太慢
                    dji_roll_tmp = 0;
                    f_dji_yaw_speed = 0f;
                }
                else
                {
                    dji_roll_tmp = (short)calc_with_input(dji_roll_tmp, channe_roll_rate * 250.0f);
                    f_dji_yaw_speed = 50.0f * channe_yaw_rate;
                }
            }

            f_dji_up_down_speed = (-1) * dji_speed_z;//上下速度,向下速度为正数值
            // Height is divided by 10 without negation, unlike get_osd_info_form_radio_device.
            f_dji_heght = ((float)dji_height) / 10;
            f_dji_forward_speed = (float)dji_speed_forward_temp;//前向速度
            f_dji_hengxiang_speed = 0;//横向速度

            DateTime date_now = DateTime.Now;   //调用系统的时间类
            TimeSpan time_span_1 = date_now - date_last_1; //计算时间间隔；
            TimeSpan time_span_2 = date_now - date_last_2; //计算时间间隔；
            frame_delay = time_span_2.Milliseconds;
            int departtime = time_span_1.Milliseconds;                           //转换为毫秒
            if (departtime > 20)
            {
                f_dji_forward_speed_accela = (f_dji_forward_speed - f_dji_forward_speed_last) / (departtime / 1000.0f);
                f_dji_forward_speed_last = f_dji_forward_speed;
                date_last_1 = date_now;
            }
            is_online = 1;
            osd_num++;
            oas_no_change_time = 0;
            date_last_2 = date_now;
        }


        /// <summary>
        /// Counts calls during which osd_num did not change. After more than 100 such calls, the
        /// link is marked offline. Only a decoded frame resets the count.
        /// </summary>
        public void osd_watch_dog()
        {
            if (osd_num_last == osd_num)
            {
                oas_no_change_time++;
            }
            osd_num_last = osd_num;
            if (oas_no_change_time > 100)//一秒钟未更新，则认为是离线
            {
                is_online = 0;
            }
        }


        //V1 协议解析 
        void put_v1_data_in(byte data)
        {
            // Feeds one byte to the frame state machine. For a 26-byte frame, the magic byte
            // starts the header with a target of 11. At byte 11 the length 26 is read and the
            // header CRC checked. The payload state then collects bytes up to 26 and checks the
            // CRC16 over the whole frame. A failed check drops the collected bytes without looking
            // in them for a new magic byte.
            if (status == E_IDEL)//0
            {
                if (data != HEADER_MAGIC_WORD)
                {
                    curent_length = 0;
                    target_length = 0;
                    return;
                }
                else
                {
                    frame[curent_length] = data;
                    curent_length++;
                    target_length = PACKET_HEADER_SIZE;
                    status = E_HEAD;
                }
            }
            else if (status == E_HEAD)
            {
                frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    // The length field is read only once all 11 header bytes are stored.
                    target_length = (ushort)(frame[1] + (frame[2] & 0x03) * 256);
                    // 帧头 CRC8（含校验字节）为 0 才是完整的帧头
                    if (target_length < MAX_FRAME_LENGTH && CRC8_MAXIM(frame, 4) == 0)
                    {
                        status = E_PLAYLOAD;
                    }
                    else
                    {
                        status = E_IDEL;
                        curent_length = 0;
                        target_length = 0;
                    }
                    return;
                }
            }
            else if (status == E_PLAYLOAD)
            {
                frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    // 整帧 CRC16（含校验字节）为 0 才交出这一帧
                    status = BitConverter.ToUInt16(CRC16_CCiTT(frame, target_length), 0) == 0 ? E_RECEIVE_DONE : E_IDEL;
                    // The counters are cleared whether or not the CRC passed, so the next frame
                    // starts at index 0.
                    curent_length = 0;
                    target_length = 0;
                }
            }
        }
    }
}
