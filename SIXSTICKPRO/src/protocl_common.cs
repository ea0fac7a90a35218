/*
 * Reads fixed-length binary packets from a serial port or a loopback UDP socket and turns their
 * fields into normalized actuator values or raw telemetry values held in shared arrays. A
 * receiving thread (serial_read_thread or thread_udp_receive) appends incoming bytes to a
 * 2048-byte ring FIFO. On its own thread, protocl_main drains the FIFO every 30 ms and feeds each
 * byte to the cop_put_char_in state machine; when a frame completes, it decodes the frame
 * according to DATA_TYPE into t_stick_data or t_imu_data. The layout fields must be filled in
 * before open_servor_stick or protocl_udp_init, because both derive the packet sizes from them at
 * that moment. protocl_main also refreshes an optional Label and TextBox whose color shows whether
 * data arrived recently, and static helpers find, focus or launch an external program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    /// <summary>
    /// One instance holds both the configuration of a single input source and all of its runtime
    /// state: the ring FIFO, the frame being assembled, the parser state and the decoded channel
    /// arrays. Its public fields are read and written without locks by the receive thread, the
    /// parser thread and the thread that sets the instance up.
    /// </summary>
    internal class protocl_common
    {
        /// <summary>
        /// Win32 call used by SwitchSoft to bring another process's main window to the front;
        /// SwitchSoft passes true for fAltTab.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
      
        /// <summary>
        /// Text written into Label on every parser pass.
        /// </summary>
        public string name;
        public string ENABLE;
        public string THIRD_EXE;
        /// <summary>
        /// Picks the decoder in protocl_main by exact, case-sensitive comparison; a value matching
        /// none of the listed strings means completed frames are dropped without being decoded.
        /// </summary>
        public string DATA_TYPE;
        public string RECEIVE_COM;

        /// <summary>
        /// Local UDP port bound by protocl_udp_init; protocl_main also writes it into textbox.
        /// </summary>
        public int RECEIVE_PORT;
        /// <summary>
        /// UDP port that received datagrams are copied to; the default -1 disables forwarding,
        /// leaving forward_client null.
        /// </summary>
        public int FORWARD_PORT = -1;
        /// <summary>
        /// Header length in bytes. It sets PACKET_HEADER_SIZE and is also the offset passed to
        /// every decoder, so each start_index counts from the first byte after the header.
        /// </summary>
        public int MAGIC_HEAD_WORD_NUM;
        /// <summary>
        /// Only element 0 is checked by the parser, as the frame's sync byte; later header bytes
        /// are accepted without comparison.
        /// </summary>
        public byte[] MAGIC_HEAD_WORD = new byte[8];
        public int HEADER_MAGIC_WORD;

        /// <summary>
        /// PAYLOAD_SINGLE_SIZE times PAYLOAD_NUM is the payload length counted in PACKET_SIZE.
        /// PAYLOAD_NUM is also the number of channels get_stick_data decodes, so it may not exceed
        /// the 8 entries of t_stick_data.
        /// </summary>
        public int PAYLOAD_SINGLE_SIZE;
        public int PAYLOAD_NUM;
        public int PAYLOAD_CENTRAL;
        /// <summary>
        /// Byte-order switch taking 0 or 1, whose meaning differs between the stick and telemetry
        /// decoders; any other value leaves integer fields at their previously decoded value.
        /// </summary>
        public int PAYLOAD_BIGORSMALL_FIRST;
        public byte[] payload = new byte[MAX_FRAME_LENGTH];
        /// <summary>
        /// Number of trailing bytes counted into PACKET_SIZE; the parser collects them but never
        /// compares them with MAGIC_END_WORD.
        /// </summary>
        public int MAGIC_END_WORD_NUM;
        public byte[] MAGIC_END_WORD = new byte[8];

        /// <summary>
        /// One-based channel numbers that change_stick_to_imu_data uses as data[value - 1]. They
        /// must hold 1..8 before an Actuators6_STICK_LENGTH_DATA frame is decoded, because the
        /// default 0 would index -1.
        /// </summary>
        public int FRONT_LEFT = 0;
        public int FRONT_RIGHT = 0;
        public int REAR_LEFT = 0;
        public int REAR_RIGHT = 0;
        public int TL_LEFT = 0;
        public int TL_RIGHT = 0;
        public int VT_LEFT_RIGHT = 0;

        public int END_MAGIC_WORD;
        public string BYTE_STREAM;

        /// <summary>
        /// Capacity of frame. The parser refuses a PACKET_SIZE of this value or more, which keeps
        /// every write into frame in range.
        /// </summary>
        public const UInt32 MAX_FRAME_LENGTH = 10240;
        /// <summary>
        /// Packet being assembled, with the sync byte at index 0. Decoders read it in place right
        /// after the parser reports E_RECEIVE_DONE, before the next packet's bytes overwrite it.
        /// </summary>
        public byte[] frame = new byte[MAX_FRAME_LENGTH];
        /// <summary>
        /// Replaced with the loopback address by protocl_udp_init before binding.
        /// </summary>
        public string local_ip = "192.168.191.80";
        /// <summary>
        /// Ring storage shared by the serial and UDP receive paths; positions are fifo_write and
        /// fifo_read modulo fifo_length.
        /// </summary>
        public byte[] udp_receive_fifo = new byte[fifo_length];

        /// <summary>
        /// Socket bound to local_ip:local_port; thread_udp_receive both receives on it and forwards
        /// through it.
        /// </summary>
        public UdpClient local_Simulate_Client;
        /// <summary>
        /// Passed by ref to Receive, which replaces it with each datagram's sender, so its initial
        /// value only matters until the first datagram arrives.
        /// </summary>
        public IPEndPoint remotePoint_map_client;
        public string remote_ip = "192.168.191.80";
        /// <summary>
        /// Destination for forwarded datagrams, or null when FORWARD_PORT is -1.
        /// </summary>
        public IPEndPoint forward_client;

        public int local_port;
        public int remote_port;

        /// <summary>
        /// Ring size. Because 2^32 is a multiple of 2048, counter % fifo_length stays continuous
        /// when the UInt32 counters wrap.
        /// </summary>
        private const int fifo_length = 2048;
        /// <summary>
        /// Free-running counters that are never reset: the receiving thread advances fifo_write and
        /// protocl_main advances fifo_read. Their unsigned difference is the number of queued bytes
        /// even after either counter wraps.
        /// </summary>
        public UInt32 fifo_write = 0;
        public UInt32 fifo_read = 0;

        /// <summary>
        /// Length of t_stick_data and the highest channel count the Actuators6 path decodes.
        /// </summary>
        private const int MAX_CHANNEL_NUM = 8;
        /// <summary>
        /// Set by init_all_data from the layout fields and read by cop_put_char_in.
        /// </summary>
        private UInt16 PACKET_HEADER_SIZE;
        private UInt16 PACKET_SIZE;

        /// <summary>
        /// Entries start null. get_stick_data uses entries 0..PAYLOAD_NUM-1 without checking them,
        /// and the Actuators6 path reads f_data_temp of all eight, so the caller must create those
        /// entries first.
        /// </summary>
        public stick_data[] t_stick_data = new stick_data[MAX_CHANNEL_NUM];
        /// <summary>
        /// 64 slots, filled by init_mu_data; get_imu_data_index gives slot numbers 0..33 for the
        /// names in key_type.
        /// </summary>
        public imu_data[] t_imu_data = new imu_data[16 * 4];

        /// <summary>
        /// Signed multipliers passed as direction to the six_stick helpers. PITH, ROLL, YAW and
        /// HIGH feed the pitch, roll, yaw and up/down terms, and ROLL also scales the sideways
        /// term.
        /// </summary>
        public int PITH_DIRECTION;
        public int ROLL_DIRECTION;
        public int YAW_DIRECTION;
        public int HIGH_DIRECTION;
        public int VT_DIRECTION;
        /// <summary>
        /// Activity countdown: a receive that returns data sets it to 30, and each protocl_main
        /// pass (which sleeps 30 ms) lowers it by one. textbox therefore turns red after at least
        /// about 0.9 s with no data.
        /// </summary>
        public int flag;
        /// <summary>
        /// Optional controls that protocl_main updates from its own thread through BeginInvoke.
        /// </summary>
        public Label Label;
        public TextBox textbox;
        /// <summary>
        /// Names in slot order: get_imu_data_index(key_type[i]) returns i for each of the 34
        /// entries, e.g. "THROTLE" gives 8 and "CARGEAR" gives 33.
        /// </summary>
        public string[] key_type = new string[]
                {
                    "ROLL","PITCH","YAW","HEIGHT","FSPEED","XACCEL","ZACCEL","YSPEED",
                    "THROTLE","HSPEED","XSPEED","ZSPEED",
                    "SUSPENSION_SPEED_BL", "SUSPENSION_SPEED_BR", "SUSPENSION_SPEED_FL", "SUSPENSION_SPEED_FR",
                    "LEFT_X_COMP","LEFT_Y_COMP","LEFT_Z_COMP",
                    "FORW_X_COMP","FORW_Y_COMP","FORW_Z_COMP",
                    "UP_X_COMP","UP_Y_COMP","UP_Z_COMP",
                    "X_SPEED","Y_SPEED","Z_SPEED", "THROTLE_MAX",
                    "WHEEL_SPLIT_BL", "WHEEL_SPLIT_BR", "WHEEL_SPLIT_FL", "WHEEL_SPLIT_FR", "CARGEAR"
                };
        /// <summary>
        /// One payload channel. Type (UINT8, UINT16, UINT32 or FLOAT) picks how many bytes are read
        /// at start_index past the header and which min/max pair scales them. f_data holds the
        /// normalized result, and f_data_temp holds the value before mixing in the Actuators6 path.
        /// </summary>
        public class stick_data
        {
            public string Type;
            public int start_index;
            public int data_length;
            public byte u8_data;
            public UInt16 u16_data;
            public UInt32 u32_data;
            public float f_data;
            public float f_data_temp;

            public byte u8_min_data;
            public UInt16 u16_min_data;
            public UInt32 u32_min_data;
            public float f_min_data;
            public byte u8_max_data;
            public UInt16 u16_max_data;
            public UInt32 u32_max_data;
            public float f_max_data;
        }
        /// <summary>
        /// One telemetry value, decoded only while enable is nonzero. Type picks the width and unit
        /// handling, and f_data receives the value unscaled except for the FLOAT_RAD and FLOAT_MPS
        /// conversions.
        /// </summary>
        public class imu_data
        {
            public string Type;
            public string name;
            public int enable;
            public int start_index;
            public int data_length;
            public byte u8_data;
            public UInt16 u16_data;
            public UInt32 u32_data;
            public float f_data;

            public byte u8_min_data;
            public UInt16 u16_min_data;
            public UInt32 u32_min_data;
            public float f_min_data;
            public byte u8_max_data;
            public UInt16 u16_max_data;
            public UInt32 u32_max_data;
            public float f_max_data;
            public int rad_or_angle_or_line;
            
        }
        /// <summary>
        /// Maps a key_type name to its t_imu_data slot by exact, case-sensitive comparison; any
        /// other text, including null, returns -1.
        /// </summary>
        public int get_imu_data_index(string type)
        {
            int index = -1;

            if (type == "ROLL")
            {
                index = 0;
            }
            else if (type == "PITCH")
            {
                index = 1;
            }
            else if (type == "YAW")
            {
                index = 2;
            }
            else if (type == "HEIGHT")
            {
                index = 3;
            }
            else if (type == "FSPEED")
            {
                index = 4;
            }
            else if (type == "XACCEL")
            {
                index = 5;
            }
            else if (type == "ZACCEL")
            {
                index = 6;
            }
            else if (type == "YSPEED")
            {
                index = 7;
            }
            else if (type == "THROTLE")
            {
                index = 8;
            }
            else if (type == "HSPEED")
            {
                index = 9;
            }
            else if (type == "XSPEED")
            {
                index = 10;
            }
            else if (type == "ZSPEED")
            {
                index = 11;
            }
            else if (type == "SUSPENSION_SPEED_BL")
            {
                index = 12;
            }
            else if (type == "SUSPENSION_SPEED_BR")
            {
                index = 13;
            }
            else if (type == "SUSPENSION_SPEED_FL")
            {
                index = 14;
            }
            else if (type == "SUSPENSION_SPEED_FR")
            {
                index = 15;
            }
            else if (type == "LEFT_X_COMP")
            {
                index = 16;
            }
            else if (type == "LEFT_Y_COMP")
            {
                index = 17;
            }
            else if (type == "LEFT_Z_COMP")
            {
                index = 18;
            }
            else if (type == "FORW_X_COMP")
            {
                index = 19;
            }
            else if (type == "FORW_Y_COMP")
            {
                index = 20;
            }
            else if (type == "FORW_Z_COMP")
            {
                index = 21;
            }
            else if (type == "UP_X_COMP")
            {
                index = 22;
            }
            else if (type == "UP_Y_COMP")
            {
                index = 23;
            }
            else if (type == "UP_Z_COMP")
            {
                index = 24;
            }
            else if (type == "X_SPEED")
            {
                index = 25;
            }
            else if (type == "Y_SPEED")
            {
                index = 26;
            }
            else if (type == "Z_SPEED")
            {
                index = 27;
            }
            else if (type == "THROTLE_MAX")
            {
                index = 28;
            }
            else if (type == "WHEEL_SPLIT_BL")
            {
                index = 29;
            }
            else if (type == "WHEEL_SPLIT_BR")
            {
                index = 30;
            }
            else if (type == "WHEEL_SPLIT_FL")
            {
                index = 31;
            }
            else if (type == "WHEEL_SPLIT_FR")
            {
                index = 32;
            }
            else if (type == "CARGEAR")
            {
                index = 33;
            }

            return index;
        }

        /// <summary>
        /// Replaces all 64 slots with new zeroed objects, so any earlier configuration, including
        /// enable, is lost. get_imu_data skips null slots, so decoding before this call simply
        /// produces nothing.
        /// </summary>
        public void init_mu_data()
        {
            for (int i = 0; i < t_imu_data.Length; i++)
            {
                t_imu_data[i] = new protocl_common.imu_data();
            }
        }
        /// <summary>
        /// Derives packet sizes and magic words from the layout fields. The header size must be
        /// computed before the packet size, because the packet size adds it in.
        /// </summary>
        private void init_all_data()
        {
            init_magic_head_world();
            init_packet_head_size();
            init_packet_size();
            init_magic_end_word();
        }
        /// <summary>
        /// ORs MAGIC_HEAD_WORD[0] shifted left by 0, 1, 2, ... bits, repeated MAGIC_END_WORD_NUM
        /// times; e.g. 0x01 with a count of 3 gives 0x01 | 0x02 | 0x04 = 0x07. The parser compares
        /// MAGIC_HEAD_WORD[0] directly instead.
        /// </summary>
        private void init_magic_head_world()
        {
            HEADER_MAGIC_WORD = 0;
            for (int i = 0; i < MAGIC_END_WORD_NUM; i++)
            {
                HEADER_MAGIC_WORD |= (MAGIC_HEAD_WORD[0] << i);
            }
        }
        private void init_packet_head_size()
        {
            PACKET_HEADER_SIZE = (UInt16)(MAGIC_HEAD_WORD_NUM);
        }
        private void init_packet_size()
        {

            // Total bytes per packet, cast to 16 bits. Example: a 2-byte header, 6 channels of 2
            // bytes and 1 end byte give 2 + 12 + 1 = 15.
            PACKET_SIZE = (UInt16)(PACKET_HEADER_SIZE + PAYLOAD_SINGLE_SIZE * PAYLOAD_NUM + MAGIC_END_WORD_NUM);
        }

        /// <summary>
        /// Same shifting OR as init_magic_head_world, applied to MAGIC_END_WORD[0].
        /// </summary>
        private void init_magic_end_word()
        {
            END_MAGIC_WORD = 0;
            for (int i = 0; i < MAGIC_END_WORD_NUM; i++)
            {
                END_MAGIC_WORD |= (MAGIC_END_WORD[0] << i);
            }
        }
        /// <summary>
        /// Created once and reused across every open and close toggle.
        /// </summary>
        public SerialPort Serial_Servor_control = new SerialPort();
        /// <summary>
        /// Acts as a toggle. If the port is closed it is configured and opened, and the reader and
        /// framer threads are started on the first open; they serve every later open. If it is
        /// already open it is closed.
        /// </summary>
        public void open_servor_stick(string name)
        {
            // Runs on both open and close, so sizes are recomputed from whatever layout is
            // configured at the moment of the toggle.
            this.init_all_data();
            if (!this.Serial_Servor_control.IsOpen)
            {
                try
                {
                    this.Serial_Servor_control.StopBits = StopBits.One;
                    this.Serial_Servor_control.Parity = Parity.None;
                    this.Serial_Servor_control.PortName = name;
                    // Data bits stay at the SerialPort default of 8.
                    this.Serial_Servor_control.BaudRate = 921600;       //连接波特率
                    this.Serial_Servor_control.Open();     //打开串口
                    // read_thread also serves as a once-only marker, and the parser thread is
                    // started here together with the reader.
                    if (read_thread == null)
                    {
                        start_read_thread();
                        start_protocl_run_main();
                    }
                }
                catch (Exception ex)
                {
                    // Only writes to the console: ex.Message is used as a format string, the
                    // remaining arguments only fill placeholders, and no dialog appears.
                    Console.WriteLine(ex.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    this.Serial_Servor_control.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Polls every 10 ms while the port is open and moves whatever bytes are available into the
        /// FIFO; while the port is closed it keeps looping without reading.
        /// </summary>
        private void serial_read_thread()
        {
            while (true)
            {

                if (Serial_Servor_control.IsOpen)
                {
                    // BytesToRead is read once so the buffer size and the Read count match even if
                    // more bytes arrive meanwhile. The port may be closed by the toggle meanwhile.
                    try
                    {
                        int n = Serial_Servor_control.BytesToRead; //先记录下来，防止某种原因被改掉
                        byte[] buf = new byte[n];                  //声明一个临时数组存储当前来的串口数据
                        // Activity is marked only when bytes actually arrived; an empty read adds
                        // nothing to the FIFO.
                        if (buf.Length != 0)
                            flag = 30;
                        Serial_Servor_control.Read(buf, 0, n);     //读取缓冲数据
                        this.fifo_write_data(buf);
                    }
                    catch (Exception)
                    {
                    }
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Null until the first successful open; checked so that reopening never starts duplicate
        /// threads.
        /// </summary>
        Thread read_thread;
        private void start_read_thread()
        {
            // Runs as a background thread so it does not keep the process alive once the
            // foreground threads end.
            read_thread = new Thread(serial_read_thread) { IsBackground = true };
            read_thread.Start();
        }
        /// <summary>
        /// Binds the loopback UDP socket and starts the receive and parser threads. It blocks until
        /// binding succeeds, showing a message box and retrying every second after each failure,
        /// for example while another socket holds RECEIVE_PORT.
        /// </summary>
        public void protocl_udp_init()
        {
            this.init_all_data();

            while (true)
            {
                try
                {
                    local_ip = "127.0.0.1";
                    this.local_port = this.RECEIVE_PORT;
                    remote_ip = "127.0.0.1";
                    this.remote_port = FORWARD_PORT;
                    IPEndPoint localIpep = new IPEndPoint(IPAddress.Parse(local_ip), local_port);
                    this.local_Simulate_Client = new UdpClient(localIpep);
                    this.remotePoint_map_client = new IPEndPoint(IPAddress.Parse(this.remote_ip), 17900);
                    if (this.remote_port != -1)
                    {
                        this.forward_client = new IPEndPoint(IPAddress.Parse(this.remote_ip), this.remote_port);
                    }
                    else
                    {
                        this.forward_client = null;
                    }
                    // The threads start only after every endpoint is set, because both use them
                    // immediately.
                    this.start_receive_thread();
                    this.start_protocl_run_main();
                    break;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }
        /// <summary>
        /// Each call starts another thread reading the same socket; protocl_udp_init calls it once.
        /// </summary>
        public void start_receive_thread()
        {
            Thread thread = new Thread(this.thread_udp_receive) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Queues every datagram into the FIFO and, when forward_client is set, copies datagrams to
        /// it. While forwarded count minus error count is at most 10, only every 11th datagram is
        /// sent: forward_receive_num runs 1..10, then 11 resets it and sends. After 11 error-free
        /// sends (121 datagrams) the difference reaches 11 and every datagram is sent. Each later
        /// exception lowers the difference, so one error returns to 1-in-11 forwarding.
        /// </summary>
        private void thread_udp_receive()
        {
            int receive_error_num = 0;
            int receive_num = 0;
            int forward_receive_num = 0;
            while (true)
            {

                try
                {
                    // Blocks until a datagram arrives, so the 1 ms sleep below only separates
                    // back-to-back datagrams.
                    byte[] buf = this.local_Simulate_Client.Receive(ref this.remotePoint_map_client);
                    if (buf.Length != 0)
                        flag = 30;
                    this.fifo_write_data(buf);
                    if (forward_client != null)
                    {
                        if (receive_num - receive_error_num <= 10)
                        {
                            forward_receive_num++;
                            if (forward_receive_num > 10)
                            {
                                forward_receive_num = 0;
                                receive_num++;
                                this.local_Simulate_Client.Send(buf, buf.Length, forward_client);
                            }

                        }
                        else if (receive_num - receive_error_num > 10)
                        {
                            receive_num++;
                            this.local_Simulate_Client.Send(buf, buf.Length, forward_client);
                        }

                    }


                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {

                }
                catch (System.Exception)
                {
                    // Any other failure of Receive or Send counts toward the forwarding throttle;
                    // socket error 10051 is ignored without counting.
                    receive_error_num++;
                }

                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Keeps at most fifo_length bytes queued. When a buffer does not fit in the free space the
        /// whole buffer is dropped, not just part of it, and no unread byte is written over.
        /// </summary>
        private void fifo_write_data(byte[] data)
        {
            // Queued bytes, correct across counter wrap: with fifo_write = 5 and fifo_read =
            // 4294967290, 5 - 4294967290 in UInt32 is 11.
            UInt32 n = this.fifo_write - this.fifo_read;
            int len = data.Length;

            // UInt32 plus int is evaluated as long, so the sum cannot overflow before the
            // comparison.
            if (n + len > fifo_length)
                return;
            //继续写
            for (int i = 0; i < len; i++)
            {
                this.udp_receive_fifo[fifo_write % fifo_length] = data[i];
                this.fifo_write++;
            }
        }
        /// <summary>
        /// Takes, in order, every byte queued at the moment of the call and advances fifo_read;
        /// bytes written afterwards wait for the next call. Returns an empty array, never null,
        /// when nothing is queued.
        /// </summary>
        private byte[] fifo_read_data()
        {
            UInt32 n = this.fifo_write - this.fifo_read;
            if (n > 0)
            {
                byte[] data = new byte[n];
                for (int i = 0; i < n; i++)
                {
                    data[i] = this.udp_receive_fifo[fifo_read % fifo_length];
                    this.fifo_read++;
                }
                return data;
            }
            else
            {
                return new byte[0]; // 返回一个空字节数组
            }
        }
        /// <summary>
        /// Parser states. protocl_main ends E_RECEIVE_DONE by setting status back to E_IDEL after
        /// decoding, and cop_put_char_in ignores bytes while it holds.
        /// </summary>
        public const byte E_IDEL = 0;
        public const byte E_HEAD = 1;
        public const byte E_PLAYLOAD = 2;
        public const byte E_RECEIVE_DONE = 3;

        public byte status;
        /// <summary>
        /// Next write position in frame, and the length at which the current state ends.
        /// </summary>
        public UInt16 curent_length;
        public UInt16 target_length;

        /// <summary>
        /// Assembles one packet byte by byte. With a 2-byte header and PACKET_SIZE 15: E_IDEL puts
        /// the sync byte in frame[0]; E_HEAD stores frame[1], reaches 2 and switches to E_PLAYLOAD
        /// with target 15. E_PLAYLOAD stores frame[2..14], and at 15 it reports E_RECEIVE_DONE and
        /// rewinds curent_length. Bytes before a sync byte are discarded one at a time.
        /// </summary>
        public void cop_put_char_in(byte data)
        {
            if (status == E_IDEL)
            {

                if (PACKET_HEADER_SIZE != 0)
                {
                    if (data == MAGIC_HEAD_WORD[0])
                    {
                        this.frame[curent_length] = data;
                        curent_length++;
                        target_length = PACKET_HEADER_SIZE;
                        status = E_HEAD;
                    }
                    else
                    {
                        curent_length = 0;
                        target_length = 0;
                    }
                }
                else
                {
                    // With a zero header size any byte starts a packet; target_length is then 0,
                    // so E_HEAD switches to the payload target after storing its next byte.
                    this.frame[curent_length] = data;
                    curent_length++;
                    status = E_HEAD;
                }

            }
            else if (status == E_HEAD)
            {
                this.frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    target_length = this.PACKET_SIZE;
                    // Keeps every frame index below MAX_FRAME_LENGTH; an oversized PACKET_SIZE
                    // drops the packet and returns to hunting for the sync byte.
                    if (target_length < MAX_FRAME_LENGTH)
                    {
                        status = E_PLAYLOAD;
                    }
                    else
                    {
                        status = E_IDEL;
                        curent_length = 0;
                        target_length = 0;
                    }
                }
            }
            else if (status == E_PLAYLOAD)
            {
                this.frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    // curent_length is rewound, but frame keeps the finished packet until the next
                    // packet overwrites it.
                    status = E_RECEIVE_DONE;
                    curent_length = 0;
                    target_length = 0;
                }
            }

        }
        /// <summary>
        /// Reads a 32-bit float and rounds it to two decimals, with Math.Round sending halves to
        /// the even neighbour: 1.23456 gives 1.23 and 0.125 gives 0.12.
        /// </summary>
        private static float ToFloat(byte[] data)
        {
            return (float)(Math.Round(BitConverter.ToSingle(data, 0) * 100.0f) / 100.0f);
        }
        /// <summary>
        /// Order 0 copies the four bytes as they lie, and any other value reverses them.
        /// BitConverter then reads them in the machine's byte order, so on a little-endian machine
        /// 0 means low byte first on the wire. start_index + 3 must lie inside data.
        /// </summary>
        private float byte_data_to_float(byte[] data, int start_index, int small_or_big)
        {
            if (small_or_big == 0)
            {
                byte[] temp_data = new byte[4] { data[start_index], data[start_index + 1], data[start_index + 2], data[start_index + 3] };

                return ToFloat(temp_data);
            }
            else
            {
                byte[] temp_data = new byte[4] { data[start_index + 3], data[start_index + 2], data[start_index + 1], data[start_index] };
                return ToFloat(temp_data);
            }
        }

        /// <summary>
        /// Maps each raw field to about -1..1 around the middle of min..max, min + (max - min) / 2.
        /// The halving uses integer division for integer types. Example: UINT8 with min 0 and max
        /// 255 gives 127, so 200 becomes (200-127)/127 ≈ 0.575; with min 1000 and max 2000, 1500
        /// becomes 0. If max equals min, this divides by zero.
        /// </summary>
        private void get_stick_data(byte[] frame, int offest)
        {
            for (int i = 0; i < this.PAYLOAD_NUM; i++)
            {
                if (this.t_stick_data[i].Type == "UINT8")
                {
                    this.t_stick_data[i].u8_data = frame[this.t_stick_data[i].start_index + offest];
                    this.t_stick_data[i].f_data = (this.t_stick_data[i].u8_data - (float)(this.t_stick_data[i].u8_min_data + (this.t_stick_data[i].u8_max_data - this.t_stick_data[i].u8_min_data) / 2)) / ((this.t_stick_data[i].u8_max_data - this.t_stick_data[i].u8_min_data) / 2);
                }
                else if (this.t_stick_data[i].Type == "UINT16")
                {
                    // Here 0 makes the first byte the most significant and 1 the least. The result
                    // is not clamped, so a raw value outside min..max gives a magnitude above 1.
                    if (PAYLOAD_BIGORSMALL_FIRST == 0)
                    {
                        this.t_stick_data[i].u16_data = (UInt16)((frame[this.t_stick_data[i].start_index + offest] << 8) | (frame[this.t_stick_data[i].start_index + 1 + offest]));
                    }
                    if (PAYLOAD_BIGORSMALL_FIRST == 1)
                    {
                        this.t_stick_data[i].u16_data = (UInt16)((frame[this.t_stick_data[i].start_index + 1 + offest] << 8) | (frame[this.t_stick_data[i].start_index + offest]));
                    }

                    this.t_stick_data[i].f_data = (this.t_stick_data[i].u16_data - (float)(this.t_stick_data[i].u16_min_data + (this.t_stick_data[i].u16_max_data - this.t_stick_data[i].u16_min_data) / 2)) / ((this.t_stick_data[i].u16_max_data - this.t_stick_data[i].u16_min_data) / 2);
                }
                else if (this.t_stick_data[i].Type == "UINT32")
                {
                    if (PAYLOAD_BIGORSMALL_FIRST == 0)
                    {
                        this.t_stick_data[i].u32_data = (UInt32)((frame[this.t_stick_data[i].start_index + offest] << 24) | (frame[this.t_stick_data[i].start_index + 1 + offest] << 16) | (frame[this.t_stick_data[i].start_index + 2 + offest] << 8) | (frame[this.t_stick_data[i].start_index + 3 + offest]));
                    }
                    if (PAYLOAD_BIGORSMALL_FIRST == 1)
                    {
                        this.t_stick_data[i].u32_data = (UInt32)((frame[this.t_stick_data[i].start_index + 3 + offest] << 24) | (frame[this.t_stick_data[i].start_index + 2 + offest] << 16) | (frame[this.t_stick_data[i].start_index + 1 + offest] << 8) | (frame[this.t_stick_data[i].start_index + offest]));
                    }
                    this.t_stick_data[i].f_data = (this.t_stick_data[i].u32_data - (float)(this.t_stick_data[i].u32_min_data + (this.t_stick_data[i].u32_max_data - this.t_stick_data[i].u32_min_data) / 2)) / ((this.t_stick_data[i].u32_max_data - this.t_stick_data[i].u32_min_data) / 2);
                }
                else if (this.t_stick_data[i].Type == "FLOAT")
                {
                    // FLOAT uses float division throughout: min -10, max 10 and raw 5 give (5 - 0)
                    // / 10 = 0.5.
                    t_stick_data[i].f_data = byte_data_to_float(frame, offest + this.t_stick_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                    this.t_stick_data[i].f_data = (this.t_stick_data[i].f_data - (this.t_stick_data[i].f_min_data + (float)(this.t_stick_data[i].f_max_data - this.t_stick_data[i].f_min_data) / 2)) / (float)((this.t_stick_data[i].f_max_data - this.t_stick_data[i].f_min_data) / 2);
                }
            }
        }

        /// <summary>
        /// 根据俯仰角求两对摇杆的幅差
        /// </summary>
        /// <param name="pitch"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private float[] six_stick_change_angle_to_change_target_real_step_num_pitch(float pitch, float direction)
        {
            // Weights +, +, -, -, -, - for the six actuators and zero for the last two; e.g. pitch
            // 0.2 with direction 1 gives 0.2, 0.2, -0.2, -0.2, -0.2, -0.2, 0, 0.
            float[] temp_data = new float[8] {
                    direction * pitch,
                    direction * pitch * 1.0f,
                    direction * pitch * -1.0f,
                    direction * pitch * -1.0f,
                    direction * pitch * -1.0f,
                    direction * pitch * -1.0f,
                    0.0f,
                    0.0f
            };

            return temp_data;

        }
        /// <summary>
        /// 根据横滚角求两摆幅差
        /// </summary>
        /// <param name="roll"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private float[] six_stick_change_angle_to_change_target_real_step_num_roll(float roll, float direction)
        {
            // Weights -, +, +, +, -, - for the six actuators and zero for the last two.
            float[] temp_data = new float[8] {
                    direction * roll * -1.0f,
                    direction * roll,
                    direction * roll,
                    direction * roll,
                    direction * roll * -1.0f,
                    direction * roll * -1.0f,
                    0.0f,
                    0.0f
        };

            return temp_data;
        }
        /// <summary>
        /// 根据角速度赋值对用摇杆值
        /// </summary>
        /// <param name="yspeed"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private float[] six_stick_change_angle_to_change_target_real_step_num_yaw(float yspeed, float direction)
        {
            // Alternating -, + weights across the six actuators.
            float[] temp_data = new float[8] {
                    direction * yspeed * -1.0f,
                    direction * yspeed,
                    direction * yspeed * -1.0f,
                    direction * yspeed,
                    direction * yspeed * -1.0f,
                    direction * yspeed,
                    0.0f,
                    0.0f
            };

            return temp_data;
        }
        /// <summary>
        /// 根据高度赋值
        /// </summary>
        /// <param name="hspeed"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private float[] six_stick_change_angle_to_change_target_real_step_num_up_and_down(float hspeed, float direction)
        {
            // Same value on all six actuators.
            float[] temp_data = new float[8] {
                    direction * hspeed,
                    direction * hspeed,
                    direction * hspeed,
                    direction * hspeed,
                    direction * hspeed,
                    direction * hspeed,
                    0.0f,
                    0.0f
            };
            return temp_data;
        }
        /// <summary>
        /// 根据震动赋值
        /// </summary>
        /// <param name="zhengdon1"></param>
        /// <param name="zhengdon2"></param>
        /// <param name="zhengdon3"></param>
        /// <param name="zhengdon4"></param>
        /// <param name="agc"></param>
        /// <returns></returns>
        private float[] six_stick_change_angle_to_change_target_real_zhendong(float zhengdon1, float zhengdon2, float zhengdon3, float zhengdon4, float agc)
        {
            // Actuators 0 and 5 follow the first input, 1 and 2 the second, 3 the third and 4 the
            // fourth, each times agc; the zeros the initializer puts at 1..4 are overwritten
            // below.
            float[] temp_data = new float[8] {
                    zhengdon1 * agc,
                    0.0f*agc,
                    0.0f*agc,
                    0.0f*agc,
                    0.0f*agc,
                    zhengdon1 * agc,
                    0.0f,
                    0.0f
            };
            temp_data[1] = zhengdon2 * agc;
            temp_data[2] = zhengdon2 * agc;
            temp_data[3] = zhengdon3 * agc;
            temp_data[4] = zhengdon4 * agc;
            return temp_data;
        }

        /// <summary>
        /// 根据左右，算出六个舵机摇杆值
        /// </summary>
        /// <param name="input_data"></param>
        /// <returns></returns>
        private float[] six_stick_left_or_right(float input_data)
        {
            // Both branches give the same pattern -x, +x, -x, -x, +x, +x for any x. For example, x
            // = -0.3 yields 0.3, -0.3, 0.3, 0.3, -0.3, -0.3. Elements 6 and 7 stay 0.
            float[] temp_data = new float[8];

            if (input_data > 0)
            {
                temp_data[0] = input_data * -1.0f;
                temp_data[1] = input_data * 1.0f;
                temp_data[2] = input_data * -1.0f;
                temp_data[3] = input_data * -1.0f;
                temp_data[4] = input_data * 1.0f;
                temp_data[5] = input_data * 1.0f;
            }
            else
            {
                input_data = -1.0f * input_data;
                temp_data[0] = input_data * 1.0f;
                temp_data[1] = input_data * -1.0f;
                temp_data[2] = input_data * 1.0f;
                temp_data[3] = input_data * 1.0f;
                temp_data[4] = input_data * -1.0f;
                temp_data[5] = input_data * -1.0f;
            }
            return temp_data;
        }
        /// <summary>
        /// Gains read by change_stick_to_imu_data. They start at 0, so until they are set, the
        /// pitch, yaw-gain, sideways, height and per-corner terms all contribute nothing.
        /// </summary>
        public float zhendong_rate_all;
        public float bracket_elasticity_all;
        public float round_cehua_all;
        public float centrifugal_force_all;
        /// <summary>
        /// Mixes eight normalized channel values into six actuator outputs. Corner channels are
        /// averaged into front, rear, left and right. Front minus rear drives pitch, while right
        /// minus left drives roll (halved), the yaw gain and the sideways term; the four-corner
        /// mean drives height. The six contribution arrays are summed per actuator and clamped to
        /// -1..1 into t_stick_data[0..5].f_data, and entries 6 and 7 are not written.
        /// </summary>
        private void change_stick_to_imu_data(float[] data)
        {
            float mean_pitch = (data[FRONT_LEFT - 1] + data[FRONT_RIGHT - 1]) / 2;
            float mean_rear = (data[REAR_LEFT - 1] + data[REAR_RIGHT - 1]) / 2;
            float mean_left = (data[FRONT_LEFT - 1] + data[REAR_LEFT - 1]) / 2;
            float mean_right = (data[FRONT_RIGHT - 1] + data[REAR_RIGHT - 1]) / 2;

            // Averages the two TL channels and subtracts 0.11, so equal inputs of 0.11 add no yaw
            // offset.
            float vt=(data[TL_LEFT - 1] + data[TL_RIGHT - 1]) / 2;
            vt= vt-0.11f;

            float pith = (mean_pitch - mean_rear) * zhendong_rate_all;
            float roll = (mean_left - mean_right) * -1f;
            float yaw = ((mean_right - mean_left) * round_cehua_all) + vt;
            float left_or_ri = (centrifugal_force_all * (mean_right - mean_left));
            float high = (data[FRONT_LEFT - 1] + data[FRONT_RIGHT - 1] + data[REAR_LEFT - 1] + data[REAR_RIGHT - 1]) / 4f;

            float[] step_num_ptich = six_stick_change_angle_to_change_target_real_step_num_pitch(pith, PITH_DIRECTION);
            float[] step_num_roll = six_stick_change_angle_to_change_target_real_step_num_roll(roll * 0.5f, ROLL_DIRECTION);
            float[] step_num_yaw = six_stick_change_angle_to_change_target_real_step_num_yaw(yaw, YAW_DIRECTION);
            float[] step_num_up_and_down = six_stick_change_angle_to_change_target_real_step_num_up_and_down((high * bracket_elasticity_all), HIGH_DIRECTION);
            float[] zhendong = six_stick_change_angle_to_change_target_real_zhendong(data[FRONT_LEFT - 1],data[FRONT_RIGHT - 1],data[REAR_LEFT - 1], data[REAR_RIGHT - 1], zhendong_rate_all);
            float[] left_or_right = six_stick_left_or_right(left_or_ri * ROLL_DIRECTION);
            // Example: all four corners 0.5, both TL channels 0.11, and every gain and direction
            // 1. Pitch, roll, sideways and yaw are 0, while height gives 0.5 and the per-corner
            // term 0.5 on each actuator. Each sum is 1.0, which the clamp leaves unchanged.
            for (int i = 0; i < 6; i++)
            {
                this.t_stick_data[i].f_data = step_num_ptich[i] + step_num_roll[i] + step_num_yaw[i] + step_num_up_and_down[i] + zhendong[i] + left_or_right[i];

                if (t_stick_data[i].f_data > 1.0f)
                {
                    t_stick_data[i].f_data = 1.0f;
                }
                if (t_stick_data[i].f_data < -1.0f)
                {
                    t_stick_data[i].f_data = -1.0f;
                }

            }
        }

        /// <summary>
        /// Decodes up to eight channels as get_stick_data does, but into f_data_temp and skipping
        /// null or untyped entries, then passes all eight f_data_temp values to the mixer. Channels
        /// past PAYLOAD_NUM keep whatever f_data_temp they last held. All eight entries must exist,
        /// because the array below reads each one.
        /// </summary>
        private void get_stick_data_form_Actuators6_STICK_LENGTH(byte[] frame, int offest)
        {
            for (int i = 0; i < (PAYLOAD_NUM > 8 ? 8 : PAYLOAD_NUM); i++)
            {
                if (this.t_stick_data[i] != null && this.t_stick_data[i].Type != null)
                {
                    if (this.t_stick_data[i].Type == "UINT8")
                    {
                        this.t_stick_data[i].u8_data = frame[this.t_stick_data[i].start_index + offest];
                        this.t_stick_data[i].f_data_temp = (this.t_stick_data[i].u8_data - (float)(this.t_stick_data[i].u8_min_data + (this.t_stick_data[i].u8_max_data - this.t_stick_data[i].u8_min_data) / 2)) / ((this.t_stick_data[i].u8_max_data - this.t_stick_data[i].u8_min_data) / 2);
                    }
                    else if (this.t_stick_data[i].Type == "UINT16")
                    {
                        // Same byte-order meaning as in get_stick_data: 0 puts the first byte
                        // high.
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_stick_data[i].u16_data = (UInt16)((frame[this.t_stick_data[i].start_index + offest] << 8) | (frame[this.t_stick_data[i].start_index + 1 + offest]));
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_stick_data[i].u16_data = (UInt16)((frame[this.t_stick_data[i].start_index + 1 + offest] << 8) | (frame[this.t_stick_data[i].start_index + offest]));
                        }

                        this.t_stick_data[i].f_data_temp = (this.t_stick_data[i].u16_data - (float)(this.t_stick_data[i].u16_min_data + (this.t_stick_data[i].u16_max_data - this.t_stick_data[i].u16_min_data) / 2)) / ((this.t_stick_data[i].u16_max_data - this.t_stick_data[i].u16_min_data) / 2);
                    }
                    else if (this.t_stick_data[i].Type == "UINT32")
                    {
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_stick_data[i].u32_data = (UInt32)((frame[this.t_stick_data[i].start_index + offest] << 24) | (frame[this.t_stick_data[i].start_index + 1 + offest] << 16) | (frame[this.t_stick_data[i].start_index + 2 + offest] << 8) | (frame[this.t_stick_data[i].start_index + 3 + offest]));
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_stick_data[i].u32_data = (UInt32)((frame[this.t_stick_data[i].start_index + 3 + offest] << 24) | (frame[this.t_stick_data[i].start_index + 2 + offest] << 16) | (frame[this.t_stick_data[i].start_index + 1 + offest] << 8) | (frame[this.t_stick_data[i].start_index + offest]));
                        }
                        this.t_stick_data[i].f_data_temp = (this.t_stick_data[i].u32_data - (float)(this.t_stick_data[i].u32_min_data + (this.t_stick_data[i].u32_max_data - this.t_stick_data[i].u32_min_data) / 2)) / ((this.t_stick_data[i].u32_max_data - this.t_stick_data[i].u32_min_data) / 2);
                    }
                    else if (this.t_stick_data[i].Type == "FLOAT")
                    {
                        t_stick_data[i].f_data_temp = byte_data_to_float(frame, offest + this.t_stick_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                        this.t_stick_data[i].f_data_temp = (this.t_stick_data[i].f_data_temp - (this.t_stick_data[i].f_min_data + (float)(this.t_stick_data[i].f_max_data - this.t_stick_data[i].f_min_data) / 2)) / (float)((this.t_stick_data[i].f_max_data - this.t_stick_data[i].f_min_data) / 2);
                    }
                }
            }
            float[] data = new float[8]
            {
                t_stick_data[0].f_data_temp,
                t_stick_data[1].f_data_temp,
                t_stick_data[2].f_data_temp,
                t_stick_data[3].f_data_temp,
                t_stick_data[4].f_data_temp,
                t_stick_data[5].f_data_temp,
                t_stick_data[6].f_data_temp,
                t_stick_data[7].f_data_temp,
            };
            change_stick_to_imu_data(data);
        }
        /// <summary>
        /// Decodes every enabled slot of t_imu_data from the frame as a raw value, without min/max
        /// scaling; a slot whose Type matches no branch keeps its previous f_data.
        /// </summary>
        private void get_imu_data(byte[] frame, int offest)
        {
            for (int i = 0; i < this.t_imu_data.Length; i++)
            {
                if (this.t_imu_data[i] != null && this.t_imu_data[i].enable != 0)
                {
                    if (this.t_imu_data[i].Type == "UINT8")
                    {
                        this.t_imu_data[i].u8_data = frame[this.t_imu_data[i].start_index + offest];
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u8_data;
                    }
                    else if (this.t_imu_data[i].Type == "UINT16")
                    {
                        // For UINT16 and UINT32 here, 1 means first byte high and 0 first byte
                        // low, which is the reverse of the meaning of 0 in the stick decoders.
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_imu_data[i].u16_data = (UInt16)((frame[this.t_imu_data[i].start_index + offest] << 8) | (frame[this.t_imu_data[i].start_index + 1 + offest]));
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_imu_data[i].u16_data = (UInt16)((frame[this.t_imu_data[i].start_index + 1 + offest] << 8) | (frame[this.t_imu_data[i].start_index + offest]));
                        }
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u16_data;
                    }
                    else if (this.t_imu_data[i].Type == "UINT32")
                    {
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_imu_data[i].u32_data = ((UInt32)frame[this.t_imu_data[i].start_index + 3 + offest] << 24) | ((UInt32)frame[this.t_imu_data[i].start_index + 2 + offest] << 16) | ((UInt32)frame[this.t_imu_data[i].start_index + 1 + offest] << 8) | frame[this.t_imu_data[i].start_index + offest];
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_imu_data[i].u32_data = ((UInt32)frame[this.t_imu_data[i].start_index + offest] << 24) | ((UInt32)frame[this.t_imu_data[i].start_index + 1 + offest] << 16) | ((UInt32)frame[this.t_imu_data[i].start_index + 2 + offest] << 8) | frame[this.t_imu_data[i].start_index + 3 + offest];
                        }
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u32_data;
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT")
                    {
                        this.t_imu_data[i].f_data = byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_RAD")
                    {
                        // Converts radians to degrees after ToFloat's rounding; e.g. 1.5708 is
                        // first rounded to 1.57 and becomes about 89.95.
                        this.t_imu_data[i].f_data = (float)(180.0f * (byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST) / Math.PI));
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_MPS")
                    {
                        // Scaled by a fixed 13.32.
                        this.t_imu_data[i].f_data = (float)(13.32 * (byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST)));
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_KMH")
                    {
                        // Taken as is, the same as FLOAT.
                        this.t_imu_data[i].f_data = byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                    }
                }
            }
        }
        /// <summary>
        /// Decodes exactly as get_imu_data does, branch for branch; protocl_main calls it for
        /// GAME_VRAW_DATA and GAME_WRCG_DATA.
        /// </summary>
        private void get_vimu_data(byte[] frame, int offest)
        {
            for (int i = 0; i < this.t_imu_data.Length; i++)
            {
                if (this.t_imu_data[i] != null && this.t_imu_data[i].enable != 0)
                {
                    if (this.t_imu_data[i].Type == "UINT8")
                    {
                        this.t_imu_data[i].u8_data = frame[this.t_imu_data[i].start_index + offest];
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u8_data;
                    }
                    else if (this.t_imu_data[i].Type == "UINT16")
                    {
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_imu_data[i].u16_data = (UInt16)((frame[this.t_imu_data[i].start_index + offest] << 8) | (frame[this.t_imu_data[i].start_index + 1 + offest]));
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_imu_data[i].u16_data = (UInt16)((frame[this.t_imu_data[i].start_index + 1 + offest] << 8) | (frame[this.t_imu_data[i].start_index + offest]));
                        }
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u16_data;
                    }
                    else if (this.t_imu_data[i].Type == "UINT32")
                    {
                        if (PAYLOAD_BIGORSMALL_FIRST == 0)
                        {
                            this.t_imu_data[i].u32_data = ((UInt32)frame[this.t_imu_data[i].start_index + 3 + offest] << 24) | ((UInt32)frame[this.t_imu_data[i].start_index + 2 + offest] << 16) | ((UInt32)frame[this.t_imu_data[i].start_index + 1 + offest] << 8) | frame[this.t_imu_data[i].start_index + offest];
                        }
                        if (PAYLOAD_BIGORSMALL_FIRST == 1)
                        {
                            this.t_imu_data[i].u32_data = ((UInt32)frame[this.t_imu_data[i].start_index + offest] << 24) | ((UInt32)frame[this.t_imu_data[i].start_index + 1 + offest] << 16) | ((UInt32)frame[this.t_imu_data[i].start_index + 2 + offest] << 8) | frame[this.t_imu_data[i].start_index + 3 + offest];
                        }
                        this.t_imu_data[i].f_data = this.t_imu_data[i].u32_data;
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT")
                    {
                        this.t_imu_data[i].f_data = byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_RAD")
                    {
                        this.t_imu_data[i].f_data = (float)(180.0f * (byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST) / Math.PI));
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_MPS")
                    {
                        this.t_imu_data[i].f_data = (float)(13.32 * (byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST)));
                    }
                    else if (this.t_imu_data[i].Type == "FLOAT_KMH")
                    {
                        this.t_imu_data[i].f_data = byte_data_to_float(frame, offest + this.t_imu_data[i].start_index, PAYLOAD_BIGORSMALL_FIRST);
                    }
                }
            }
        }
        /// <summary>
        /// Parser loop: every 30 ms it drains the FIFO, assembles packets, decodes each completed
        /// one in place and then updates the indicator. When one drain holds several packets, each
        /// is decoded in turn and overwrites the previous values, so readers see the latest.
        /// </summary>
        private void protocl_main()
        {
            while (true)
            {
                byte[] data = this.fifo_read_data();
                int n = data.Length;
                for (int i = 0; i < n; i++)
                {
                    this.cop_put_char_in(data[i]);
                    if (status == E_RECEIVE_DONE)
                    {
                        // Decoding starts at MAGIC_HEAD_WORD_NUM, so channel start_index values
                        // are relative to the payload. GAME_RAW, GAME_COMMON, GAME_SRAW and
                        // GAME_F4BMS all share get_imu_data.
                        if (DATA_TYPE == "STICK_LENGTH_DATA")
                        {
                            this.get_stick_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "GAME_RAW_DATA")
                        {
                            this.get_imu_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "GAME_COMMON_DATA")
                        {
                            this.get_imu_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "GAME_SRAW_DATA")
                        {
                            this.get_imu_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "GAME_VRAW_DATA")
                        {
                            this.get_vimu_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "GAME_WRCG_DATA")
                        {
                            this.get_vimu_data(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        if (DATA_TYPE == "Actuators6_STICK_LENGTH_DATA")
                        {
                            // Actuators6_STICK_LENGTH_DATA
                            this.get_stick_data_form_Actuators6_STICK_LENGTH(frame, this.MAGIC_HEAD_WORD_NUM);
                        }
                        
                        if (DATA_TYPE == "GAME_F4BMS_DATA")
                        {
                            get_imu_data(frame, MAGIC_HEAD_WORD_NUM);
                        }
                        // Returning to E_IDEL lets the next byte start the hunt for a sync byte;
                        // without it, cop_put_char_in would ignore all further input.
                        status = E_IDEL;
                    }

                }
                // Lowers the activity countdown once per pass, never below 0.
                if (flag > 0)
                    flag--;
                // The controls are changed on their window's thread, once it has one.
                if (Label != null && Label.IsHandleCreated)
                    Label.BeginInvoke(new Action(() => Label.Text = name));
                if (textbox != null && textbox.IsHandleCreated)
                {
                    // The color is chosen on this thread and captured, so the UI callback applies
                    // the value from this pass.
                    Color color = flag == 0 ? Color.Red : Color.Green;
                    textbox.BeginInvoke(new Action(() =>
                    {
                        textbox.Text = RECEIVE_PORT.ToString();
                        textbox.BackColor = color;
                    }));
                }


                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Focuses the first process whose name matches exactly, given without the .exe extension;
        /// nothing happens when none is running.
        /// </summary>
        public static void SwitchSoft(string processName)
        {
            // 获取指定进程名的所有进程
            Process[] processes = Process.GetProcessesByName(processName);

            // 检查是否找到了该程序的窗口
            if (processes.Length > 0)
            {
                // 切换到该窗口，并确保窗口是可见的
                SwitchToThisWindow(processes[0].MainWindowHandle, true);
            }
        }
        /// <summary>
        /// Counts running processes whose name contains processName as a case-sensitive substring,
        /// so "abc" also matches "abcd". If any does, it writes a console warning, focuses the
        /// exact-name match through SwitchSoft and sets running_flag to 1; otherwise it sets
        /// running_flag to 0.
        /// </summary>
        public void check_process_is_running(string processName)
        {
            int instanceCount = Process.GetProcesses()
                                        .Where(item => item.ProcessName.Contains(processName))
                                        .Count();

            if (instanceCount >= 1)
            {
                Console.WriteLine("程序已在运行，若要重新运行程序请在后台关闭程序进程!", "警告");
                SwitchSoft(processName);
                running_flag = 1;
            }
            else
            {
                running_flag = 0;
            }
        }
        /// <summary>
        /// Set by check_process_is_running and function_open_processName; a value of 1 makes
        /// function_open_processName skip the launch.
        /// </summary>
        private int running_flag = 0;
        /// <summary>
        /// Launches processName.exe from the current working directory when no matching process is
        /// running. If the file is missing, Process.Start throws and the exception reaches the
        /// caller.
        /// </summary>
        public void function_open_processName(string processName)
        {
            check_process_is_running(processName);
            if (running_flag == 0)
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = System.Environment.CurrentDirectory + "\\" + processName + ".exe",
                    UseShellExecute = false,   // 不使用操作系统的shell启动
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Minimized  // 最小化窗口
                };

                Process process = new Process
                {
                    StartInfo = psi
                };

                process.Start();
                running_flag = 1;
            }
        }

        /// <summary>
        /// Each call starts another parser thread; both open_servor_stick and protocl_udp_init call
        /// it.
        /// </summary>
        private void start_protocl_run_main()
        {
            Thread thread = new Thread(this.protocl_main) { IsBackground = true };
            thread.Start();
        }
    }
}
