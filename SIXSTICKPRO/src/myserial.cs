/*
 * Finds and opens serial ports, receives bytes from a serial port or UDP, and decodes attitude and
 * height frames from them. COM ports are found through WMI names and through SetupAPI hardware
 * IDs, listed in a combo box, and a matching port can be opened automatically. Incoming bytes from
 * the RC serial port, the UDP socket or rc_car_fifo_write go into one 2048-byte ring buffer.
 * Background threads feed that buffer one byte at a time into put_v1_data_in, which builds
 * 0x55-headed frames in the shared frame array. Frames with command set 0x03 and id 0x45 update
 * the public pitch, roll, yaw, height and speed fields. The other open_* methods open a port when
 * it is closed and close it when it is open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO.Ports;
using System.Net.Sockets;
using System.Management;
using System.Runtime.InteropServices;

namespace SIXSTICKPRO
{
    class myserial
    {
        /// <summary>
        /// Keys are port names such as "COM5" and values are device names, filled by
        /// getPortDeviceName; Dictionary.Add throws if the same key is added twice.
        /// </summary>
        Dictionary<string, string> coms = new Dictionary<string, string>();  //查找ov969串口

        /// <summary>
        /// open_serial_sixstick and open_serial_sixstick_amc share this port, so a call to either
        /// one closes it when the other one opened it.
        /// </summary>
        public SerialPort serialPort_servor = new SerialPort();              //串口类

        public SerialPort Serial_length_control = new SerialPort();         //获取推杆的位置

        public SerialPort Serial_savestick_control = new SerialPort();      //截屏

        /// <summary>
        /// Its open state decides which reader parses the FIFO: serial_read_thread runs while it is
        /// open and rc_car_read_thread while it is closed. reopen_servor_stick swaps in a new
        /// object, and both threads read this field again on every pass.
        /// </summary>
        public SerialPort Serial_Servor_control = new SerialPort();      //从RC上读取串口数据

        public SerialPort Serial_servor_headtrack_output = new SerialPort();      //头部追踪相关
        public SerialPort Serial_servor_headtrack_input = new SerialPort();      //头部追踪相关

        /// <summary>
        /// Only getPortDeviceName opens this port, at 115200 baud, on the first device whose name
        /// contains "VCOM For Protocol".
        /// </summary>
        public SerialPort serial = new SerialPort();

        public int Serial_Servor_control_flag = 0;                           //发送是否打开

        public int Serial_Servor_control_num = 0;                            //一次最多收到的数据长度

        /// <summary>
        /// Must be assigned before either port-enumeration method runs, because both clear and
        /// refill it. Since it is a WinForms control, those calls belong on the thread that owns
        /// it.
        /// </summary>
        public ComboBox listbox_for_server;

        public string local_ip = "192.168.191.80";
        public string remote_ip = "192.168.191.80";
        /// <summary>
        /// servor_udp_init creates this client and sets it to null after repeated failures;
        /// thread_udp_receive receives on it.
        /// </summary>
        public UdpClient local_Simulate_Client;
        /// <summary>
        /// UdpClient.Receive takes this by ref and overwrites it with the endpoint of each
        /// datagram's sender.
        /// </summary>
        public IPEndPoint remotePoint_map_client;

        public int local_port;
        public int remote_port;

        /// <summary>
        /// Ring storage shared by the serial and UDP input paths and indexed by fifo_write and
        /// fifo_read. One slot always stays empty, so it holds at most 2047 unread bytes.
        /// </summary>
        public byte[] udp_receive_fifo = new byte[2048];                      //udp的数据
        /// <summary>
        /// put_v1_data_in assembles frames here. Bytes 0 to 10 are the header and the payload
        /// starts at 11. A declared length is at most 1023, so a frame fits in 2048 bytes.
        /// </summary>
        public byte[] frame = new byte[2048];

        public const byte HEADER_MAGIC_WORD = 0x55;
        public const UInt32 MAX_FRAME_LENGTH = 15 * 1024;
        /// <summary>
        /// PACKET_HEADER_SIZE is the length the parser waits for before it reads the length field.
        /// The E_* values are parser states, which advance 0, 1, 2, 3 as a frame arrives.
        /// </summary>
        public const UInt16 PACKET_HEADER_SIZE = 11;
        /// <summary>
        /// Parser state shared by put_v1_data_in and both reader threads. status stays at
        /// E_RECEIVE_DONE until a reader sets it back to E_IDEL.
        /// </summary>
        public byte status = 0;
        public UInt16 curent_length = 0;
        public UInt16 target_length = 0;
        public const byte E_IDEL = 0;
        public const byte E_HEAD = 1;
        public const byte E_PLAYLOAD = 2;
        public const byte E_RECEIVE_DONE = 3;


        //DJI串口发送
        public string vid = "10C4";//VID
        /// <summary>
        /// vid and pid_1 are matched only as case-sensitive substrings of a port's hardware ID in
        /// getPortDeviceName_for_server_com.
        /// </summary>
        public string pid_1 = "EA60";//PID

        //读取RC上数据的fifo相关配置项
        Dictionary<string, string> server_coms = new Dictionary<string, string>();
        /// <summary>
        /// Sets the ring buffer's wrap point. It also sets the size of the registry property
        /// buffers in SerialPortHelper.
        /// </summary>
        private const int fifo_length = 2048;
        /// <summary>
        /// Both indices stay in 0..2047. When they are equal the buffer is empty.
        /// </summary>
        public UInt32 fifo_write = 0;
        public UInt32 fifo_read = 0;

        /// <summary>
        /// Grows by the byte counts of the serial reads, of the drained UDP data and of each
        /// rc_car_fifo_write call.
        /// </summary>
        public int serovr_read_num = 0;
        /// <summary>
        /// Set to 1000 each time a 0x03/0x45 frame is decoded.
        /// </summary>
        public int servor_flag = 0;

        /// <summary>
        /// date_last_1 marks the last speed update and date_last_2 the last decoded frame. Each
        /// starts at DateTime's default value.
        /// </summary>
        DateTime date_last_1 = new DateTime();
        DateTime date_last_2 = new DateTime();

        public int frame_delay = 0;

        private int timer_flag = 0;

        /// <summary>
        /// Lists every WMI entity whose name contains "(COM" into listbox_for_server. It opens the
        /// first one whose device name contains "VCOM For Protocol" on the serial field.
        /// </summary>
        private void getPortDeviceName()//获取摇杆十六进制地址的方法
        {
            coms.Clear();

            using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%(COM%'"))
            {
                foreach (var item in searcher.Get())
                {

                    if (item.Properties["Name"].Value != null)
                    {
                        string deviceName = item.Properties["Name"].Value.ToString();
                        // For "USB Serial Device (COM5)", index1 is 18, so the key is the 4
                        // characters after it, "COM5". The name is the first 17 characters, which
                        // drops the space before "(".
                        int index1 = deviceName.IndexOf("(");
                        //从格式化字符串中获取串口号
                        string key = deviceName.Substring(index1 + 1, (deviceName.Length - index1 - 2));
                        string name = deviceName.Substring(0, index1 - 1);
                        //将格式化字符串中串口号作为键值，设备名作为实值，放入集合中
                        Console.WriteLine("key:" + key + ",name:" + name + ",deviceName:" + deviceName);
                        // A repeated port key would make Add throw and end the method.
                        coms.Add(key, name);
                    }
                }
                listbox_for_server.Items.Clear();
                foreach (var item in coms)
                {
                    listbox_for_server.Items.Add(item.Key + " " + item.Value);

                    // On the first match the port is set to one stop bit, no parity and 115200
                    // baud. An open failure shows a message box.
                    if (item.Value.Contains("VCOM For Protocol"))
                    {
                        listbox_for_server.Items.Add("Find DJI RC_N2 device!!!!!!");
                        try
                        {
                            serial.StopBits = StopBits.One;//发生位数为1
                            serial.Parity = Parity.None;//效验未设置
                            serial.PortName = item.Key; //选择对应串口
                            serial.BaudRate = 115200;//设置波特率
                            serial.Open();//开启串口
                        }
                        catch (Exception vError)
                        {
                            MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // This break sits outside the try, so after a match, whether the open
                        // succeeds or not, no further ports are added to the list.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fields that could not be read stay null. Only PortName is checked before an entry is
        /// added.
        /// </summary>
        public struct PORT_INFO      //声明串口信息结构体 
        {
            public string PortName;             //包含：字段名，端口名，
            public string Description;          //描述
            public string HardwareId;           //硬件ID
        }
        /// <summary>
        /// Wraps SetupAPI and registry calls through P/Invoke. It enumerates present devices of the
        /// ports class and returns, for each one, its registry port name, hardware ID and
        /// description.
        /// </summary>
        public class SerialPortHelper     //串口帮助类
        {


            [DllImport("setupapi.dll", SetLastError = true)]
            private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, uint enumerator, IntPtr hwndParent, uint flags);


            [DllImport("setupapi.dll", SetLastError = true)]
            private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

            /// <summary>
            /// Sequential layout keeps the field order the native API expects. cbSize must hold
            /// this struct's marshalled size before the enumeration call.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct SP_DEVINFO_DATA
            {
                public uint cbSize;
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;
            }

            /// <summary>
            /// CharSet.Auto selects the wide-character entry point on Windows. That is why the
            /// returned buffers are decoded as UTF-16.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);
            private const uint SPDRP_HARDWAREID = 0x00000001;
            private const uint SPDRP_FRIENDLYNAME = 0x0000000C;
            private const uint SPDRP_DEVICEDESC = 0x00000000;
            [DllImport("setupapi.dll", SetLastError = true)]
            private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

            /// <summary>
            /// Passed by ref to SetupDiGetClassDevs so that only devices of this setup class are
            /// listed.
            /// </summary>
            private Guid GUID_DEVCLASS_PORTS = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");
            private const int DIGCF_PRESENT = 0x00000002;
            private const int DIGCF_DEVICEINTERFACE = 0x00000010;

            // 添加 P/Invoke 声明
            [DllImport("setupapi.dll", SetLastError = true)]
            private static extern IntPtr SetupDiOpenDevRegKey(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint scope, uint hwProfile, uint keyType, uint samDesired);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, byte[] lpData, ref int lpcbData);

            [DllImport("advapi32.dll")]
            private static extern int RegCloseKey(IntPtr hKey);
            /// <summary>
            /// Opens a device list, walks it by index and reads each device's "PortName" registry
            /// value. Only names starting with "COM" are kept, with hardware ID and description
            /// added. The list is destroyed before the method returns.
            /// </summary>
            public List<PORT_INFO> GetAllSerialPortsInfo()      //此方法获取所有计算机上可见的串口信息
            {
                List<PORT_INFO> portInfoList = new List<PORT_INFO>();  //新建一个串口信息类
                IntPtr hDevInfo = SetupDiGetClassDevs
                    (ref GUID_DEVCLASS_PORTS, 0, IntPtr.Zero, DIGCF_PRESENT);     //获取串口信息的设备列表

                if (hDevInfo != IntPtr.Zero)   //如果设备列表有不为空，则有串口
                {
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();   //新建获取串口信息的结构
                    // SetupDiEnumDeviceInfo checks this size field, so it is set once before the
                    // loop. The same struct is reused for every index.
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);      //获取串口信息大小

                    uint deviceIndex = 0;       //初始化索引号为0

                    // The call returns false past the last device, which ends the loop. Indexes
                    // start at 0 and rise by one each pass.
                    while (SetupDiEnumDeviceInfo(hDevInfo, deviceIndex, ref deviceInfoData))     //循环获取串口信息，按索引号
                    {
                        PORT_INFO portInfo = new PORT_INFO();      //新建串口信息
                        // Opens the device's registry key. A zero handle skips the port-name read,
                        // so PortName stays null and the device is skipped below.
                        IntPtr hKey = SetupDiOpenDevRegKey(hDevInfo, ref deviceInfoData, 0x00000001, 0, 0x00000001, 0x00020019);

                        if (hKey != IntPtr.Zero)
                        {
                            int type = 0;
                            // size goes in as the buffer capacity in bytes, and RegQueryValueEx
                            // updates it to the number of bytes written.
                            int size = 256;
                            byte[] buffer = new byte[size];

                            // The name is used only when the query returns 0 and reports value
                            // type 1.
                            if (RegQueryValueEx(hKey, "PortName", null, ref type, buffer, ref size) == 0 && type == 1)
                            {
                                // The whole 256-byte buffer is decoded and trailing NUL characters
                                // are trimmed. For example, "COM3" followed by zero bytes becomes
                                // "COM3".
                                portInfo.PortName = Encoding.Unicode.GetString(buffer).TrimEnd('\0');
                            }

                            RegCloseKey(hKey);
                        }

                        // Devices without a readable name, or whose name does not start with
                        // "COM", are left out of the result.
                        if (!string.IsNullOrEmpty(portInfo.PortName) && portInfo.PortName.StartsWith("COM"))
                        {
                            byte[] hardwareId = new byte[fifo_length];
                            // The hardware ID property can hold several NUL-separated strings.
                            // Only trailing NULs are trimmed, so the inner separators remain and
                            // Contains in the caller still finds text in any of them.
                            if (SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData, SPDRP_HARDWAREID, out uint regDataType, hardwareId, (uint)hardwareId.Length, out uint requiredSize))
                            {
                                portInfo.HardwareId = Encoding.Unicode.GetString(hardwareId).TrimEnd('\0');
                            }

                            byte[] description = new byte[fifo_length];
                            if (SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData, SPDRP_DEVICEDESC, out regDataType, description, (uint)description.Length, out requiredSize))
                            {
                                portInfo.Description = Encoding.Unicode.GetString(description).TrimEnd('\0');
                            }

                            portInfoList.Add(portInfo);
                        }
                        deviceIndex++;
                    }

                    // Frees the list handle once enumeration has finished. It is reached only when
                    // the handle was non-zero.
                    SetupDiDestroyDeviceInfoList(hDevInfo);  //释放设备列表
                }

                return portInfoList;   //返回串口信息
            }


        }
        /// <summary>
        /// Drains every unread byte into a new array in FIFO order and advances fifo_read to
        /// fifo_write. When nothing is unread it returns an empty array.
        /// </summary>
        public byte[] fifo_read_data()
        {
            UInt32 diff_num = u16_get_can_read_length();
            if (diff_num > 0)
            {
                byte[] ret_data = new byte[diff_num];
                for (int i = 0; i < diff_num; i++)
                {
                    // read_a_data wraps the read index at the buffer's end, as the write index
                    // wraps.
                    ret_data[i] = read_a_data();
                }
                return ret_data;
            }
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Appends one byte and wraps fifo_write at 2048. When 2047 bytes are already unread, the
        /// byte is dropped, so write never catches up with read and full stays distinct from empty.
        /// </summary>
        private void write_a_data(byte data)
        {
            if (u16_get_can_read_length() == (fifo_length - 1))
            {
                return;
            }
            udp_receive_fifo[fifo_write] = data;
            fifo_write++;
            if (fifo_write >= fifo_length)
            {
                fifo_write = 0;
            }
        }
        /// <summary>
        /// length must not exceed data.Length. Once the buffer is full, each remaining byte is
        /// dropped on its own.
        /// </summary>
        public void write_a_arry(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                write_a_data(data[i]);
            }
        }

        public void fifo_write_data(byte[] data)   //从串口读取
        {
            write_a_arry(data, data.Length);
        }


        /// <summary>
        /// Runs forever on a background thread. Each datagram is pushed into the FIFO, then the
        /// whole FIFO is drained and the drained byte count is added to serovr_read_num.
        /// </summary>
        private void thread_udp_receive()    //串口从UDP读机调通用的方法
        {
            while (true)
            {
                try
                {
                    // Blocks until a datagram arrives on the bound local endpoint.
                    byte[] Recvbuffer = local_Simulate_Client.Receive(ref remotePoint_map_client);

                    //解析数据
                    fifo_write_data(Recvbuffer);
                    // The drained bytes are only counted here. This empties the FIFO that
                    // rc_car_read_thread also reads.
                    int num = fifo_read_data().Length;

                    serovr_read_num += num;
                }
                catch (SocketException vError) when (vError.ErrorCode == 10051)
                {
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception vError)
                {
                    Console.WriteLine("thread_udp_receive 发送UDP数据包时发生错误: " + vError.Message);
                }
                // A 1 ms pause between iterations also slows the retries after an error.
                System.Threading.Thread.Sleep(1);
            }
        }
        System.Threading.Thread read_thread;
        /// <summary>
        /// Starts the RC port's reader once; it polls whichever port is open, so reopening the
        /// port needs no second reader. Background threads, so the program can end.
        /// </summary>
        private void start_read_thread()   //开启读取线程
        {
            if (read_thread != null)
            {
                return;
            }
            read_thread = new System.Threading.Thread(new System.Threading.ThreadStart(serial_read_thread)) { IsBackground = true };
            read_thread.Start();
        }
        /// <summary>
        /// Starts rc_car_read_thread on a new background thread. There is no null check here, so
        /// each call starts another thread.
        /// </summary>
        private void start_read_thread_from_car_udp()   //开启读取线程
        {
            System.Threading.Thread cap_thread = new System.Threading.Thread(new System.Threading.ThreadStart(rc_car_read_thread)) { IsBackground = true };
            cap_thread.Start();
        }

        //为大立摇杆设计
        public UInt16 u16_get_can_read_length()
        {
            //获取当前还有多少数据没有读的长度
            UInt32 tmp_write_point = fifo_write;
            // Both indices are copied once, so a concurrent writer cannot change them between the
            // comparison and the subtraction.
            UInt32 tmp_read_point = fifo_read;
            // Unread count, with wrap handling. For example, read 2040 and write 5 gives 2048 -
            // 2040 + 5 = 13; read 5 and write 5 gives 0.
            if (tmp_write_point >= tmp_read_point)
            {
                return (UInt16)(tmp_write_point - tmp_read_point);
            }
            else
            {
                return (UInt16)(fifo_length - tmp_read_point + tmp_write_point);
            }
        }

        /// <summary>
        /// Byte-at-a-time frame parser. In idle it waits for 0x55, then collects the 11-byte
        /// header, computes the frame length from bytes 1 and 2, and collects bytes until that
        /// length is reached. A byte that arrives while status is E_RECEIVE_DONE matches no branch
        /// and is discarded.
        /// </summary>
        private void put_v1_data_in(byte data)
        {
            if (status == E_IDEL)      //如果状态位空闲或者已经准备接收数据了
            {

                // curent_length is 0 here, so the magic byte lands at frame[0].
                if (data == HEADER_MAGIC_WORD)    //首包命令为0x55
                {
                    frame[curent_length] = data;
                    curent_length++;
                    target_length = PACKET_HEADER_SIZE;
                    status = E_HEAD;
                }
                else
                {
                    // Any byte other than 0x55 while idle is skipped, which resynchronises the
                    // parser on the next header.
                    curent_length = 0;
                    target_length = 0;
                }
            }
            else if (status == E_HEAD)      //继续获取数据
            {
                //将数据放到要写进去的地方
                frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)    //表示数据代码已经确定，要重新计算帧长
                {
                    // The length comes from the low 10 bits: frame[1] plus the two low bits of
                    // frame[2] times 256. For example, 0x1D and 0x06 give 29 + 2*256 = 541. The
                    // result counts the whole frame, header included.
                    target_length = (UInt16)(frame[1] + (frame[2] & 0x03) * 256);
                    // MAX_FRAME_LENGTH is 15360, and over-long lengths drop the partial frame and
                    // return to idle.
                    if (target_length >= MAX_FRAME_LENGTH)
                    {
                        status = E_IDEL;
                        curent_length = 0;
                        target_length = 0;     //数据已经看过，要丢掉，重新从头开始招收数据一遍
                        return;
                    }
                    // The header count is already 11 here, so a declared length of 11 or less
                    // still takes one more byte before the frame is complete.
                    status = E_PLAYLOAD;
                }
            }
            else if (status == E_PLAYLOAD)     //如果状态位等于处理接收状态，负责开始接收数据
            {
                //将数据放到要写进去的位置
                frame[curent_length] = data;
                curent_length++;
                // When the frame is complete the counters are cleared but frame keeps its bytes.
                // Readers then inspect it and set status back to E_IDEL.
                if (curent_length >= target_length)
                {
                    status = E_RECEIVE_DONE;
                    curent_length = 0;
                    target_length = 0;
                }
            }

        }
        //对大疆配置的读取方式
        public byte read_a_data()
        {
            byte out_data = 0;
            // An empty FIFO returns 0, which cannot be told apart from a real zero byte. Callers
            // therefore check u16_get_can_read_length first.
            if (u16_get_can_read_length() == 0)
            {
                return out_data;
            }
            else
            {
                out_data = udp_receive_fifo[fifo_read];
                fifo_read++;
                // The read index wraps at 2048, the same point where write_a_data wraps the write
                // index.
                if (fifo_read >= fifo_length)
                {
                    fifo_read = 0;
                }
                return out_data;
            }
        }


        /// <summary>
        /// Reads header offset 9 of the last completed frame. The value holds only until the next
        /// frame's header bytes overwrite it.
        /// </summary>
        public byte get_cmd_set()
        {
            return frame[9];
        }

        /// <summary>
        /// Reads header offset 10, the value tested against 0x45 by both reader threads.
        /// </summary>
        public byte get_cmd_id()
        {
            return frame[10];
        }

        /// <summary>
        /// Values decoded by get_osd_info_form_radio_device, scaled by 1/10 from raw int16
        /// readings. The *_last fields hold the values from the previous speed update.
        /// </summary>
        public float f_dji_pitch, f_dji_roll;
        public float f_dji_yaw, f_dji_yaw_last, f_dji_yaw_speed, f_dji_up_down_speed, f_dji_forward_speed, f_dji_forward_speed_accela, f_dji_forward_speed_last, f_dji_hengxiang_speed;
        public float f_dji_heght, f_dji_heght_last;
        private short dji_pitch_tmp, dji_roll_tmp;
        private double dji_speed_forward_temp;

        /// <summary>
        /// Raw readings. Of these, only dji_yaw and dji_height are written in this class, by the
        /// frame decoder.
        /// </summary>
        public float dji_pitch;
        public float dji_roll;
        public short dji_yaw;
        public short dji_yaw_speed;
        public short dji_height;
        public short dji_speed_x;
        public short dji_speed_y;
        public short dji_speed_z;
        public short dji_speed_forward;
        public short sji_speed_accela;
        public double dji_longtitude;
        public double dji_artitude;
        public int motor_status;

        /// <summary>
        /// The decoder sets is_online to 1 and increments osd_num on every 0x03/0x45 frame.
        /// </summary>
        public int is_online = 0;

        public int osd_num = 0;
        private int osd_num_last = 0;
        private int oas_no_change_time = 0;
        /// <summary>
        /// Returns the signed shortest turn from bottom_yaw to desk_yaw in the range -180..180. For
        /// example, 170 to -170 gives -340 + 360 = 20, and 10 to 350 gives 340 - 360 = -20.
        /// </summary>
        private float path_get_delat_degree(float bottom_yaw, float desk_yaw)
        {
            float diff_degree = desk_yaw - bottom_yaw;
            if (diff_degree > 180)
            {
                diff_degree -= 360;
            }
            if (diff_degree < -180)
            {
                diff_degree = 360 + diff_degree;
            }
            return diff_degree;
        }
        /// <summary>
        /// Decodes four little-endian int16 values from payload offset 11: roll, pitch, yaw and
        /// height. Each is scaled by 1/10, and height also has its sign flipped. Climb and yaw
        /// rates are derived against the values saved at the last update more than 20 ms earlier.
        /// </summary>
        private void get_osd_info_form_radio_device(byte[] frame)
        {
            int data_offset = 11;
            // The int sum is cast to Int16, which wraps values of 32768 and above. For example,
            // 0x38 0xFF gives 65336, which becomes -200 and is later scaled to -20.0.
            dji_roll_tmp = (Int16)(frame[data_offset + 0] + (frame[data_offset + 1] * 256));
            dji_pitch_tmp = (Int16)(frame[data_offset + 2] + (frame[data_offset + 3] * 256));
            dji_yaw = (Int16)(frame[data_offset + 4] + (frame[data_offset + 5] * 256));
            dji_height = (Int16)(frame[data_offset + 6] + (frame[data_offset + 7] * 256));

            f_dji_pitch = dji_pitch_tmp / 10.0f;
            f_dji_roll = dji_roll_tmp / 10.0f;
            f_dji_yaw = dji_yaw / 10.0f;
            // The raw height is negated, so a raw 150 becomes -15.0.
            f_dji_heght = (-1) * dji_height / 10.0f;

            DateTime tn = DateTime.Now;
            TimeSpan ts = tn - date_last_1;
            // TimeSpan.Milliseconds is only the milliseconds part, 0 to 999, not the total elapsed
            // time.
            int toltal_m = ts.Milliseconds;
            // The speeds and the *_last values change only when more than 20 ms have passed.
            // Shorter gaps add to the next interval.
            if (toltal_m > 20)
            {
                f_dji_up_down_speed = (f_dji_heght - f_dji_heght_last) / toltal_m;
                // The yaw rate is in units per 100 ms. For example, yaw going from 350 to 10 over
                // 50 ms gives a delta of 20, divided by 0.5, which is 40.
                f_dji_yaw_speed = path_get_delat_degree(f_dji_yaw_last, f_dji_yaw) / (float)(toltal_m / 100.0);

                f_dji_yaw_last = f_dji_yaw;
                f_dji_heght_last = f_dji_heght;
                date_last_1 = tn;
            }
            // These are set on every decoded frame, including those inside the 20 ms window where
            // no speed is updated.
            is_online = 1;
            osd_num++;
            oas_no_change_time = 0;
            date_last_2 = tn;
        }
        /// <summary>
        /// Feeds external bytes into the shared FIFO for rc_car_read_thread and adds their count to
        /// serovr_read_num.
        /// </summary>
        public void rc_car_fifo_write(byte[] serial_buffer_length)
        {
            serovr_read_num += serial_buffer_length.Length;
            fifo_write_data(serial_buffer_length);
        }


        /// <summary>
        /// Background loop that parses the FIFO every 10 ms, but only while the RC serial port is
        /// closed. Frames other than 0x03/0x45 are discarded when status is reset.
        /// </summary>
        private void rc_car_read_thread()   //来自OVERVIEW车辆的数据，读取里面的数据
        {
            int[] servor_flag_array = new int[3];
            while (true)
            {

                if (!Serial_Servor_control.IsOpen)
                {

                    ushort length_fifo_can_read = u16_get_can_read_length();    //查看数据里面可以读到多长的数据
                    // Each byte passes through the parser, and status is checked after every byte.
                    // A completed frame is therefore handled before the next byte can overwrite
                    // it.
                    while (length_fifo_can_read > 0)
                    {
                        //读取数据将数据组合成功一个帧
                        put_v1_data_in(read_a_data());
                        //接收到一帧数据，分解数据
                        if (status == E_RECEIVE_DONE)   //等于3，接收数据完毕进行数据解析
                        {
                            //拿到数据，根据帧类型进行解析

                            if (get_cmd_set() == 0x03)
                            {
                                // Only this command pair is decoded, and the whole frame array is
                                // passed in.
                                if (get_cmd_id() == 0x45)
                                {
                                    servor_flag = 1000;
                                    servor_flag_array[0] = 1;
                                    servor_flag_array[1] = 1;
                                    servor_flag_array[2] = 1;
                                    get_osd_info_form_radio_device(frame);
                                }
                            }
                            // Resetting status to idle lets the parser accept the next 0x55.
                            // Without it, every later byte would be ignored.
                            status = E_IDEL;
                        }

                        length_fifo_can_read = u16_get_can_read_length();
                    }
                }
                System.Threading.Thread.Sleep(10);
            }
        }




        /// <summary>
        /// Background loop used while the RC serial port is open. Every 10 ms it reads the bytes
        /// currently waiting, pushes them into the FIFO and runs the same frame handling as
        /// rc_car_read_thread.
        /// </summary>
        private void serial_read_thread()
        {
            int[] servor_flag_array = new int[3];
            while (true)
            {
                if (Serial_Servor_control.IsOpen)  //如果大疆的串口是打开的
                {
                    // BytesToRead is sampled once, and the buffer is sized to it. When no bytes
                    // are waiting, a zero-length read and write follow.
                    int length = Serial_Servor_control.BytesToRead;                             //获取缓存区的个数
                    byte[] serial_buffer_length = new byte[length];
                    if (serial_buffer_length.Length != 0)
                    {
                        serovr_read_num += serial_buffer_length.Length;
                    }

                    try
                    {
                        // Read exceptions are swallowed, and the buffer is still pushed to the
                        // FIFO afterwards.
                        Serial_Servor_control.Read(serial_buffer_length, 0, length);  //读取值                        
                    }
                    catch (Exception e)
                    {

                    }
                    //写入fifo
                    fifo_write_data(serial_buffer_length);
                    // This drains the whole FIFO, including any bytes added by rc_car_fifo_write
                    // or the UDP thread.
                    ushort length_fifo_can_read = u16_get_can_read_length();    //查看数据里面可以读到多长的数据
                    while (length_fifo_can_read > 0)
                    {
                        //读取数据将数据组合成功一个帧
                        put_v1_data_in(read_a_data());
                        //接收到一帧数据，分解数据
                        if (status == E_RECEIVE_DONE)   //等于3，接收数据完毕进行数据解析
                        {
                            //拿到数据，根据帧类型进行解析

                            if (get_cmd_set() == 0x03)
                            {
                                if (get_cmd_id() == 0x45)
                                {
                                    servor_flag = 1000;
                                    servor_flag_array[0] = 1;
                                    servor_flag_array[1] = 1;
                                    servor_flag_array[2] = 1;
                                    get_osd_info_form_radio_device(frame);
                                }
                            }
                            // Returns the parser to idle so the next frame's header can start.
                            status = E_IDEL;
                        }

                        length_fifo_can_read = u16_get_can_read_length();
                    }

                }
                System.Threading.Thread.Sleep(10);
            }

        }

        public int get_remote_watch_dog = 0;
        public int get_remote_num = 0;

        /// <summary>
        /// Runs thread_udp_receive on a new background thread. local_Simulate_Client must already
        /// be bound when the thread starts.
        /// </summary>
        public void start_receive_thread()
        {
            System.Threading.Thread cap_thread = new System.Threading.Thread(new System.Threading.ThreadStart(thread_udp_receive)) { IsBackground = true };
            cap_thread.Start();
        }
        /// <summary>
        /// Binds a UDP client to the local address and port and stores the remote endpoint. On
        /// success it starts the receive thread. A failure in parsing or binding is retried after 1
        /// s, and the fourth failure nulls the client and endpoint and gives up.
        /// </summary>
        public void servor_udp_init(string local_ip_in, int local_port_in, string remote_ip_in, int remote_port_in)
        {
            int error_count = 0;
            while (true)
            {
                try
                {
                    local_ip = local_ip_in;
                    local_port = local_port_in;
                    remote_ip = remote_ip_in;
                    remote_port = remote_port_in;
                    // IPAddress.Parse throws on a malformed address, and binding throws if the
                    // port is in use. Both failures take the retry path.
                    IPEndPoint remotePoint_map = new IPEndPoint(IPAddress.Parse(local_ip), local_port);
                    local_Simulate_Client = new UdpClient(remotePoint_map);

                    remotePoint_map_client = new IPEndPoint(IPAddress.Parse(remote_ip), remote_port);
                    start_receive_thread();
                }
                catch
                {
                    // error_count reaches 4 on the fourth failure, so four attempts are made with
                    // three 1 s waits between them.
                    error_count++;
                    System.Console.WriteLine("没有找到对应的UDP转485设备，请确认设备存在");
                    if (error_count > 3)
                    {
                        local_Simulate_Client = null;
                        remotePoint_map_client = null;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                // Reached only after the receive thread has started, which ends the retry loop.
                break;
            }

        }
        /// <summary>
        /// Starts the parser thread for bytes fed by rc_car_fifo_write or UDP. It parses only while
        /// the RC serial port is closed.
        /// </summary>
        public void open_servor_udp_stick()
        {
            start_read_thread_from_car_udp();
        }
        /// <summary>
        /// Does nothing while the RC port is open. Otherwise it lists the WMI COM names, uses
        /// SetupAPI to find a port whose hardware ID contains both vid and pid_1, and opens it at
        /// 921600 baud, selecting its entry in the list.
        /// </summary>
        public void getPortDeviceName_for_server_com()   //获取串口,前提是摇杆的驱动已经打开成功，比如摇杆的驱动是10c4:ea60
        {
            if (Serial_Servor_control.IsOpen)
            {
                return;

            }
            server_coms.Clear();

            using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%(COM%'"))
            {

                foreach (var item in searcher.Get())
                {

                    if (item.Properties["Name"].Value != null)
                    {
                        string deviceName = item.Properties["Name"].Value.ToString();
                        int index1 = deviceName.IndexOf("(");
                        //从格式化字符串中获取串口号
                        string key = deviceName.Substring(index1 + 1, (deviceName.Length - index1 - 2));
                        string name = deviceName.Substring(0, index1 - 1);
                        //将格式化字符串中串口号作为键值，设备名作为实值，放入集合中
                        Console.WriteLine("key:" + key + ",name:" + name + ",deviceName:" + deviceName);
                        server_coms.Add(key, name);
                    }
                }
                // The SetupAPI pass supplies hardware IDs, which the WMI names lack. The two lists
                // are joined by port name.
                SerialPortHelper helper = new SerialPortHelper();   //新建一个串口帮助类实例
                List<PORT_INFO> portInfos = helper.GetAllSerialPortsInfo();     //拿到所有没关闭的串口信息，并且将名称存放到portInfos集合

                string find_com = null;

                foreach (PORT_INFO portInfo in portInfos)
                {
                    // The loop does not stop on a match, so if several ports match, the last one
                    // listed wins.
                    if (portInfo.HardwareId.Contains(vid) && portInfo.HardwareId.Contains(pid_1))
                    {
                        find_com = portInfo.PortName;
                    }
                }

                listbox_for_server.Items.Clear();
                // array_num counts the entries added before the match, so it equals the list index
                // of the matching port's entry.
                int array_num = 0;
                foreach (var item in server_coms)
                {
                    listbox_for_server.Items.Add(item.Key + " " + item.Value);     //输出字符和值
                    if (find_com != null)
                    {
                        if (item.Key == find_com)
                        {
                            try
                            {
                                Serial_Servor_control.StopBits = StopBits.One;//发生位数为1
                                Serial_Servor_control.Parity = Parity.None;//效验未设置
                                Serial_Servor_control.PortName = item.Key; //选择对应串口
                                // Uses one stop bit, no parity and 921600 baud. Unlike
                                // open_servor_stick, this path does not start serial_read_thread.
                                Serial_Servor_control.BaudRate = 921600;//设置波特率
                                Serial_Servor_control.Open();//开启串口

                                listbox_for_server.SelectedIndex = array_num;
                            }
                            catch (Exception vError)
                            {
                                Console.WriteLine(vError.Message, "RC串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            }
                            // Listing stops at the matching port, so ports after it in server_coms
                            // are not shown.
                            break;
                        }
                        array_num++;
                    }
                }
            }
        }
        /// <summary>
        /// Toggles the RC port: it opens it if closed and closes it if open. The first successful
        /// open starts serial_read_thread, which then serves every later open.
        /// </summary>
        public void open_servor_stick(string name, int bandRate)   //打开串口
        {
            if (!Serial_Servor_control.IsOpen)
            {
                try
                {
                    Serial_Servor_control.StopBits = StopBits.One;//发生位数为1
                    Serial_Servor_control.Parity = Parity.None;//效验未设置
                    Serial_Servor_control.PortName = name; //选择对应串口
                    Serial_Servor_control.BaudRate = bandRate;//设置波特率
                    Serial_Servor_control.Open();//开启串口
                    Serial_Servor_control_flag = 1;

                    //第一次打开的时候就创建接收线程
                    start_read_thread();

                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    Serial_Servor_control.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }
        /// <summary>
        /// Keeps the port name and baud rate, releases the old port, then swaps in a new
        /// SerialPort object. A new SerialPort is not open, so the open branch runs. Errors are
        /// ignored.
        /// </summary>
        public void reopen_servor_stick()
        {
            // Port name and baud rate are saved before Dispose, because the replacement SerialPort
            // starts with default settings.
            String port_name = Serial_Servor_control.PortName;
            int baud_rate = Serial_Servor_control.BaudRate;
            Serial_Servor_control.Dispose();
            // The reader threads read this field on every pass, so they pick up the new object
            // without being restarted.
            Serial_Servor_control = new SerialPort();
            if (!Serial_Servor_control.IsOpen)
            {
                try
                {
                    Serial_Servor_control.StopBits = StopBits.One;//发生位数为1
                    Serial_Servor_control.Parity = Parity.None;//效验未设置
                    Serial_Servor_control.PortName = port_name; //选择对应串口
                    Serial_Servor_control.BaudRate = baud_rate;//设置波特率
                    Serial_Servor_control.Open();//开启串口
                    Serial_Servor_control_flag = 1;

                }
                catch (Exception vError)
                {
                }
            }
            else
            {
                try
                {
                    Serial_Servor_control.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                }

            }

        }


        /// <summary>
        /// Opens serialPort_servor with one stop bit, no parity and the given name and baud rate,
        /// or closes it if it is already open. Errors in either direction are shown in a message
        /// box.
        /// </summary>
        public void open_serial_sixstick(string name, int bandRate)   //打开串口
        {
            if (!serialPort_servor.IsOpen)
            {
                try
                {
                    serialPort_servor.StopBits = StopBits.One;//发生位数为1
                    serialPort_servor.Parity = Parity.None;//效验未设置
                    serialPort_servor.PortName = name; //选择对应串口
                    serialPort_servor.BaudRate = bandRate;//设置波特率
                    serialPort_servor.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    serialPort_servor.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }


        /// <summary>
        /// Same toggle as open_serial_sixstick, except that stop bits and parity come in as ints
        /// cast to the System.IO.Ports enums.
        /// </summary>
        public void open_serial_sixstick_amc(string name, int bandRate, int stop_bits, int parity)   //打开串口
        {
            if (!serialPort_servor.IsOpen)
            {
                try
                {
                    // For example, stop_bits 2 and parity 2 give StopBits.Two and Parity.Even. An
                    // undefined value, or stop_bits 0, makes the setter throw, and the message box
                    // shows it.
                    serialPort_servor.StopBits = (StopBits)stop_bits;//设置停止位
                    serialPort_servor.Parity = (Parity)parity;//设置校验
                    serialPort_servor.PortName = name; //选择对应串口
                    serialPort_servor.BaudRate = bandRate;//设置波特率
                    serialPort_servor.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    serialPort_servor.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }
        /// <summary>
        /// Toggles Serial_length_control with one stop bit and no parity. Because the same call
        /// closes an open port, the caller has to know the current state.
        /// </summary>
        public void open_serial_length(string name, int bandRate)   //打开串口
        {
            if (!Serial_length_control.IsOpen)
            {
                try
                {
                    Serial_length_control.StopBits = StopBits.One;//发生位数为1
                    Serial_length_control.Parity = Parity.None;//效验未设置
                    Serial_length_control.PortName = name; //选择对应串口
                    Serial_length_control.BaudRate = bandRate;//设置波特率
                    Serial_length_control.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    Serial_length_control.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }

        /// <summary>
        /// Toggles Serial_savestick_control with the same settings and error handling as the other
        /// open_* methods.
        /// </summary>
        public void open_serial_savestick(string name, int bandRate)   //打开串口
        {
            if (!Serial_savestick_control.IsOpen)
            {
                try
                {
                    Serial_savestick_control.StopBits = StopBits.One;//发生位数为1
                    Serial_savestick_control.Parity = Parity.None;//效验未设置
                    Serial_savestick_control.PortName = name; //选择对应串口
                    Serial_savestick_control.BaudRate = bandRate;//设置波特率
                    Serial_savestick_control.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    Serial_savestick_control.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }


        /// <summary>
        /// Toggles the head-tracking output port with one stop bit and no parity, and shows open
        /// and close failures in a message box.
        /// </summary>
        public void open_headtrack_output(string name, int bandRate)   //打开串口
        {
            if (!Serial_servor_headtrack_output.IsOpen)
            {
                try
                {
                    Serial_servor_headtrack_output.StopBits = StopBits.One;//发生位数为1
                    Serial_servor_headtrack_output.Parity = Parity.None;//效验未设置
                    Serial_servor_headtrack_output.PortName = name; //选择对应串口
                    Serial_servor_headtrack_output.BaudRate = bandRate;//设置波特率
                    Serial_servor_headtrack_output.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    Serial_servor_headtrack_output.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }

        /// <summary>
        /// Toggles the head-tracking input port. This port is separate from the output port, so
        /// each one opens and closes on its own.
        /// </summary>
        public void open_headtrack_input(string name, int bandRate)   //打开串口
        {
            if (!Serial_servor_headtrack_input.IsOpen)
            {
                try
                {
                    Serial_servor_headtrack_input.StopBits = StopBits.One;//发生位数为1
                    Serial_servor_headtrack_input.Parity = Parity.None;//效验未设置
                    Serial_servor_headtrack_input.PortName = name; //选择对应串口
                    Serial_servor_headtrack_input.BaudRate = bandRate;//设置波特率
                    Serial_servor_headtrack_input.Open();//开启串口
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    Serial_servor_headtrack_input.Close();          //关闭串口     
                }
                catch (Exception vError)
                {
                    MessageBox.Show(vError.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }
    }
}
