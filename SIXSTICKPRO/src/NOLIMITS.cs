/*
 * Keeps a TCP link to a telemetry server and turns its replies into motion values. Start blocks
 * its caller in an endless loop. Once a second, if no link is up, it connects and starts two
 * threads: one sends a fixed request every 30 ms and the other reads whole replies. The receive
 * thread decodes speed, a rotation quaternion and G-forces from fixed offsets. It converts the
 * quaternion to roll, pitch and yaw in degrees, eases the public angle fields halfway toward them
 * and adds a pitch term from the change in speed. Any connect, send or receive failure calls Stop,
 * which clears _isRunning so both threads end and the next pass of Start connects again.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SIXSTICKPRO
{
    class NOLIMITS
    {
        private TcpClient _client;
        private NetworkStream _stream;
        private readonly string _serverIp; // 服务器IP
        private readonly int _serverPort; // 服务器端口号

        /// <summary>
        /// Shared by Start and both worker threads. It is true from a successful connect until
        /// Stop; the send and receive loops run only while it holds, and Start connects again only
        /// once it is false.
        /// </summary>
        private volatile bool _isRunning; // 是否正在运行
        public byte Magic_Start;
        public ushort Message_Type_ID;   // 消息类型ID,固定为5
        public uint Request_ID;         // 请求ID
        public ushort Datasize;         // 数据大小
        public uint state_flags;       // 状态标位
        public uint current_rendered_frame_number; // 当前渲染帧号
        public uint view_mode;         // 视图模式
        public uint current_coaster;
        public uint coaster_style_id;
        public uint current_train;
        public uint current_car;
        public uint current_seat;
        public float speed;             // 速度
        public float speed_last;        // 上一帧速度
        public float speed_delat;       // 速度差

        public float Position_x;       // 位置坐标x
        public float Position_y;       // 位置坐标y
        public float Position_z;       // 位置坐标z

        public float Rotation_quaternion_x; // 旋转四元数x
        public float Rotation_quaternion_y; // 旋转四元数y
        public float Rotation_quaternion_z; // 旋转四元数z
        public float Rotation_quaternion_w; // 旋转四元数w

        public float G_Force_x;        // G力x
        public float G_Force_y;        // G力y
        public float G_Force_z;        // G力z

        public byte Magic_End;          // 魔术结束字
        public float roll_temp;
        public float pitch_temp;
        public float yaw_temp;
        public float roll;
        public float pitch;
        public float yaw;
        public float yaw_last;
        public float yaw_speed;
        public float height;
        /// <summary>
        /// Set to 1000 on every received reply, so another reader can count it down to detect a
        /// stale link.
        /// </summary>
        public int connect = 0;
        /// <summary>
        /// Running total of reply bytes read since construction, counting short replies as well as
        /// telemetry ones.
        /// </summary>
        public int data_cnt;

        public event Action<string> OnMessageReceived;
        public event Action<string> OnErrorOccurred;



        public NOLIMITS(string serverIp, int serverPort)
        {
            _serverIp = serverIp;
            _serverPort = serverPort;
        }

        /// <summary>
        /// Never returns, so it must be called on a thread that is allowed to block. Connect
        /// exceptions are reported through OnErrorOccurred, and the one-second sleep paces the
        /// retries.
        /// </summary>
        public void Start()
        {
            while (true)
            {
                try
                {
                    if (!_isRunning)
                    {
                        _client = new TcpClient();
                        _client.Connect(_serverIp, _serverPort);
                        _stream = _client.GetStream();
                        // Set before the threads start; otherwise their while conditions would be
                        // false at once and they would exit immediately.
                        _isRunning = true;

                        // 启动发送和接收线程
                        new Thread(SendLoop)
                        {
                            IsBackground = true
                        }.Start();
                        new Thread(ReceiveLoop)
                        {
                            IsBackground = true
                        }.Start();

                        OnMessageReceived?.Invoke($"Connected to {_serverIp}:{_serverPort}");
                    }
                }
                catch (Exception ex)
                {
                    OnErrorOccurred?.Invoke("Connection failed: " + ex.Message);
                    Stop();
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Closing the stream makes a Read or Write blocked in a worker thread fail, so that thread
        /// leaves its loop. Start, SendLoop and ReceiveLoop can each reach this for the same link.
        /// </summary>
        public void Stop()
        {
            _stream?.Close();
            _client?.Close();
            OnMessageReceived?.Invoke("Client stopped.");
            _isRunning = false;
        }

        private void SendLoop()
        {
            try
            {
                while (_isRunning)
                {
                    // A fresh 10-byte request is built on each pass; its data size of zero means
                    // the frame carries no data between its header and its end byte.
                    byte[] sendBuffer = new byte[]
                    {
                    0x4E, // Magic_Start
                    0x00, // Message_Type_ID high byte
                    0x05, // Message_Type_ID low byte
                    0x31, // Request_ID high byte
                    0x31, // Request_ID mid-high byte
                    0x31, // Request_ID mid-low byte
                    0x31, // Request_ID low byte
                    0x00, // Datasize high byte
                    0x00, // Datasize low byte
                    0x4C // Magic_End
                    };

                    _stream.Write(sendBuffer, 0, sendBuffer.Length);
                    // About 33 requests a second; replies are read on their own schedule by
                    // ReceiveLoop.
                    Thread.Sleep(30);
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke("Send error: " + ex.Message);
                Stop();
            }
        }

        /// <summary>
        /// Rounds the decoded float to two decimals: 3.14159 becomes 314.159, rounds to 314 and
        /// returns 3.14.
        /// </summary>
        static float ToFloat(byte[] data)
        {
            float f = BitConverter.ToSingle(data, 0) * 100;
            return (float)Math.Round(f) / 100;
        }

        /// <summary>
        /// Reverses the four bytes starting at start_index, so a big-endian value on the wire
        /// decodes correctly with BitConverter on a little-endian host.
        /// </summary>
        float byte_data_to_float(byte[] data, int start_index)
        {
            byte[] change_buffer = new byte[4];
            change_buffer[0] = data[start_index + 3];
            change_buffer[1] = data[start_index + 2];
            change_buffer[2] = data[start_index + 1];
            change_buffer[3] = data[start_index];

            return ToFloat(change_buffer);
        }

        /// <summary>
        /// Returns angles in degrees (atan2 or asin result divided by pi, times 180). The pitch
        /// input is clamped to [-1, 1] so that rounding cannot push Asin out of its domain. Roll is
        /// then moved 180 degrees toward zero and divided by 4: 170 becomes -10 and then -2.5, -170
        /// becomes 10 and then 2.5, and exactly 0 stays 0.
        /// </summary>
        public static void QuaternionToEuler_Convert(float x, float y, float z, float w, out float roll, out float pitch, out float yaw)
        {
            float t0 = 2.0f * (w * y + z * x);
            float t1 = 1.0f - 2.0f * (x * x + y * y);
            yaw = (float)(Math.Atan2(t0, t1) / Math.PI) * 180;

            float t2 = 2.0f * (w * x - y * z);
            t2 = Math.Clamp(t2, -1.0f, 1.0f);

            pitch = (float)(Math.Asin(t2) / Math.PI) * 180;

            float t3 = 2.0f * (w * z + x * y);
            float t4 = 1.0f - 2.0f * (y * y + z * z);
            roll = (float)(Math.Atan2(t3, t4) / Math.PI) * 180;

            if (roll > 0)
            {
                roll = roll - 180;
            }
            else if (roll < 0)
            {
                roll = roll + 180;
            }

            roll = roll / 4;
        }

        /// <summary>
        /// Moves value the fraction stp of the way toward value_target. With stp 0.5, value 0 and
        /// target 10 give 5, then 7.5 on the next call. For stp between 0 and 1 only one branch
        /// applies per call, and equal values are left unchanged.
        /// </summary>
        private void set_value(ref float value, ref float value_target, float stp)
        {
            if (value > value_target)
            {
                value = value - (value - value_target) * stp;
            }

            if (value < value_target)
            {
                value = value + (value_target - value) * stp;
            }
        }

        /// <summary>
        /// Reads one whole reply into buffer: 'N', the type and request id, the big-endian data
        /// size at 7, the data and 'L'. Returns its length, or 0 when the stream has ended.
        /// </summary>
        int ReadReply(byte[] buffer)
        {
            int have = 0;
            int size = 9;
            while (have < size)
            {
                // Read may return fewer bytes than asked for, so the loop keeps filling the rest
                // of the wanted range.
                int n = _stream.Read(buffer, have, size - have);
                if (n <= 0)
                {
                    // A zero-byte read means the peer closed the connection.
                    return 0;
                }
                have += n;
                // Only after exactly 9 header bytes have arrived is the full size known: header,
                // data and the end byte. A data size of 76 gives 86.
                if (have == 9)
                {
                    size = 10 + (buffer[7] << 8 | buffer[8]);
                }
            }
            return have;
        }

        private void ReceiveLoop()
        {
            // Large enough for the biggest reply ReadReply can ask for: 9 header bytes, up to
            // 65535 data bytes and the end byte.
            byte[] receiveBuffer = new byte[10 + ushort.MaxValue];
            try
            {
                while (_isRunning)
                {
                    // One whole reply per pass. Only a telemetry reply (86 bytes and more) holds
                    // the fields at the fixed offsets below.
                    int bytesReceived = ReadReply(receiveBuffer);
                    if (bytesReceived <= 0)
                    {
                        Stop();
                        break;
                    }
                    data_cnt += bytesReceived;
                    connect = 1000;
                    if (bytesReceived < 86)
                    {
                        continue;
                    }
                    // Offsets count from the reply start: speed at 41, the quaternion at 57 to 72
                    // and G-forces at 73 to 84. In an 86-byte reply the last float ends just
                    // before the end byte at 85.
                    speed = byte_data_to_float(receiveBuffer, 41);
                    // Change since the previous telemetry reply. On the first reply speed_last is
                    // 0, so the whole speed counts as the change.
                    speed_delat = speed - speed_last;
                    Rotation_quaternion_x = byte_data_to_float(receiveBuffer, 57);
                    Rotation_quaternion_y = byte_data_to_float(receiveBuffer, 61);
                    Rotation_quaternion_z = byte_data_to_float(receiveBuffer, 65);
                    Rotation_quaternion_w = byte_data_to_float(receiveBuffer, 69);

                    G_Force_x = byte_data_to_float(receiveBuffer, 73);
                    G_Force_y = byte_data_to_float(receiveBuffer, 77);
                    G_Force_z = byte_data_to_float(receiveBuffer, 81);

                    QuaternionToEuler_Convert(Rotation_quaternion_x, Rotation_quaternion_y, Rotation_quaternion_z, Rotation_quaternion_w, out roll_temp, out pitch_temp, out yaw_temp);

                    // Each angle moves half the remaining distance per reply, so a jump of 20
                    // degrees shows as 10, then 15, then 17.5.
                    set_value(ref roll, ref roll_temp, 0.5f);
                    set_value(ref pitch, ref pitch_temp, 0.5f);
                    set_value(ref yaw, ref yaw_temp, 0.5f);

                    // Applied after smoothing, so it acts at once: a speed gain of 0.1 between
                    // replies lowers pitch by 5.
                    pitch -= speed_delat * 50;
                    // Must come after the delta above, which needs the previous value.
                    speed_last = speed;

                    // Height takes only two values: 0 at speed 1 or below, 5 above it.
                    if (speed <= 1)
                    {
                        height = 0;
                    }
                    else
                    {
                        height = 5;
                    }
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke("Receive error: " + ex.Message);
                Stop();
            }
        }
    }
}
