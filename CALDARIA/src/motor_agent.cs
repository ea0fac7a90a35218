/*
 * Links a motion platform to a local simulator over loopback UDP and a named pipe. udp_init binds
 * the UDP socket and then starts three background threads: a receive loop that blocks on each
 * datagram, a once-per-second watchdog that compares receive counters, and a pipe loop that
 * reconnects and reads one line per connection. Text from both channels goes to
 * get_motor_single_string, which either parses space-separated length_target frames into the
 * length and vibration arrays or sets mode flags from keyword messages. Outgoing datagrams are
 * scaled length_data lines and, after every 1000 received datagrams, an ACK carrying
 * motor_normal_flag and the six position_int values. The arrays and flags are shared by these
 * threads and by public callers.
 */
using System;
using System.Net.Sockets;
using System.Net;

using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

using System.IO.Pipes;
using System.Text;

namespace CALDARIA
{
    internal class motor_agent
    {
        /// <summary>
        /// Only length has exactly sticks_num entries; the other arrays have 20 spare slots, which
        /// length_target needs because long pipe frames write past index 5.
        /// </summary>
        public float[] length = new float[sticks_num];
        public int[] motor_speed = new int[sticks_num + 20];

        /// <summary>
        /// Filled from words[1] to words[Length-3] of a pipe frame, so a 23-word frame writes 20
        /// values into indexes 0..19 of these 26 slots.
        /// </summary>
        public float[] length_target = new float[sticks_num + 20];


        /// <summary>
        /// After each frame this holds the absolute value capped at 100, while zhendong_target_real
        /// keeps the uncapped absolute value.
        /// </summary>
        public int[] zhendong_target = new int[sticks_num + 20];
        public int[] zhendong_target_real = new int[sticks_num + 20];
        public int[] position_int = new int[sticks_num + 20];

        public int[] position_int_crash_raw = new int[sticks_num + 20];

        public int[] zhendong_agc_target = new int[sticks_num + 20];


        /// <summary>
        /// Bound to loopback port 784 and used both for receiving and for every send.
        /// </summary>
        UdpClient local_Simulate_Client;//用于发送反馈包


        /// <summary>
        /// Used as the send destination, but Receive also takes it by ref and overwrites it with
        /// the sender of the last datagram, so later sends go to that sender.
        /// </summary>
        IPEndPoint remotePoint_map_client;
        /// <summary>
        /// Set to 1 by the watchdog when new datagrams arrive and to 0 after two quiet checks;
        /// while 0, every send also sleeps one second.
        /// </summary>
        public int motor_flag;
        public int map_send_data_num;
        public int map_client_data_num;
        public int map_client_data_num_last;
        public int cnt_for_send_ack;
        string? str_frame;


        /// <summary>
        /// Milliseconds between the frame's microsecond timestamp and local UTC time at parsing.
        /// </summary>
        public float time_delay;
        public int engine_zhendong;

        public int motor_normal_flag;

        public int crash_flag;
        public int minsize_flag;

        public int minsize_flag_by_sixstickpro;

        public int uav_mod_flag;  //uav use zhendong control flag
        public int uav_gear_mod_flag;

        public int uav_ground_mod_flag;

        public int show_gravity_form;

        /// <summary>
        /// Static initializers run before instance field initializers, so the array sizes above
        /// already see the value 6.
        /// </summary>
        private static int sticks_num = 6;
        private NamedPipeClientStream ipc_length_target;

        public void udp_init()
        {
            IPEndPoint localPoint_uav = new IPEndPoint(IPAddress.Loopback, 784);//这个是监听uav的端口

            local_Simulate_Client = new UdpClient(localPoint_uav);

            string map_client_ip = "127.0.0.1";

            remotePoint_map_client = new IPEndPoint(IPAddress.Parse(map_client_ip), 783);

            // The client is created before the threads start; the receive loop skips work while it
            // is null.
            Thread recieve = new Thread(recieve_thread) { IsBackground = true };
            recieve.Start();

            Thread thread_for_status_flag = new Thread(this.thread_for_status_flag) { IsBackground = true };
            thread_for_status_flag.Start();
            Thread thread_read_data_in_share_memory = new Thread(read_data_in_share_memory) { IsBackground = true };
            thread_read_data_in_share_memory.Start();


        }

        /// <summary>
        /// Rescales the first six entries of the caller's length array in place and sends them as
        /// one "length_data" line; all three arrays need at least six entries. For example length
        /// 800 with max minus min of 200 gives 1100 × 0.5 + 700 = 1250, truncated to an integer and
        /// then held within 600..2300.
        /// </summary>
        public void send_motor_length_data(float[] length, double[] min_length, double[] max_length)
        {
            string data;

            for (int i = 0; i < sticks_num; i++)
            {

                length[i] = (int)(1100.0f * ((length[i] - 700.0f) / (max_length[i] - min_length[i])) + 700.0f);
                if (length[i] > 2300.0f)
                {
                    length[i] = 2300.0f;
                }
                if (length[i] < 600.0f)
                {
                    length[i] = 600.0f;
                }


            }
            //do remap


            data = "length_data " + ((int)length[0]).ToString() + " " + ((int)length[1]).ToString() + " " + ((int)length[2]).ToString() + " " + ((int)length[3]).ToString() + " " + ((int)length[4]).ToString() + " " + ((int)length[5]).ToString();
            send_motor_single_length_data(data);
        }



        /// <summary>
        /// On success the send is counted only while motor_flag is 1; otherwise the call sleeps one
        /// second, which slows any caller loop while the link is idle. On a failure it lowers the
        /// counter and sleeps one second, with error code 10051 getting its own message.
        /// </summary>
        public void send_motor_single_length_data(string data)
        {
            try
            {
                byte[] sendBytes = Encoding.Default.GetBytes(data);//将该字符串进行字符编码，然后转换为数组


                local_Simulate_Client.Send(sendBytes, sendBytes.Length, remotePoint_map_client);


                if (motor_flag == 1)
                    map_send_data_num++;
                else
                    Thread.Sleep(1000);
            }
            catch (SocketException ex) when (ex.ErrorCode == 10051)
            {
                map_send_data_num--;
                Thread.Sleep(1000);

                Console.WriteLine("远端链接已关闭或者无法到达。");

            }
            catch (Exception ex)
            {

                map_send_data_num--;
                Thread.Sleep(1000);

                Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);

            }
        }



        /// <summary>
        /// Receive blocks until a datagram arrives, so the 1 ms sleep only spaces out back-to-back
        /// datagrams.
        /// </summary>
        void recieve_thread()
        {
            while (true)
            {
                uhat_Tick_motor_receive();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Each second compares the receive count with the last value seen; two checks in a row
        /// without growth zero the first six vibration and agc targets and clear motor_flag, so the
        /// platform stops about two seconds after datagrams stop.
        /// </summary>
        void thread_for_status_flag()
        {
            int no_receive_time = 0;//if we dont recieve d30a we ,flag will be closed,motor will be stoped
            int max_no_receive_time = 2;
            while (true)
            {

                if (map_client_data_num > map_client_data_num_last)
                {
                    no_receive_time = 0;

                    motor_flag = 1;
                    map_client_data_num_last = map_client_data_num;
                }
                else
                {
                    no_receive_time++;

                }

                if (no_receive_time >= max_no_receive_time)
                {
                    zhendong_target[0] = 0;
                    zhendong_target[1] = 0;
                    zhendong_target[2] = 0;
                    zhendong_target[3] = 0;
                    zhendong_target[4] = 0;
                    zhendong_target[5] = 0;


                    zhendong_agc_target[0] = 0;
                    zhendong_agc_target[1] = 0;
                    zhendong_agc_target[2] = 0;
                    zhendong_agc_target[3] = 0;
                    zhendong_agc_target[4] = 0;
                    zhendong_agc_target[5] = 0;




                    motor_flag = 0;
                }

                Thread.Sleep(1000);

            }
        }
        /// <summary>
        /// Any parse failure, including null, yields 0. float.Parse follows the current culture's
        /// number format.
        /// </summary>
        private float ParseFloat(string? oText)
        {
            try
            {
                return float.Parse(oText);
            }
            catch
            {
                return 0;
            }
        }
        private int ParseInt(string? oText)
        {
            try
            {
                return Convert.ToInt32(oText);
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// type 0 is UDP and type 1 is the pipe. Text containing a space is treated as a frame and
        /// accepted only from the pipe, so a spaced UDP datagram changes nothing. Text without a
        /// space is checked against the keywords from either source.
        /// </summary>
        public void get_motor_single_string(string? data, int type) //type 0: idbased  type 1:pipe
        {
            if (data == null)
            {
                return;
            }
            if (data.Contains(' '))
            {
                string[] words = data.Split(' ');

                if ((words.Length >= 8) && (words[0].Contains("length_target")) && (type == 1))
                {

                    if (words.Length >= 8)
                    {
                        // A frame of n words fills length_target[0..n-4]. For example a 10-word
                        // frame writes words 1..7, and word 8 is never read.
                        for (int i = 1; i < words.Length - 2; i++)
                        {
                            length_target[i - 1] = ParseFloat(words[i]);
                        }

                    }
                    // Word 9 is the base vibration. With 10 words it is copied to all six sticks.
                    if (words.Length == 10)
                    {
                        zhendong_target[0] = ParseInt(words[9]);
                        zhendong_target[1] = ParseInt(words[9]);
                        zhendong_target[2] = ParseInt(words[9]);
                        zhendong_target[3] = ParseInt(words[9]);
                        zhendong_target[4] = ParseInt(words[9]);
                        zhendong_target[5] = ParseInt(words[9]);


                    }
                    // With 16 words, words 10..15 are integer offsets added to the base, one per
                    // stick.
                    if (words.Length == 16)
                    {

                        zhendong_target[0] = ParseInt(words[9]) + ParseInt(words[10]);
                        zhendong_target[1] = ParseInt(words[9]) + ParseInt(words[11]);
                        zhendong_target[2] = ParseInt(words[9]) + ParseInt(words[12]);
                        zhendong_target[3] = ParseInt(words[9]) + ParseInt(words[13]);
                        zhendong_target[4] = ParseInt(words[9]) + ParseInt(words[14]);
                        zhendong_target[5] = ParseInt(words[9]) + ParseInt(words[15]);




                    }
                    // With 17 words the offsets are parsed as floats and truncated. If one fails,
                    // the sticks before it keep their new values and the rest keep their old ones.
                    if (words.Length == 17)
                    {
                        try
                        {
                            zhendong_target[0] = ParseInt(words[9]) + (int)float.Parse(words[10]);
                            zhendong_target[1] = ParseInt(words[9]) + (int)float.Parse(words[11]);
                            zhendong_target[2] = ParseInt(words[9]) + (int)float.Parse(words[12]);
                            zhendong_target[3] = ParseInt(words[9]) + (int)float.Parse(words[13]);
                            zhendong_target[4] = ParseInt(words[9]) + (int)float.Parse(words[14]);
                            zhendong_target[5] = ParseInt(words[9]) + (int)float.Parse(words[15]);

                        }
                        catch
                        {

                        }

                        // Ticks are 100 ns, so dividing by 10 gives microseconds since 1970. A
                        // stamp of 1,000,480,000 read at 1,000,500,000 gives a time_delay of 20
                        // ms. An unparsable stamp throws out of this method to the caller's catch.
                        Int64 rtn_int64_gettime = (DateTime.UtcNow - new System.DateTime(1970, 1, 1)).Ticks / 10; //UTC时间到1970年1月1日0时0分0秒的微秒数
                        Int64 rtn_int64_deal_time = Int64.Parse(words[16]);
                        time_delay = (rtn_int64_gettime - rtn_int64_deal_time) / 1000.0f;

                    }
                    // With 23 words, words 10..15 are offsets, 16..21 are agc targets and 22 is
                    // the timestamp.
                    if (words.Length == 23)//add agc, double wing
                    {
                        try
                        {
                            zhendong_target[0] = ParseInt(words[9]) + (int)float.Parse(words[10]);
                            zhendong_target[1] = ParseInt(words[9]) + (int)float.Parse(words[11]);
                            zhendong_target[2] = ParseInt(words[9]) + (int)float.Parse(words[12]);
                            zhendong_target[3] = ParseInt(words[9]) + (int)float.Parse(words[13]);
                            zhendong_target[4] = ParseInt(words[9]) + (int)float.Parse(words[14]);
                            zhendong_target[5] = ParseInt(words[9]) + (int)float.Parse(words[15]);
                            // Taken before the clamp below, so it can be negative or beyond 100.
                            engine_zhendong = zhendong_target[0] - zhendong_target[2];//if the left and right are unbalaced,the vechile will yaw



                            zhendong_agc_target[0] = (int)float.Parse(words[16]);
                            zhendong_agc_target[1] = (int)float.Parse(words[17]);
                            zhendong_agc_target[2] = (int)float.Parse(words[18]);
                            zhendong_agc_target[3] = (int)float.Parse(words[19]);
                            zhendong_agc_target[4] = (int)float.Parse(words[20]);
                            zhendong_agc_target[5] = (int)float.Parse(words[21]);



                        }
                        catch
                        {

                        }

                        Int64 rtn_int64_gettime = (DateTime.UtcNow - new System.DateTime(1970, 1, 1)).Ticks / 10; //UTC时间到1970年1月1日0时0分0秒的微秒数
                        Int64 rtn_int64_deal_time = Int64.Parse(words[22]);
                        time_delay = (rtn_int64_gettime - rtn_int64_deal_time) / 1000.0f;

                    }
                    // Runs for every accepted frame, including 8-word frames that leave the
                    // vibration values unchanged. For example -130 becomes 130 in
                    // zhendong_target_real and 100 in zhendong_target.
                    for (int i = 0; i < sticks_num; i++)
                    {
                        zhendong_target_real[i] = Math.Abs(zhendong_target[i]);
                        if (zhendong_target[i] < 0)
                        {
                            zhendong_target[i] = Math.Abs(zhendong_target[i]);
                        }
                        if (zhendong_target[i] >= 100)
                        {
                            zhendong_target[i] = 100;
                        }
                    }
                }


            }
            else
            {
                // Only the first matching keyword in this order takes effect. Each flag keeps its
                // value until another keyword changes it, and nothing here clears
                // show_gravity_form.
                if (data.Contains("MINSIZE"))
                {
                    minsize_flag = 1;

                    minsize_flag_by_sixstickpro = 1;
                }
                else if (data.Contains("MIDSIZE"))
                {
                    minsize_flag = 2;
                    minsize_flag_by_sixstickpro = 0;

                }
                else if (data.Contains("UAV_FLAG"))//fly part
                {
                    uav_mod_flag = 1;
                    uav_ground_mod_flag = 0;

                }
                else if (data.Contains("CAR_FLAG"))//car normal part
                {

                    uav_mod_flag = 0;
                    uav_ground_mod_flag = 0;

                }
                else if (data.Contains("UAV_GROUND_FLAG"))
                {
                    uav_mod_flag = 0;
                    uav_ground_mod_flag = 1;
                }
                else if (data.Contains("GEAR_ON"))
                {
                    uav_gear_mod_flag = 1;

                }
                else if (data.Contains("GEAR_OFF"))
                {
                    uav_gear_mod_flag = 0;
                }
                else if (data.Contains("SHOW_GRAVITY"))
                {
                    show_gravity_form = 1;
                }

                else if (data.Contains("ZHENGDONG:"))//use zhendong as away to tell,spring,ok
                {
                    // "ZHENGDONG:40" sets all six targets to 40 with no clamping. A missing or
                    // non-numeric value gives 0, and the watchdog can later zero the targets
                    // again.
                    string[] words1 = data.Split(':');
                    if (words1.Length >= 2)
                    {
                        zhendong_target[0] = ParseInt(words1[1]);
                        zhendong_target[1] = ParseInt(words1[1]);
                        zhendong_target[2] = ParseInt(words1[1]);
                        zhendong_target[3] = ParseInt(words1[1]);
                        zhendong_target[4] = ParseInt(words1[1]);
                        zhendong_target[5] = ParseInt(words1[1]);




                    }
                }




            }

        }
        /// <summary>
        /// Opens or creates the file as a 1024-byte mapping named "ImgA" and writes the bytes at
        /// offset 0. The mapping is disposed on each call, so the data survives only in the file.
        /// Arrays over 1024 bytes fail and the error is swallowed, and empty arrays are skipped.
        /// </summary>
        public void save_data_in_share_memory(byte[] byteArray)
        {
            if (byteArray.Length != 0)
            {


                try
                {
                    // 创建或打开内存映射文件
                    using (var mmf = MemoryMappedFile.CreateFromFile(@"c:\\temp\\Target_length.bin", FileMode.OpenOrCreate, "ImgA", 1024))
                    {
                        // 创建映射视图
                        using (var accessor = mmf.CreateViewAccessor(0, 1024))
                        {
                            // 写入字节数组到内存映射文件
                            accessor.WriteArray(0, byteArray, 0, byteArray.Length);
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }


            }

        }

        void ipc_length_target_init()
        {
            // A new client is made on each pass because the StreamReader's disposal closes the
            // previous stream.
            ipc_length_target = new NamedPipeClientStream("ipc_length_target");
        }

        /// <summary>
        /// Each pass blocks in Connect until a pipe server is available, reads one line as a type 1
        /// message and closes the pipe. Any exception is swallowed and the loop connects again.
        /// </summary>
        public void read_data_in_share_memory()
        {
            while (true)
            {
                try
                {
                    ipc_length_target_init();
                    ipc_length_target.Connect();
                    using (StreamReader reader = new StreamReader(ipc_length_target))
                    {
                        string? ipc_data = reader.ReadLine();
                        if (ipc_data != null)
                            get_motor_single_string(ipc_data, 1);

                    }
                }
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1);
            }

        }

        void uhat_Tick_motor_receive()
        {
            if (local_Simulate_Client != null)
            {

                try
                {
                    // Passing the endpoint by ref replaces the send target with this datagram's
                    // sender.
                    Byte[] receiveBytes = local_Simulate_Client.Receive(ref remotePoint_map_client);



                    // Counted before the empty check, so even empty datagrams keep the watchdog
                    // satisfied.
                    map_client_data_num++;
                    if (receiveBytes.Length != 0)
                    {
                        // Incoming datagrams are decoded as UTF-8, while sends use
                        // Encoding.Default.
                        str_frame = System.Text.Encoding.UTF8.GetString(receiveBytes);
                        get_motor_single_string(str_frame, 0);

                    }


                    cnt_for_send_ack++;
                    if (cnt_for_send_ack >= 1000)
                    {

                        //ack data: pilot condition,Indicates whether we have started the cockpit, control zhendong and crash

                        cnt_for_send_ack = 0;
                        // The ACK reuses the send path, so it inherits its counting and one-second
                        // sleeps, which pause this receive loop.
                        send_motor_single_length_data("ACK " + (motor_normal_flag).ToString() + " " + position_int[0].ToString() + " " + position_int[1].ToString() + " " + position_int[2].ToString() + " " + position_int[3].ToString() + " " + position_int[4].ToString() + " " + position_int[5].ToString()); //motor_normal_flag



                    }
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    Console.WriteLine("远端链接已关闭或者无法到达。");

                }
                catch (Exception ex)
                {

                    Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);

                }
            }
        }
    }
}
