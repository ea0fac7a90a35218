/*
 * Holds a large set of public state fields, plus a 4096-byte ring buffer and a few numeric
 * helpers. Bytes enter through fifo_write, which stores a whole block or nothing, and leave one at
 * a time through fifo_read_byte. Positions are tracked by two counters that only grow, not by
 * wrapped indexes. The buffer slot is a counter modulo 4096, and the difference between the
 * counters is the number of unread bytes. The other helpers move a value toward a target,
 * optionally with random noise, and map an angle in degrees onto a scaled triangular curve.
 */
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using SIXSTICKPRO;
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Numerics;
using System.Timers;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.CompilerServices.RuntimeHelpers;


namespace SIXSTICKPRO
{
    class fight_gear_simulate
    {
        ///////FIFO////////////////////
        static uint max_length = 1024 * 4;
        /// <summary>
        /// The ring buffer's storage, sized by max_length. Because 2^32 is a multiple of 4096, a
        /// counter modulo max_length stays continuous when the uint counter wraps.
        /// </summary>
        public byte[] DATA_BUFFER_FORM_XPLANE = new byte[max_length];
        public string uav_info_string = null;

        public float LEFT_X_COMP;
        public float LEFT_Y_COMP;
        public float LEFT_Z_COMP;


        public float FORW_X_COMP;
        public float FORW_Y_COMP;
        public float FORW_Z_COMP;

        public float UP_X_COMP;
        public float UP_Y_COMP;
        public float UP_Z_COMP;

        public float x_speed;
        public float y_speed;
        public float z_speed;

        public float all_rate;
        public float all_rate_cnt;
        public float all_rate_max;

        public float rate_cnt;

        public float[] car_wheel_zhendon_use_add = new float[4];
        public float[] car_wheel_zhendon_use = new float[4];
        public float[] car_wheel_zhendon_use_min = new float[4];
        public float[] car_wheel_zhendon_use_max = new float[4];

        public float[] car_wheel_zhendon_calc = new float[4];
        public float[] car_wheel_zhendon = new float[4];
        public float[] car_wheel_zhendon_init = new float[4];
        public float[] car_wheel_zhendon_latst = new float[4];
        public float[] car_wheel_zhendon_delt_max = new float[4];
        public float[] car_wheel_zhendon_delt_rate = new float[4];

        public float[] car_tyre_use = new float[4];
        public float[] car_tyre_get_init = new float[4];
        public float[] car_tyre_slip = new float[4];

        public float[] car_wheel_offest_use = new float[4];
        public float[] car_wheel_offest_use_target = new float[4];
        public float[] car_wheel_offest_use_temp = new float[4];
        public float[] car_wheel_offest_simulate_use = new float[4];

        public float uav_roll;
        public float uav_roll_temp;
        public float uav_pitch;
        public float uav_pitch_temp;

        public float uav_pitch_offest;

        public float uav_pitch_reverse_eng_offest;
        public float uav_pitch_target;
        public float uav_pitch_target_last;
        public float uav_pitch_for_acc_offest;


        public float uav_roll_last;
        public float uav_pitch_last;

        public float uav_roll_speed;
        public float uav_roll_speed_temp;

        public float uav_pitch_speed;

        public float uav_throllte;
        public float uav_throllte_last;

        public float uav_throllte_max;
        public float uav_throllte_Min;

        public float uav_yaw;
        public float uav_yaw_last;
        public float uav_yaw_speed;

        public float uav_yaw_speed_target;
        public float uav_yaw_speed_cnt;
        public float uav_yaw_speed_change_watch_dog;

        public float uav_height;
        public float uav_height_last;
        public float uav_height_speed_temp;
        public float uav_height_speed_last;
        public float uav_height_speed;
        public float uav_height_speed_calc;

        public float uav_height_speed_target;

        public float uav_speed;

        public float uav_speed_stuff;
        public float uav_speed_temp;
        public float uav_nozzle;
        public float uav_air_speed;

        public float uav_speed_max;
        public float uav_speed_last;
        public float uav_speed_accela;
        public float uav_speed_accela_calc;
        public float uav_speed_accela_target;

        public float weather_wind_speed;
        public float weather_wind_speed_target;

        public float uav_tyre_pessure;
        public float uav_tyre_pessure_last;
        public float uav_tyre_pessure_last_for_ground;
        public float uav_tyre_pessure_use;

        public float uav_ground_touch;



        public float uav_headtrack_roll;
        public float uav_headtrack_pitch;
        public float uav_headtrack_yaw;
        public float uav_headtrack_yaw_init;

        public float uav_roll_init;
        public float uav_pitch_init;
        public float uav_yaw_init;
        public float uav_height_init;

        public float uav_roll_use_target;
        public float uav_pitch_use_target;
        public float uav_yaw_use_target;
        public float uav_height_use_target;

        public float uav_roll_protect_time;
        public float uav_pitch_protect_time;
        public float uav_roll_protect_use;
        public float uav_pitch_protect_use;

        public float uav_roll_use_speed;
        public float uav_pitch_use_speed;
        public float uav_roll_use_last;
        public float uav_pitch_use_last;

        public float uav_roll_use;
        public float uav_pitch_use;
        public float uav_pitch_add_use;

        public float uav_yaw_use;
        public float uav_height_use;

        public float uav_pitch_heavy_protect;

        public float uav_stall_flag;

        public float uav_fire_flag;

        public float uav_on_the_ground_flag;

        public float uav_w_x_altiude;

        public float uav_j_y_longtigud;

        public float uav_w_x_altiude_last;

        public float uav_j_y_longtigud_last;

        public float uav_direction;

        public int uav_gps_height;

        public float uav_terrin_height;
        public float uav_terrin_height_last;
        public float uav_terrin_height_speed_target;

        public float uav_gear_rate_temp;
        public float uav_flap_rate_temp;
        public float uav_gear_rate_use;
        public float uav_gear_rate_use_init;
        public float uav_flap_rate_use;
        public float uav_flap_rate_use_init;
        public float uav_reverse_rate_use;
        public float uav_fire_gun_rate_use;
        public float uav_brake_rate_use;
        public int uav_type_air_heli;


        public int uav_Cannon_nums;
        public int uav_Cannon_nums_last;
        public int uav_Cannon_nums_changed;
        public int uav_Cannon_nums_changed_delay;

        public int CAR_GEAR;
        public int CAR_GEAR_last;
        public int car_Gear_Cnt;

        public int CAR_GEAR_CHANGE_FLAG;

        public float car_tyre_slip_period;

        /// <summary>
        /// Total bytes ever written and read. The unread count is written minus read, and nothing
        /// shown resets either counter.
        /// </summary>
        private uint write_index_num = 0;   //写入数据长度
        private uint read_index_num = 0;    //读取数据长度

        private uint write_index = 0x00000000;
        private uint read_index = 0x00000000;

        public int simulate_remote_enable;

        public int simulate_joystick_or_udp = 0;


        public int time_cnt = 0;
        public int time_cnt_last = 0;
        public int time_same_cnt = 0;

        public double longtidue;
        public double latidue;


        public int playback_flag;



        private uint get_fifo_write_num()
        {
            return (write_index_num);
        }

        private uint get_fifo_read_num()
        {
            return (read_index_num);
        }
        //获取写入的偏移位置
        private uint get_write_index()
        {
            // For example, after 5000 bytes have been written, the next slot is 5000 % 4096 = 904.
            return get_fifo_write_num() % max_length;
        }

        //写入偏移位置更新
        private void update_write_index(uint length)
        {
            // Only the counter grows here; the slot comes from the modulo, so no wrap handling is
            // needed.
            write_index_num += length;
        }

        /// <summary>
        /// The parameter hides the static field of the same name. Every shown caller passes
        /// max_length, so the result is the read counter modulo 4096.
        /// </summary>
        private uint get_read_index(uint max_length)
        {
            return get_fifo_read_num() % max_length;
        }

        //读取偏移位置更新
        private void update_read_index(uint length)
        {
            // Advanced by one for each byte fifo_read_byte takes out.
            read_index_num += length;
        }

        //获取可写长度
        private uint get_can_write_length(uint max_length)
        {
            uint w_l = get_fifo_write_num();
            uint r_l = get_fifo_read_num();


            // Free space is capacity minus unread bytes. With 5000 written and 1000 read, that is
            // 4096 - 5000 + 1000 = 96. The else branch applies only when the write counter is
            // numerically below the read counter, which happens once it has wrapped.
            if (w_l >= r_l)
            {
                return (max_length - w_l + r_l);
            }
            else
            {
                return (r_l - w_l - 1);
            }
        }


        /// <summary>
        /// Steps toward the target by 1/rate of the gap, truncated toward zero, then sets any
        /// result smaller in size than rate to 0. With real 0, target 100 and rate 10 the result is
        /// 10, which is kept because it is not below 10. With real 5, target 0 and rate 10 the step
        /// is (int)(-0.5) = 0, giving 5, which is then set to 0.
        /// </summary>
        public void calc_target_to_real_int(ref int real_date, int target_data, int rate)
        {
            real_date = real_date + (int)((target_data - (float)real_date) / rate);
            if (System.Math.Abs(real_date) < rate)
            {
                real_date = 0;
            }
        }

        /// <summary>
        /// Each call moves the value by the fraction rate of the remaining gap. With real 0, target
        /// 10 and rate 0.1 the values are 1, then 1.9, then 2.71, and a rate of 1 jumps straight to
        /// the target. A NaN current value is restarted from 0 before the step.
        /// </summary>
        public void calc_target_to_real(ref float real_date, float target_data, float rate)
        {
            if (float.IsNaN(real_date))
            {
                real_date = 0;
            }
            real_date = (float)(real_date + (target_data - real_date) * rate);
        }


        /// <summary>
        /// Returns a uniform value between 1% and 5 times center, since NextSingle lies in [0,1).
        /// For center 5 that is 0.05 up to just under 25. A negative center gives the mirrored
        /// range in the negatives, and 0 gives 0.
        /// </summary>
        private float GenerateRandomAroundCenter(float center)
        {
            float start = center * 0.01f;               // 范围起点
            float end = center * 5f;                    // 范围终点
            float rand = Random.Shared.NextSingle();         // 获取0-1的随机数

            return start + (rand * (end - start));           // 映射到指定范围
        }
        /// <summary>
        /// Same step as calc_target_to_real, but the target is first raised by random noise centred
        /// on a twentieth of it. For target 100 the center is 5, so the effective target lies
        /// between 100.05 and 125 and changes on every call.
        /// </summary>
        public void calc_target_to_real_nand(ref float real_date, float target_data, float rate)
        {
            if (float.IsNaN(real_date))
            {
                real_date = 0;
            }

            real_date = (float)(real_date + ((target_data + GenerateRandomAroundCenter(target_data / 20.0f)) - real_date) * rate);
        }
        //获取可读长度
        private uint get_can_read_length(uint max_length)
        {
            uint w_l = get_fifo_write_num();
            uint r_l = get_fifo_read_num();

            // Both counters are unsigned, so w_l - r_l is the unread count even across a uint
            // wrap. The test only separates zero from non-zero.
            if ((w_l - r_l) > 0)
            {
                return (w_l - r_l);
            }
            else
            {
                return 0;
            }
        }

        //FIFO写入数据，返回0，写入成功，返回1，写入失败
        public int fifo_write(byte[] data, uint length)
        {
            uint temp_can_write = get_can_write_length(max_length);
            uint temp_write_index = get_write_index();

            // All or nothing: if there is less free space than length, nothing is copied and 1 is
            // returned, so the whole block is refused. The copy wraps the slot back to 0 at the
            // end of the buffer, and the write counter moves only after every byte is in place.
            // length must not exceed data.Length.
            if (temp_can_write >= length)
            {
                for (int i = 0; i < length; i++)
                {
                    DATA_BUFFER_FORM_XPLANE[temp_write_index] = data[i];
                    temp_write_index++;
                    if (temp_write_index >= max_length)
                    {
                        temp_write_index = 0;
                    }
                }
                update_write_index(length);

                return 0;
            }
            else
            {
                return 1;
            }
        }

        // 将-180到180度的角度映射到正负映射值范围内
        public float MapAngleSinusoidal(float inputAngle, float max_data, float agc)
        {
            // 计算映射值
            float mappedValue = 10 * max_data / agc;
            // Stays 0 for angles outside -180 to 180, since none of the three ranges below matches
            // them. The curve is piecewise linear with m = 10 * max_data / agc: 0° gives 0, 90°
            // gives m, 135° gives m/2 and 180° gives 0. Negative angles mirror this, so -90° gives
            // -m and -135° gives -m/2.
            float last = 0;

            if (inputAngle <= 90 && inputAngle >= -90)
            {
                last = mappedValue * (inputAngle / 90.0f);
            }

            if (inputAngle < -90 && inputAngle >= -180)
            {
                last = (-1 * mappedValue * (inputAngle + 180) / 90.0f);
            }

            if (inputAngle > 90 && inputAngle <= 180)
            {
                last = (-1 * mappedValue * (inputAngle - 180) / 90.0f);
            }

            return last;
        }

        //FIFO读取数据，返回0，读取成功，返回1，读取失败
        public int fifo_read_byte(byte[] u8_read_data_out)
        {
            uint temp_can_read = get_can_read_length(max_length);
            uint temp_read_index = get_read_index(max_length);

            // Copies exactly one byte into element 0 of the caller's array and advances the read
            // counter. When the buffer is empty, the array is left untouched and 1 is returned.
            if (temp_can_read > 0)
            {
                u8_read_data_out[0] = DATA_BUFFER_FORM_XPLANE[temp_read_index];
                update_read_index(1);

                return 0;
            }

            return 1;
        }
    }
}
