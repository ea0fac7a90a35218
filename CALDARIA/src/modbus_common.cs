/*
 * Acts as a Modbus RTU master over either a serial port (type 0) or a UDP link (type 1), reading
 * holding registers and writing single registers. Each public request builds an 8-byte frame with
 * a CRC and sends it. It then blocks, polling for a reply of the exact expected length from the
 * serial port or from a FIFO that a background UDP thread fills. A second background thread
 * watches the serial fault flag and drops or reopens the port, so serialPort_servor, the FIFO
 * counters and the byte counters are shared across threads. Set type and call motor_init or
 * motor_udp_init before any request.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace CALDARIA
{
    class modbus_common
    {
        /// <summary>
        /// FIFO capacity in bytes; it divides 2^32, so the free-running UInt32 indices keep mapping
        /// to the same slots when they wrap.
        /// </summary>
        private const int fifo_length = 2048;

        // read write param
        public int type = 0; // 0 串口 1 UDP
        /// <summary>
        /// Serial state as this class sets it: -1 after a close, 0 after a successful open, 1 after
        /// a read or write failure or on finding an opened port closed; the watchdog acts only on
        /// 1.
        /// </summary>
        public int serial_is_normal = -1;
        /// <summary>
        /// Number of times the watchdog has acted on a fault.
        /// </summary>
        public int serial_break_num = 0;
        // serial param
        public string serial_name;
        public int serial_baud;
        public int serial_parity = 0;
        public SerialPort serialPort_servor = null;
        public SerialPort[] serialPort_servor_list;

        // UDP param
        UdpClient local_Simulate_Client = null;
        IPEndPoint remotePoint_map_client = null;
        public string local_ip = "192.168.191.80";
        public int local_port;
        public string remote_ip = "192.168.191.80";
        public int remote_port;

        public int[] serial_bit_map;
        public int data_length = 0;
        public int target_read_data_length = 0;
        public int receive_error = 0;
        /// <summary>
        /// Consecutive 10 ms polls that brought no bytes; reset whenever any byte arrives.
        /// </summary>
        public int time_cnt = 0;
        /// <summary>
        /// Idle polls allowed before a receive gives up: at 3, about 30 ms of silence plus
        /// scheduling delay ends a wait, while a reply that keeps trickling in keeps it going.
        /// </summary>
        public int time_out = 3;
        public byte[] receive_packet;
        /// <summary>
        /// Bytes of the reply being collected; cleared at the start of each receive and copied into
        /// receive_packet on success.
        /// </summary>
        public IList<byte> read_data = new List<byte>();

        public int num_of_serial_port = 0;
        public int slected_index = 0;
        public int curent_index = 0;
        public int baudrate = 0;
        public int parity = 0;

        // udp fifo
        public byte[] udp_receive_fifo = new byte[fifo_length];
        /// <summary>
        /// Free-running totals of bytes written to and read from the FIFO; their difference is the
        /// fill level, and each value modulo fifo_length gives a slot. After 2050 written and 2045
        /// read, 5 bytes wait, starting at slot 2045.
        /// </summary>
        public UInt32 fifo_write = 0;
        public UInt32 fifo_read = 0;

        /// <summary>
        /// Running byte totals over either link; the watchdog needs both above 100 before it acts.
        /// </summary>
        public int serial_read_num = 0;
        public int serial_write_num = 0;

        /// <summary>
        /// Drains every byte available at entry into a new array, or returns an empty one; the
        /// count is taken once, so bytes the receive thread adds meanwhile wait for the next call.
        /// </summary>
        private byte[] fifo_read_data()
        {
            int i;
            int f_size = (int)(fifo_write - fifo_read);

            if (f_size > 0)
            {
                byte[] result = new byte[f_size];
                for (i = 0; i < f_size; i++)
                {
                    result[i] = udp_receive_fifo[fifo_read % fifo_length];
                    fifo_read++;
                }
                return result;
            }

            return Array.Empty<byte>();
        }
        private void fifo_write_data(byte[] data)
        {
            int i = 0;
            int f_size = (int)(fifo_write - fifo_read);
            int data_length = data.Length;
            // A packet is dropped whole only when the FIFO is already full on entry; otherwise
            // every byte of it is copied in.
            if (f_size >= fifo_length)
            {
                return;
            }

            for (i = 0; i < data_length; i++)
            {
                udp_receive_fifo[fifo_write % fifo_length] = data[i];
                fifo_write++;
            }
        }
        /// <summary>
        /// Set by motor_init; change_next_serial takes port names from its items, and
        /// show_selected_port selects one of them.
        /// </summary>
        public ComboBox comboBox;
        /// <summary>
        /// Shows the port found at slected_index in the combo box, on the box's own thread: the
        /// port search runs on a worker thread.
        /// </summary>
        public void show_selected_port()
        {
            Action select = () => comboBox.SelectedIndex = slected_index;
            if (comboBox.InvokeRequired)
                comboBox.Invoke(select);
            else
                select();
        }
        /// <summary>
        /// Stores the candidate ports and the combo box whose items name them in the same order,
        /// which change_next_serial relies on; nothing is opened here.
        /// </summary>
        public void motor_init(SerialPort[] temp_list, ComboBox comboBox_temp, int baudrate_input, int parity_input)
        {
            comboBox = comboBox_temp;

            serialPort_servor_list = temp_list;
            num_of_serial_port = temp_list.Length;
            baudrate = baudrate_input;
            parity = parity_input;
        }

        /// <summary>
        /// Watchdog loop, polled every 50 ms once start_com_judge runs it. With the flag at 1 and
        /// both byte counters above 100, one pass drops the port reference and a later pass builds
        /// a new SerialPort and reopens it with the last name, baud rate and parity. A successful
        /// open sets the flag to 0, which stops the cycle; if the open fails, the flag stays 1 and
        /// drop and reopen keep alternating.
        /// </summary>
        void thread_watch_for_get_com_status()
        {
            while (true)
            {
                if (serial_is_normal == 1 && (serial_write_num > 100) && (serial_read_num > 100))
                {
                    serial_break_num += 1;
                    Console.WriteLine("检查到串口异常");
                    // 关闭串口
                    if (serialPort_servor == null)
                    {
                        serialPort_servor = new SerialPort();
                        open_serial_sixstick(serial_name, serial_baud, serial_parity);
                    }
                    else
                    {
                        serialPort_servor = null;
                    }
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Body of the thread started by start_receive_thread: it blocks in Receive, pushes each
        /// datagram into the FIFO, and logs and carries on after errors.
        /// </summary>
        void thread_udp_receive()
        {
            while (true)
            {
                try
                {
                    // Receive overwrites remotePoint_map_client with the sender's endpoint, and
                    // the send methods use that same field, so later requests go to whichever host
                    // sent last.
                    byte[] receive_data = local_Simulate_Client.Receive(ref remotePoint_map_client);
                    fifo_write_data(receive_data);
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    // 处理UDP远端关闭异常
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    // 处理其他异常
                    Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A background thread: its loop never returns, and it must not keep the program alive.
        /// </summary>
        public void start_receive_thread()
        {
            Thread thr = new Thread(thread_udp_receive) { IsBackground = true };
            thr.Start();
        }

        /// <summary>
        /// Starts the watchdog loop on a background thread; each call starts another one.
        /// </summary>
        public void start_com_judge()
        {
            Thread thr = new Thread(thread_watch_for_get_com_status) { IsBackground = true };
            thr.Start();
        }

        /// <summary>
        /// Blocks the caller until a bind succeeds, retrying every second after any failure,
        /// including an address string that cannot be parsed, and then starts the receive thread.
        /// </summary>
        public void motor_udp_init(string local_ip_in, int local_port_in, string remote_ip_in, int remote_port_in)
        {
            while (true)
            {
                try
                {
                    local_ip = local_ip_in;
                    local_port = local_port_in;

                    remote_ip = remote_ip_in;
                    remote_port = remote_port_in;
                    // 创建本地端点，指定IP地址和端口
                    IPEndPoint localPoint = new IPEndPoint(IPAddress.Parse(local_ip), local_port);
                    // 创建一个UdpClient对象
                    local_Simulate_Client = new UdpClient(localPoint);
                    // 创建一个IPEndPoint对象，用于指定目标设备的IP地址和端口号
                    remotePoint_map_client = new IPEndPoint(IPAddress.Parse(remote_ip), remote_port);

                    // 开启线程
                    start_receive_thread();
                }
                catch
                {
                    Console.WriteLine("没有找到对应的UDP转485设备，请确认设备存在");
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Toggles the port: it opens serialPort_servor with one stop bit and the given settings
        /// when closed, and closes it when open, so serialPort_servor must already be set. The
        /// name, baud rate and parity are stored first so the watchdog can reopen with them. Parity
        /// is cast straight to the Parity enum, so 0 to 4 mean None, Odd, Even, Mark and Space.
        /// </summary>
        private void open_serial_sixstick(string name, int bandRate, int parity)
        {
            if (!serialPort_servor.IsOpen)
            {
                try
                {
                    serial_name = name;
                    serial_baud = bandRate;
                    serial_parity = parity;

                    serialPort_servor.StopBits = StopBits.One;
                    serialPort_servor.Parity = (Parity)parity;
                    serialPort_servor.PortName = name;
                    serialPort_servor.BaudRate = bandRate;
                    serialPort_servor.Open();
                    serial_is_normal = 0;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    serialPort_servor.Close();
                    serial_is_normal = -1;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Round-robin probe over the port list: each call makes the port at curent_index current
        /// and advances the index, wrapping to 0 after the last. A closed port gets one open
        /// attempt, named by the combo box item at the same index, and the call returns 1; an open
        /// port returns 0. With three ports and curent_index 2, the call works on port 2 and leaves
        /// the index at 0. An empty list returns 0 and changes nothing.
        /// </summary>
        public int change_next_serial(int id)
        {
            if (num_of_serial_port > 0)
            {
                serialPort_servor = serialPort_servor_list[curent_index];
                if (!serialPort_servor.IsOpen)
                {
                    Console.WriteLine("id " + id.ToString() + "串口: " + serialPort_servor.PortName + " baudrate=" + baudrate.ToString() + " parity=" + parity.ToString() + " 尝试");
                    slected_index = curent_index;
                    open_serial_sixstick(comboBox.Items[curent_index].ToString(), baudrate, parity);
                    curent_index += 1;
                    if (curent_index >= num_of_serial_port)
                    {
                        curent_index = 0;
                    }
                    // 1 means an open was attempted, not that it worked; the outcome shows in
                    // serial_is_normal.
                    return 1; // 异常
                }
                else
                {
                    curent_index += 1;
                    if (curent_index >= num_of_serial_port)
                    {
                        curent_index = 0;
                    }
                    return 0; // 正常
                }
            }
            return 0;
        }

        /// <summary>
        /// Succeeds only when the accumulated byte count equals target_length exactly. A shorter
        /// reply, such as a 5-byte Modbus exception frame, or one whose bytes push the count past
        /// the target, ends in a timeout. A null or closed serial port, or a read that fails,
        /// returns false without counting an error.
        /// </summary>
        private bool thread_serial_receive(int target_length)
        {
            int i;
            int temp_read;
            int temp_target_len = target_length;
            // The counter, length and buffer are fields shared by every call, so only one receive
            // may run at a time.
            time_cnt = 0;
            data_length = 0;

            if (read_data.Count > 0)
            {
                read_data.Clear();
            }

            if (temp_target_len > 0)
            {
                // The watchdog may drop the shared port meanwhile, so this receive keeps its own
                // reference.
                SerialPort port = serialPort_servor;
                // For UDP the port reference is ignored; for serial, a null port, or a closed one
                // below, falls through to return false.
                if (port != null || type == 1)
                {
                    if (type == 0) //serial
                    {
                        if (port.IsOpen)
                        {
                            do
                            {
                                // 获取串口字符个数
                                temp_read = port.BytesToRead;
                                // Counters rise before the read runs, so bytes from a read that
                                // throws are still counted.
                                serial_read_num += temp_read;
                                data_length += temp_read;

                                var temp_receive_buf = new byte[temp_read];
                                #region 读取串口数据
                                try
                                {
                                    port.Read(temp_receive_buf, 0, temp_read);
                                }
                                catch
                                {
                                    serial_is_normal = 1;
                                    Console.WriteLine("串口异常接收");
                                    try
                                    {
                                        port.Close();
                                    }
                                    catch (Exception)
                                    {
                                        serialPort_servor = null;
                                        Console.WriteLine("串口异常关闭");
                                    }
                                    // 端口已关闭：这次接收失败，不再读它
                                    return false;
                                }

                                // 把接收到的数据转移到接收缓存中
                                for (i = 0; i < temp_read; i++)
                                {
                                    read_data.Add(temp_receive_buf[i]);
                                }
                                #endregion

                                #region  判断接收的数据长度是否达到要求并提取数据
                                // Example: reading two registers expects 9 bytes; polls returning
                                // 4 and then 5 bytes bring data_length to exactly 9, and the first
                                // 9 bytes are copied out.
                                if (data_length == temp_target_len)
                                {
                                    receive_packet = new byte[temp_target_len];
                                    for (i = 0; i < temp_target_len; i++)
                                    {
                                        receive_packet[i] = read_data[i];
                                    }
                                    return true; // 串口接收成功
                                }
                                #endregion

                                #region 判断是否超时
                                // Each empty poll adds one idle tick and any bytes reset it, so
                                // the wait ends only after time_out empty polls in a row.
                                Thread.Sleep(10);
                                if (temp_read > 0)
                                {
                                    time_cnt = 0;
                                }
                                else
                                {
                                    time_cnt += 1;
                                }
                            }
                            while (time_cnt < time_out);
                            #endregion

                            #region 超时统计错误数量
                            receive_error += 1;
                            return false;
                            #endregion
                        }
                    }
                    else if (type == 1)// UDP
                    {
                        do
                        {
                            // The UDP path mirrors the serial one but draws from the FIFO, which
                            // can hold several datagrams, so bytes left from an earlier exchange
                            // also add to the count.
                            byte[] data = fifo_read_data();
                            // 获取UDP字符个数
                            temp_read = data.Length;
                            serial_read_num += temp_read;
                            data_length += temp_read;

                            #region 读取UDP数据
                            for (i = 0; i < temp_read; i++)
                            {
                                read_data.Add(data[i]);
                            }
                            #endregion

                            #region  判断接收的数据长度是否达到要求并提取数据
                            if (data_length == temp_target_len)
                            {
                                receive_packet = new byte[temp_target_len];
                                for (i = 0; i < temp_target_len; i++)
                                {
                                    receive_packet[i] = read_data[i];
                                }
                                return true; // 接收成功
                            }
                            #endregion

                            #region 判断是否超时
                            Thread.Sleep(10);
                            if (temp_read > 0)
                            {
                                time_cnt = 0;
                            }
                            else
                            {
                                time_cnt += 1;
                            }
                        }
                        while (time_cnt < time_out);
                        #endregion

                        #region 超时统计错误数量
                        receive_error += 1;
                        return false;
                        #endregion
                    }

                }
            }
            return false;
        }

        // modbus相关
        public byte[] CRCCalc(byte[] data, int length)
        {
            // Standard Modbus CRC-16 over the first length bytes only: start value 0xFFFF,
            // processed bit by bit with the reflected polynomial 0xA001.
            ushort crcValue = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crcValue ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crcValue & 1) != 0)
                        crcValue = (ushort)((crcValue >> 1) ^ 0xA001);
                    else
                        crcValue = (ushort)(crcValue >> 1);
                }
            }

            byte[] crcBytes = new byte[2];
            // Returned low byte first, the order Modbus RTU puts it on the wire, so callers copy
            // crc[0] then crc[1].
            crcBytes[1] = (byte)(crcValue >> 8);
            crcBytes[0] = (byte)(crcValue & 0xFF);

            return crcBytes;
        }

        public void save_cfg()
        {
        }

        //发送读帧
        private int send_read_packet(byte id, UInt16 start_address, UInt16 num)
        {
            var write_packet = new byte[8]; // 总长度
            write_packet[0] = id;
            write_packet[1] = 0x03; // 读取保持寄存器的功能码
            write_packet[2] = (byte)((start_address) >> 8); // 寄存器起始地址高位
            write_packet[3] = (byte)start_address;  // 寄存器起始地址低位
            write_packet[4] = (byte)((num) >> 8); // 寄存器数量高位
            write_packet[5] = (byte)num;  // 寄存器数量低位
            // The CRC covers bytes 0 to 5 only, and its two bytes must come last in the frame.
            byte[] crc = CRCCalc(write_packet, 6);
            write_packet[6] = crc[0]; // CRC校验低字节
            write_packet[7] = crc[1]; // CRC校验高字节

            // A type other than 0 or 1 sends nothing but still returns the reply length.
            if (type == 0)
            {
                SerialPort port = serialPort_servor;   // the watchdog may drop the shared port meanwhile
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        // Counted before the write, so a write that throws still adds 8 to
                        // serial_write_num.
                        serial_write_num += write_packet.Length;
                        try
                        {
                            port.Write(write_packet, 0, write_packet.Length);
                        }
                        catch (Exception)
                        {
                            serial_is_normal = 1;
                            Console.WriteLine("串口发送失败，串口异常，串口需要重新初始化");
                            try
                            {
                                port.Close();
                            }
                            catch
                            {
                                // The shared reference is dropped only when Close itself throws,
                                // after which receives find no port and the watchdog can rebuild
                                // one.
                                serialPort_servor = null;
                                Console.WriteLine("串口异常，需要初始化");
                            }
                        }
                    }
                    else
                    {
                        // A port found closed is flagged only on the change from 0, so a port
                        // already flagged or never opened is left as it is.
                        if (serial_is_normal == 0)
                        {
                            serial_is_normal = 1;
                            Console.WriteLine("串口异常，需要重新初始化");
                            try
                            {
                                port.Close();
                            }
                            catch
                            {
                                Console.WriteLine("串口关闭异常，需要重新初始化");
                            }
                        }
                    }
                }
            }
            else if (type == 1)// UDP
            {
                try
                {
                    // Goes to remotePoint_map_client; unlike the serial path, the byte count rises
                    // only after Send returns.
                    local_Simulate_Client.Send(write_packet, write_packet.Length, remotePoint_map_client);
                    serial_write_num += write_packet.Length;
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    // 处理UDP远端关闭异常
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    // 处理其他异常
                    Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);
                }
            }
            // Expected reply length for function 3: id, function and byte count (3), two bytes per
            // register, and 2 CRC bytes, so 2 registers give 9. It is returned even when nothing
            // was sent, and the caller then waits out the timeout.
            return num * 2 + 3 + 2;
        }

        //发送写帧(写单个寄存器)
        private int send_write_packet(byte id, UInt16 start_address, UInt16 value)
        {
            var write_packet = new byte[8]; // 总长度
            write_packet[0] = id;
            write_packet[1] = 0x06; // 写单个寄存器的功能码
            write_packet[2] = (byte)((start_address) >> 8); // 寄存器起始地址高位
            write_packet[3] = (byte)start_address;  // 寄存器起始地址低位
            write_packet[4] = (byte)((value) >> 8); // 寄存器数据高位
            write_packet[5] = (byte)value;  // 寄存器数据低位
            byte[] crc = CRCCalc(write_packet, 6);
            write_packet[6] = crc[0]; // CRC校验低字节
            write_packet[7] = crc[1]; // CRC校验高字节

            if (type == 0)
            {
                SerialPort port = serialPort_servor;   // the watchdog may drop the shared port meanwhile
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        serial_write_num += write_packet.Length;
                        try
                        {
                            port.Write(write_packet, 0, write_packet.Length);
                        }
                        catch
                        {
                            // Unlike the read path, a Close that throws here keeps the shared
                            // reference.
                            serial_is_normal = 1;
                            Console.WriteLine("串口异常，需要重新初始化");
                            try
                            {
                                port.Close();
                            }
                            catch
                            {
                                Console.WriteLine("串口关闭异常，需要重新初始化");
                            }
                        }
                    }
                    else
                    {
                        if (serial_is_normal == 0)
                        {
                            serial_is_normal = 1;
                            Console.WriteLine("串口异常，需要重新初始化");
                            try
                            {
                                port.Close();
                            }
                            catch
                            {
                                Console.WriteLine("串口关闭异常，需要重新初始化");
                            }
                        }
                    }
                }
            }
            else if (type == 1)// UDP
            {
                try
                {
                    local_Simulate_Client.Send(write_packet, write_packet.Length, remotePoint_map_client);
                    serial_write_num += write_packet.Length;
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    // 处理UDP远端关闭异常
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    // 处理其他异常
                    Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);
                }
            }
            // Function 6 replies by echoing the 8-byte request, so 8 is the reply length to wait
            // for.
            return write_packet.Length;
        }

        /// <summary>
        /// Returns numberOfPoints values, all zero unless ret ends true; ret is true only when
        /// exactly the expected bytes arrived and the id, function code 3, byte count and CRC all
        /// match.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints, out bool ret)
        {
            ushort[] result = new ushort[numberOfPoints];
            int target_length = send_read_packet(slaveAddress, startAddress, numberOfPoints);
            ret = thread_serial_receive(target_length);
            if (ret == true) // 正确接收
            {
                ret = false;
                // receive_packet[2] is a single byte, so this check can only match for counts up
                // to 127.
                if (receive_packet[0] == slaveAddress && receive_packet[1] == 3 && receive_packet[2] == numberOfPoints * 2)
                {
                    // The CRC is recomputed over all but the last two bytes and compared low byte
                    // first.
                    byte[] crc = CRCCalc(receive_packet, target_length - 2);
                    if (receive_packet[target_length - 2] == crc[0] && receive_packet[target_length - 1] == crc[1])
                    {
                        for (int i = 0; i < numberOfPoints; i++)
                        {
                            // Registers are big-endian: bytes 0x01 and 0x2C at offset 3 give 300.
                            result[i] = (ushort)((receive_packet[3 + 2 * i] << 8) | receive_packet[3 + 2 * i + 1]);
                        }
                        ret = true;
                    }
                    else
                    {
                        Console.WriteLine("CRC 错误: " + crc[0].ToString() + " " + crc[1].ToString() + " /" + receive_packet[target_length - 2].ToString() + " " + receive_packet[target_length - 1].ToString());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// ret becomes true once exactly 8 bytes arrive; the echo's content and CRC are not
        /// examined.
        /// </summary>
        public void WriteSingleRegisters(byte slaveAddress, ushort startAddress, ushort value, out bool ret)
        {
            int target_length = send_write_packet(slaveAddress, startAddress, value);
            ret = thread_serial_receive(target_length);
        }
    }
}
