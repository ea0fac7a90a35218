using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO.MemoryMappedFiles;
using System.Net.NetworkInformation;
using System.IO.Ports;

namespace SIXSTICKPRO
{
    internal class motor_agent
    {
        /// <summary>
        /// Latest six stick lengths from a length_data frame, written by the receive thread.
        /// </summary>
        public int[] real_stick_length_src_tmp = new int[sticks_num];

        private UdpClient local_Simulate_Client;
        private IPEndPoint remotePoint_map_client;
        private IPEndPoint UNITY_SIM_client;
        private IPEndPoint other_point;

        /// <summary>
        /// 1 while controller bytes arrived within the recent status checks; cleared after two
        /// checks in a row with no new bytes.
        /// </summary>
        public int motor_flag = 0;
        /// <summary>
        /// Counts calls that found the send window full. The second such call resets the window
        /// counters.
        /// </summary>
        public int map_client_snd_num_time_out = 0;
        public int map_client_snd_num = 0;
        public int map_client_ack_num = 0;
        /// <summary>
        /// Total bytes of accepted controller frames. Only its growth matters to
        /// thread_for_status_flag.
        /// </summary>
        public int map_client_data_num = 0;
        public int map_client_data_num_last = 0;

        string str_frame;

        /// <summary>
        /// Positions from ACK frames whose second token is 6, up to 26 values in token order.
        /// </summary>
        public int[] position_int = new int[sticks_num + 20];

        /// <summary>
        /// Static, so it is set before the array sizes above are evaluated for any instance.
        /// </summary>
        static int sticks_num = 6;

        public void udp_init()
        {
            string plc_ip1 = "127.0.0.1";
            IPEndPoint localPoint = new IPEndPoint(IPAddress.Any, 783);
            local_Simulate_Client = new UdpClient(localPoint);

            UNITY_SIM_client = new IPEndPoint(IPAddress.Parse(plc_ip1), 64);

            Thread ThreadListen = new Thread(this.recieve_thread) { IsBackground = true };
            ThreadListen.Start();

            Thread ThreadCome_stick = new Thread(this.thread_for_status_flag) { IsBackground = true };
            ThreadCome_stick.Start();
        }

        public void other_point_init(string Local_ip, int port)
        {
            other_point = new IPEndPoint(IPAddress.Parse(Local_ip), port);
        }

        /// <summary>
        /// Writes the bytes at offset 0 of a 1024-byte map backed by the file on disk, so readers
        /// of that file see them. An empty array writes nothing. An array over 1024 bytes throws
        /// inside the try and is dropped like every other error.
        /// </summary>
        public void save_data_in_share_memory(byte[] byteArray)
        {
            if (byteArray.Length != 0)
            {
                try
                {
                    using (var mmf = MemoryMappedFile.CreateFromFile(@"c:\\temp\\Target_length.bin", FileMode.OpenOrCreate, "ImgA", 1024))
                    {
                        using (var accessor = mmf.CreateViewAccessor(0, 1024))
                        {
                            accessor.WriteArray(0, byteArray, 0, byteArray.Length);
                        }
                        mmf.Dispose();
                    }
                }
                catch (IOException ex)
                {
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Sends raw bytes to the address set by other_point_init.
        /// </summary>
        public void send_other_data(byte[] buffer)
        {
            try
            {
                if (local_Simulate_Client != null)
                {
                    local_Simulate_Client.Send(buffer, buffer.Length, other_point);
                }
            }
            catch (SocketException ex) when (ex.ErrorCode == 10054)
            {
                // 可以在这里输出日志或者显示调试信息
                Console.WriteLine("远端链接已关闭或者无法到达。");
            }
            catch (Exception ex)
            {
                Console.WriteLine("send_target_roll_yaw_pitch_data 发送UDP数据包时发生错误: " + ex.Message);
            }
        }

        /// <summary>
        /// The string goes out in the system default encoding, while incoming frames are decoded as
        /// UTF-8.
        /// </summary>
        public void send_target_roll_yaw_pitch_data(string data)
        {
            try
            {
                if (local_Simulate_Client != null)
                {
                    string sss = data;
                    byte[] buffer = System.Text.Encoding.Default.GetBytes(sss);
                    local_Simulate_Client.Send(buffer, buffer.Length, UNITY_SIM_client);
                }
            }
            catch (SocketException ex) when (ex.ErrorCode == 10054)
            {
                // 可以在这里输出日志或者显示调试信息
                Console.WriteLine("远端链接已关闭或者无法到达。");
            }
            catch (Exception ex)
            {
                Console.WriteLine("send_target_roll_yaw_pitch_data 发送UDP数据包时发生错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends only after a controller frame has arrived, because until then
        /// remotePoint_map_client is still the wildcard endpoint. With no ACKs coming back, the
        /// calls go: two sends, a skipped call, a skipped call that resets the counters, then two
        /// sends again.
        /// </summary>
        public void send_motor_data(string data)
        {
            try
            {
                if (map_client_data_num > 0)
                {
                    if (map_client_snd_num - map_client_ack_num < 2)
                    {
                        string sss = data;
                        byte[] buffer = System.Text.Encoding.Default.GetBytes(sss);//要放入缓存区的数据
                        local_Simulate_Client.Send(buffer, buffer.Length, remotePoint_map_client);
                        map_client_snd_num += 1;
                    }
                    else 
                    {
                        map_client_snd_num_time_out += 1;
                        if (map_client_snd_num_time_out >= 2) 
                        {
                            map_client_snd_num_time_out = 0;
                            map_client_snd_num = 0;
                            map_client_ack_num = 0;
                        }
                    }
                }
            }
            catch (SocketException ex) when (ex.ErrorCode == 10051)
            {
                // 可以在这里输出日志或者显示调试信息
                Console.WriteLine("远端链接已关闭或者无法到达。");
            }
            catch (Exception ex)
            {
                Console.WriteLine("send_motor_data 发送UDP数据包时发生错误: " + ex.Message);
            }
        }

        void recieve_thread()
        {
            while (true)
            {
                uhat_Tick_motor_receive();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Samples the byte counter once a second. New bytes set motor_flag, and two samples in a
        /// row without growth clear it, so the flag drops about two seconds after the controller
        /// goes quiet.
        /// </summary>
        void thread_for_status_flag()
        {
            int come_stick_over_time_cnt = 0;
            int come_stick_over_time = 2;
            while (true)
            {
                if (map_client_data_num > map_client_data_num_last)
                {
                    come_stick_over_time_cnt = 0;
                    motor_flag = 1;
                    map_client_data_num_last = map_client_data_num;
                }
                else 
                {
                    come_stick_over_time_cnt += 1;
                }
                if (come_stick_over_time_cnt >= come_stick_over_time)
                {
                    motor_flag = 0;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Returns 0 for text that does not convert.
        /// </summary>
        int ParseInt(string oText)
        {
            try
            {
                int value = Convert.ToInt32(oText);
                return value;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Expects a tag token containing length_data followed by six values, split on single
        /// spaces. With at least 7 tokens, the values fill the array in order, e.g. "length_data
        /// 100 200 300 400 500 600" gives 100 through 600. Extra tokens are ignored, and bad
        /// numbers become 0.
        /// </summary>
        public void get_length_for_single_string (string data)
        {
            if (data.Contains(' '))//表示是字符串
            {
                string[] dds = data.Split(' ');
                if (dds.Length >= 7)
                {
                    if (dds[0].Contains("length_data"))
                    {
                        if (dds.Length >= 7)
                        {
                            for (int i = 1; i < dds.Length && i - 1 < real_stick_length_src_tmp.Length; i++)
                            {
                                real_stick_length_src_tmp[i - 1] = ParseInt(dds[i]);
                            }
                        }
                    }
                }
            }
        }

        public void start_thread_init_for_goto_the_central() 
        {
            Thread ThreadExcite = new Thread(this.thread_init_for_goto_the_central) { IsBackground = true };
            ThreadExcite.Start();
        }

        /// <summary>
        /// Waits in 100 ms steps for motor_flag, sends MIDSIZE ten times 10 ms apart through
        /// send_motor_data, then ends. Because of the two-frame window, with no ACKs in between
        /// only 6 of the 10 go out.
        /// </summary>
        void thread_init_for_goto_the_central() 
        {
            while (true)
            {
                if (motor_flag > 0)
                {
                    for(int i = 0; i < 10; i++)
                    {
                        send_motor_data("MIDSIZE");
                        Thread.Sleep(10);
                    }
                    break;
                }
                else 
                {
                    Thread.Sleep(100);
                }
            }
        }

        void uhat_Tick_motor_receive()
        {
            // The first call only creates the wildcard endpoint. The sender of a controller frame
            // (ACK or length_data) then becomes the send target for motor data; other hosts on
            // this port are neither answered nor counted as the controller's traffic.
            if (remotePoint_map_client == null)
            {
                remotePoint_map_client = new IPEndPoint(IPAddress.Any, 0);
            }
            else if (local_Simulate_Client != null)
            {
                try
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a datagram arrives. Socket errors land in the empty catch, and
                    // the thread retries after 1 ms.
                    byte[] b = local_Simulate_Client.Receive(ref sender);//调用local_Client类收发数据方法Receive，并将接收点引用传给远程；
                    str_frame = System.Text.Encoding.UTF8.GetString(b);
                    if (!str_frame.Contains("ACK") && !str_frame.Contains("length_data"))
                    {
                        return;
                    }
                    // Each accepted frame replaces the previous target, so motor data follows the
                    // controller if its address changes.
                    remotePoint_map_client = sender;

                    // Counted before parsing, so a frame that later fails to parse still keeps
                    // motor_flag alive.
                    map_client_data_num += b.Length;
                    if (b.Length != 0)
                    {
                        // A frame containing both ACK and length_data is handled as an ACK only.
                        if (str_frame.Contains("ACK"))
                        {
                            string[] dds = str_frame.Split(new char[] { ' ' });

                            // A missing or non-numeric second token throws to the outer catch, so
                            // that ACK is not counted in map_client_ack_num.
                            int position_flag = int.Parse(dds[1]);
                            if (position_flag == 6)
                            {
                                // Example: "ACK 6 10 20 30" stores 10, 20 and 30 in
                                // position_int[0..2]. Entries beyond the frame keep their old
                                // values.
                                for (int i = 2; i < dds.Length && i - 2 < position_int.Length; i++)
                                {
                                    try
                                    {
                                        position_int[i - 2] = int.Parse(dds[i]);
                                    }
                                    catch
                                    {
                                        position_int[i - 2] = 0;
                                    }
                                }
                            }
                            // Every counted ACK frees one slot in the send window, whatever its
                            // position flag.
                            map_client_ack_num += 1;
                        }
                        else
                        {
                            get_length_for_single_string(str_frame);
                        }
                    }
                }
                catch
                {
                }

            }
        }
    }
}
