/*
 * Controls one servo drive over Modbus and moves a scale between min_length and max_length.
 * timer_init starts a background thread that calls ACTION in an endless loop. Each pass refreshes
 * torque, speed and position through read_all_info, then target_torque_ctrl_in_timer acts on
 * work_mod: homing against the low end, centring, jogging, error recovery or tracking
 * target_length. Setup methods such as enable_rpm_mod write fixed register sequences and retry
 * each write until the drive acknowledges it, so they block the calling thread while the link is
 * down. The fields are public, so a new work_mod, target_length or flag takes effect on the loop's
 * next pass.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;
namespace CALDARIA
{
    /// <summary>
    /// Each instance creates its own modbus_common and passes id as the slave address on each
    /// register read and write.
    /// </summary>
    class motor_ctrl
    {
        /// <summary>
        /// Mode codes held in work_mod. They are instance fields, not constants. The state machine
        /// and get_mod_string compare work_mod against them, so their values must stay distinct; -1
        /// is also the starting value of work_mod.
        /// </summary>
        public int MODE_FIND_COM = -1;
        public int MODE_JOG_MOD = 1;
        public int MODE_FIND_ZERO_MOD = 2;
        public int MODE_GO_TO_CENTRL_MOD = 3;
        public int MODE_NORMAL_MOD = 0;
        public int MODE_RESET_ERROR_MOD = 4;
        public int MODE_FIND_ERROR_MOD = 5;
        public int MODE_WAIT_ERROR_RESET = 6;
        public int MODE_FIND_ZERO_MOD_AND_STOP = 7;
        public int MODE_MINSIZE = 8;
        public int WAIT_FOR_CMD = 9;
        public int WAIT_FOR_RDY = 10;
        public int MODE_CHECK_G_CENTRAL = 11;
        public int BYPASS = 12;
        public int find_zero_time_max = 100;  //时间大概是10ms一次 100*10=1s
        /// <summary>
        /// Slave address used in every Modbus call below, and handed to change_next_serial when
        /// searching ports.
        /// </summary>
        public byte id = 0x00;
        /// <summary>
        /// Mirrors the last acknowledged write to 0x303: 1 after an enable write succeeds, 0 after
        /// a disable succeeds. set_enable_motor and enable_rpm_mod also clear it after a failed
        /// enable attempt.
        /// </summary>
        public int is_enable = 0;
        /// <summary>
        /// Set to -1 by set_disable; the bypass branch of target_torque_ctrl_in_timer checks for -1
        /// so the drive is disabled once, not on every pass.
        /// </summary>
        public int public_is_enable = 0;
        /// <summary>
        /// Integer margin used by get_is_in_minsize and by the slow-down band of MODE_MINSIZE; in
        /// integer arithmetic MIN_SIZE * 3 / 2 for 5 gives 7.
        /// </summary>
        public int MIN_SIZE = 0;
        /// <summary>
        /// Starts at MODE_FIND_COM; the read_rpm_online methods and find_serial_port move it to
        /// WAIT_FOR_CMD once the drive answers.
        /// </summary>
        public int work_mod = -1;
        /// <summary>
        /// read_position adds min_length to position only while this is 1, so the homed stall point
        /// reads as min_length.
        /// </summary>
        public int find_zero_flag = 0; //0x01表示已经找到了尺
        /// <summary>
        /// When 1, read_all_info keeps reading torque and speed every pass even after homing.
        /// </summary>
        public int need_torque_flag = 0;//是否需要很快的读取转矩，用于回中和找零模式
        public int find_zero_time = 0;//用于计时时间的
        public int bypass_flag = 0; //旁路模式标志
        public int work_mod_step = 0;
        /// <summary>
        /// read_position fills this with position_raw converted to length units (counts /
        /// cycle_step * cycle_length); the homing branches copy it into position_init to set the
        /// zero point.
        /// </summary>
        public float position_init_raw;//原始绝对位置
        /// <summary>
        /// Encoder counts assembled from two registers and multiplied by direction.
        /// </summary>
        public float position_raw;//原始绝对位置
        /// <summary>
        /// Length relative to position_init, plus min_length once homed; every limit check and
        /// target in the state machine compares against this.
        /// </summary>
        public float position;
        /// <summary>
        /// Length reading captured at the homing stall and subtracted from each later reading in
        /// read_position.
        /// </summary>
        public float position_init;
        /// <summary>
        /// Number of passes between sign flips of the dither added in normal mode; with 1 the sign
        /// flips every pass.
        /// </summary>
        public short target_zhendong_max_num = 1;
        /// <summary>
        /// Last code read from ADDRESS_GET_ERROR. read_error sets it to 0 when the read fails, and
        /// the state machine treats 0 as no error.
        /// </summary>
        public short ERROR = 238;//错误代码
        /// <summary>
        /// Proportional gain for calc_rpm_by_target_length and get_rpm_for_pid; D is the
        /// derivative-style gain in the same two places.
        /// </summary>
        public float P = 12;
        public float D = 0.1f;
        /// <summary>
        /// Encoder counts per cycle_length of travel: with these defaults, 20000 counts read as
        /// 20000 / 10000 * 0.1 = 0.2 length units.
        /// </summary>
        public double cycle_step = 10000;
        public double cycle_length = 0.1;
        public float target_length;//应该到达的目标长度，仅仅用在正常模式的时候
        /// <summary>
        /// Created with the instance; its type selects the serial search (0) or the network path in
        /// find_serial_port.
        /// </summary>
        public modbus_common modbusMaster = new modbus_common();  //local
        public float volatage;//电压
        public float current;//电流
        public float target_current;//目标电流
        public short rpm;//当前速度
        /// <summary>
        /// Counts passes in MODE_MINSIZE with torque at or below -200 and zero speed; more than 15
        /// is treated as a stall.
        /// </summary>
        public short no_rpm_cnt = 0;
        public int target_cnt = 0;
        /// <summary>
        /// Pass counters that gate set_zhendong_agc (more than 20) and set_time_up_add (10 or
        /// more); each resets when its block runs.
        /// </summary>
        public int target_cnt_for_agc_set = 0;
        public int target_cnt_for_spped_up_set = 0;
        /// <summary>
        /// Dither amplitude in rpm, added to target_rpm with alternating sign in normal mode;
        /// changes to it also trigger gain writes in set_zhendong_agc.
        /// </summary>
        public short target_zhendong = 0;
        /// <summary>
        /// Input to set_time_up_add. engine_zhendong_last holds the value last used for a write, so
        /// a change of 2 or less writes nothing.
        /// </summary>
        public int engine_zhendong = 0;
        public int engine_zhendong_last = 0;
        public int zhendong_agc_target = 0;//速度增益目标
        public short target_zhendong_last = 0;
        public short target_zhendong_num = 0;//抖动的次数
        public short target_zhendong_direction = 0;//抖动方向
        /// <summary>
        /// Speed the state machine commands. target_real_rpm is a ramped copy of it, sent instead
        /// of target_rpm only in normal mode with uav_mod_flag 1.
        /// </summary>
        public short target_rpm;
        public short target_real_rpm;
        public short torque;
        public short target_torque;
        public float target_torque_float;
        /// <summary>
        /// Holding-register addresses for speed, torque, the two-word position and the error code,
        /// read by the read_ methods.
        /// </summary>
        public int ADDRESS_RPM_START = 0xb00;
        public int ADDRESS_TORQUE_START = 0xb02;
        public int ADDRESS_POSITION_START = 0xb07;
        public int ADDRESS_GET_ERROR = 0xb34;

        public int time_delay=1;
        public int time_for_no_rpm;
        /// <summary>
        /// Written to 0x605 by set_time_speed_up and to 0x606 by enable_rpm_mod; set_zhendong_agc
        /// shortens it by up to 100 while the dither is large.
        /// </summary>
        public ushort time_for_speed_up=100;
        /// <summary>
        /// Ring buffer of torque samples. read_torque writes at torque_get_index modulo 4096, and
        /// homing resets the index and zeroes every slot.
        /// </summary>
        public int[] torque_list = new int[4096*1];
        public int torque_get_index = 0;
        public float power;//当前功率

        /// <summary>
        /// Baseline speed-loop gain written to 0x800; set_zhendong_agc raises the written value
        /// above it and later restores it.
        /// </summary>
        public ushort speed_agc = 150;
        /// <summary>
        /// Cleared at the start of each read_ method and set to 1 only when that read succeeds, so
        /// it reflects the latest read. The enable_ setup methods and ctrl_torque do nothing unless
        /// it is 1.
        /// </summary>
        public int is_online;
        /// <summary>
        /// Previous delt_p, kept by get_rpm_for_pid for its difference term.
        /// </summary>
        public int delt_last;
        public float I;
        /// <summary>
        /// Divides the travel into guard bands at both ends in normal mode: with min 0, max 1000
        /// and a rate of 10 the band is 100. PROTECT_RATE_use halves the rate in uav mode, which
        /// widens the band to 200.
        /// </summary>
        public float PROTECT_RATE = 10;
        public float PROTECT_RATE_use = 10;
        public double min_length;
        public double max_length;
        /// <summary>
        /// Sign multiplier applied to speed, torque and position reads and to speed writes;
        /// gear_ratio further scales speed writes.
        /// </summary>
        public double direction;
        public double gear_ratio;
        /// <summary>
        /// Torque magnitude that ends the downward search in MODE_MINSIZE; MODE_FIND_ZERO_MOD uses
        /// a fixed 150 instead.
        /// </summary>
        public double find_zero_max_torque;
        /// <summary>
        /// Speeds used as magnitudes. Homing and return-to-zero are forced negative with Math.Abs,
        /// and centring moves down at Back_to_Central_Static_Speed and up at twice that.
        /// </summary>
        public int Find_Zero_Static_Speed;
        public int Back_to_Zero_Static_Speed;
        public int Back_to_Central_Static_Speed;
        /// <summary>
        /// Last values handed to set_speed_agc and set_time_add_for_speed_ctrl_d_agc, recorded
        /// before the write; the tuning methods compare against them to skip repeated writes.
        /// </summary>
        public ushort speed_agc_current=0;
        public ushort speed_time_add_current = 0;
        /// <summary>
        /// Shifts both the normal-mode target and the low stop points up by this many length units.
        /// </summary>
        public int offest = 0;
        public int crash_flag = 0;
        /// <summary>
        /// Mode flags read in normal mode and by the tuning methods. uav_mod_flag 1 halves
        /// PROTECT_RATE, sends the ramped speed and changes how the guard bands respond.
        /// </summary>
        public int uav_mod_flag = 0;
        public int uav_gear_mod_flag = 0;
        public int uav_ground_mod_flag = 0;
        /// <summary>
        /// Last value read back from register 0x200; the setup loops compare it with 0 (speed), 1
        /// (position) or 2 (torque) before moving on.
        /// </summary>
        public int motor_servor_mod = -1;
        /// <summary>
        /// Selects branches in set_time_up_add and set_zhendong_agc: 0 and 1 take one path, any
        /// other value takes the other.
        /// </summary>
        public int current_index = 0;
        /// <summary>
        /// Count write attempts, retries included, in set_time_speed_up and set_speed_agc.
        /// </summary>
        public int set_speed_up_num = 0;
        public int set_agc_num = 0;
        
        /// <summary>
        /// Pass counter for read_all_info: above min_length, the error-clear write is sent once
        /// every 50 passes.
        /// </summary>
        int time_clear = 0;
        public void set_min_size(int MIN_SIZE_in)
        {
            MIN_SIZE = MIN_SIZE_in;
        }
        public void set_pid_init(float P_in, float I_in, float D_in)
        {
            P = P_in;
            I = I_in;
            D = D_in;
        }
        /// <summary>
        /// Compares work_mod with each mode field in turn and returns the first matching label; a
        /// value that matches none gets the final fallback label.
        /// </summary>
        public string get_mod_string()
        {
            if(work_mod == MODE_FIND_COM)
            {
                return "寻找端口";
            }
            else if(work_mod == MODE_NORMAL_MOD)
            {
                return "正常工作";
            }
            else if (work_mod == MODE_JOG_MOD)
            {
                return "点动运行";
            }
            else if (work_mod == MODE_FIND_ZERO_MOD)
            {
                return "找0模式";
            }
            else if (work_mod == MODE_GO_TO_CENTRL_MOD)
            {
                return "回中模式";
            }
            else if (work_mod == MODE_RESET_ERROR_MOD)
            {
                return "复位错误";
            }
            else if (work_mod == MODE_FIND_ERROR_MOD)
            {
                return "查找错误";
            }
            else if (work_mod == MODE_WAIT_ERROR_RESET)
            {
                return "等待复位";
            }
            else if (work_mod == MODE_FIND_ZERO_MOD_AND_STOP)
            {
                return "找0锁止";
            }
            else if (work_mod == MODE_MINSIZE)
            {
                return "到最低点";
            }
            else if (work_mod == WAIT_FOR_CMD)
            {
                return "等待命令";
            }
            else if (work_mod == WAIT_FOR_RDY)
            {
                return "待机中";
            }
            else if (work_mod == MODE_CHECK_G_CENTRAL)
            {
                return "查看重心";
            }
            else if (work_mod == BYPASS)
            {
                return "忽略中";
            }
            return "未知模式";
        }
        /// <summary>
        /// Returns true within the lowest band: position at or below min_length + MIN_SIZE*3/2 +
        /// offest, with the middle term in integer math. For example, min_length 100, MIN_SIZE 5
        /// and offest 0 give a threshold of 107.
        /// </summary>
        public Boolean get_is_in_minsize()//判断尺子是不是到最低
        {
            if (position <= min_length + MIN_SIZE * 3 / 2 + offest)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Writes the given time to register 0x605 and retries with no pause until the drive
        /// acknowledges it, swallowing exceptions; when called from the control loop it blocks that
        /// loop.
        /// </summary>
        void set_time_speed_up(ushort time_for_speed_up)
        {
            while (true)
            {
                try
                {
                    ushort address = 0x605;
                    ushort num = time_for_speed_up;
                    bool isSuccess = false;
                    set_speed_up_num++;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("加速时间 = " + num);
                        break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes register 0x801 with the same retry loop. speed_time_add_current is recorded
        /// before the first attempt, so it already holds the new value while retries go on.
        /// </summary>
        void set_time_add_for_speed_ctrl_d_agc(ushort agc)
        {
            while (true)
            {
                try
                {
                    ushort address = 0x801;
                    ushort num = agc;
                    speed_time_add_current = agc;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置速度积分 = " + num);
                        break;
                    }
                }
                catch { }
            }
        }



        /// <summary>
        /// Writes the speed-loop gain to 0x800 until acknowledged; speed_agc_current is set before
        /// the write, and set_agc_num counts every attempt.
        /// </summary>
        void set_speed_agc(ushort agc)
        {
            while (true)
            {
                try
                {
                    ushort address = 0x800;
                    ushort num = agc;
                    speed_agc_current = agc;
                    bool isSuccess = false;
                    set_agc_num++;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置速度环增益 = " + num);
                        break;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Writes register 0xA04 until acknowledged, pausing 100 ms after each failed attempt.
        /// </summary>
        public void set_protect_time(ushort time_for_protect)
        {
            while (true)
            {
                try
                {
                    ushort address = 0xA04;
                    ushort num = time_for_protect;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("过载保护时间 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Writes 0 to 0x303 until acknowledged, retrying with no pause; only a success clears
        /// is_enable.
        /// </summary>
        public void disable_motor()
        {
            while (true)
            {
                try
                {
                    ushort address = 0x303;
                    ushort num = 0x00;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 0;
                        Console.WriteLine("设置为失能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为失能失败");
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Writes 1 to 0x303 until acknowledged, pausing 100 ms between attempts; is_enable is 0
        /// after each failed attempt and 1 only on success.
        /// </summary>
        public void set_enable_motor()
        {
            while (true)
            {
                try
                {
                    ushort address = 0x303;
                    ushort num = 0x01;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 1;
                        Console.WriteLine("设置为使能成功");
                        break;
                    }
                    else
                    {
                        is_enable = 0;
                        Console.WriteLine("设置为使能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Reconfigures the drive for internal position runs. The order is: disable; write 0x304,
        /// 0x802, 0x80F and 0x400; set 0x200 to 1 and confirm it by read-back; write 0x1100, 0x1104
        /// and 0x500; enable; and finally write 0x305. Each step loops until acknowledged, so the
        /// call can block indefinitely. It returns at once when the master is null or is_online is
        /// not 1.
        /// </summary>
        public void enable_position_mod()
        {

            if (this.modbusMaster == null)
            {
                Console.WriteLine("modbusMaster == null return");
                return;
            }
            if (this.is_online != 1)
            {
                Console.WriteLine("is_online != 1 return");
                return;
            }

            // The drive is disabled before its mode registers change and is enabled again near the
            // end.
            while (true)
            {
                try
                {
                    ushort address = 0x303;
                    ushort num = 0x00;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 0;
                        Console.WriteLine("设置为失能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为失能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x304;
                    ushort num;

                    num = 0x1c;//wei zhi
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        Console.WriteLine("DI2关联：多段位运行使能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("DI2关联：多段位运行使能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x802;
                    ushort num = 35;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置位置环增益 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x80F;
                    ushort num = 1;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        //设置负载转动惯量比 (0x80F) 1
                        Console.WriteLine("设置负载转动惯量比 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x400;
                    ushort num = 5;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        Console.WriteLine("DO1关联：定位完成成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("DO1关联：定位完成失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            // The outer try wraps the whole loop. An exception from the write ends the loop
            // without confirmation and setup carries on; an exception from the read-back is caught
            // inside, and the loop repeats.
            try
            {
                while (true)
                {
                    Console.WriteLine("开始设置为位置模式------------------------------------------------");

                    ushort address = 0x200;
                    ushort num = 1;
                    bool isSuccess = false;

                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置为位置模式成功");
                    }
                    else
                    {
                        Console.WriteLine("设置为位置模式失败");
                    }
                    // Waits a second before reading 0x200 back; the loop repeats the write until
                    // the read-back is 1.
                    Thread.Sleep(1000);
                    try
                    {
                        address = 0x200;
                        ushort GetValuesNum = 1;
                        ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                        if (isSuccess == true)
                        {
                            // The read-back mode value is the drive's register, kept apart from
                            // work_mod, the class's own mode.
                            motor_servor_mod = Values[0];
                            if(motor_servor_mod == 1)
                            {
                                break;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }


            try
            {
                while (true)
                {
                    Console.WriteLine("开始设置内部位置循环运行------------------------------------------------");
                    ushort address = 0x1100;
                    ushort num = 1;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置内部位置循环运行成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置内部位置循环运行失败");
                    }
                    Thread.Sleep(100);
                }
            }
            catch { }
            //设置开始设置绝对位置控制 0x1104
            try
            {
                while (true)
                {
                    Console.WriteLine("开始设置绝对位置控制------------------------------------------------");
                    ushort address = 0x1104;
                    ushort num = 1;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置开始设置绝对位置控制成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置开始设置绝对位置控制失败");
                    }
                    Thread.Sleep(100);
                }
            }
            catch { }
            //启动设置内部位置模式 0x500
            try
            {
                while (true)
                {
                    Console.WriteLine("开始设置为内部位置模式------------------------------------------------");
                    ushort address = 0x500;
                    ushort num = 2;
                    bool isSuccess = false;

                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置为内部位置模式成功");

                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为内部位置模式失败");
                    }
                    Thread.Sleep(100);
                }
            }
            catch { }


            // Enabling comes after all mode registers are set, and 0x305 is written only once the
            // drive is enabled.
            while (true)
            {
                try
                {
                    ushort address = 0x303;
                    ushort num = 0x01;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        is_enable = 1;
                        Console.WriteLine("设置为使能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为使能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }


            while (true)
            {
                try
                {
                    ushort address = 0x305;
                    ushort num = 1;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        Console.WriteLine("控制多段位使能启停成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("控制多段位使能启停失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Puts the drive in speed mode with the loop's default tuning: gain from speed_agc, 0x1203
        /// and 0x1204 at 5, 0x605 and 0x606 from time_for_speed_up, torque limits 0x709/0x70A at
        /// 4000, 0xA04 at 3000, 0x802 at 300, 0x801 at 500 and 0x80F at 50. Each write retries
        /// until acknowledged. It returns at once when the master is null or is_online is not 1.
        /// </summary>
        public void enable_rpm_mod()
        {
            if (this.modbusMaster == null)
            {
                Console.WriteLine("modbusMaster == null return");
                return;
            }
            if (this.is_online != 1)
            {
                Console.WriteLine("is_online != 1 return");
                return;
            }
            set_speed_agc(this.speed_agc);//初始化设置
            while (true)
            {
                try
                {
                    ushort address = 0x1203;
                    ushort num = 5;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("加速时间 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }

            while (true)
            {
                try
                {
                    ushort address = 0x1204;
                    ushort num = 5;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("减速时间 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            set_time_speed_up(this.time_for_speed_up);//初始化多加速时间
            while (true)
            {
                try
                {
                    ushort address = 0x709;
                    ushort num = 4000;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("正转矩限制 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x70A;
                    ushort num = 4000;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("负转矩限制 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0xA04;
                    ushort num = 3000;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("过载保护时间 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            while (true)
            {
                try
                {
                    ushort address = 0x606;
                    ushort num = time_for_speed_up;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("减速时间 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }

            while (true)//设置位置环的增益
            {
                try
                {
                    ushort address = 0x802;
                    ushort num = 300;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置位置环增益 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }

            // Recording 500 in speed_time_add_current lets set_time_up_add skip writes that would
            // repeat the current value.
            while (true)//设置速度环的积分
            {
                try
                {
                    ushort address = 0x801;
                    ushort num = 500;
                    speed_time_add_current = num;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置速度环积分常数 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }


            while (true)
            {
                try
                {
                    ushort address = 0x80F;
                    ushort num = 50;
                    bool isSuccess = false;
                    this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置负载转动惯量比 = " + num);
                        break;
                    }
                }
                catch { }
                Thread.Sleep(100);
            }


            //读取模式
            while (true)
            {
                // Retries with no pause until the mode register reads successfully.
                try
                {
                    ushort address = 0x200;
                    ushort GetValuesNum = 1;
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        motor_servor_mod = Values[0];
                        break;
                    }
                }
                catch { }
            }

            // Only when the drive is not already in mode 0 does it disable, rewrite 0x200 until it
            // reads back 0, and enable again. If it already reads 0, the enable state is left as
            // it was.
            if (motor_servor_mod != 0)
            {
                while (true)
                {
                    try
                    {
                        //设置失能 0x303
                        ushort address = 0x303;
                        ushort num = 0x00;
                        bool isSuccess = false;

                        modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                        if (isSuccess == true)
                        {
                            is_enable = 0;
                            Console.WriteLine("设置为失能成功");
                            break;
                        }
                        else
                        {
                            Console.WriteLine("设置为失能失败");
                        }
                    }
                    catch { }
                    Thread.Sleep(100);
                }

                //启动速度模式
                //设置速度模式 0x200
                try
                {
                    // Each pass writes 0, waits 100 ms and reads back. An exception thrown by the
                    // write leaves the loop through the outer catch, and the enable step still
                    // runs.
                    while (true)
                    {
                        Console.WriteLine("开始设置为速度模式------------------------------------------------");
                        ushort address = 0x200;
                        ushort num = 0;
                        bool isSuccess = false;

                        this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                        if (isSuccess == true)
                        {
                            Console.WriteLine("设置为速度模式成功");
                        }
                        else
                        {
                            Console.WriteLine("设置为速度模式失败");
                        }
                        Thread.Sleep(100);
                        try
                        {
                            address = 0x200;
                            ushort GetValuesNum = 1;
                            ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                            if (isSuccess == true)
                            {
                                motor_servor_mod = Values[0];
                                if (motor_servor_mod == 0)
                                {
                                    break; //退出while
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch { }

                while (true)
                {
                    try
                    {
                        //设置使能 0x303
                        ushort address = 0x303;
                        ushort num = 0x01;
                        bool isSuccess = false;

                        this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                        if (isSuccess == true)
                        {
                            is_enable = 1;
                            Console.WriteLine("设置为使能成功");
                            break;
                        }
                        else
                        {
                            is_enable = 0;
                            Console.WriteLine("设置为使能失败");
                        }
                    }
                    catch { }
                    Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Writes 1 to 0xD01 once, with no retry, and ignores the result; read_all_info calls it
        /// repeatedly, so a missed write is sent again on a later pass.
        /// </summary>
        void set_clear_error()
        {
            try
            {
                ushort address = 0xD01;
                ushort num = 1;
                bool isSuccess = false;
                this.modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
            }
            catch { }
        }

        /// <summary>
        /// Starts the control loop on a background thread, which does not keep the process alive;
        /// each call starts another loop working on the same fields.
        /// </summary>
        public void timer_init()
        {
            Thread t1 = new Thread(thread_run_in_main) { IsBackground = true };
            t1.Start(); //Thread t1, 这种形式也可以的
        }
        /// <summary>
        /// Runs ACTION with no pause, so a new pass begins as soon as the previous reads and writes
        /// return.
        /// </summary>
        public void thread_run_in_main()
        {
            while (true)
            {
                ACTION();
            }
        }



        /// <summary>
        /// Called repeatedly while searching. In bypass it only marks the drive online, which skips
        /// the search. On a serial master (type 0) it asks change_next_serial for the next port;
        /// when that returns 1 and a speed read succeeds, it configures speed mode. On any other
        /// type it clears errors, sends zero speed and tries a read, then marks the drive online
        /// and waiting regardless of the read result and configures speed mode.
        /// </summary>
        public void find_serial_port()//找舵机串口
        {
            if(bypass_flag == 1)
            {
                this.is_online = 1;
            }
            if (this.is_online == 0)
            {
                if (this.modbusMaster.type == 0)
                {
                    if (1 == this.modbusMaster.change_next_serial(id))
                    {
                        this.read_rpm_online();
                        if (this.is_online == 1)//所有的串口都读取了一遍了
                        {
                            this.modbusMaster.show_selected_port();
                            Console.WriteLine("id " + id + "串口找到，业务等待启动");
                            enable_rpm_mod();
                            Console.WriteLine("id " + id + "设置为速率模式");
                        }
                    }
                }
                else
                {
                    // The clear-error write is sent twice in a row, each as a single attempt.
                    set_clear_error();
                    set_clear_error();
                    this.ctrl_rpm(0);
                    this.read_rpm_online_udp();
                    Console.WriteLine("id " + id + "网络串口，直接通过");
                    // Online as a successful read would leave it, waiting for a command.
                    this.is_online = 1;
                    this.work_mod = WAIT_FOR_CMD;
                    enable_rpm_mod();
                    Console.WriteLine("id " + id + "设置为速率模式");
                }
            }
        }
        /// <summary>
        /// Reads come before control, so the state machine acts on values from this same pass.
        /// </summary>
        void ACTION()
        {
            this.read_all_info();
            target_torque_ctrl_in_timer();
        }
        /// <summary>
        /// Writes the positive torque limit to 0x709 and then the negative one to 0x70A, each
        /// retried with no pause until acknowledged.
        /// </summary>
        public void set_protect_torque_min_max(ushort torque_Values_zheng, ushort torque_Values_fu)
        {
            while (true)
            {
                try
                {
                    ushort address = 0x709;
                    ushort num = torque_Values_zheng;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置最大的正负转矩 = " + num);
                        break;
                    }
                }
                catch { }
            }
            while (true)
            {
                try
                {
                    ushort address = 0x70A;
                    ushort num = torque_Values_fu;
                    bool isSuccess = false;
                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置最大的正负转矩 = " + num);
                        break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Marks the drive offline, in MODE_FIND_COM and with zero target speed before reading;
        /// only a successful speed read brings it back online in WAIT_FOR_CMD. An exception leaves
        /// the offline state in place.
        /// </summary>
        public void read_rpm_online_udp()//上线
        {

            var address = (ushort)ADDRESS_RPM_START;
            ushort GetValuesNum = 1;
            this.is_online = 0;
            this.work_mod = MODE_FIND_COM;
            this.target_rpm = 0;
            if (this.modbusMaster == null)
            {
                return;
            }
            else
            {
                try
                {
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.rpm = (short)(this.direction * Values[0]);
                        this.is_online = 1;
                        this.work_mod = WAIT_FOR_CMD;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        return;
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Same as read_rpm_online_udp but for a serial master, with two extra exits: with no port
        /// yet it waits a second, and a failed read closes the port just tried and logs it before
        /// returning.
        /// </summary>
        public void read_rpm_online()//上线
        {

            var address = (ushort)ADDRESS_RPM_START;
            ushort GetValuesNum = 1;
            this.is_online = 0;
            this.work_mod = MODE_FIND_COM;
            this.target_rpm = 0;
            if (this.modbusMaster == null)
            {
                return;
            }
            else
            {
                try
                {
                    if(modbusMaster.serialPort_servor == null)
                    {
                        Console.WriteLine("id " + id + "串口没有接入，请检查串口");
                        Thread.Sleep(1000);
                        return;
                    }
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.rpm = (short)(this.direction * Values[0]);
                        this.is_online = 1;
                        this.work_mod = WAIT_FOR_CMD;
                        Console.WriteLine("id " + id + "串口: " + this.modbusMaster.serialPort_servor.PortName + "找到了");
                    }
                    else
                    {
                        this.modbusMaster.serialPort_servor.Close();
                        Console.WriteLine("id " + id + "串口: " + this.modbusMaster.serialPort_servor.PortName + "不对");
                        Thread.Sleep(10);
                        return;
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Reads one speed register and stores it with the direction sign applied, so 100 with
        /// direction -1 becomes -100; rpm keeps its old value when the read fails.
        /// </summary>
        public void read_rpm()//读速度
        {
            
            var address = (ushort)ADDRESS_RPM_START;
            ushort GetValuesNum = 1;
            this.is_online = 0;
            if (this.modbusMaster == null)
            {
                return;
            }
            else
            {
                try
                {
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.rpm = (short)(this.direction * Values[0]);
                        this.is_online = 1;
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns ERROR after reading it: a successful read stores the register value, a failed
        /// read stores 0, and an exception leaves the previous value. A null master returns 0
        /// without touching ERROR.
        /// </summary>
        public int read_error()//读错误代码
        {
            var address = (ushort)ADDRESS_GET_ERROR;
            ushort GetValuesNum = 1;
            this.is_online = 0;
            if (this.modbusMaster == null)
            {
                return 0;
            }
            else
            {
                try
                {
                    Console.WriteLine("read_error id = " + this.id);
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.ERROR = (short)(Values[0] );
                        this.is_online = 1;
                    }
                    else
                    {
                        this.ERROR = 0;
                    }
                }
                catch 
                {
                }
            }
            return this.ERROR;
        }
        /// <summary>
        /// Stores the signed torque and appends it to torque_list. torque_get_index keeps growing
        /// while the modulo picks the slot, so sample 4096 overwrites slot 0.
        /// </summary>
        public void read_torque()//读取转矩
        {
            var address = (ushort)ADDRESS_TORQUE_START;
            ushort GetValuesNum = 1;
            this.is_online = 0;
            if (this.modbusMaster == null)
            {
                return;
            }
            else
            {
                try
                {
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.torque = (short)(Values[0]  * this.direction);
                        this.torque_list[this.torque_get_index++ % torque_list.Length] = this.torque;
                        this.is_online = 1;
                    }
                }
                catch 
                {
                }
            }
        }
        /// <summary>
        /// Reads two registers with Values[1] as the high word: [10000, 1] gives 65536 + 10000 =
        /// 75536 counts, times direction. With the default scale that is 75536 / 10000 * 0.1 =
        /// 0.75536 length units, from which position_init is subtracted.
        /// </summary>
        public void read_position()//标尺位置
        {
            var address = (ushort)ADDRESS_POSITION_START;
            ushort GetValuesNum = 2;
            this.is_online = 0;
            if (this.modbusMaster == null)
            {
                return;
            }
            else
            {
                try
                {
                    bool isSuccess = false;
                    ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                    if (isSuccess == true)
                    {
                        this.position_raw = (float)((Values[1] * 65536 + Values[0])*this.direction);
                        this.position_init_raw = (float)(this.position_raw / this.cycle_step * this.cycle_length);
                        if(find_zero_flag == 1)
                        {
                            this.position = this.position_init_raw - this.position_init + (float)this.min_length;
                        }
                        else
                        {
                            this.position = this.position_init_raw - this.position_init;
                        }
                        this.is_online = 1;
                    }
                }
                catch 
                {
                }
            }
        }
        /// <summary>
        /// Torque and speed are read every pass before homing; after homing they are read only
        /// while need_torque_flag is 1 and otherwise keep their last values. Errors are cleared
        /// each pass at or below min_length and every 50th pass elsewhere, and position is read
        /// last.
        /// </summary>
        public void read_all_info()
        {
            if(find_zero_flag == 0)
            {
                this.read_torque();
                this.read_rpm();
            }
            else if( need_torque_flag == 1)
            {
                read_rpm();
                read_torque();
            }
            
            time_clear++;
            if(this.position <= this.min_length)
            {
                set_clear_error();
            }
            else if (time_clear >= 50)
            {
                this.set_clear_error();
                time_clear = 0;
            }

            read_position();
        }
        /// <summary>
        /// Single write of 1 to 0xD01, returning 1 on acknowledgement and 0 on failure or
        /// exception; the state machine repeats it each pass until it returns 1.
        /// </summary>
        public int rest_codec()//复位错误
        {
            if (this.modbusMaster == null && this.is_online == 1)
            {
                return 0;
            }
            else
            {
                try
                {
                    bool isSuccessed = false;
                    var address = (ushort)0x0d01;
                    this.modbusMaster.WriteSingleRegisters(id, address, 1, out isSuccessed);
                    if (isSuccessed == true)
                    {
                        Console.WriteLine("0x0D01 1 成功");
                        return 1;
                    }
                    else
                    {
                        Console.WriteLine("写入0008 2 失败");
                    }
                }
                catch 
                {
                }
            }
            return 0;
        }
        /// <summary>
        /// Writes the torque to 0x703 as a 16-bit value, so negative values go as two's complement;
        /// it does nothing unless the master exists and is_online is 1.
        /// </summary>
        public void ctrl_torque(short torque)//设置转矩
        {
            if (this.modbusMaster == null)
            {
                return;
            }
            if (this.is_online != 1)
            {
                return;
            }

            try
            {
                bool isSuccess = false;
                var address = (ushort)0x703;
                this.modbusMaster.WriteSingleRegisters(id, address, (ushort)torque, out isSuccess);
            }
            catch 
            {
            }

        }
        /// <summary>
        /// Reads 0x200 and returns true only for 0. A failed read or an exception also returns
        /// false, so the find-zero branch cannot tell a link error from another mode and
        /// reconfigures speed mode in either case.
        /// </summary>
        public bool check_is_rpm_mod()
        {
            bool isSuccess = false;
            try
            {
                ushort address = 0x200;
                ushort GetValuesNum = 1;
                ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                if (isSuccess == true)
                {
                    if (Values[0] == 0)
                    {
                        return true; //速度模式
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Same read as check_is_rpm_mod, but true only when 0x200 holds 2.
        /// </summary>
        public bool check_is_torque_mod()
        {
            bool isSuccess = false;
            try
            {
                ushort address = 0x200;
                ushort GetValuesNum = 1;
                ushort[] Values = this.modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                if (isSuccess == true)
                {
                    if (Values[0] == 2)
                    {
                        return true; //转矩模式
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Like disable_motor but with a 100 ms pause between tries; on success it also sets
        /// public_is_enable to -1, so the bypass branch stops calling it.
        /// </summary>
        public void set_disable()
        {
            while (true)
            {
                try
                {
                    //设置失能 0x303
                    ushort address = 0x303;
                    ushort num = 0x00;
                    bool isSuccess = false;

                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 0;
                        public_is_enable = -1;
                        Console.WriteLine("设置为失能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为失能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Disables the drive, writes 2 to 0x200 until the read-back shows 2, then enables it, each
        /// step retried until acknowledged. It returns at once when the master is null or is_online
        /// is not 1.
        /// </summary>
        public void enable_torque_mod()//设置转矩模式
        {
            if (this.modbusMaster == null)
            {
                Console.WriteLine("modbusMaster == null return");
                return;
            }
            if (this.is_online != 1)
            {
                Console.WriteLine("is_online != 1 return");
                return;
            }

            while (true)
            {
                try
                {
                    //设置失能 0x303
                    ushort address = 0x303;
                    ushort num = 0x00;
                    bool isSuccess = false;

                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 0;
                        Console.WriteLine("设置为失能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为失能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
            //设置为转矩模式 0x200
            try
            {
                while (true)
                {
                    Console.WriteLine("开始设置为转矩模式------------------------------------------------");
                    ushort address = 0x200;
                    ushort num = 0x02;
                    bool isSuccess = false;

                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);
                    if (isSuccess == true)
                    {
                        Console.WriteLine("设置为转矩模式成功");
                    }
                    else
                    {
                        Console.WriteLine("设置为转矩模式失败");
                    }
                    Thread.Sleep(100);
                    try
                    {
                        address = 0x200;
                        ushort GetValuesNum = 1;
                        ushort[] Values = modbusMaster.ReadHoldingRegisters(id, address, GetValuesNum, out isSuccess);
                        if (isSuccess == true)
                        {
                            motor_servor_mod = Values[0];
                            if (motor_servor_mod == 0x02)
                            {
                                break; //退出while
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            //设置使能 0x303
            while (true)
            {
                try
                {
                    ushort address = 0x303;
                    ushort num = 0x01;
                    bool isSuccess = false;

                    modbusMaster.WriteSingleRegisters(id, address, num, out isSuccess);

                    if (isSuccess == true)
                    {
                        is_enable = 1;
                        Console.WriteLine("设置为使能成功");
                        break;
                    }
                    else
                    {
                        Console.WriteLine("设置为使能失败");
                    }
                }
                catch { }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Skipped only when the master is null and is_online is 1; otherwise the write is
        /// attempted, with exceptions swallowed and the result unused. For example, rpm 100,
        /// direction -1 and gear_ratio 2 give -200, which is written as 65336.
        /// </summary>
        public void ctrl_rpm(short rpm)//设置速率
        {
            if (this.modbusMaster == null && this.is_online == 1)
            {
                return;
            }
            else
            {
                try
                {
                    bool isSuccess = false;
                    var address = (ushort)0x0603;
                    // The speed is scaled by direction and gear ratio, then cast to short and on to
                    // ushort, so negative speeds are sent as two's complement values. The product
                    // must fit in 16 bits.
                    this.modbusMaster.WriteSingleRegisters(id, address, (ushort)(short)(rpm * this.direction * this.gear_ratio), out isSuccess);
                }
                catch 
                {
                }
            }
        }
        /// <summary>
        /// Weighted sum of the three differences, times reserve. With P 12, I 0, D 0.1, delt_p 10,
        /// delt_d 4, a previous delt_p of 2 and reserve 1, it gives 120 + 0.2 = 120.2, truncated to
        /// 120. The D term uses delt_d minus the previous delt_p.
        /// </summary>
        short get_rpm_for_pid(short delt_p,short delt_i,short delt_d,int reserve) //根据差别，计算速度 用于有尺子的速度
        {
            short out_rpm = (short)((delt_p * P + delt_i * I + (delt_d - delt_last) * D) * reserve);
            delt_last = delt_p;
            return out_rpm;
        }


        /// <summary>
        /// Previous target_delt, used by calc_rpm_by_target_length.
        /// </summary>
        double position_delt_last;
        /// <summary>
        /// Maps target_length (0 to 550) onto half the travel, adds offest and caps the result at
        /// max_length, then compares it with position less 700 and less half the travel. Example:
        /// min 0, max 1000, position 1200, offest 0, target_length 275, P 12, D 0.1 and a previous
        /// error of 0 give delt 0, target 250, error 250 and target_rpm 3000. The second term
        /// multiplies the previous error by D.
        /// </summary>
        void calc_rpm_by_target_length()//用比例的方式，直接计算速度
        {
            double delt = position - 700 - (this.max_length - this.min_length) / 2.0;
            double target_length_use = this.offest + this.target_length / 550.0 * ((this.max_length - this.min_length) / 2);//550是最大值

            if(target_length_use > max_length)
            {
                target_length_use = max_length;
            }

            double target_delt =  target_length_use - delt;


            this.target_rpm = (short)(target_delt*P + position_delt_last * D);
            this.position_delt_last = target_delt;
        }
        /// <summary>
        /// Sweep direction for target_speed_test: 0 is rising, 1 is falling.
        /// </summary>
        int step = 0;
        /// <summary>
        /// Runs once per pass as a chain of independent if blocks on work_mod, in this order:
        /// bypass, ready, waiting, error handling, jog, minsize, find zero, centre check, centring,
        /// normal. A block that changes work_mod lets a later block act in the same pass; for
        /// example, WAIT_FOR_CMD with an error can reach reset and then error-wait before
        /// returning. A switch to an earlier block waits for the next pass.
        /// </summary>
        public void target_torque_ctrl_in_timer()
        {
            // In bypass the drive is disabled once, marked by public_is_enable -1, and every pass
            // returns here before any other mode runs.
            if (this.bypass_flag == 1)
            {
                this.work_mod = this.BYPASS;
                if (public_is_enable != -1)
                {
                    this.set_disable();
                }
                return ;
            }

            // Holds zero speed while ready; a drive moved into this mode by the blocks below only
            // gets this write on the next pass.
            if (work_mod == WAIT_FOR_RDY)
            {
                this.ctrl_rpm(0);
            }

            // A read_error result of 0, which includes a failed read, counts as no error. A
            // nonzero code drops the homing flag, so the drive homes again after recovery.
            if (work_mod == WAIT_FOR_CMD)
            {
                if (0 == this.read_error())
                {
                    this.work_mod = WAIT_FOR_RDY;
                }
                else
                {
                    find_zero_flag = 0;
                    this.work_mod = MODE_RESET_ERROR_MOD;
                }
            }
            // Same decision as WAIT_FOR_CMD, entered from wherever MODE_FIND_ERROR_MOD is set.
            if (work_mod == MODE_FIND_ERROR_MOD)
            {
                if (0 == this.read_error())
                {
                    this.work_mod = WAIT_FOR_RDY;
                }
                else
                {
                    find_zero_flag = 0;
                    this.work_mod = MODE_RESET_ERROR_MOD;
                }
            }
            // Zero speed goes out before every reset attempt, so the drive is commanded still
            // while the error clears.
            if (work_mod == MODE_RESET_ERROR_MOD)
            {
                this.ctrl_rpm(0);
                // rest_codec returns 1 once the clear register was written; until then the mode
                // stays in reset and writes it again each tick.
                if(1 == this.rest_codec())
                {
                    this.work_mod = MODE_WAIT_ERROR_RESET;
                }
            }
            // Leaves error-wait only when the error reads 0; a failed read also reads as 0.
            if (work_mod == MODE_WAIT_ERROR_RESET)
            {
                if (0 == this.read_error())
                {
                    this.work_mod = WAIT_FOR_RDY;
                }
            }
            // Jog speed decays by 1 each pass toward zero, so 50 reaches 0 after 50 passes unless
            // target_rpm is set again. Upward speed is cut at or above max_length, and downward
            // speed within 10 of min_length.
            if (work_mod == MODE_JOG_MOD)//命令了继续走
            {
                if(target_rpm > 0)
                {
                    target_rpm--;
                }
                else if (target_rpm < 0)
                {
                    target_rpm++;
                }
                //不让走到2个端点
                if(position >= this.max_length )
                {
                    if(target_rpm > 0) target_rpm = 0;
                }
                else if(position <= this.min_length + 10)
                {
                    if (target_rpm < 0) target_rpm = 0;
                }

                ctrl_rpm(target_rpm);
            }
            // Every pass rewrites speed gain 50, torque limits 1700/200 and protect time 10, each
            // blocking until acknowledged. Before homing it drives down at Find_Zero_Static_Speed
            // until the torque magnitude reaches find_zero_max_torque, then marks the drive homed;
            // once homed it returns to the low stop.
            if(work_mod == MODE_MINSIZE)
            {
                set_speed_agc(50);
                set_protect_torque_min_max(1700, 200);
                set_protect_time(10);
                if (this.find_zero_flag == 0)//找到后免扰
                {
                    this.target_rpm = (short)-Math.Abs( this.Find_Zero_Static_Speed);
                    if (Math.Abs(this.torque) >= this.find_zero_max_torque)
                    {
                        this.target_rpm = 0;
                        this.find_zero_flag = 1;
                        this.torque = 0;
                        // The position captured at the stall becomes the zero; from then on
                        // read_position reports min_length there.
                        this.position_init = this.position_init_raw;
                        ctrl_rpm(this.target_rpm);
                    }
                    else
                    {
                        ctrl_rpm(this.target_rpm);
                    }
                }
                else//去最小点
                {
                    // Stops and disables when at or below min_length + 1 + offest, within 0.5 of
                    // it, or after more than 15 stalled passes. Inside 5 * MIN_SIZE the speed
                    // scales down: speed 100, MIN_SIZE 4 and 10 units left give -100 * 10 / 20 =
                    // -50. work_mod stays MODE_MINSIZE, so these checks repeat on later passes.
                    need_torque_flag = 1;
                    this.target_rpm = (short)-Math.Abs(this.Back_to_Zero_Static_Speed);
                    float delt_use = (float)(this.position - (this.min_length+1+offest));

                    // no_rpm_cnt only grows here and is reset only when the stop branch fires.
                    if (torque <= -200 && rpm == 0) no_rpm_cnt++;
                    if (position <= this.min_length+1+offest || delt_use< 0.5 || (torque <= -200 && rpm == 0 && no_rpm_cnt > 15))//实现
                    {
                        // A stop reached through the stall count clears the homing flag, so the
                        // next pass in this mode searches for the low end again.
                        if(no_rpm_cnt>15)
                        {
                            find_zero_flag = 0; //表明超时
                        }
                        no_rpm_cnt = 0;
                        this.target_rpm = 0;
                        ctrl_rpm(this.target_rpm);
                        this.disable_motor();
                    }
                    else if(delt_use < 5*MIN_SIZE)
                    {
                        this.target_rpm = (short)(-Math.Abs(this.Back_to_Zero_Static_Speed) * (float)(delt_use / ( 5 * MIN_SIZE)));
                    }
                    //速度大时候碰到障碍物停止运行
                    if (Math.Abs(this.torque) >= 1000)
                    {
                        // Any torque of 1000 or more, in either direction, overrides the computed
                        // speed with zero.
                        this.target_rpm = 0;
                    }

                    ctrl_rpm(this.target_rpm);
                }
            }
            // Both find-zero modes act alike here. In speed mode they drive down with a fixed
            // torque threshold of 150; on reaching it they mark the drive homed, clear torque and
            // the torque buffer, and switch to centring, which runs later in this same pass.
            // Outside speed mode enable_rpm_mod is called and the search resumes on the next pass.
            if(work_mod == MODE_FIND_ZERO_MOD ||work_mod == MODE_FIND_ZERO_MOD_AND_STOP)
            {
                if (check_is_rpm_mod() == true)
                {
                    this.set_speed_agc(50);
                    this.set_protect_time(50);
                    this.target_rpm = (short)-Math.Abs(this.Find_Zero_Static_Speed);
                    if (Math.Abs(this.torque) >= 150)
                    {
                        this.target_rpm = 0;
                        this.find_zero_flag = 1;
                        this.work_mod = MODE_GO_TO_CENTRL_MOD;
                        this.torque = 0;
                        // position_init takes this pass's reading, so from the next read_position
                        // the contact point reads as min_length.
                        this.position_init = this.position_init_raw;
                        torque_get_index = 0;
                        for (int i = 0; i < torque_list.Length; i++) //清除转矩
                            torque_list[i] = 0;
                    }
                    ctrl_rpm(this.target_rpm);
                }
                else
                {
                    this.enable_rpm_mod();
                }

            }
            // Centres within ±10 of the midpoint of min_length and max_length, moving down at
            // Back_to_Central_Static_Speed and up at twice that; inside the band it stops,
            // restores speed_agc and enters normal mode. Without homing it switches to find zero,
            // which runs on the next pass.
            if(work_mod == MODE_CHECK_G_CENTRAL)
            {
                need_torque_flag = 1;
                if (find_zero_flag == 1)//找到后免扰
                {
                    if (this.position > (this.max_length + this.min_length) / 2.0 + 10)
                    {
                        target_rpm = (short)-Back_to_Central_Static_Speed;
                    }
                    else if (this.position < (this.max_length + this.min_length) / 2.0 - 10)
                    {
                        target_rpm = (short)(2 * Back_to_Central_Static_Speed);
                    }
                    else
                    {
                        target_rpm = 0;
                        this.need_torque_flag = 0;
                        this.work_mod = MODE_NORMAL_MOD;
                        set_speed_agc(speed_agc);
                    }
                    ctrl_rpm(this.target_rpm);
                }
                else if (find_zero_flag == 0)//没找到三种方式推过去
                {
                    this.work_mod = MODE_FIND_ZERO_MOD;
                }
            }
            // Every pass rewrites gain, protect time 3000, torque limits 1900/1700 and the enable,
            // each blocking until acknowledged, before steering to within ±1 of the midpoint.
            // Without homing it falls back to find zero on the next pass.
            if(work_mod == MODE_GO_TO_CENTRL_MOD)//检查找到时候是否达到重心,找倒0停，找重用1s会自动找0
            {
                this.set_speed_agc(this.speed_agc);
                this.set_protect_time(3000);
                this.set_protect_torque_min_max(1900, 1700);
                this.set_enable_motor();
                need_torque_flag = 1;
                if (find_zero_flag == 1)//找到后免扰
                {
                    // Speed is proportional to the offset, with +1 inside abs. Midpoint 500 and
                    // position 510 give abs 11, and with Back_to_Central_Static_Speed 50 the speed
                    // is -(2*11 + 1) = -23; position 490 gives abs 9 and 4*9 + 1 = 37. Large
                    // offsets cap at -speed downward and 2*speed upward.
                    if (this.position > (this.max_length + this.min_length) / 2.0 + 1)
                    {
                        float abs = (float)(position - (this.max_length + this.min_length) / 2.0 + 1);
                        if (abs > Back_to_Central_Static_Speed)
                        {
                            target_rpm = (short)-Back_to_Central_Static_Speed;
                        }
                        else
                        {
                            target_rpm = (short)-(2 * abs + 1);
                        }
                    }
                    else if (this.position < (this.max_length + this.min_length) / 2.0 - 1)
                    {
                        float abs = (float)(-1.0 * (position - (this.max_length + this.min_length) / 2.0 + 1));
                        if (abs > Back_to_Central_Static_Speed)
                        {
                            target_rpm = (short)(2 * Back_to_Central_Static_Speed);
                        }
                        else
                        {
                            target_rpm = (short)(4 * abs + 1);
                        }
                    }
                    else
                    {
                        target_rpm = 0;
                        this.need_torque_flag = 0;
                        this.work_mod = MODE_NORMAL_MOD;
                        set_speed_agc(speed_agc);
                    }
                    ctrl_rpm(this.target_rpm);
                }
                else if (find_zero_flag == 0)//没找到三种方式推过去
                {
                    this.work_mod = MODE_FIND_ZERO_MOD;
                }
            }
            // Normal tracking needs homing: without it the mode becomes find zero and the pass
            // ends.
            if (this.work_mod == MODE_NORMAL_MOD)
            {

                if(find_zero_flag == 0)//没有找到0重新获得跳转到找0模式
                {
                    this.work_mod = MODE_FIND_ZERO_MOD;
                    return;
                }
                else if (find_zero_flag == 1)
                {
                    this.calc_rpm_by_target_length();
                    // Dither: after target_zhendong_max_num passes the sign flips, starting from
                    // 0, so the first flip sets +1. With the default of 1 and target_zhendong 20,
                    // the offsets run +20, -20, +20 on successive passes.
                    target_zhendong_num++;
                    if (this.target_zhendong_num >= this.target_zhendong_max_num)
                    {
                        target_zhendong_num = 0;
                        if(this.target_zhendong_direction >= 1)
                        {
                            this.target_zhendong_direction = -1;
                        }
                        else
                        {
                            this.target_zhendong_direction = 1;
                        }
                    }
                    this.target_rpm = (short)(this.target_rpm + this.target_zhendong_direction * this.target_zhendong);
                    if(uav_mod_flag == 0)
                    {
                        PROTECT_RATE_use = PROTECT_RATE;
                    }
                    else
                    {
                        PROTECT_RATE_use = PROTECT_RATE/2;
                    }

                    // Guard bands: near the top, outside uav mode any target of -1 or above
                    // becomes -2, pushing down; in uav mode an upward target is zeroed instead,
                    // along with target_real_rpm. The bottom band mirrors this with +2 and
                    // downward targets. With min 0, max 1000 and PROTECT_RATE 10, the top band
                    // starts above 900.
                    if (position > (max_length - (max_length - min_length) / PROTECT_RATE_use))
                    {
                        if(uav_mod_flag == 0)
                        {
                            if (target_rpm >= -1) target_rpm = -2;
                        }
                        else
                        {
                            if (target_rpm >= 1) 
                            {
                                target_real_rpm = 0;
                                target_rpm = 0;
                            }

                        }

                    }
                    else if (position < (min_length + (max_length - min_length) / PROTECT_RATE_use))
                    {
                        if (uav_mod_flag == 0)
                        {
                            if (target_rpm <= 1) target_rpm = 2;
                        }
                        else
                        {
                            if (target_rpm <= -1) 
                            {
                                target_real_rpm = 0;
                                target_rpm = 0;
                            }
                        }
                    }
                    // These may write gain and timing registers, and each such write blocks until
                    // acknowledged.
                    set_zhendong_agc();
                    set_time_up_add();

                    //至少要4下周期转到相应速度 具体实现为4^n的变化
                    if (target_real_rpm > target_rpm)
                    {
                        // Ramp: target_real_rpm closes a quarter of the gap plus 1 each pass, so
                        // from 0 toward 100 it goes 26, 45, 59 and so on; a zero target snaps it
                        // to zero.
                        target_real_rpm -= (short)((target_real_rpm-target_rpm) / 4 + 1);
                    }
                    else if (target_real_rpm < target_rpm)
                    {
                        target_real_rpm += (short)((target_rpm - target_real_rpm) / 4 + 1);
                    }

                    if(target_rpm == 0) target_real_rpm = 0;
                    // Only uav mode sends the ramped speed; otherwise the unramped target goes
                    // straight to the drive.
                    if(this.uav_mod_flag == 1)
                    {
                        ctrl_rpm(target_real_rpm);
                    }
                    else
                    {
                        ctrl_rpm(target_rpm);
                    }
                }
            }
        }


        /// <summary>
        /// Every 10th pass, counted by target_cnt_for_spped_up_set, picks the 0x801 value from the
        /// mode flags. In plain mode with current_index 0 or 1 it writes 430 - min(engine_zhendong,
        /// 80) when engine_zhendong moved by more than 2 (30 gives 400, 120 gives 350); other
        /// indexes get 480. Ground mode gets 1000 and uav without gear 2000. The two
        /// gear-with-ground cases are checked every pass and write 500. Except for the first case,
        /// writes are skipped when speed_time_add_current already matches.
        /// </summary>
        void set_time_up_add()
        {
            target_cnt_for_spped_up_set++;
            if (target_cnt_for_spped_up_set >= 10 && uav_mod_flag == 0 && uav_gear_mod_flag == 0 && uav_ground_mod_flag == 0)
            {
                target_cnt_for_spped_up_set = 0;
                if(current_index == 0 || current_index == 1)
                {
                    if (Math.Abs(engine_zhendong_last - this.engine_zhendong)>2)
                    {
                        short delt;
                        if (this.engine_zhendong < 80)
                        {
                            delt = (short)(this.engine_zhendong);
                        }
                        else
                        {
                            delt = 80;
                        }
                        set_time_add_for_speed_ctrl_d_agc((ushort)(430 - delt));
                        this.engine_zhendong_last = this.engine_zhendong;
                    }
                }
                else
                {
                    if (this.speed_time_add_current != (480))
                    {
                        set_time_add_for_speed_ctrl_d_agc(480);
                    }
                }


            }
            else if (target_cnt_for_spped_up_set >= 10 && uav_mod_flag == 0 && uav_gear_mod_flag == 0 && uav_ground_mod_flag == 1)
            {
                target_cnt_for_spped_up_set = 0;
                if (this.speed_time_add_current != (1000))
                {
                    set_time_add_for_speed_ctrl_d_agc(1000);
                }
            }
            else if (target_cnt_for_spped_up_set >= 10 && uav_gear_mod_flag == 0 && uav_mod_flag == 1)
            {
                target_cnt_for_spped_up_set = 0;
                if (this.speed_time_add_current != (2000))
                {
                    set_time_add_for_speed_ctrl_d_agc(2000);
                }
            }
            else if (uav_gear_mod_flag == 1 && uav_mod_flag == 1 && uav_ground_mod_flag == 1)//直升机拉满速度
            {
                if (this.speed_time_add_current != (500))
                {
                    set_time_add_for_speed_ctrl_d_agc(500);
                }
            }
            else if (uav_gear_mod_flag == 1 && uav_mod_flag == 0 && uav_ground_mod_flag == 1)
            {
                if (this.speed_time_add_current != (500))
                {
                    set_time_add_for_speed_ctrl_d_agc(500);
                }
            }
        }



        /// <summary>
        /// Runs its body when more than 20 passes have gone by, when a vibration target is set
        /// while the drive still has the baseline gain, or, outside uav mode, when no target is set
        /// and the gain differs from baseline. It then either raises stiffness or restores the
        /// baseline.
        /// </summary>
        void set_zhendong_agc()
        {
            target_cnt_for_agc_set++;
            if (
                    target_cnt_for_agc_set > 20 ||
                    (zhendong_agc_target > 0 && speed_agc_current == speed_agc )||
                    ((zhendong_agc_target == 0 && speed_agc_current != speed_agc && uav_mod_flag == 0))
                )
            {
                target_cnt_for_agc_set = 0;
                // Raises the gain in uav mode below 1000 rpm with a dither of 100 or more, in gear
                // mode, or whenever zhendong_agc_target is positive. It writes only when
                // target_zhendong changed since the last raise: speed_agc + target_zhendong/10
                // (150 + 300/10 = 180), speed_agc + zhendong_agc_target (plus 40 more unless
                // current_index is 0 or 1), or speed_agc + 50 in gear mode.
                if (
                        (Math.Abs(target_rpm) < 1000 && target_zhendong >= 100 && uav_mod_flag == 1) ||
                         uav_gear_mod_flag == 1 ||
                        (zhendong_agc_target > 0)
                    ) //直升机有震动的时候刚度拉高
                {
                    this.target_cnt++;
                    if (target_zhendong != target_zhendong_last)
                    {
                        if(uav_gear_mod_flag == 0)
                        {
                            if(zhendong_agc_target == 0)
                            {
                                set_speed_agc((ushort)(speed_agc + target_zhendong/10));
                            }
                            else
                            {
                                if (current_index == 0 || current_index == 1)
                                {
                                    set_speed_agc((ushort)(speed_agc + zhendong_agc_target));
                                }
                                else
                                {
                                    set_speed_agc((ushort)(speed_agc + 40 + zhendong_agc_target));
                                }


                            }

                        }
                        else
                        {
                            set_speed_agc((ushort)(speed_agc + 50));
                        }

                        // Acceleration time drops by a quarter of the dither, capped at 400: the
                        // default 100 with a dither of 300 gives 100 - 75 = 25, and a dither of
                        // 400 or more gives 0.
                        if(target_zhendong < 400)
                        {
                            float delt = target_zhendong;
                            set_time_speed_up((ushort)(time_for_speed_up - delt / 4 ));
                        }
                        else
                        {
                            float delt = 400;
                            set_time_speed_up((ushort)(time_for_speed_up - delt /  4));
                        }
                    }
                    this.target_zhendong_last = target_zhendong;
                    
                }
                else
                {
                    // Restores the baseline only when the recorded gain differs: speed_agc and
                    // time_for_speed_up outside uav mode, gain 50 and time 1000 in uav mode.
                    if (uav_mod_flag == 0)
                    {
                        if (speed_agc_current != speed_agc)
                        {
                            set_speed_agc(speed_agc);
                            set_time_speed_up(time_for_speed_up);
                        }
                    }
                    else if(uav_mod_flag == 1)
                    {
                        if (speed_agc_current != 50)
                        {
                            set_speed_agc(50);
                            set_time_speed_up(1000);
                        }
                    }
                }
            }
        }
        void reset_e40_error()
        {

        }
        /// <summary>
        /// Sends the current target, then steps it by 100 toward the sweep end. The switch to
        /// falling happens in the same call that reached 3000, so that call also subtracts 100 and
        /// the highest value sent is 2900. At the low end, -3000 is sent before the sweep turns.
        /// </summary>
        public void target_speed_test()//设置速率
        {
            ctrl_rpm(this.target_rpm);
            if (this.step == 0)
            {
                this.target_rpm += 100;
                if (this.target_rpm >= 3000)
                {
                    this.step = 1;
                }
            }
            if (this.step == 1)
            {
                this.target_rpm -= 100;
                if (this.target_rpm <= -3000)
                {
                    this.step = 0;
                }
            }
        }
    }
}
