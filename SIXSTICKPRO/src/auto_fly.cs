/*
 * Computes automatic flight commands for one aircraft from fence, waypoint and status data that
 * arrive in 0x55-framed byte packets. pro_byte_arry_cmd is the entry point for incoming frames: it
 * fills list_fence_real or list_mark and passes status requests to change_status, which decides
 * whether a mode may start. thread_for_auto_fly polls auto_fly_status. For the main tour or
 * return-home it runs blocking loops that call auto_fly_run_target, with 1 ms pauses, until each
 * target is within target_distance_dely_min. Position and motor_status are fields the loops only
 * read, and get_uav_report, send_list and send_status build the outgoing frames.
 */
using glasses.tripoptions;
using System;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace SIXSTICKPRO
{
    /// <summary>
    /// State is shared between the thread running thread_for_auto_fly and the caller of
    /// pro_byte_arry_cmd; only the fence lists are guarded by a lock.
    /// </summary>
    internal class auto_fly
    {
        /// <summary>
        /// Socket used by send_uav_data and send_status_ack; it must be assigned before either of
        /// them is called.
        /// </summary>
        public UdpClient local_Simulate_Client;  // 本地模拟控制端
        public IPEndPoint remotePoint_map_client;  // 远端映射控制端
        /// <summary>
        /// Current position, height and yaw. The blocking control loops re-read these on each pass
        /// and never write them, so they only change when another thread updates them.
        /// </summary>
        public double Longitude_simulate_output;  // 当前位置
        public double Latitude_simulate_output;
        public double height_simulate_output;
        /// <summary>
        /// Home position that autp_fly_run_start and autp_fly_run_go_home use for the climb, return
        /// and landing points.
        /// </summary>
        public double Longitude_home_output;  // home位置
        public double Latitude_home_output;
        public double target_distanse;
        public float yaw_simulate_output;

        /// <summary>
        /// Set by fency_fly: the distance in metres from the fence centroid to the matched vertex,
        /// and from the centroid to the aircraft.
        /// </summary>
        public double distance_fency;
        public double distance_uav;

        /// <summary>
        /// Vertex whose bearing from the centroid matched the aircraft's bearing; it is reset to 0
        /// when a new fence arrives.
        /// </summary>
        public int fency_index;

        /// <summary>
        /// Kind of the last frame handled: 0 for a fence, 1 for a main list, 3 for a status
        /// request. An id_ctrl_ack frame leaves it unchanged.
        /// </summary>
        public int ack_type;
        /// <summary>
        /// Reported motor state, 1 running and 0 stopped; this class reads it but never writes it.
        /// </summary>
        public int motor_status;
        /// <summary>
        /// Set to 1 to request a motor state change: a start in auto_fly_run_main, a stop in
        /// motor_off. It goes back to 0 once the motors run during the tour.
        /// </summary>
        public int motor_status_out_put;
        const double EarthRadius = 6371000.0; // 地球半径，米
        public double delt_uav_central_yaw;
        public double Longitude_target_output;
        public double Latitude_target_output;
        public double height_target_output;
        /// <summary>
        /// Arrival radius in metres: a target counts as reached once the 3D distance returned by
        /// auto_fly_run_target falls below 25.
        /// </summary>
        public float target_distance_dely_min = 25.0f;

        /// <summary>
        /// Control outputs written by auto_fly_run_target. The gain products are clamped to [-1,
        /// 1], and later type-specific cases overwrite them with fixed values.
        /// </summary>
        public float speed_rate_rate_auto_fly;
        public float roll_rate_rate_auto_fly;
        public float pitch_rate_rate_auto_fly;
        public float yaw_rate_rate_auto_fly;

        int target_index;

        /// <summary>
        /// Mode as a Fly_status_type value, written by change_status and by thread_for_auto_fly.
        /// </summary>
        public int auto_fly_status;
        /// <summary>
        /// Set by fency_fly: 1 near or past the fence, and 0 when the heading leads back toward the
        /// centroid.
        /// </summary>
        public int fly_ctrl_status;

        /// <summary>
        /// Tour marks received from the host. list_mark_real is the route built from them with the
        /// home legs added.
        /// </summary>
        public IList<Waypoint> list_mark  = new List<Waypoint>();
        public IList<Waypoint> list_mark_real = new List<Waypoint>();
        public IList<Waypoint> list_fence_real = new List<Waypoint>();

        /// <summary>
        /// Bearing from the centroid and distance in metres for each vertex, in the same order as
        /// list_fence_real.
        /// </summary>
        public IList<double> list_fence_delt_yaw = new List<double>();
        public IList<double> list_fence_distance = new List<double>();

        /// <summary>
        /// Fence centroid, set by get_central or replaced by an id_ctrl_ack frame; fency_fly and
        /// get_start_delt_yaw read it.
        /// </summary>
        Waypoint fence_centry = new Waypoint();

        /// <summary>
        /// Proportional gains. A 20 m height error gives 20 × 0.03 = 0.6 pitch, and errors of about
        /// 33.4 m or more saturate at 1.
        /// </summary>
        float p_height = 0.03f;
        float p_yaw = 0.03f;
        float p_longtidue = 0.003f;
        float p_latidue = 0.003f;

        /// <summary>
        /// Stage of the main tour: 0 builds the route, 1 flies it, 2 runs the final descent, 3
        /// stops the motors.
        /// </summary>
        public int auto_dly_step = 0;

        /// <summary>
        /// On the wire a Waypoint is 32 bytes: longtidue, latidue, height and Yaw as four doubles.
        /// point, index, type and name are not sent, and type selects the control rule in
        /// auto_fly_run_target.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Waypoint
        {
            public object point;
            public double longtidue;  // 保存的时候markers.Position.Lat 纬度 ， height
            public double latidue;  // 保存的时候 markers.Position.Lng 经度,   height
            public double height; // 保存的时候 markers.Position.height    , height
            public double Yaw;
            public int index;
            public int type;
            public string name;
        }

        /// <summary>
        /// Stores the spherical centroid of the list in fence_centry. Callers must pass a non-empty
        /// list, because GetCentroid throws when given no points.
        /// </summary>
        void get_central(IList<Waypoint> list)
        {
            List<GeoCoordinate> analyseLocations = new List<GeoCoordinate>();
            for (int i = 0; i < list.Count; i++)
                analyseLocations.Add(new GeoCoordinate(list[i].longtidue, list[i].latidue));
            var point = GeoCalculator.GetCentroid(analyseLocations);
            // GetCentroid hands back its two angles crossed, so Latitude holds the central
            // longitude here; this crossed assignment puts each value back into its matching
            // field.
            fence_centry.longtidue = point.Latitude;
            fence_centry.latidue = point.Longitude;
        }

        /// <summary>
        /// Returns the bearing in degrees, within [0, 360), from the first point to the second.
        /// fency_fly passes the centroid first, while auto_fly_run_target passes the aircraft
        /// first.
        /// </summary>
        public double get_yaw_delat(double target_longtidue, double target_latidue, double current_longtidue, double current_latidue)
        {
            double delat_yaw = CalculateBearing(target_longtidue, target_latidue,
                                            current_longtidue, current_latidue);
            return delat_yaw;
        }
        /// <summary>
        /// Rebuilds both lists from list_fence_real and fence_centry, so get_central must run
        /// first; an empty fence leaves both lists empty.
        /// </summary>
        void get_start_delt_yaw(IList<double> list_yaw,IList<double>list_distance)
        {
            list_yaw.Clear();
            list_distance.Clear();
            for (int i = 0; i < list_fence_real.Count; i++)
            {
                double delat_yaw = get_yaw_delat(fence_centry.longtidue, fence_centry.latidue, list_fence_real[i].longtidue, list_fence_real[i].latidue);
                list_yaw.Add(delat_yaw);
                double distance =CalculateDistance(fence_centry.longtidue, fence_centry.latidue, list_fence_real[i].longtidue, list_fence_real[i].latidue);
                list_distance.Add(distance);
                Console.WriteLine("delt_yaw["+i+"] = " + delat_yaw + " distance = "+ distance);
            }
                
        }

        /// <summary>
        /// Haversine great-circle distance in metres, with longitude given before latitude. Two
        /// points 0.001° of latitude apart give 6371000 × 0.001 × π/180 ≈ 111.2 m.
        /// </summary>
        public double CalculateDistance(double lon1, double lat1, double lon2, double lat2)
        {
            // 将度数转换为弧度
            double lat1Rad = ToRadians(lat2-lat1);
            double lon1Rad = ToRadians(lon2-lon1);

            // 计算弧度角度
            double a = Math.Sin(lat1Rad / 2) * Math.Sin(lat1Rad / 2) +
                           Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) *
                           Math.Sin(lon1Rad / 2) * Math.Sin(lon1Rad / 2);
            // c is the central angle in radians; Atan2 keeps the result stable when a is near 0 or
            // 1.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            // 计算结果
            return EarthRadius * c;
        }
        /// <summary>
        /// Applies a status request from byte 4 of a frame. auto_mode_finish is terminal and
        /// nothing leaves it. A request that its mode cannot serve is dropped and the old status is
        /// kept: the fence needs at least 3 vertices, the main tour needs at least 2 marks, and
        /// return-home is refused while the motors are stopped. The control thread only ever
        /// sees the status that was decided.
        /// </summary>
        public void change_status(byte[] data)
        {
            int old_stats = auto_fly_status;           
            if (auto_fly_status == (int)Fly_status_type.auto_mode_finish)
                return;
            // A frame too short to carry byte 4 is ignored.
            if (data == null || data.Length < 5)
                return;
            // Any other value, including one that matches no Fly_status_type, is accepted without
            // a check.
            int new_status = data[4];
            if (new_status == (int)Fly_status_type.auto_mode_fence)  // 请求进入电子围栏  转发到HOST端
            {
                if (list_fence_real.Count < 3)  // 没初始化围栏  
                {
                    new_status = old_stats;
                }
            }
            else if (new_status == (int)Fly_status_type.auto_mode_main)
            {
                if (list_mark.Count < 2)  // 没初始化自动模式  
                {
                    new_status = old_stats;
                }
            }
            else if (new_status == (int)Fly_status_type.auto_mode_low_key_safe)
            {
                if (motor_status == 0) // 飞机已经处于锁桨状态，回航任务取消
                    new_status = old_stats;
            }
            auto_fly_status = new_status;
        }
        double get_double(byte[] data, int offest)
        {
            // Reads 8 bytes in the machine's byte order, so the sender must use the same order.
            double temp = BitConverter.ToDouble(data, offest); ;
            return temp;
        }
        /// <summary>
        /// Decodes one 32-byte record; arr must hold at least 32 bytes, or BitConverter throws.
        /// </summary>
        public Waypoint Bytes2Ack(byte[] arr)
        {
            int offest = 0;
            Waypoint ack = new Waypoint();
            ack.longtidue = get_double(arr, offest);
            ack.latidue = get_double(arr, offest + 8);
            ack.height = get_double(arr, offest + 16);
            ack.Yaw = get_double(arr, offest + 24);
            Console.WriteLine("longtituade = " + ack.longtidue + " latidue = " + ack.latidue + " height = " + ack.height + " yaw = " + ack.Yaw);
            return ack;
        }


        /// <summary>
        /// Builds a 68-byte frame: a 4-byte header (0x55, command 4, count 2 little-endian), then
        /// the aircraft record and the home record of 32 bytes each. The count field holds records,
        /// not bytes.
        /// </summary>
        public byte[] get_uav_report(double longtidue, double latituade, double yaw, double height, double longtidue_home, double latituade_home)
        {
            Waypoint uav_fly_report = new Waypoint();
            uav_fly_report.longtidue = longtidue;
            uav_fly_report.latidue = latituade;
            uav_fly_report.height = height;
            uav_fly_report.Yaw = yaw;
            Waypoint uavhome_report = new Waypoint();
            uavhome_report.longtidue = longtidue_home;
            uavhome_report.latidue = latituade_home;
            uavhome_report.height = 0;
            uavhome_report.Yaw = 0;

            byte[] temp1 = Ack2Bytes(uav_fly_report);
            byte[] temp2 = Ack2Bytes(uavhome_report);

            byte[] real = new byte[temp1.Length + temp2.Length + 4];
            byte head = 0x55; // 55
            byte cdm = 4; //4
            ushort len = 2;
            real[0] = head;
            real[1] = cdm;
            real[2] = (byte)(len & 0xFF);
            real[3] = (byte)((len >> 8) & 0xFF);
            int i = 4;
            Array.Copy(temp1, 0, real, i, temp1.Length);
            i += temp1.Length;
            Array.Copy(temp2, 0, real, 4 + temp1.Length, temp2.Length);
            return real;
        }
        /// <summary>
        /// Inverse of Bytes2Ack: writes the four doubles at offsets 0, 8, 16 and 24.
        /// </summary>
        public byte[] Ack2Bytes(Waypoint ack)
        {
            byte[] payload = new byte[32];
            byte[] temp_longtituade = BitConverter.GetBytes(ack.longtidue);
            byte[] temp_latituade = BitConverter.GetBytes(ack.latidue); ;
            byte[] temp_height = BitConverter.GetBytes(ack.height); ;
            byte[] temp_yaw = BitConverter.GetBytes(ack.Yaw);

            Array.Copy(temp_longtituade, 0, payload, 0, temp_longtituade.Length);
            Array.Copy(temp_latituade, 0, payload, 8, temp_longtituade.Length);
            Array.Copy(temp_height, 0, payload, 16, temp_longtituade.Length);
            Array.Copy(temp_yaw, 0, payload, 24, temp_longtituade.Length);

            return payload;
        }
        /// <summary>
        /// Decodes num records that follow the 4-byte header and leaves the last one in temp_mark.
        /// If the frame length is not exactly 4 + 32 × num, temp_mark is left unchanged.
        /// </summary>
        void get_list_form_byte(ref Waypoint temp_mark, int num, byte[] payload, int offest)
        {
            int len_per = 32;
            int len = num * len_per + 4;
            int j = 0;
            if (len == payload.Length)
            {
                for (int i = 0; i < num; i++)
                {
                    byte[] temp_byte = new byte[len_per];
                    for (int k = 0; k < len_per; k++)
                        temp_byte[k] = payload[offest + j++];
                    temp_mark = Bytes2Ack(temp_byte);
                }
            }
        }
        /// <summary>
        /// Same length check as above; num 3, for example, needs a 100-byte frame. On a mismatch
        /// the list has already been cleared, so it ends up empty.
        /// </summary>
        void get_list_form_byte_arry(IList<Waypoint> list, int num, byte[] payload, int offest)
        {
            list.Clear();
            int len_per = 32;
            int len = num * len_per + 4;
            int j = 0;
            if (len == payload.Length)
            {
                for (int i = 0; i < num; i++)
                {
                    byte[] temp_byte = new byte[len_per];
                    for (int k = 0; k < len_per; k++)
                        temp_byte[k] = payload[offest + j++];
                    Waypoint m_temp = Bytes2Ack(temp_byte);
                    list.Add(m_temp);
                }
            }
        }
        /// <summary>
        /// Encodes a list as a frame with the record count in bytes 2–3; 5 waypoints make a
        /// 164-byte frame.
        /// </summary>
        public byte[] send_list(byte cmd_index, IList<Waypoint> list_mark)
        {
            Waypoint ack;
            int per_len = 32;
            int num = list_mark.Count;
            byte[] out_bytes = new byte[4 + per_len* num]; ;
            byte head = 0x55;
            out_bytes[0] = head;
            out_bytes[1] = cmd_index;
            out_bytes[2] = (byte)(num & 0xff);
            out_bytes[3] = (byte)((num >> 8) & 0xff);
            int j = 4;
            for(int i = 0;i < num; i++)
            {
                ack = list_mark[i];
                byte[] temp = Ack2Bytes(ack);
                for(int m =0;m < temp.Length; m++)
                {
                    out_bytes[j] = temp[m];
                    j++;
                }    
            }
            return out_bytes;
        }

        /// <summary>
        /// Sends one datagram to remotePoint_map_client. Failures, including a null client, are
        /// logged and swallowed.
        /// </summary>
        public void send_uav_data(byte[] buffer)
        {
            
            try
            {
                local_Simulate_Client.Send(buffer, buffer.Length, remotePoint_map_client);
            }
            catch (SocketException ex) when (ex.ErrorCode == 10051)  // WSAENETUNREACH
            {
                Console.WriteLine("远端链接已关闭或者无法到达。");
            }
            catch (Exception ex)
            {
                // 处理其他类型的异常
                Console.WriteLine("send_uav_data 发送UDP数据包时发生错误: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the 5-byte status frame: 0x55, command 3, length 1, then the status byte.
        /// </summary>
        public byte[] send_status(byte status)
        {

            byte[] sendbytes = new byte[5];
            byte head = 0x55; // 表示扫描机当前的状态
            byte cmd_type = 3; // 状态类型
            ushort len = 1;    // 长度

            sendbytes[0] = head;
            sendbytes[1] = cmd_type;
            sendbytes[2] = (byte)(len & 0xff);
            sendbytes[3] = (byte)((len >> 8) & 0xff);
            sendbytes[4] = status;
            return sendbytes;
        }

        /// <summary>
        /// Replies with the current status only when a remote endpoint is known and is not the
        /// any-address. Socket errors are not caught here.
        /// </summary>
        void send_status_ack()
        {
            if (remotePoint_map_client != null && remotePoint_map_client.Address.ToString() != "0.0.0.0")
            {
                byte[] send_bytes = send_status((byte)auto_fly_status);
                local_Simulate_Client.Send(send_bytes, send_bytes.Length, remotePoint_map_client);
            }
        }

        // 将角度转换为弧度
        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        // 将弧度转换为角度
        private static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        // 计算两个经纬度点之间的方位角（偏航角）
        public static double CalculateBearing(double lon1, double lat1, double lon2, double lat2)
        {
            // 将经纬度转换为弧度
            double lon1Rad = ToRadians(lon2 - lon1);
            double lat2Rad = ToRadians(lat2);

            // 计算 y 和 x
            double y = Math.Sin(lon1Rad) * Math.Cos(lat2Rad);
            // y and x are the east and north components of the initial direction from point 1 to
            // point 2.
            double x = Math.Cos(ToRadians(lat1)) * Math.Sin(lat2Rad) -
                       Math.Sin(ToRadians(lat1)) * Math.Cos(lat2Rad) * Math.Cos(lon1Rad);

            // 计算方位角
            double bearing = Math.Atan2(y, x);

            // 将方位角转换为度数并调整到0到360度的范围内
            bearing = (ToDegrees(bearing) + 360) % 360;

            return  bearing;
        }

        // 将角度转换为弧度
        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        // 将弧度转换为角度
        public static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        // 根据方向和距离移动经纬度
        public void MoveCoordinate(ref double lon, ref double lat, double direction, double distance)
        {
            // 将方向角转换为弧度
            double directionRadians = DegreesToRadians(direction);

            // 计算距离对应的角度
            double angularDistance = distance / EarthRadius;

            // 将纬度和经度转换为弧度
            double latRadians = DegreesToRadians(lat);
            double lonRadians = DegreesToRadians(lon);

            // 计算移动后的纬度
            double newLatRadians = Math.Asin(Math.Sin(latRadians) * Math.Cos(angularDistance) +
                                             Math.Cos(latRadians) * Math.Sin(angularDistance) * Math.Cos(directionRadians));

            // 计算移动后的经度
            double newLonRadians = lonRadians + Math.Atan2(Math.Sin(directionRadians) * Math.Sin(angularDistance) * Math.Cos(latRadians),
                                                          Math.Cos(angularDistance) - Math.Sin(latRadians) * Math.Sin(newLatRadians));

            // 将结果转换为度
            lat = RadiansToDegrees(newLatRadians);
            lon = RadiansToDegrees(newLonRadians);
        }

        /// <summary>
        /// Judges where the aircraft sits relative to the fence by treating each vertex as a radius
        /// along its bearing from the centroid.
        /// </summary>
        void fency_fly()
        {
            // The fence lists are rebuilt on the UDP thread, so they are read under their lock.
            lock (list_fence_real)
            {
                if (list_fence_real.Count > 0 && list_fence_delt_yaw.Count > 0 && list_fence_real.Count == list_fence_delt_yaw.Count)
                {
                    delt_uav_central_yaw = get_yaw_delat(fence_centry.longtidue, fence_centry.latidue,
                                                              Longitude_simulate_output, Latitude_simulate_output);
                    int num = list_fence_delt_yaw.Count;

                    // Picks the first vertex whose bearing from the centroid is within 2° of the
                    // aircraft's. The difference is not wrapped at 360, and if no vertex matches,
                    // fency_index keeps its previous value.
                    for (int j = 0; j < num; j++)
                    {
                        if (Math.Abs(delt_uav_central_yaw - list_fence_delt_yaw[j]) < 2)
                        {
                            fency_index = j;
                            break;
                        }
                    }
                    distance_fency = list_fence_distance[fency_index];
                    distance_uav = CalculateDistance(fence_centry.longtidue, fence_centry.latidue,
                                                         Longitude_simulate_output, Latitude_simulate_output);
                    double longtidue = Longitude_simulate_output;
                    double latituade = Latitude_simulate_output;
                    // Projects the aircraft 10 m ahead along its current yaw to see whether that
                    // heading brings it closer to the centroid.
                    MoveCoordinate(ref longtidue, ref latituade, yaw_simulate_output,10);
                    double distance_move_uav = CalculateDistance(fence_centry.longtidue, fence_centry.latidue,
                                                         longtidue, latituade);

                    // This local hides the field of the same name, which keeps its old value. With
                    // a vertex radius of 200 m and the aircraft 170 m out, the result is 30 m,
                    // inside the 50 m band, so the flag becomes 1.
                    double target_distanse = distance_fency - distance_uav;
                    double  distance_move_distance = distance_fency - distance_move_uav;

                    if(target_distanse<50 &&  target_distanse>0) // 需要下一个点
                    {
                        fly_ctrl_status = 1;
                    }
                    else if(target_distanse<0) // 已经飞到下一个点，要开始微调
                    {
                        fly_ctrl_status = 1;
                    }
                    // The test passes only when the projected point is closer to the centroid, and
                    // then the flag is cleared: with the aircraft at 170 m and the projection at
                    // 165 m, 35 > 30 gives 0. Otherwise, at exactly 0 or at 50 m or more, the
                    // earlier flag value stays.
                    if(distance_move_distance > target_distanse)
                    {
                        fly_ctrl_status=0;
                    }
                }
            }
        }
        /// <summary>
        /// Runs forever, with a 1 ms pause between passes. The main tour advances a stage per pass
        /// until it has asked for the motors to stop and they are off; return-home runs to its end
        /// in one call. Both then set auto_mode_finish, which change_status will not leave.
        /// </summary>
        public void thread_for_auto_fly()
        {
            while (true)
            {
                if (auto_fly_status == (int)Fly_status_type.auto_mode_fence)
                {
                    fency_fly();
                }
                else if (auto_fly_status == (int)Fly_status_type.auto_mode_main)
                {
                    // Step 3 with the motors stopped ends the tour.
                    if (auto_dly_step == 3 && motor_status == 0)
                        auto_fly_status = (int)Fly_status_type.auto_mode_finish;
                    else
                        auto_fly_run_main();
                }
                else if (auto_fly_status == (int)Fly_status_type.auto_mode_low_key_safe)
                {
                    // Returns only after the final descent has finished and motor_status reads 0.
                    autp_fly_run_go_home();
                    auto_fly_status = (int)Fly_status_type.auto_mode_finish;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Advances auto_dly_step by one stage per call, and each stage starts only while the mode
        /// is still auto_mode_main. Stages 0–2 run a blocking routine before the step moves on.
        /// </summary>
        void auto_fly_run_main()
        {
            if (motor_status == 0) // 飞机没有起桨，请求起桨
            {
                // If the motors are off at any stage, the tour restarts from step 0 and a start is
                // requested; motor_status must become 1 from outside before the tour goes on.
                auto_dly_step = 0;
                motor_status_out_put = 1;
                Console.WriteLine("飞机没有起桨，请求起桨");
                return;
            }
            else
            {
                motor_status_out_put = 0;
                if (auto_dly_step == 0) // 初始化航点完成，启动到第一个航点，第一个是起点课下一个航点2，3
                {
                    if (auto_fly_status == (int)Fly_status_type.auto_mode_main)
                    {
                        autp_fly_run_start();
                        auto_dly_step = 1;
                    }
                    return;
                }
                else if (auto_dly_step == 1) // 开始自动巡检
                {
                    if (auto_fly_status == (int)Fly_status_type.auto_mode_main)
                    {
                        autp_fly_run_normal();
                        auto_dly_step = 2;
                    }
                    return;
                }
                else if (auto_dly_step == 2) // 自动巡检后降落巡检的起点重复第4个航点，做技道
                {
                    if (auto_fly_status == (int)Fly_status_type.auto_mode_main)
                    {
                        auto_fly_run_end();
                        auto_dly_step = 3;
                    }
                    return;
                }
                else if (auto_dly_step == 3)// 自动巡检技道后检测
                {
                    if (auto_fly_status == (int)Fly_status_type.auto_mode_main)
                    {
                        // Repeats on every pass until motor_status reads 0, which lets
                        // thread_for_auto_fly finish the tour.
                        motor_off();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Requests a stop only while the motors run; with the motors stopped it changes nothing.
        /// </summary>
        void motor_off()
        {
            if (motor_status == 1) // 飞机没有停桨，请求停桨
            {
                motor_status_out_put = 1;
                Console.WriteLine("飞机没有停桨，请求停桨");
                return;
            }
        }
        /// <summary>
        /// Descends in place. The target is the current position at height 0, so the returned
        /// distance equals the current height, and type 4 first turns the aircraft to north. At 60
        /// m the loop continues, and at 24 m it stops.
        /// </summary>
        void auto_fly_run_end() // 巡检后返航需要对齐  然后一直降落
        {
            while (true)
            {
                double target_distanse = auto_fly_run_target(0, 1, 4, Longitude_simulate_output,
                                                 Latitude_simulate_output, 0,
                                                 "auto_fly_run_end",
                                                 Longitude_simulate_output,
                                                 Latitude_simulate_output,
                                                 height_simulate_output,
                                                 yaw_simulate_output);
                if (target_distanse < target_distance_dely_min || auto_fly_status != (int)Fly_status_type.auto_mode_main)
                {
                    break;
                }
                Thread.Sleep(1);
            }


        }
        /// <summary>
        /// Appends to list_mark_real, in order: home at the first mark's height (type 1), every
        /// mark (type 2), the first mark again, home at that height (type 3), and home at height 0
        /// (type 4). Three marks give seven entries.
        /// </summary>
        void autp_fly_run_start()
        {
            Waypoint temp = new Waypoint();
            temp.height = list_mark[0].height;
            temp.longtidue = Longitude_home_output;
            temp.latidue = Latitude_home_output;
            temp.type = 1;
            list_mark_real.Add(temp);

            Waypoint temp1 = new Waypoint();
            temp1.height = list_mark[0].height;
            temp1.longtidue = Longitude_home_output;
            temp1.latidue = Latitude_home_output;
            temp1.type = 3;
            Waypoint temp2 = new Waypoint();
            temp2.height = 0;
            temp2.longtidue = Longitude_home_output;
            temp2.latidue = Latitude_home_output;
            temp2.type = 4;
            for (int i = 0; i < list_mark.Count; i++)
            {
                list_mark[i].type = 2;                  // 中间点时的类型
                list_mark_real.Add(list_mark[i]);
            }
            // The same object as the loop's first entry, so it also has type 2.
            list_mark_real.Add(list_mark[0]);
            list_mark_real.Add(temp1);
            list_mark_real.Add(temp2);
        }

        /// <summary>
        /// Flies each entry in order and moves on once it is within 25 m in 3D or the mode leaves
        /// auto_mode_main. It then descends in place as auto_fly_run_end does.
        /// </summary>
        void autp_fly_run_normal()
        {
            for (int i = 0; i < list_mark_real.Count; i++)
            {
                list_mark_real[i].name = "normal_" + i + " ";
                double target_distanse = auto_fly_run_target(i, list_mark_real.Count,
                                                  list_mark_real[i].type,
                                                  list_mark_real[i].longtidue,
                                                  list_mark_real[i].latidue,
                                                  list_mark_real[i].height,
                                                  list_mark_real[i].name,
                                                  Longitude_simulate_output,
                                                  Latitude_simulate_output,
                                                  height_simulate_output,
                                                  yaw_simulate_output);
                // Uses >=, while autp_fly_run_go_home uses >; the two differ only at exactly 25 m.
                while (target_distanse >= target_distance_dely_min && auto_fly_status == (int)Fly_status_type.auto_mode_main)
                {
                    Thread.Sleep(1);
                    target_distanse = auto_fly_run_target(i, list_mark_real.Count,
                                                  list_mark_real[i].type,
                                                  list_mark_real[i].longtidue,
                                                  list_mark_real[i].latidue,
                                                  list_mark_real[i].height,
                                                  list_mark_real[i].name,
                                                  Longitude_simulate_output,
                                                  Latitude_simulate_output,
                                                  height_simulate_output,
                                                  yaw_simulate_output);
                }
            }
            while (true)
            {
                double target_distanse = auto_fly_run_target(0, 1, 4, Longitude_simulate_output,
                                                 Latitude_simulate_output, 0,
                                                 "autp_fly_run_normal next",
                                                 Longitude_simulate_output,
                                                 Latitude_simulate_output,
                                                 height_simulate_output,
                                                 yaw_simulate_output);
                if (target_distanse < target_distance_dely_min || auto_fly_status != (int)Fly_status_type.auto_mode_main)
                {
                    break;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Return-home route: home at 120 m at full speed (type 3), then home at 0 m (type 4). Each
        /// leg ends early if the mode leaves auto_mode_low_key_safe.
        /// </summary>
        void autp_fly_run_go_home()
        {
            IList<Waypoint> go_home_list = new List<Waypoint>();
            Waypoint temp2 = new Waypoint();
            temp2.height = 120;
            temp2.longtidue = Longitude_home_output;
            temp2.latidue = Latitude_home_output;
            temp2.name = "home_end ";
            temp2.type = 3;
            Waypoint temp3 = new Waypoint();
            temp3.height = 0;
            temp3.longtidue = Longitude_home_output;
            temp3.latidue = Latitude_home_output;
            temp3.name = "home_down ";
            temp3.type = 4;
            go_home_list.Add(temp2);
            go_home_list.Add(temp3);
            for (int i = 0; i < go_home_list.Count; i++)
            {
                double target_distanse = auto_fly_run_target(i, go_home_list.Count, go_home_list[i].type,
                                                             go_home_list[i].longtidue, go_home_list[i].latidue,
                                                             go_home_list[i].height, go_home_list[i].name,
                                                  Longitude_simulate_output,
                                                  Latitude_simulate_output,
                                                  height_simulate_output,
                                                  yaw_simulate_output);
                while (target_distanse > target_distance_dely_min && auto_fly_status == (int)Fly_status_type.auto_mode_low_key_safe)
                {
                    Thread.Sleep(1);
                    target_distanse = auto_fly_run_target(i, go_home_list.Count, go_home_list[i].type,
                                                 go_home_list[i].longtidue, go_home_list[i].latidue,
                                                 go_home_list[i].height, go_home_list[i].name,
                                                  Longitude_simulate_output,
                                                  Latitude_simulate_output,
                                                  height_simulate_output,
                                                  yaw_simulate_output);
                }
            }
            // This descent loop checks no mode, so it runs until the height is at most 25 m and
            // then waits for the motors to report stopped.
            while (true)
            {
                double target_distanse = auto_fly_run_target(0, 1, 4, Longitude_simulate_output,
                                                 Latitude_simulate_output, 0,
                                                  "autp_fly_run_go_home next",
                                                  Longitude_simulate_output,
                                                  Latitude_simulate_output,
                                                  height_simulate_output,
                                                  yaw_simulate_output);
                if (target_distanse <= target_distance_dely_min)
                {
                    // Busy-waits without sleeping until motor_status is cleared from outside.
                    while (motor_status == 1)
                        motor_off();
                    break;
                }
                Thread.Sleep(1);
            }
        }


        /// <summary>
        /// Signed shortest turn from cur to next in degrees, positive clockwise. cur 350 with next
        /// 10 gives 360 − 340 = 20, and cur 10 with next 350 gives 340 − 360 = −20. A 180° gap
        /// gives −180 or 180 depending on which value is larger.
        /// </summary>
        public double get_delt_direction(double next, double cur)
        {
            if (next > cur)
            {
                if (next - cur < 180)
                    return next - cur;
                else
                    return next - cur - 360;
            }
            else if (cur > next)
            {
                if (cur - next < 180)
                    return next - cur;
                else
                    return 360 - (cur - next);
            }
            else 
                return 0;
        }

        /// <summary>
        /// Adds 360 once to a negative angle, so -90 becomes 270.
        /// </summary>
        double get_delt_yaw(double target_yaw,double current_yaw)
        {
            if(target_yaw < 0)
                target_yaw = 360 + target_yaw;
            if (current_yaw < 0)
                current_yaw = 360 + current_yaw;
            return get_delt_direction(target_yaw, current_yaw);
        }
        /// <summary>
        /// Sets the four control outputs for one target and returns the 3D distance to it. The
        /// position parameters hide the fields of the same names, and callers pass those fields'
        /// current values.
        /// </summary>
        double auto_fly_run_target(int index, int index_max, int type, double Longitude_target, double Latitude_target, double height_target, string name,
                                  double Longitude_simulate_output,
                                  double Latitude_simulate_output,
                                  double height_simulate_output,
                                  float yaw_simulate_output)
        {
            double delt_longtituade = Longitude_target - Longitude_simulate_output;
            double delt_latituade = Latitude_target - Latitude_simulate_output;
            double delt_height = height_target - height_simulate_output;

            double target_yaw_degree = get_yaw_delat(Longitude_simulate_output, Latitude_simulate_output, Longitude_target, Latitude_target);
            // Type 4 turns to a fixed heading of 0 rather than toward the target.
            if (type == 4)
                target_yaw_degree = 0;
            double delt_yaw = get_delt_yaw(target_yaw_degree, yaw_simulate_output);


            double delt_distance = CalculateDistance(Longitude_simulate_output,
                                                     Latitude_simulate_output,
                                                     Longitude_target,
                                                     Latitude_target);

            pitch_rate_rate_auto_fly = ((float)delt_height) * p_height;
            yaw_rate_rate_auto_fly = ((float)delt_yaw) * p_yaw;
            // Roll uses the same yaw error and gain as the yaw rate.
            roll_rate_rate_auto_fly = ((float)delt_yaw) * p_yaw;

            if (pitch_rate_rate_auto_fly > 1) pitch_rate_rate_auto_fly = 1;
            if (pitch_rate_rate_auto_fly < -1) pitch_rate_rate_auto_fly = -1;
            if (yaw_rate_rate_auto_fly > 1) yaw_rate_rate_auto_fly = 1;
            if (yaw_rate_rate_auto_fly < -1) yaw_rate_rate_auto_fly = -1;
            if (roll_rate_rate_auto_fly > 1) roll_rate_rate_auto_fly = 1;
            if (roll_rate_rate_auto_fly < -1) roll_rate_rate_auto_fly = -1;
            // For indices after 0, the speed is full beyond 10 m and tapers on the last index
            // within 10 m: 5 m gives 5/50 + 0.1 = 0.2. Other cases within 10 m keep the previous
            // speed.
            if (index > 0) // 中间节点
            {
                if (delt_distance > 10)
                    speed_rate_rate_auto_fly = 1;
                else if(index == index_max-1)
                {
                    if(type != 4)
                        yaw_rate_rate_auto_fly = 0;
                    speed_rate_rate_auto_fly = (float)(delt_distance / 50) + (float)0.1;
                }
            }
            else
            {
                if (type == 2) // 特殊节点，原地不动，微调
                {
                    speed_rate_rate_auto_fly = 0;
                    if (delt_distance > 10)
                        speed_rate_rate_auto_fly = 1;
                }
                    
                if (type == 3) // 返航的时候也需要加速
                {
                    speed_rate_rate_auto_fly = 1;
                }
            }
            // Type 4 replaces the values above. It turns first while more than 10° off, then
            // nudges toward the target at ±0.2, then descends at full rate once within 5 m.
            if (type == 4) // 巡检后返航，要微调，微调后提前结束，保证不碰
            {
                if (Math.Abs(delt_yaw) <= 10)
                {
                    yaw_rate_rate_auto_fly = 0;
                    if (delt_distance <= 5)
                    {
                        speed_rate_rate_auto_fly = 0;
                        roll_rate_rate_auto_fly = 0;
                        pitch_rate_rate_auto_fly = -1;
                    }
                    else // 在横纵坐标移动,速度降到最低
                    {
                        // Only the signs of the degree differences are used: the longitude
                        // difference drives roll and the latitude difference drives speed.
                        if (delt_longtituade > 0)
                            roll_rate_rate_auto_fly = 0.2f;
                        if (delt_longtituade < 0)
                            roll_rate_rate_auto_fly = -0.2f;
                        if (delt_latituade > 0)
                            speed_rate_rate_auto_fly = 0.2f;
                        if (delt_latituade < 0)
                            speed_rate_rate_auto_fly = -0.2f;
                        pitch_rate_rate_auto_fly = 0 ;
                    }
                }
                else   // 垂直降落的时候，不移动，只调整角度
                {
                    speed_rate_rate_auto_fly = 0;
                    roll_rate_rate_auto_fly = 0;
                    pitch_rate_rate_auto_fly = 0;

                }
            }
            if (type == 5) // 特殊节点，原地不动，微调
            { 
                    speed_rate_rate_auto_fly = 0.1f;
                   pitch_rate_rate_auto_fly = -1;
            }
            // Type 1 climbs straight up with no other motion while more than 90 m below its target
            // height.
            if (type == 1)  // 返航的高度都需要120米
            {
                if (delt_height > 90)
                {
                    speed_rate_rate_auto_fly = 0;
                    roll_rate_rate_auto_fly = 0;
                    yaw_rate_rate_auto_fly = 0;
                    pitch_rate_rate_auto_fly = 1;
                }
            }
            Console.WriteLine("target point = " + name + " type = " + type + " speed_rate = " + speed_rate_rate_auto_fly.ToString("0.0") + " roll_rate = " + roll_rate_rate_auto_fly.ToString("0.0" )+" height_target = "+ height_target + " delt_height="
                + delt_height.ToString("0.0") + " delt_distance="+ delt_distance.ToString("0.0"));
            // This also stores the value in the target_distanse field; 30 m horizontal and 40 m
            // vertical give 50.
            target_distanse = Math.Sqrt(delt_distance * delt_distance + delt_height * delt_height);
            return target_distanse;
        }

        /// <summary>
        /// Handles one framed command. Byte 0 must be id_head, byte 1 selects the handler, and
        /// bytes 2–3 hold a little-endian record count, so 0x03 0x00 is 3. Frames shorter than the
        /// 4-byte header are ignored.
        /// </summary>
        public void pro_byte_arry_cmd(byte[] data)
        {
            if (data == null || data.Length < 4)
                return;
            byte head = data[0];
            byte cmd_index = data[1];
            ushort inputData = (ushort)(data[2] | (data[3] << 8));
            if ((byte)Proto_IO_Commands.id_head != head) return;
            switch (cmd_index)
            {
                case (byte)Proto_IO_Commands.id_fence:
                    {
                        // The centroid is only recomputed for a non-empty fence. The bearing and
                        // distance lists are rebuilt in every case, and come out empty for an
                        // empty fence. fency_fly reads them under the same lock, and an index
                        // into the old fence starts again from the first vertex.
                        lock (list_fence_real)
                        {
                            // A count that does not match the frame length leaves the fence empty,
                            // and change_status then refuses fence mode.
                            get_list_form_byte_arry(list_fence_real, inputData, data, 4);
                            if (list_fence_real.Count > 0)
                                get_central(list_fence_real);
                            get_start_delt_yaw(list_fence_delt_yaw, list_fence_distance);
                            fency_index = 0;
                        }
                        ack_type = 0;
                    break;
                    }
                case (byte)Proto_IO_Commands.id_main:
                    {
                        // Rebuilt without a lock. A mismatched count leaves list_mark empty, and
                        // change_status then refuses the main tour, which needs 2 marks.
                        get_list_form_byte_arry(list_mark, inputData, data, 4);
                        ack_type = 1;
                    break;
                    }
                case (byte)Proto_IO_Commands.id_ctrl_ack:
                    {
                        // Replaces fence_centry with the last decoded record; a mismatched count
                        // leaves it as it was.
                        get_list_form_byte(ref fence_centry, inputData, data, 4);
                    break;
                    }
                case (byte)Proto_IO_Commands.id_status:
                    {
                        change_status(data);
                        ack_type = 3;
                    break;
                    }
                default:
                    break;
            }

        }

        /// <summary>
        /// The constructor takes longitude first, the reverse of the property order.
        /// </summary>
        public class GeoCoordinate
        {
            public double Latitude { get; set; }  // 纬度
            public double Longitude { get; set; } // 经度

            public GeoCoordinate(double longitude, double latitude)
            {
                Longitude = longitude;
                Latitude = latitude;
            }
        }
        public class GeoCalculator
        {
            // 计算地理坐标中心点
            public static GeoCoordinate GetCentroid(IEnumerable<GeoCoordinate> coordinates)
            {
                // 初始化累加器
                double x = 0;
                double y = 0;
                double z = 0;
                int count = 0;

                // 遍历坐标点
                foreach (var coord in coordinates)
                {
                    // 将纬度和经度转换为弧度
                    double lat = coord.Latitude * Math.PI / 180;
                    double lon = coord.Longitude * Math.PI / 180;

                    // 计算 X, Y, Z 坐标
                    double xCoord = Math.Cos(lat) * Math.Cos(lon);
                    double yCoord = Math.Cos(lat) * Math.Sin(lon);
                    double zCoord = Math.Sin(lat);

                    // 累加坐标值
                    x += xCoord;
                    y += yCoord;
                    z += zCoord;
                    count++;
                }

                // 计算平均值
                if (count > 0)
                {
                    x /= count;
                    y /= count;
                    z /= count;

                    // 计算中心点经度和纬度
                    double centralLongitude = Math.Atan2(y, x);
                    double hyp = Math.Sqrt(x * x + y * y);
                    // Equal to atan(z / hyp), the latitude of the mean vector.
                    double centralLatitude = Math.Atan2(z / hyp, 1);

                    // 返回中心点的地理坐标
                    return new GeoCoordinate(centralLatitude * 180 / Math.PI, centralLongitude * 180 / Math.PI);
                }
                else
                {
                    // 如果没有有效的坐标点，抛出异常
                    throw new InvalidOperationException("No valid coordinates provided.");
                }
            }
        }
    }
}
