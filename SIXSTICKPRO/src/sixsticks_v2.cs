using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    /// <summary>
    /// All inputs, gains, intermediate arrays and outputs are instance fields, and many methods
    /// exchange data through them rather than through arguments. The order in which a caller runs
    /// accel_happend_run_main, the calculc_input_* players, start_timer_main_for_zhendon and
    /// start_timer_main_dof6 therefore decides which values each step sees.
    /// </summary>
    class sixsticks_v2
    {
        /// <summary>
        /// When 1, start_timer_main_dof6 replaces the six targets with real_stick_length_put_in
        /// after its per-actuator loop. calc_target and any reader of real_stick_length_target_tmp
        /// see the override, but get_motor_pid has already run on the computed targets in that
        /// call.
        /// </summary>
        public int stick_put_in;
        /// <summary>
        /// Counts consecutive accel_happend_run_main calls with input_height below
        /// input_height_for_pitch_inner_gen. While it is below input_height_max, inner_gen[1] may
        /// grow up to 5; after that it is capped at pitch_ground_in. The count resets to 0 as soon
        /// as the height reaches the threshold.
        /// </summary>
        public int input_height_cnt;
        /// <summary>
        /// When 1, every actuator target becomes -(max_value × all_rate) + 100, which is -450 with
        /// the defaults. This happens after clamping and before the crash-protection division, so
        /// it overrides all computed contributions.
        /// </summary>
        public int input_cmd;
        /// <summary>
        /// Share of max_value used by the last roll mapping call; for example, gain 5 and roll 22
        /// give 110 / 550 = 0.2. Both the roll and the centrifugal mapping write it, so after a
        /// normal start_timer_main_dof6 call it holds the centrifugal value.
        /// </summary>
        public float roll_is_full;
        public float yaw_is_full;
        public float pitch_is_full;
        public float throttle_is_full;
        /// <summary>
        /// Written by both roll mapping calls and recomputed by roll_rate_to_sim_calc at the end of
        /// start_timer_main_dof6. The value fed to calc_simulate_roll therefore comes from
        /// input_roll and input_gen[0].
        /// </summary>
        public float roll_rate_to_sim;
        public float yaw_rate_to_sim;
        public float pitch_rate_to_sim;
        /// <summary>
        /// Set by calc_height_input to 60 × input_pitch_channel when throttle_is_enable_flag is 1,
        /// and to 0 otherwise. calc_simulate_height follows it.
        /// </summary>
        public float throttle_is_to_sim;
        public float throttle_is_enable_flag;
        /// <summary>
        /// A value of 1 makes start_timer_main_dof6 skip input processing and step each target one
        /// unit toward zero per call, so a target of 300 needs 300 calls to return.
        /// </summary>
        public float reset_type;
        public float input_all_rate;
        public float input_all_rate_force;
        //外部输入数据
        public float input_roll;
        public float input_pitch;
        public float input_yaw;
        public float input_height;
        public float input_fspeed;
        public float input_faccel;
        public float input_faccel_temp;
        public float input_yspeed;
        public float input_throttle;
        public float input_throttle_min;
        public float input_hspeed;
        public float input_hspeed_last;
        /// <summary>
        /// Built by calc_hspeed_tanxin. With bracket_elasticity_all as gain, it becomes
        /// tanxinTarget, which adds the same value to all six actuators after a ±150 clamp.
        /// </summary>
        public float input_hspeed_tanxin;
        public float input_hspeed_tanxin_delt;
        public float input_hspeed_tanxin_delt_last;
        public float input_hspeed_tanxin_last;
        /// <summary>
        /// Phase in degrees for calc_hspeed_tanxin. It advances by 6 per call and is not wrapped,
        /// so its sine repeats every 60 calls.
        /// </summary>
        public float input_hspeed_calc_index;
        /// <summary>
        /// Any change of this value against input_GEAR_RATE_last starts a new timed period in
        /// get_gear_zhendong.
        /// </summary>
        public float input_GEAR_RATE;
        public float input_GEAR_RATE_last;
        /// <summary>
        /// Compared with input_flap_rate_last in six_get_flap_move. Only the direction of a change
        /// matters; each change moves flap_mover_target by flap_rate_all.
        /// </summary>
        public float input_flap_rate;
        public float input_flap_rate_last;
        public float input_reverse_trust;
        public float input_fire_gun;
        public float input_brake;
        /// <summary>
        /// Previous input_pitch, followed by the first and second differences of pitch between
        /// main_calc_Bounced_Landing calls. These advance only while plane_flag is above 0.
        /// </summary>
        public float input_pitch_last;
        public float input_pitch_speed;
        public float input_pitch_speed_last;
        public float input_pitch_speed_speed;
        /// <summary>
        /// Speed ratio computed by calc_fans_temp, from which the first two fan rates are derived.
        /// </summary>
        public float spped_rate;
        public float input_fspeed_last;
        /// <summary>
        /// Largest input_fspeed seen. It only grows, so spped_rate stays lower after a single high
        /// reading.
        /// </summary>
        public float input_fspeed_max;
        public int spped_rate_throttle_huomian;
        /// <summary>
        /// Counts the upward crossings of protect_value_for_huandang that started a throttle pulse
        /// in six_stick_change_by_speed. The _last copy is refreshed on every call of that method.
        /// </summary>
        public int inut_forward_back_happend_num;
        public int inut_forward_back_happend_num_last;
        /// <summary>
        /// Counts height transitions seen by six_stick_change_by_speed. It is incremented only when
        /// no up/down pulse amplitude is pending.
        /// </summary>
        public int inut_up_down_happend_num;
        public int inut_up_down_happend_num_last;
        /// <summary>
        /// Pulse amplitudes. A nonzero value starts the matching calculc_input_* player, which
        /// multiplies it by each table entry in turn and sets it back to 0 when the table ends. The
        /// *_action fields are a second amplitude added to the same entry.
        /// </summary>
        public int input_forward_back;
        public int input_left_right;
        public int input_up_down;
        public int input_roll_accel;
        public int input_pitch_accel;
        public int input_forward_back_action;
        public int input_left_right_action;
        public int input_up_down_action;
        public int input_roll_accel_action;
        public int input_pitch_accel_action;
        public int input_forward_back_last;
        public int input_left_right_last;
        public int input_up_down_last;
        public int input_roll_accel_last;
        public int input_pitch_accel_last;
        /// <summary>
        /// Current pulse outputs. Each of the two products is truncated to int separately: entry
        /// 0.5 with amplitude 3 and action 3 gives 1 + 1 = 2, not 3.
        /// </summary>
        public int input_forward_back_real;
        public int input_left_right_real;
        public int input_up_down_real;
        public int input_up_down_real_ack;
        public int input_roll_accel_real;
        public int input_pitch_accel_real;
        public int input_abs_info;
        /// <summary>
        /// Multiplied by round_cehua_all and mapped with the forward/back sign pattern into
        /// absInfoTarget.
        /// </summary>
        public int input_abs_temp_info;
        //仿真输入数据
        public float input_roll_sim;
        /// <summary>
        /// These *_sim fields are copied over the live inputs in start_timer_main_dof6 while
        /// sim_flag, crash_flag or forced centering is 1, or while the startup countdown is above
        /// 0.
        /// </summary>
        public float input_pitch_sim;
        public float input_yaw_sim;
        public float input_height_sim;
        public float input_fspeed_sim;
        public float input_faccel_sim;
        public float input_yspeed_sim;
        public float input_throttle_sim;
        public float input_hspeed_sim;
        /// <summary>
        /// Added to spped_rate in calc_fans_temp, divided by the same divisor as speed.
        /// input_tyre_slip_max only grows.
        /// </summary>
        public float input_tyre_slip;
        public float input_tyre_slip_max;
        public int input_forward_back_sim;
        public int input_left_right_sim;
        public int input_up_down_sim;
        public int input_roll_accel_sim;
        public int input_pitch_accel_sim;
        /// <summary>
        /// Per-call change of input_roll in judje_is_crashed. A change larger than 100 in magnitude
        /// while the height is not above 10 sets crash_flag and arms a 100-call countdown in
        /// calc_input_roll_over_num.
        /// </summary>
        public float calc_input_roll_speed;
        public float calc_input_roll_last;
        public int calc_input_roll_over_num;
        /// <summary>
        /// Smoothed yaw value from accel_happend_run_main. It is the input for yawStickTarget,
        /// centrifugalTarget and yawLeftRightTarget and, scaled by input_gen[6], for
        /// six_agc_zhendong.
        /// </summary>
        public float input_yaw_calcueate_real;
        public int sim_flag;
        /// <summary>
        /// Set by judje_is_crashed and cleared by its countdown, or by tringle_reset_flag_run when
        /// input_crash_reset_channel is 1. While it is set, start_timer_main_dof6 uses the
        /// simulated inputs.
        /// </summary>
        public int crash_flag;
        //效果系数
        public float zhendong_rate_all;
        /// <summary>
        /// Each *_all rate is the active value used in the calculations, and its *_raw_all partner
        /// is the base that set_public_ui_Agent scales. cop_main sets both to the loaded value,
        /// while each string setter below changes only the one it names.
        /// </summary>
        public float zhendong_rate_raw_all;
        public float gear_rate_raw_all;
        public float flap_rate_raw_all;
        public float reverse_rate_raw_all;
        public float fire_gun_rate_raw_all;
        public float brake_rate_raw_all;
        public float gear_rate_all;
        public float flap_rate_all;
        public float reverse_rate_all;
        public float fire_gun_rate_all;
        public float brake_rate_all;
        /// <summary>
        /// Multiplies every speedVibrationTarget entry and is the gain for tanxinTarget.
        /// </summary>
        public float bracket_elasticity_all;
        public float bracket_elasticity_raw_all;
        /// <summary>
        /// Gain for absInfoTarget and, together with input_fspeed, for yawLeftRightTarget.
        /// </summary>
        public float round_cehua_all;
        public float round_cehua_raw_all;
        /// <summary>
        /// Multiplied by input_fspeed to give the gain of centrifugalTarget.
        /// </summary>
        public float centrifugal_force_all;
        public float centrifugal_force_raw_all;
        public float wind_speed_all;
        public float wind_speed_raw_all;
        public float uav_trye_perruse_all;
        public float uav_trye_perruse_raw_all;
        public float car_gear_change_all;
        public float car_gear_change_raw_all;
        //通道数据
        public float input_roll_channel;
        /// <summary>
        /// calc_input_accel turns the channel values into per-call deltas and keeps each previous
        /// value. input_pitch_channel also sets throttle_is_to_sim.
        /// </summary>
        public float input_pitch_channel;
        public float input_throttle_channel;
        public float input_yaw_channel;
        /// <summary>
        /// A change of this value to 2 toggles force_go_to_certral_position in
        /// tringle_reset_flag_run. Holding it at 2 does not toggle again.
        /// </summary>
        public int input_reset_channel;
        public int input_reset_channel_last;
        /// <summary>
        /// With crash_flag set, a value of 1 clears both crash_flag and forced centering. Without a
        /// crash, 1 counts down the forced-centering timeout and any other value reloads it.
        /// </summary>
        public int input_crash_reset_channel;
        public float input_roll_channel_last;
        public float input_pitch_channel_last;
        public float input_throttle_channel_last;
        public float input_yaw_channel_last;
        public float input_roll_channel_delt;
        public float input_pitch_channel_delt;
        public float input_throttle_channel_delt;
        public float input_yaw_channel_delt;
        /// <summary>
        /// Logged with six decimals by get_all_sixstick_status; the calculations here do not read
        /// it.
        /// </summary>
        public double longtidue;
        public double latidue;
        /// <summary>
        /// Pose values derived from the final targets by calc_target. start_timer_main_dof4 turns
        /// calc_pitch_target, calc_roll_target and calc_height_target into corner heights.
        /// </summary>
        public float calc_roll_target;
        public float calc_pitch_target;
        public float calc_yaw_target;
        public float calc_height_target;
        public float calc_forward_target;
        public float calc_transe_target;
        /// <summary>
        /// With vr_mode_flag 1 and vr_mode_bypass 0, roll drives temp_0_1 with the full
        /// input_gen[0] / vr_offest and pitch goes through six_stick_forward_or_back_for_vr. With
        /// vr_mode_flag 0 or bypass 1, roll uses half that factor and pitch uses the pitch mapping.
        /// </summary>
        public int vr_mode_flag;
        public int vr_mode_bypass;
        /// <summary>
        /// Passed as need_decress_input. When it is 1, negative pitch input to the VR mapping is
        /// divided by 15 before clamping.
        /// </summary>
        public int vr_pitch_bypass;
        public int gt_car_mod;
        public float period_forward;
        public float Amplitude_forward;
        public int dr_mode_flag;
        /// <summary>
        /// In profile -1, the string "1" selects input_fspeed_for_yaw_mode_speed as the yaw mode.
        /// </summary>
        public string special_mode;

        public const int GET_CHANNEL_AND_YAWSPEED_AND_FSPPED = 0;
        public const int GET_YAWSPEED_AND_FSPPED = 1;
        public const int GET_ONLY_CHANNEL = 2;
        public const int GET_ONLY_YAWSPEED = 3;
        public const int GET_FOR_CV_YAWSPEED = 4;

        /// <summary>
        /// Scales max_value for every target clamp, giving ±550 with the default of 1.0.
        /// </summary>
        public float all_rate = 1.0f;
        /// <summary>
        /// Half-period limits for the sign toggle in six_stick_change_by_speed, on the ground and
        /// in the air.
        /// </summary>
        public int max_num_ground = 2;
        public int max_num_air = 4;
        /// <summary>
        /// Number of near-ground calls during which inner_gen[1] may reach 5 before pitch_ground_in
        /// caps it.
        /// </summary>
        public int input_height_max = 50;
        public float input_up_down_zhengdon_agc_down = 50;
        public float input_up_down_zhengdon_agc_up = 5;
        /// <summary>
        /// Static fields are initialized before instance fields, so this copy is 550 and the arrays
        /// below have 6 entries.
        /// </summary>
        public int max_value_public = max_value;
        //下面是设置数值的
        public int[] real_stick_length_put_in = new int[sticks_num];
        /// <summary>
        /// Raw measured lengths, written by get_length_for_single_string or get_agent_frame.
        /// start_timer_main_dof6 subtracts sectral_value to centre them on zero.
        /// </summary>
        public float[] real_stick_length_src_tmp = new float[sticks_num];
        /// <summary>
        /// Starts at 1300 - 550 = 750 per actuator. A reading counts only if it is at least half
        /// this value, 375 by default; get_min_length replaces these minima with the current
        /// readings.
        /// </summary>
        public float[] real_stick_length_src_min_tmp = new float[] {
        sectral_value-max_value,
        sectral_value-max_value,
        sectral_value-max_value,
        sectral_value-max_value,
        sectral_value-max_value,
        sectral_value-max_value };
        /// <summary>
        /// Starts at 1300 + 550 = 1850 per actuator.
        /// </summary>
        public float[] real_stick_length_src_max_tmp = new float[] {
        sectral_value+max_value,
        sectral_value+max_value,
        sectral_value+max_value,
        sectral_value+max_value,
        sectral_value+max_value,
        sectral_value+max_value };
        public float[] real_stick_length_src_cen_tmp = new float[sticks_num];
        /// <summary>
        /// Measured length minus sectral_value, so a reading of 1400 gives 100. It keeps its
        /// previous value when a reading fails the half-minimum test.
        /// </summary>
        public float[] real_stick_length_calc_tmp = new float[sticks_num];
        /// <summary>
        /// Summed and clamped target per actuator, in the same centred units; get_motor_pid
        /// compares it with real_stick_length_calc_tmp.
        /// </summary>
        public float[] real_stick_length_target_tmp = new float[sticks_num];

        /// <summary>
        /// Corner-height targets from start_timer_main_dof4; entries 2 and 5 are held at zero.
        /// </summary>
        public float[] real_stick_length_target_tmp_dof4 = new float[sticks_num];
       
        /// <summary>
        /// Per-actuator input to six_agc_zhendong, where it is divided by 10 and clamped to ±50.
        /// </summary>
        public float[] input_real_stick_agc_zhendong_target = new float[sticks_num];
        public float[] real_stick_agc_zhendong_target = new float[sticks_num];
        /// <summary>
        /// Smoothed values that move halfway toward real_stick_agc_zhendong_target on each call of
        /// six_agc_zhendong.
        /// </summary>
        public float[] real_stick_agc_zhendong = new float[sticks_num];

        /// <summary>
        /// calc_fans_temp writes entries 0 and 1.
        /// </summary>
        public int[] real_fans_rate = new int[fans_num];

        /// <summary>
        /// Left and right instances; main_calc_Bounced_Landing uses them for actuators 0 and 1
        /// respectively.
        /// </summary>
        suspensiion_simulate t_suspensiion_simulate_l = new suspensiion_simulate();
        suspensiion_simulate t_suspensiion_simulate_r = new suspensiion_simulate();

        /// <summary>
        /// PID outputs per actuator, within ±max_speed, or 0 once the length watchdog has run out.
        /// </summary>
        public int[] target_motor_speed = new int[sticks_num];
        /// <summary>
        /// 4000 plus up to 3000 from positive forward acceleration; see
        /// six_stick_change_angle_to_change_robo_energy_num_forward_or_back.
        /// </summary>
        public int target_robo_energy = 4000;
        /// <summary>
        /// 4000 plus 30000 × input_throttle, recomputed on each normal start_timer_main_dof6 call.
        /// </summary>
        public int target_robo_speed = 4000;
        /// <summary>
        /// Air pulse table: eleven entries of 6 followed by seven negative entries. A pulse plays
        /// one entry per call, so the table length sets the pulse duration.
        /// </summary>
        float[] function_data = new float[] { 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, -6, -6, -6, -12, -6, -6, -6 };
        /// <summary>
        /// Ground pulse table. It ramps up to 1.0, steps down through positive values and ends at
        /// -1.0. Being longer than function_data, it keeps an index carried over from an air pulse
        /// in range.
        /// </summary>
        float[] function_data_ground = new float[] {
          0.1f, 
          0.3f, 
          0.5f, 
          0.7f, 
          0.9f, 
          1.0f,
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f, 
          1.0f,      
          1.0f,          
          1.0f,
          1.0f,
          0.7f,
          0.7f,
          0.7f,
          0.7f,
          0.7f,          
          0.5f,
          0.5f,
          0.5f,
          0.5f,
          0.5f,
          0.5f,          
          0.3f,      
          0.1f,          
         -0.3f,
         -0.3f,
         -0.3f,
         -0.3f,
         -0.3f,
         -0.3f,        
         -0.5f,
         -0.5f,
         -0.5f,
         -0.5f,
         -0.5f,
         -0.5f,
         -0.5f,         
         -0.7f,
         -0.9f,
         -1.0f,
         -1.0f,
         -1.0f,
         -1.0f,
         -1.0f ,
         -1.0f
        };
        //up and down
        public float[] rollStickTarget = new float[6];
        /// <summary>
        /// These arrays are the contributions summed per actuator in start_timer_main_dof6. Most
        /// are replaced by freshly returned arrays on each call.
        /// </summary>
        public float[] temp_0_1 = new float[6];
        public float[] pitchStickTarget = new float[6];
        public float[] temp_1_1 = new float[6];
        public float[] temp_2 = new float[6];
        public float[] temp_3 = new float[6];
        /// <summary>
        /// Filled by start_timer_main_for_zhendon, not by start_timer_main_dof6, which adds
        /// whatever that method last left here.
        /// </summary>
        public float[] speedVibrationTarget = new float[6];
        /// <summary>
        /// Smoothed in six_stick_change_by_speed toward |zhendong_rate[i] × zhendong_rate_all × 5|.
        /// It is not part of the target sum in start_timer_main_dof6.
        /// </summary>
        public float[] temp_high_frequence_zhendong = new float[6];
        public float[] forwardBackTarget = new float[6];
        public float[] temp_5_1 = new float[6];
        public float[] yawStickTarget = new float[6];
        public float[] temp_7 = new float[6];
        public float[] temp_8 = new float[6];
        public float[] hspeedStickTarget = new float[6];
        public float[] forwardBackRealTarget = new float[6];
        public float[] leftRightRealTarget = new float[6];
        public float[] upDownRealTarget = new float[6];
        public float[] rollAccelRealTarget = new float[6];
        public float[] pitchAccelRealTarget = new float[6];
        public float[] tanxinTarget = new float[6];
        public float[] absInfoTarget = new float[6];
        public float[] centrifugalTarget = new float[6];
        public float[] yawLeftRightTarget = new float[6];
        public float[] flapMoveTarget = new float[6];
        /// <summary>
        /// Filled by start_timer_main_for_zhendon when protect is 0; otherwise it keeps its last
        /// values.
        /// </summary>
        public float[] bouncedLandingTarget = new float[6];

        public int[] handle_flag = new int[20];
        public float[] input_handle = new float[20];

        /// <summary>
        /// Byte buffer and frame parser for configuration data. The loaders push file bytes in with
        /// write_a_arry, and cop_main drains them.
        /// </summary>
        private coplink coplink_data = new coplink();
        public float input_faccel_temp_max_air = 5;
        /// <summary>
        /// Limit for input_faccel_temp near the ground; the integration in accel_happend_run_main
        /// clamps it to ±this value.
        /// </summary>
        public float input_faccel_temp_max_ground = 10;

        //前馈
        //---------------------
        public float input_throttle_max = 1;
        //---------------------
        public int calc_crash_protect_num = 1;
        /// <summary>
        /// Counted down once per start_timer_main_dof6 call outside reset_type 1. While it is above
        /// 0 the simulated inputs replace the live ones, so the first 1000 calls run on the *_sim
        /// values.
        /// </summary>
        public int input_for_time_out_for_start = 1000;
        //PID 时间
        //pod的时间
        private int[] delt = new int[sticks_num];
        private int[] delt_last = new int[sticks_num];
        /// <summary>
        /// Running sum of the errors per actuator. With the default pid[1] of 0 it does not change
        /// the output.
        /// </summary>
        private int[] delt_i = new int[sticks_num];
        private int[] delt_d = new int[sticks_num];
        //====================================widget 保存到文件中去的数据（表示文件变化的一些因子)============

        //顺序转
        public float[] pid = new float[] { 2.0f, 0.0f, 0.5f };
        //顺序转
        public byte[] input_reverse = new byte[9];
        //顺序转
        public float[] input_gen = new float[9];
        /// <summary>
        /// input_gen holds the nine gains read by the mapping helpers: index 0 by roll, 1 by pitch,
        /// 5 by forward acceleration, 6 by yaw, 7 by throttle and 8 by vertical speed.
        /// input_gen_raw keeps the loaded base from which set_public_ui_Agent and
        /// set_gen_value_for_int scale.
        /// </summary>
        public float[] input_gen_raw = new float[9];
        //顺序转
        public float[] zhendong_rate = new float[6];
        //顺序转
        public float[] zhendong_rate_raw = new float[6];
        //顺序转
        public float[] zhendong_offest = new float[6];
        //顺序转
        public float[] inner_gen = new float[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// Cap for inner_gen[1] near the ground once input_height_max calls have passed.
        /// </summary>
        public float pitch_ground_in = 1.5f;
        /// <summary>
        /// Divisor in 1 + pitch² / protect_value_for_pitch, which shrinks acceleration inputs at
        /// large pitch. Pitch 10 gives 1 + 100 / 50 = 3, so an acceleration of 9 becomes 3.
        /// </summary>
        public float protect_value_for_pitch = 50.0f;
        /// <summary>
        /// Speed threshold whose upward crossing starts a throttle-based pulse in
        /// six_stick_change_by_speed.
        /// </summary>
        public float protect_value_for_huandang = 50.0f;
        /// <summary>
        /// Divides the roll gain for temp_0_1. It is loaded from frame id 8 and saved back with
        /// that id.
        /// </summary>
        public float vr_offest = 1;
        public float vr_offest_raw_all = 1.0f; 
        //====================================================================

        //底盘 无文件收到
        public float input_fspeed_for_yaw_deafult = 200;
        /// <summary>
        /// This *_deafult group is the profile that set_inner_cfg_arg(-1) copies in. The x_plane,
        /// dcs_world, speed and dji_device groups below are profiles 0, 1, 2 and 3.
        /// </summary>
        public float input_fspeed_for_yaw_mode_deafult = 2;
        public float input_fspeed_max_for_zhendon_deafult = 10000;
        public float input_height_for_zhendon_deafult = 1;
        public float input_height_for_pitch_inner_gen_deafult = -1;

        public float input_fspeed_for_yaw_x_plane = 200;
        /// <summary>
        /// This field has no initializer, so profile 0 uses yaw mode 0.
        /// </summary>
        public float input_fspeed_for_yaw_mode_x_plane;
        public float input_fspeed_max_for_zhendon_x_plane = 10000;
        public float input_height_for_zhendon_x_plane = 1;
        public float input_height_for_pitch_inner_gen_x_plane = 3;


        public float input_fspeed_for_yaw_dcs_world = 200;
        public float input_fspeed_for_yaw_mode_dcs_world = 3;
        public float input_fspeed_max_for_zhendon_dcs_world = 10000;
        public float input_height_for_zhendon_dcs_world = 1;
        public float input_height_for_pitch_inner_gen_dcs_world = 3;


        public float input_fspeed_for_yaw_speed = 200;
        public float input_fspeed_for_yaw_mode_speed = 3;
        public float input_fspeed_max_for_zhendon_speed = 10000;
        public float input_height_for_zhendon_speed = 1;
        public float input_height_for_pitch_inner_gen_speed = 3;


        public float input_fspeed_for_yaw_dji_device = 200;
        public float input_fspeed_for_yaw_mode_dji_device = 3;
        public float input_fspeed_max_for_zhendon_dji_device = 10000;
        public float input_height_for_zhendon_dji_device = 1;
        public float input_height_for_pitch_inner_gen_dji_device = -1;
        //底盘数据
        public float input_fspeed_for_yaw = 200;
        /// <summary>
        /// Active values, copied from a profile by set_inner_cfg_arg at the start of each
        /// accel_happend_run_main call. The initial 10000000 here applies only before the first
        /// such call.
        /// </summary>
        public float input_fspeed_max_for_zhendon = 10000000;
        public float input_height_for_zhendon = 1;
        public float input_height_for_pitch_inner_gen = 3;
        /// <summary>
        /// Yaw mode 4, in which input_yaw is copied instead of computed. Profile 4 uses it, and so
        /// does profile -1 when set_is_car_simulite is 1.
        /// </summary>
        public float input_fspeed_for_cv_car_mode=4;
        //
        //底盘数据读取
        //
        public void set_public_ui_Agent(ui_agent ui_Agent_input)
        {
            // The agent is stored even when its parameter array is null or has fewer than 13
            // entries; the rescale below needs all 13.
            ui_Agent = ui_Agent_input;
            if (ui_Agent.g_paramsArray != null)
            {
                if (ui_Agent.g_paramsArray.Length >= 13)
                {
                    // Any exception stops the rescale midway. Factors and gains assigned before
                    // the failing entry keep their new values, later ones keep the old, and the
                    // error is swallowed.
                    try
                    {
                        // Each factor is the parameter value over 1000, negated when ReverseFlag
                        // is set. For example, 1500 gives 1.5 and a reversed 500 gives -0.5.
                        up_and_down_agc = (float.Parse(ui_Agent.g_paramsArray[0].Value.ToString()) * (ui_Agent.g_paramsArray[0].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        roll_agc = (float.Parse(ui_Agent.g_paramsArray[1].Value.ToString()) * (ui_Agent.g_paramsArray[1].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        pitch_agc = (float.Parse(ui_Agent.g_paramsArray[2].Value.ToString()) * (ui_Agent.g_paramsArray[2].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        yaw_agc = (float.Parse(ui_Agent.g_paramsArray[3].Value.ToString()) *     (ui_Agent.g_paramsArray[3].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        acc_agc = (float.Parse(ui_Agent.g_paramsArray[4].Value.ToString()) *     (ui_Agent.g_paramsArray[4].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        lixin_agc = (float.Parse(ui_Agent.g_paramsArray[5].Value.ToString()) *   (ui_Agent.g_paramsArray[5].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        wheel_agc = (float.Parse(ui_Agent.g_paramsArray[6].Value.ToString()) *   (ui_Agent.g_paramsArray[6].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        suspension_agc = (float.Parse(ui_Agent.g_paramsArray[7].Value.ToString()) * (ui_Agent.g_paramsArray[7].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        road_agc = (float.Parse(ui_Agent.g_paramsArray[8].Value.ToString()) *      (ui_Agent.g_paramsArray[8].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        gear_agc = (float.Parse(ui_Agent.g_paramsArray[9].Value.ToString()) *      (ui_Agent.g_paramsArray[9].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        motor_agc = (float.Parse(ui_Agent.g_paramsArray[10].Value.ToString()) *    (ui_Agent.g_paramsArray[10].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        fire_agc = (float.Parse(ui_Agent.g_paramsArray[11].Value.ToString()) *     (ui_Agent.g_paramsArray[11].ReverseFlag == true ? -1 : 1)) / 1000.0f;
                        // Unlike the others, this one is divided by 100, so 100 gives 1.0.
                        all_all_rate = (float.Parse(ui_Agent.g_paramsArray[12].Value.ToString()) *  (ui_Agent.g_paramsArray[12].ReverseFlag == true ? -1 : 1)) / 100.0f;
                        

                        // Each active gain is raw × its factor × all_all_rate; raw 5 with factor
                        // 1.5 and overall 1.0 gives 7.5. Gains 2, 3 and 4 are not rescaled here.
                        input_gen[0] = (input_gen_raw[0] * roll_agc) * (all_all_rate);
                        input_gen[1] = (input_gen_raw[1] * pitch_agc) * (all_all_rate);
                        input_gen[8] = (input_gen_raw[8] * up_and_down_agc) * (all_all_rate);
                        input_gen[6] = (input_gen_raw[6] * yaw_agc) * (all_all_rate);
                        input_gen[7] = (input_gen_raw[7] * motor_agc) * (all_all_rate);
                        input_gen[5] = (input_gen_raw[5] * acc_agc) * (all_all_rate);
                        // The rate factors pair as written: lixin_agc scales the centrifugal rate,
                        // road_agc the zhendong rate, wheel_agc the gear rate, suspension_agc the
                        // bracket rate, gear_agc the car gear rate and fire_agc the fire gun rate.
                        centrifugal_force_all = centrifugal_force_raw_all * lixin_agc * (all_all_rate);
                        zhendong_rate_all = zhendong_rate_raw_all * road_agc * (all_all_rate);
                        gear_rate_all = gear_rate_raw_all * wheel_agc * (all_all_rate);
                        bracket_elasticity_all = bracket_elasticity_raw_all * suspension_agc * (all_all_rate);
                        car_gear_change_all = car_gear_change_raw_all * gear_agc * (all_all_rate);
                        fire_gun_rate_all = fire_gun_rate_raw_all * fire_agc * (all_all_rate);
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Only entry 0 of trigonometric_time is used, as the shared phase.
        /// </summary>
        float[] trigonometric_time = new float[6];
        float[] trigonometric = new float[6];



        /// <summary>
        /// The phase grows by 0.01 × period per call and the output is Amplitude × sin(phase × π),
        /// so one cycle takes 200 / period calls (200 calls for period 1). Actuators 0 and 1 share
        /// one wave, 3 and 4 lead it by π/4, and 2 and 5 stay at 0.
        /// </summary>
        public float[] six_trigonometric_motion_forward_data(float period,float Amplitude)
        {
            float[] result = new float[6];

            trigonometric_time[0] = trigonometric_time[0] + (0.01f * period);

            result[0] = (float)(Amplitude * Math.Sin(trigonometric_time[0] * Math.PI));
            result[1] = (float)(Amplitude * Math.Sin(trigonometric_time[0] * Math.PI));
            result[2] = 0.0f;
            result[3] = (float)(Amplitude * Math.Sin(trigonometric_time[0] * Math.PI + Math.PI / 4));
            result[4] = (float)(Amplitude * Math.Sin(trigonometric_time[0] * Math.PI + Math.PI / 4));
            result[5] = 0.0f;

            return result;
        }

        /// <summary>
        /// Sets per-actuator targets from the slip data and may override some of them with
        /// acceleration and yaw values. It then moves real_stick_agc_zhendong halfway toward the
        /// targets.
        /// </summary>
        public void six_agc_zhendong(float input_faccel,float input_yspeed,float [] wheel_slip_data)
        {
            for (int i = 0; i < 6; i++)
            {
                // Slip is divided by 10 and clamped, so 800 gives 50 and -120 gives -12.
                real_stick_agc_zhendong_target[i] = wheel_slip_data[i] / 10.0f;
                if (real_stick_agc_zhendong_target[i] > 50)
                {
                    real_stick_agc_zhendong_target[i] = 50;
                }
                if (real_stick_agc_zhendong_target[i] < -50)
                {
                    real_stick_agc_zhendong_target[i] = -50;
                }
            }
            // With six_plane_flag 1 the method returns here, leaving the slip targets set and
            // real_stick_agc_zhendong unchanged.
            if (six_plane_flag == 1)
            {
                return;
            }
            // Only values beyond ±200 act, and they are then clamped to ±200. The override is
            // therefore 20, on actuators 0 and 1 for positive values or on 3 and 4 for negative
            // ones.
            if (input_faccel > 200)
            {
                input_faccel = 200;
                real_stick_agc_zhendong_target[0] = Math.Abs(input_faccel / 10.0f);
                real_stick_agc_zhendong_target[1] = Math.Abs(input_faccel / 10.0f);
            }

            if (input_faccel < -200)
            {
                input_faccel = -200;
                real_stick_agc_zhendong_target[3] = Math.Abs(input_faccel / 10.0f);
                real_stick_agc_zhendong_target[4] = Math.Abs(input_faccel / 10.0f);
            }

            // Between 150 and 250 the override follows the value, so 180 gives 18 on actuator 3;
            // above 250 it is 25. Negative values act on actuator 4 the same way.
            if (input_yspeed > 150)
            {
                if (input_yspeed > 250) input_yspeed = 250;
                real_stick_agc_zhendong_target[3] = Math.Abs(input_yspeed / 10.0f);
            }

            if (input_yspeed < -150)
            {
                if (input_yspeed < -250) input_yspeed = -250;
                real_stick_agc_zhendong_target[4] = Math.Abs(input_yspeed / 10.0f);
            }

            // Each call halves the gap: starting at 0 toward 20 gives 10, 15, 17.5. Results under
            // 3 in magnitude are zeroed, so starting from 0 a target below 6 never builds up,
            // because its first step lands under 3.
            for (int i = 0; i < 6; i++)
            {
                if (real_stick_agc_zhendong[i] > real_stick_agc_zhendong_target[i])
                {
                    real_stick_agc_zhendong[i] = real_stick_agc_zhendong[i] - (real_stick_agc_zhendong[i] - real_stick_agc_zhendong_target[i]) / 2;
                }
                if (real_stick_agc_zhendong[i] < real_stick_agc_zhendong_target[i])
                {
                    real_stick_agc_zhendong[i] = real_stick_agc_zhendong[i] + (real_stick_agc_zhendong_target[i] - real_stick_agc_zhendong[i]) / 2;
                }
                if ((Math.Abs(real_stick_agc_zhendong[i])) < 3)
                {
                    real_stick_agc_zhendong[i] = 0;
                }
            }
        }

        /// <summary>
        /// Steps flap_mover_target on each change of input_flap_rate and moves flap_mover toward it
        /// by 1/50 of the gap per call. All six actuators get the same value.
        /// </summary>
        public float[] six_get_flap_move(float input_height)
        {
            float[] result = new float[6];
            if (input_flap_rate != input_flap_rate_last)
            {
                change_flag = 1;
                // With flap_rate_all 10, raising the setting twice and then lowering it once to a
                // nonzero value leaves the target at 10.
                if (input_flap_rate > input_flap_rate_last)
                {
                    flap_mover_target = flap_mover_target + flap_rate_all;
                }
                if (input_flap_rate < input_flap_rate_last)
                {
                    flap_mover_target = flap_mover_target - flap_rate_all;
                }
                // A change down to 0 also moves the target 0.5 toward zero, after the step.
                if (input_flap_rate == 0.0f)
                {
                    if (flap_mover_target > 0)
                    {
                        flap_mover_target = flap_mover_target - 0.5f;
                    }
                    if (flap_mover_target < 0)
                    {
                        flap_mover_target = flap_mover_target + 0.5f;
                    }
                }
                input_flap_rate_last = input_flap_rate;
            }

            // While change_flag is 1, the mover keeps closing 1/50 of the gap per call. With it at
            // 0, the mover stops once the gap is 5 or less, since 5 / 50 reaches the 0.1 limit.
            if (flap_mover > flap_mover_target)
            {
                if (((flap_mover - flap_mover_target) / 50.0f > 0.1f) || (change_flag == 1))
                {
                    flap_mover = flap_mover - ((flap_mover - flap_mover_target) / 50.0f);
                }
                else
                {
                    change_flag = 0;
                }
            }
            if (flap_mover < flap_mover_target)
            {
                if (((flap_mover_target - flap_mover) / 50.0f > 0.1f) || (change_flag == 1))
                {
                    flap_mover = flap_mover + ((flap_mover_target - flap_mover) / 50.0f);
                }
                else
                {
                    change_flag = 0;
                }
            }
            // Below height 5 the output is forced to 0 but the target is kept, so after climbing
            // the mover restarts from 0 toward it.
            if (input_height < 5)
            {
                flap_mover = 0;
            }

            for (int i = 0; i < 6; i++)
            {
                result[i] = flap_mover;
            }
            return result;
        }

        public int gear_cnt = 0;
        public float gear_zhendong = 0;
        public float gear_zhendong_time = 0;
        public int flap_cnt = 0;
        public float flap_mover = 0.0f;
        public float flap_mover_target = 0.0f;

        /// <summary>
        /// A change of input_GEAR_RATE loads gear_zhendong_time with gear_rate_all and starts a
        /// 2000-call counter. Each call then subtracts 0.01, and the method returns 1 while the
        /// time is positive, so gear_rate_all 1.5 gives about 150 calls that return 1.
        /// </summary>
        public int get_gear_zhendong()
        {
            if (input_GEAR_RATE != input_GEAR_RATE_last)
            {
                input_GEAR_RATE_last = input_GEAR_RATE;
                gear_cnt = 2000;
                gear_zhendong = 5;
                gear_zhendong_time = gear_rate_all;
            }
            if (gear_cnt > 0)
            {
                gear_zhendong_time = gear_zhendong_time - 0.01f;
                gear_cnt = gear_cnt - 1;
            }
            else if (gear_cnt == 0)
            {
                // Once the counter reaches 0 the time is cleared, so no period lasts longer than
                // 2000 calls.
                gear_zhendong_time = 0;
            }

            if (gear_zhendong_time == 0)
            {
                gear_zhendong = 0;
            }
            return gear_zhendong_time > 0 ? 1 : 0;
        }




        public int get_max_value()
        {
            return max_value;
        }

        /// <summary>
        /// Yaw computation mode read by accel_happend_run_main: 0 uses the yaw and roll channels, 1
        /// uses input_yspeed scaled by speed, 2 the yaw channel alone, 3 input_yspeed / 720, and 4
        /// copies input_yaw.
        /// </summary>
        public float input_fspeed_for_yaw_mode;//列表2 ,3,4,5
        /// <summary>
        /// Profile passed to set_inner_cfg_arg on every accel_happend_run_main call. The default 0
        /// selects the x_plane values.
        /// </summary>
        public int set_inner_cfg_arg_mode = 0;
        public int set_is_car_simulite = 0;
        /// <summary>
        /// Copies one profile into the active yaw and threshold fields and sets
        /// need_inner_pitch_agc. Flags -1 to 4 are handled; any other value leaves the active
        /// fields as they were.
        /// </summary>
        private void set_inner_cfg_arg(int flag)
        {

            if (flag == -1)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_deafult;
                if (special_mode == "1")
                {
                    input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_speed;
                }
                else
                {
                    input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_deafult;
                }
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_deafult;
                input_height_for_zhendon = input_height_for_zhendon_deafult;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_deafult;
                need_inner_pitch_agc = 1;
                // Car simulation replaces the profile's yaw mode with mode 4 and turns off the
                // growth of the pitch gain.
                if (set_is_car_simulite == 1)
                {
                    input_fspeed_for_yaw_mode = input_fspeed_for_cv_car_mode;
                    need_inner_pitch_agc = 0;
                }
            }
            if (flag == 0)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_x_plane;
                input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_x_plane;
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_x_plane;
                input_height_for_zhendon = input_height_for_zhendon_x_plane;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_x_plane;
                need_inner_pitch_agc = 1;
            }
            else if (flag == 1)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_dcs_world;
                input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_dcs_world;
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_dcs_world;
                input_height_for_zhendon = input_height_for_zhendon_dcs_world;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_dcs_world;
                need_inner_pitch_agc = 1;
            }
            else if (flag == 2)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_speed;
                input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_speed;
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_speed;
                input_height_for_zhendon = input_height_for_zhendon_speed;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_speed;
                need_inner_pitch_agc = 0;
            }
            else if (flag == 3)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_dji_device;
                input_fspeed_for_yaw_mode = input_fspeed_for_yaw_mode_dji_device;
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_dji_device;
                input_height_for_zhendon = input_height_for_zhendon_dji_device;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_dji_device;
                need_inner_pitch_agc = 0;
            }
            if (flag == 4)
            {
                input_fspeed_for_yaw = input_fspeed_for_yaw_deafult;
                input_fspeed_for_yaw_mode = input_fspeed_for_cv_car_mode;
                input_fspeed_max_for_zhendon = input_fspeed_max_for_zhendon_deafult;
                input_height_for_zhendon = input_height_for_zhendon_deafult;
                input_height_for_pitch_inner_gen = input_height_for_pitch_inner_gen_deafult;
                need_inner_pitch_agc = 0;
            }
        }
        //底盘数据读取
        //
        //其他杂项及内部数值
        //
        public int change_flag = 0;
        /// <summary>
        /// When 0, inner_gen[1] is pinned to 1 near the ground.
        /// </summary>
        public float need_inner_pitch_agc;
        /// <summary>
        /// Set from plane_flag by start_timer_main_for_zhendon. A value above 0 selects the air
        /// pulse table, 1 stops six_agc_zhendong before its overrides, and 0 makes
        /// six_stick_up_down play the ground pulse itself.
        /// </summary>
        private int six_plane_flag = 0;

        /// <summary>
        /// Source of the 13 UI parameters read by set_public_ui_Agent.
        /// </summary>
        public ui_agent ui_Agent = null;
        /// <summary>
        /// Angles, platform size and height that start_timer_main_dof4 passes to
        /// CalculateVerticesDeltaZ, which uses the angles with Math.Sin and Math.Cos.
        /// </summary>
        public float dof4_pitch = 0;
        public float dof4_roll = 0;
        public float dof4_platformLength = 1;
        public float dof4_platformWidth = 0.5f;
        public float dof4_height = 1;
        /// <summary>
        /// Index and state for five pulse players. State 0 is idle, 1 is a start request that
        /// becomes 2 in the same call, and 2 is playing. x_3 and x_start_flag_3 are shared by
        /// calculc_input_up_and_down and six_stick_up_down.
        /// </summary>
        private int x_1 = 0;
        private int x_start_flag_1 = 0;
        private int x_2 = 0;
        private int x_start_flag_2 = 0;
        private int x_3 = 0;
        private int x_start_flag_3 = 0;
        private int x_4 = 0;
        private int x_start_flag_4 = 0;
        private int x_5 = 0;
        private int x_start_flag_5 = 0;
        /// <summary>
        /// step_num counts calls, and direction flips between 1 and -1 each time step_num passes
        /// max_num; together they give the square wave in six_stick_change_by_speed.
        /// </summary>
        private int step_num = 0;
        private int direction = 1;
        /// <summary>
        /// Amplitude of that wave. It climbs 0.1 per call while speed is positive and falls 0.1 per
        /// call otherwise, kept within the current minimum and maximum.
        /// </summary>
        private float gen_data = 0;
        /// <summary>
        /// Speed from the previous call, used to detect an upward crossing of
        /// protect_value_for_huandang.
        /// </summary>
        private float input_apped_last = 0;
        /// <summary>
        /// Height from the previous call, compared with the threshold to detect takeoff and landing
        /// transitions.
        /// </summary>
        private float height_last = 0;
        /// <summary>
        /// Calls left before another throttle pulse may start; set to 300 when one starts.
        /// </summary>
        public int time_for_forward = 0;
        private int max_num = 0;
        /// <summary>
        /// Counter and sign for the wave in
        /// six_stick_high_zhendong_to_change_target_real_step_num_forward_or_back.
        /// </summary>
        private int max_zhendon_heigh_num = 0;
        private int max_zhendon_heigh_direction = 0;
        //读取数据帧需要
        private char[] str_data = new char[256];
        /// <summary>
        /// Text frame receiver state: 0 waits for 'l', 1 collects characters into str_data, and 2
        /// means a complete frame is ready to parse.
        /// </summary>
        private int get_flag = 0;
        private int data_num = 0;
        private int blackspace_num = 0;
        /// <summary>
        /// Previous errors of the three simulate followers.
        /// </summary>
        private float error_roll_last = 0;
        private float error_pitch_last = 0;
        private float error_height_last = 0;
        /// <summary>
        /// Appended as the last field of the status log line.
        /// </summary>
        public string PID_FILE_NAME = "default";

        /// <summary>
        /// Per-channel UI factors. All start at 1, so the gains equal their raw values until
        /// set_public_ui_Agent runs.
        /// </summary>
        private float up_and_down_agc = 1;
        private float roll_agc = 1;
        private float pitch_agc = 1;
        private float yaw_agc = 1;
        private float acc_agc = 1;
        private float lixin_agc = 1;
        private float wheel_agc = 1;
        private float suspension_agc = 1;
        private float road_agc = 1;
        private float gear_agc = 1;
        private float motor_agc = 1;
        private float fire_agc = 1;
        public float all_all_rate = 1; 
        //
        //其他杂项及内部数值 end
        //
        static float max_zhendon_in_the_ground = 200f;
        /// <summary>
        /// Maximum wave amplitude added per unit of speed ratio in the air; the ground value is
        /// 200.
        /// </summary>
        static float max_zhendon_in_the_air = 20f;
        /// <summary>
        /// Limit of each PID output, in either direction.
        /// </summary>
        static int max_speed = 870;
        /// <summary>
        /// Measured length that maps to 0 in real_stick_length_calc_tmp.
        /// </summary>
        static int sectral_value = 1300;
        /// <summary>
        /// Target clamp before all_rate is applied, and the divisor that normalises targets in
        /// calc_target and in the *_is_full values.
        /// </summary>
        static int max_value = 550;
        static int sticks_num = 6;
        static int fans_num = 6;
        /// <summary>
        /// Number of consecutive tringle_reset_flag_run calls for which the crash reset channel
        /// must stay at 1 before forced centering ends.
        /// </summary>
        static int reset_trigle_for_time_out = 5000;

        //
        public void tringle_reset_flag_run()
        {
            // A change of the reset channel to 2 toggles forced centering; switching it on also
            // loads the timeout.
            if ((input_reset_channel != input_reset_channel_last) && (input_reset_channel == 2))
            {
                if (force_go_to_certral_position == 1)
                {
                    force_go_to_certral_position = 0;
                }
                else if (force_go_to_certral_position == 0)
                {
                    force_go_to_certral_position = 1;
                    force_go_to_certral_position_time_out = reset_trigle_for_time_out;
                }
            }
            input_reset_channel_last = input_reset_channel;

            // This check runs before the timeout, so with crash_flag set the crash reset channel
            // ends forced centering at once.
            if ((crash_flag == 1) && (input_crash_reset_channel == 1))
            {
                crash_flag = 0;
                force_go_to_certral_position = 0;
            }

            if (force_go_to_certral_position == 1)
            {
                // The countdown runs only while the channel stays at 1, and any other value
                // reloads it, so 5000 consecutive calls at 1 are needed.
                if (input_crash_reset_channel == 1)
                {
                    force_go_to_certral_position_time_out--;
                    if (force_go_to_certral_position_time_out == 0)
                    {
                        force_go_to_certral_position = 0;
                        return;
                    }
                }
                else
                {
                    force_go_to_certral_position_time_out = reset_trigle_for_time_out;
                }
            }
        }

        /// <summary>
        /// Starts a pulse when idle and either amplitude is nonzero. State 1 becomes 2 and the
        /// index becomes 0 in the same call, so the first entry plays on the triggering call.
        /// Amplitudes are read on every call, so changing one mid-pulse changes the later entries.
        /// </summary>
        public void calculc_input_forward_back()
        {
            if ((x_start_flag_1 == 0 && (input_forward_back != 0)) || (x_start_flag_1 == 0 && (input_forward_back_action != 0)))
            {
                x_start_flag_1 = 1;
            }
            if (x_start_flag_1 == 1)
            {
                x_start_flag_1 = 2;
                x_1 = 0;
            }

            // Air and ground use different tables. A plane flag change mid-pulse keeps the index;
            // past the shorter air table's end the air pulse plays its last entry and ends.
            if (six_plane_flag > 0)
            {
                x_1 = Math.Min(x_1, function_data.Length - 1);
                input_forward_back_real = (int)(function_data[x_1] * input_forward_back) + (int)(function_data[x_1]
                    * input_forward_back_action);
                if (x_start_flag_1 == 2)
                {
                    if (++x_1 == function_data.Length)
                    {
                        x_start_flag_1 = 0;
                        input_forward_back = 0;
                        input_forward_back_sim = 0;
                        input_forward_back_action = 0;
                        x_1 = 0;
                    }
                }
            }
            else
            {
                // Each term is truncated separately; a ground entry of 0.1 with amplitude 25 gives
                // (int)2.5 = 2.
                input_forward_back_real = (int)(function_data_ground[x_1] * input_forward_back) + (int)(function_data_ground[x_1]
                    * input_forward_back_action);
                if (x_start_flag_1 == 2)
                {
                    // At the end, the amplitude, the action and the _sim copy are all cleared, so
                    // the copy step in start_timer_main_dof6 does not restart the pulse while
                    // simulated inputs are in use.
                    if (++x_1 == function_data_ground.Length)
                    {
                        x_start_flag_1 = 0;
                        input_forward_back = 0;
                        input_forward_back_sim = 0;
                        input_forward_back_action = 0;
                        x_1 = 0;
                    }
                }
            }
            // After the final entry this is 0, because the amplitude was just cleared.
            input_forward_back_last = input_forward_back;
        }

        /// <summary>
        /// Plays the air table whatever six_plane_flag is.
        /// </summary>
        public void calculc_input_left_right()
        {
            if ((x_start_flag_2 == 0 && (input_left_right != 0)) || (x_start_flag_2 == 0 && (input_left_right_action != 0)))
            {
                x_start_flag_2 = 1;
            }
            if (x_start_flag_2 == 1)
            {
                x_start_flag_2 = 2;
                x_2 = 0;
            }
            input_left_right_real = (int)(function_data[x_2] * input_left_right) + (int)(function_data[x_2]
                    * input_left_right_action);
            if (x_start_flag_2 == 2)
            {
                if (++x_2 == function_data.Length)
                {
                    x_start_flag_2 = 0;
                    input_left_right = 0;
                    input_left_right_sim = 0;
                    input_left_right_action = 0;
                    x_2 = 0;
                }
            }
            input_left_right_last = input_left_right;
        }

        /// <summary>
        /// Plays only in the air. On the ground its start detection still arms x_3, and
        /// six_stick_up_down plays the ground table on the same shared state.
        /// </summary>
        public void calculc_input_up_and_down()
        {
            if ((x_start_flag_3 == 0 && (input_up_down != 0)) || (x_start_flag_3 == 0 && (input_up_down_action != 0)))
            {
                x_start_flag_3 = 1;
            }
            if (x_start_flag_3 == 1)
            {
                x_start_flag_3 = 2;
                x_3 = 0;
            }
            if (six_plane_flag > 0)
            {
                x_3 = Math.Min(x_3, function_data.Length - 1);
                input_up_down_real = (int)(function_data[x_3] * input_up_down) + (int)(function_data[x_3]
                    * input_up_down_action);
                if (x_start_flag_3 == 2)
                {
                    if (++x_3 == function_data.Length)
                    {
                        x_start_flag_3 = 0;
                        input_up_down = 0;
                        input_up_down_sim = 0;
                        input_up_down_action = 0;
                        x_3 = 0;
                    }
                }
            }
            input_up_down_last = input_up_down;
        }

        /// <summary>
        /// Uses the air table in all modes; its output is spread by six_stick_roll_accel.
        /// </summary>
        public void calculc_input_roll_accel()
        {
            if ((x_start_flag_4 == 0 && (input_roll_accel != 0)) || (x_start_flag_4 == 0 && (input_roll_accel_action != 0)))
            {
                x_start_flag_4 = 1;
            }
            if (x_start_flag_4 == 1)
            {
                x_start_flag_4 = 2;
                x_4 = 0;
            }
            input_roll_accel_real = (int)(function_data[x_4] * input_roll_accel) + (int)(function_data[x_4]
                    * input_roll_accel_action);
            if (x_start_flag_4 == 2)
            {
                if (++x_4 == function_data.Length)
                {
                    x_start_flag_4 = 0;
                    input_roll_accel = 0;
                    input_roll_accel_sim = 0;
                    input_roll_accel_action = 0;
                    x_4 = 0;
                }
            }
            input_roll_accel_last = input_roll_accel;
        }

        /// <summary>
        /// Same player for pitch acceleration. start_timer_main_dof6 passes its output through
        /// get_faccel_temp before mapping.
        /// </summary>
        public void calculc_input_pitch_accel()
        {
            if ((x_start_flag_5 == 0 && (input_pitch_accel != 0)) || (x_start_flag_5 == 0 && (input_pitch_accel_action != 0)))
            {
                x_start_flag_5 = 1;
            }
            if (x_start_flag_5 == 1)
            {
                x_start_flag_5 = 2;
                x_5 = 0;
            }
            input_pitch_accel_real = (int)(function_data[x_5] * input_pitch_accel) + (int)(function_data[x_5] * input_pitch_accel_action);
            if (x_start_flag_5 == 2)
            {
                if (++x_5 == function_data.Length)
                {
                    x_start_flag_5 = 0;
                    input_pitch_accel = 0;
                    input_pitch_accel_sim = 0;
                    input_pitch_accel_action = 0;
                    x_5 = 0;
                }
            }
            input_pitch_accel_last = input_pitch_accel;
        }

        /// <summary>
        /// Stores the per-call channel deltas and the current values for the next call, then
        /// refreshes throttle_is_to_sim.
        /// </summary>
        public void calc_input_accel()
        {
            input_roll_channel_delt = input_roll_channel - input_roll_channel_last;
            input_pitch_channel_delt = input_pitch_channel - input_pitch_channel_last;
            input_throttle_channel_delt = input_throttle_channel - input_throttle_channel_last;
            input_yaw_channel_delt = input_yaw_channel - input_yaw_channel_last;

            input_roll_channel_last = input_roll_channel;
            input_pitch_channel_last = input_pitch_channel;
            input_throttle_channel_last = input_throttle_channel;
            input_yaw_channel_last = input_yaw_channel;
            calc_height_input();
        }
        void calc_height_input()
        {
            if (throttle_is_enable_flag == 1)
            {
                throttle_is_to_sim = 60 * input_pitch_channel;
            }
            else
            {
                throttle_is_to_sim = 0;
            }
        }
        /// <summary>
        /// Returns 1 when speed is between 10 and 20 with positive acceleration, -1 when it is
        /// between 200 and 300 with negative acceleration, and 0 otherwise; all bounds are
        /// exclusive.
        /// </summary>
        public int get_speed_accel()
        {
            if ((input_fspeed > 10 && input_fspeed < 20) && input_faccel > 0)
            {
                return 1;
            }
            if ((input_fspeed > 200 && input_fspeed < 300) && input_faccel < 0)
            {
                return -1;
            }
            return 0;
        }
        //this function need 20 ms
        public void accel_happend_run_main()
        {
            // The profile is reapplied on every call, so direct edits to the active fields are
            // overwritten, and a change to set_inner_cfg_arg_mode takes effect on the next call.
            set_inner_cfg_arg(set_inner_cfg_arg_mode);
            calc_input_accel();

            // && binds tighter than ||, so the yaw is computed when roll and pitch are both within
            // ±10, or whenever mode 3 is active; otherwise it decays toward zero.
            if (((input_roll < 10) && (input_roll > -10)) && ((input_pitch < 10) && (input_pitch > -10))
                || input_fspeed_for_yaw_mode == 3)
            {
                //非高速段 不考虑量 - 单独的翻转环或者抬头环  也就是单独的x y
                //高速段 考虑量 - 消除环或者翻转环 -  耦合的 x y
                float limit_div = input_fspeed;
                // limit_div is speed capped at input_fspeed_for_yaw; speed 100 with a cap of 200
                // gives 100 and a ratio of 0.5.
                if (limit_div > input_fspeed_for_yaw)
                {
                    limit_div = input_fspeed_for_yaw;
                }
                float target_yaw = 0;
                if (input_fspeed_for_yaw_mode == 0)
                {
                    // With yaw channel 0.2, roll channel 0.4, limit 100 and cap 200: 0.2 × 100 +
                    // 0.4 × 50 × 0.5 = 30.
                    target_yaw = input_yaw_channel * limit_div
                        + input_roll_channel * 50 * (limit_div / (input_fspeed_for_yaw));
                }
                else if (input_fspeed_for_yaw_mode == 1)//20190517校准
                {
                    // Grows with the square of speed up to the cap; yspeed 0.1 with limit 100 and
                    // cap 200 gives 0.1 × 100 × 0.5 = 5.
                    target_yaw = input_yspeed * limit_div
                        * (limit_div / (input_fspeed_for_yaw));//内地版本验证校准
                }
                else if (input_fspeed_for_yaw_mode == 2)
                {
                    target_yaw = input_yaw_channel * 50;
                }
                else if (input_fspeed_for_yaw_mode == 3)
                {
                    // Scales a rate of 720 to 50, so 360 gives 25.
                    target_yaw = input_yspeed / 720 * 50;
                }
                //input_fspeed_for_yaw_mode = 4 是CV渲染的特殊模式 不计算，直接拷贝
                else if (input_fspeed_for_yaw_mode == 4)
                {
                    target_yaw = input_yaw;
                }
                // The result is limited to ±60 in every mode.
                if (target_yaw > 60)
                {
                    target_yaw = 60;
                }
                if (target_yaw < -60)
                {
                    target_yaw = -60;
                }
                // Modes other than 2 and 3 approach the target in steps of 2 per call, so they end
                // within 2 of it and may alternate around it. Modes 2 and 3 take the target at
                // once.
                if (input_fspeed_for_yaw_mode != 3 && input_fspeed_for_yaw_mode != 2)
                {
                    if (input_yaw_calcueate_real > target_yaw)
                    {
                        input_yaw_calcueate_real = input_yaw_calcueate_real - 2;
                    }
                    else if (input_yaw_calcueate_real < target_yaw)
                    {
                        input_yaw_calcueate_real = input_yaw_calcueate_real + 2;
                    }
                }
                else
                {
                    input_yaw_calcueate_real = target_yaw;
                }
            }
            else
            {
                // Outside that attitude window the value decays by 0.01 per call and snaps to 0
                // inside ±1, so 30 takes about 2900 calls.
                if (input_yaw_calcueate_real > 0)
                {
                    input_yaw_calcueate_real = input_yaw_calcueate_real - 0.01f;
                }
                if (input_yaw_calcueate_real < 0)
                {
                    input_yaw_calcueate_real = input_yaw_calcueate_real + 0.01f;
                }
                if (input_yaw_calcueate_real < 1 && input_yaw_calcueate_real > -1)
                {
                    input_yaw_calcueate_real = 0;
                }
            }

            // Near the ground, inner_gen[1] grows by |pitch| / 5 per call, so pitch 10 adds 2. It
            // may reach 5 during the first input_height_max calls and is capped at pitch_ground_in
            // after that.
            if (input_height < input_height_for_pitch_inner_gen)//for z
            {
                float input_pitch_temp_abs = input_pitch > 0 ? input_pitch : input_pitch * -1.0f;
                inner_gen[1] = inner_gen[1] + (input_pitch_temp_abs / 5.0f);
                if (input_height_cnt < input_height_max)
                {
                    input_height_cnt++;
                    if (inner_gen[1] > 5)
                    {
                        inner_gen[1] = 5.0f;
                    }
                }
                else
                {
                    if (inner_gen[1] > pitch_ground_in)
                    {
                        inner_gen[1] = pitch_ground_in;
                    }
                }
                if (need_inner_pitch_agc == 0)
                {
                    inner_gen[1] = 1;
                }
            }
            else
            {
                // Above the threshold the count restarts and inner_gen[1] falls by 0.2 per call. A
                // value that dips below 1 is raised back to 1 on the next call.
                input_height_cnt = 0;
                if(inner_gen[1]<=1)
                {
                    inner_gen[1] = 1;
                }
                if (inner_gen[1] > 1)
                {
                    inner_gen[1] = inner_gen[1] - 0.2f;
                }
            }

            // Near the ground, an |faccel| above 1 integrates 0.05 × faccel into
            // input_faccel_temp, clamped to ±input_faccel_temp_max_ground; an acceleration of 4
            // adds 0.2 per call and reaches 10 after 50 calls. It also sets inner_gen[5] to 3,
            // which this method never sets back.
            if (input_height < input_height_for_pitch_inner_gen)//for z
            {
                if ((input_faccel > 1 || input_faccel < -1))
                {
                    input_faccel_temp = input_faccel_temp + 0.05f * input_faccel;
                    inner_gen[5] = 3;
                    if (input_faccel_temp >= input_faccel_temp_max_ground)
                    {
                        input_faccel_temp = input_faccel_temp_max_ground;
                    }
                    if (input_faccel_temp <= (-1) * input_faccel_temp_max_ground)
                    {
                        input_faccel_temp = (-1) * input_faccel_temp_max_ground;
                    }
                }
                else
                {
                    // Otherwise the integral moves 1 toward zero per call, whether on the ground
                    // or in the air.
                    if (input_faccel_temp > 0)
                    {
                        input_faccel_temp = input_faccel_temp - 1;
                    }
                    if (input_faccel_temp < 0)
                    {
                        input_faccel_temp = input_faccel_temp + 1;
                    }
                    return;
                }
            }
            else
            {
                if (input_faccel_temp > 0)
                {
                    input_faccel_temp = input_faccel_temp - 1;
                }
                if (input_faccel_temp < 0)
                {
                    input_faccel_temp = input_faccel_temp + 1;
                }
            }
        }
        //
        //底盘数据
        //


        private int get_motor_pid(int index)
        {
            // The error is target minus measured length, truncated to int. The output is P × error
            // + I × sum + D × change, each term truncated, then clamped to ±max_speed.
            int motor_speed = 0;
            delt[index] = (int)(real_stick_length_target_tmp[index] - real_stick_length_calc_tmp[index]);
            // The integral sums the errors; the derivative is the change since the last tick.
            delt_i[index] = delt_i[index] + delt[index];
            delt_d[index] = delt[index] - delt_last[index];
            delt_last[index] = delt[index];

            // With target 100, measured 40, previous error 50 and pid {2, 0, 0.5}: error 60,
            // change 10, output 120 + 0 + 5 = 125.
            motor_speed = (int)(delt[index] * pid[0]);

            motor_speed = motor_speed + (int)(delt_i[index] * pid[1]);
            motor_speed = motor_speed + (int)(delt_d[index] * pid[2]);
            if (motor_speed >= max_speed)
            {
                motor_speed = max_speed;
            }
            if (motor_speed <= -1 * max_speed)
            {
                motor_speed = -1 * max_speed;
            }
            return motor_speed;
        }

        /// <summary>
        /// Sign pattern -, -, +, -, -, +: actuators 2 and 5 move opposite the other four.
        /// </summary>
        private float[] six_stick_forward_or_back(float input_data)
        {
            float[] result = new float[sticks_num];
            result[0] = input_data * -1;
            result[1] = input_data * -1;
            result[2] = input_data * 1;
            result[3] = input_data * -1;
            result[4] = input_data * -1;
            result[5] = input_data * 1;
            return result;
        }

        /// <summary>
        /// Negative input is divided by 15 when need_decress_input is 1, then clamped to ±250 and
        /// spread with factors -0.3, -0.3, 1.3, -2, -2, 1.3. An input of 100 gives -30, -30, 130,
        /// -200, -200, 130.
        /// </summary>
        private float[] six_stick_forward_or_back_for_vr(float input_data,int need_decress_input, int gt_car_mod)
        {
            if (input_data < 0 && need_decress_input == 1)
            {
                input_data = input_data / 15;
            }
            if (input_data > 250)
            {
                input_data = 250;
            }
            if (input_data < -250)
            {
                input_data = -250;
            }

            float[] result = new float[sticks_num];
            if (gt_car_mod == 1)
            {
                if (input_data > 0)
                {
                    result[0] = input_data * -0.3f;
                    result[1] = input_data * -0.3f;
                    result[2] = input_data * 1.3f;
                    result[3] = input_data * -2;
                    result[4] = input_data * -2;
                    result[5] = input_data * 1.3f;
                }
                else if (input_data < 0)
                {
                    result[0] = input_data * -0.3f;
                    result[1] = input_data * -0.3f;
                    result[2] = input_data * 1.3f;
                    result[3] = input_data * -2;
                    result[4] = input_data * -2;
                    result[5] = input_data * 1.3f;
                }
            }
            else
            {
                result[0] = input_data * -0.3f;
                result[1] = input_data * -0.3f;
                result[2] = input_data * 1.3f;
                result[3] = input_data * -2;
                result[4] = input_data * -2;
                result[5] = input_data * 1.3f;
            }
            return result;
        }

        /// <summary>
        /// Both branches give the same result, input × (-1, 1, -1, -1, 1, 1); an input of -10 gives
        /// 10, -10, 10, 10, -10, -10.
        /// </summary>
        private float[] six_stick_left_or_right(float input_data)
        {
            float[] result = new float[sticks_num];
            if (input_data > 0)
            {
                result[0] = input_data * -1;
                result[1] = input_data * 1;
                result[2] = input_data * -1;
                result[3] = input_data * -1;
                result[4] = input_data * 1;
                result[5] = input_data * 1;
            }
            else
            {
                input_data = -1 * input_data;
                result[0] = input_data * 1;
                result[1] = input_data * -1;
                result[2] = input_data * 1;
                result[3] = input_data * 1;
                result[4] = input_data * -1;
                result[5] = input_data * -1;
            }   
            return result;
        }

        /// <summary>
        /// Sends one value to all six actuators.
        /// </summary>
        private float[] six_stick_up_down(float input_data)
        {
            float[] result = new float[sticks_num];

            // On the ground the argument is ignored: the method plays the ground table on the
            // shared x_3 state, clamps input_up_down_real to ±400 and uses that. In the air the
            // argument passes through unchanged.
            if (six_plane_flag == 0)
            {
                if ((x_start_flag_3 == 0 && (input_up_down != 0)) || (x_start_flag_3 == 0 && (input_up_down_action != 0)))
                {
                    x_start_flag_3 = 1;
                }
                if (x_start_flag_3 == 1)
                {
                    x_start_flag_3 = 2;
                    x_3 = 0;
                }
                input_up_down_real = (int)(function_data_ground[x_3] * input_up_down) + (int)(function_data_ground[x_3]
                    * input_up_down_action);
                if (x_start_flag_3 == 2)
                {
                    if (++x_3 == function_data_ground.Length)
                    {
                        x_start_flag_3 = 0;
                        input_up_down = 0;
                        input_up_down_sim = 0;
                        input_up_down_action = 0;
                        x_3 = 0;
                    }
                }
                if (input_up_down_real > 400)
                {
                    input_up_down_real = 400;
                }
                if (input_up_down_real < -400)
                {
                    input_up_down_real = (-400);
                }
                input_data = input_up_down_real;
            }

            result[0] = input_data;
            result[1] = input_data;
            result[2] = input_data;
            result[3] = input_data;
            result[4] = input_data;
            result[5] = input_data;
            return result;
        }

        /// <summary>
        /// Roll acceleration pattern: actuators 1, 2 and 3 get +input, and 0, 4 and 5 get -input.
        /// </summary>
        private float[] six_stick_roll_accel(float input_data)
        {
            float[] result = new float[sticks_num];
            result[0] = input_data * -1;
            result[1] = input_data * 1;
            result[2] = input_data * 1;
            result[3] = input_data * 1;
            result[4] = input_data * -1;
            result[5] = input_data * -1;
            return result;
        }

        /// <summary>
        /// Pitch acceleration pattern: actuators 0 and 1 get +input, and the other four get -input.
        /// </summary>
        private float[] six_stick_pitch_accel(float input_data)
        {
            float[] result = new float[sticks_num];
            result[0] = input_data * 1;
            result[1] = input_data * 1;
            result[2] = input_data * -1;
            result[3] = input_data * -1;
            result[4] = input_data * -1;
            result[5] = input_data * -1;
            return result;
        }
        /// <summary>
        /// gen × hspeed is clamped to ±150 and given to all six; gen 20 and hspeed 10 give 200,
        /// clamped to 150.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_up_and_down(float hspeed, float gen_value)
        {
            float[] result = new float[sticks_num];
            float result_value = gen_value * hspeed;//gen_value可以动态调整 

            if (result_value > 150)
            {
                result_value = 150;
            }
            if (result_value < -150)
            {
                result_value = -150;
            }

            result[0] = result_value;
            result[1] = result_value;
            result[2] = result_value;
            result[3] = result_value;
            result[4] = result_value;
            result[5] = result_value;
            return result;
        }

        /// <summary>
        /// Actuators 1, 2 and 3 move with gen × roll and 0, 4 and 5 against it, the same grouping
        /// calc_target uses to read roll back.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_roll(float roll, float gen_value)
        {
            float[] result = new float[sticks_num];
            result[0] = gen_value * roll * -1;
            result[1] = gen_value * roll * 1;
            result[2] = gen_value * roll * 1;
            result[3] = gen_value * roll * 1;
            result[4] = gen_value * roll * -1;
            result[5] = gen_value * roll * -1;
            //给roll 到dma赋值
            roll_is_full = Math.Abs((gen_value * roll)) / max_value;
            // With gen 5 and roll 20: offset 100, roll_is_full 100 / 550 ≈ 0.18, and
            // roll_rate_to_sim 6000 / 550 ≈ 10.9.
            roll_rate_to_sim = (60f * gen_value * roll) / max_value;
            return result;
        }
        /// <summary>
        /// Same rate formula, without building arrays. start_timer_main_dof6 calls it last, so the
        /// rate reflects roll and not the centrifugal call.
        /// </summary>
        public void roll_rate_to_sim_calc(float roll, float gen_value)
        {
            roll_rate_to_sim =  (60.0f * gen_value * roll) / max_value;
        }

        /// <summary>
        /// Actuators 0 and 1 move with gen × pitch, and the other four against it.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_pitch(float pitch, float gen_value)
        {
            float[] result = new float[sticks_num];
            result[0] = gen_value * pitch;
            result[1] = gen_value * pitch;
            result[2] = gen_value * pitch * -1;
            result[3] = gen_value * pitch * -1;
            result[4] = gen_value * pitch * -1;
            result[5] = gen_value * pitch * -1;
            //给roll 到dma赋值
            pitch_is_full = Math.Abs((gen_value * pitch)) / max_value;
            pitch_rate_to_sim = (60f * gen_value * pitch) / max_value;
            return result;
        }
        /// <summary>
        /// Pitch counterpart, called at the end of start_timer_main_dof6 with input_pitch and the
        /// pitch gain.
        /// </summary>
        public void pitch_rate_to_sim_calc(float roll, float gen_value)
        {
            pitch_rate_to_sim = (60.0f * gen_value * roll) / max_value;
        }

        /// <summary>
        /// Same sign pattern as the pitch mapping, applied to an acceleration value.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_terrin_beat(float haccela, float gen_value)
        {
            float[] result = new float[sticks_num];
            result[0] = gen_value * haccela;
            result[1] = gen_value * haccela;
            result[2] = gen_value * haccela * -1;
            result[3] = gen_value * haccela * -1;
            result[4] = gen_value * haccela * -1;
            result[5] = gen_value * haccela * -1;
            return result;
        }

        /// <summary>
        /// Alternating pattern: even-numbered actuators get -gen × yspeed and odd-numbered ones
        /// +gen × yspeed. The rate uses 360 where roll and pitch use 60.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_yaw(float yspeed, float gen_value)
        {
            float[] result = new float[sticks_num];
            result[0] = gen_value * yspeed * -1;
            result[1] = gen_value * yspeed;
            result[2] = gen_value * yspeed * -1;
            result[3] = gen_value * yspeed;
            result[4] = gen_value * yspeed * -1;
            result[5] = gen_value * yspeed;
            //给roll 到dma赋值
            yaw_is_full = Math.Abs((gen_value * yspeed)) / max_value;
            yaw_rate_to_sim = (360f * gen_value * yspeed) / max_value;
            return result;
        }

        /// <summary>
        /// Produces the square-wave contribution. As side effects it may start forward/back and
        /// pitch-acceleration pulses, and it updates temp_high_frequence_zhendong.
        /// </summary>
        private float[] six_stick_change_by_speed(float input_speed, float input_pitch, float input_faccel,
            float height, float gen_value, int plane_flag)
        {
            float max_num_zhendon = 0;
            float min_num_zhendon = 0;
            float limit_div = 0;
            // limit_div is speed capped at input_fspeed_max_for_zhendon.
            if (input_speed < input_fspeed_max_for_zhendon)
            {
                limit_div = input_speed;
            }
            else
            {
                limit_div = input_fspeed_max_for_zhendon;
            }
            if (height > input_height_for_zhendon)
            {
                max_num = max_num_air;
                min_num_zhendon = 0;
                // In the air the cap is 5 + 20 × speed ratio, so half of the maximum speed gives
                // 15.
                max_num_zhendon = (5 + max_zhendon_in_the_air * ((float)(limit_div / input_fspeed_max_for_zhendon)));
                // Counts a transition when the height is now above the threshold and was at most 1
                // on the previous call, provided no up/down pulse is pending.
                if (height_last <= 1 && input_up_down == 0)
                {
                    inut_up_down_happend_num = inut_up_down_happend_num + 1;
                }
            }
            else
            {
                max_num = max_num_ground;
                min_num_zhendon = 0;
                // On the ground the ratio is taken against half the maximum, so a quarter of the
                // maximum gives 5 + 200 × 0.5 = 105.
                max_num_zhendon = (5 + max_zhendon_in_the_ground * ((float)((limit_div) / (float)(input_fspeed_max_for_zhendon / 2))));
                // Right after the height drops from at or above the threshold, a pending up/down
                // amplitude is subtracted from both the cap and gen_data. With none pending, the
                // transition is counted and the half-period is set to 30.
                if (height_last >= input_height_for_zhendon)
                {
                    if (input_up_down == 0)
                    {
                        inut_up_down_happend_num = inut_up_down_happend_num + 1;
                        max_num = 30;
                    }
                    max_num_zhendon = max_num_zhendon + input_up_down * -1;
                    gen_data = gen_data + input_up_down * -1;
                }
            }
            height_last = height;
            if (time_for_forward > 0)
            {
                time_for_forward = time_for_forward - 1;
            }

            if (input_speed > 0)
            {
                // Fires when speed crosses the threshold upward, but only if no forward/back or
                // pitch-acceleration amplitude is pending and the 300-call holdoff has ended.
                if (input_apped_last <= protect_value_for_huandang && input_speed > protect_value_for_huandang
                    && input_forward_back == 0 && input_pitch_accel == 0 && time_for_forward == 0)
                {
                    inut_forward_back_happend_num = inut_forward_back_happend_num + 1;

                    if (input_throttle_max < input_throttle)
                    {
                        input_throttle_max = input_throttle;
                    }
                    if (input_throttle_min > input_throttle)
                    {
                        input_throttle_min = input_throttle;
                    }

                    // Throttle is normalised against the observed minimum and maximum. From their
                    // starting values of 0 and 1 this code only widens them, so the half-range
                    // stays at least 0.5. With min 0, max 1 and throttle 0.75: (0.75 - 0.5) / 0.5
                    // = 0.5.
                    float th_temp_range_0 = input_throttle - (input_throttle_max + input_throttle_min) / 2.0f;
                    float th_temp_range_1 = (input_throttle_max - input_throttle_min) / 2.0f;
                    float th_temp_range_2 = th_temp_range_0 / th_temp_range_1;

                    // With input_gen[5] 10, ratio 0.5 and pitch 0, pitch acceleration is (int)(-10
                    // × 0.5 / 2) = -2 and forward/back is 2. Larger pitch shrinks both through 2 +
                    // pitch² / 50.
                    input_pitch_accel = (int)(input_gen[5] * th_temp_range_2 * (-1.0f) /
                        (2.0f + input_pitch*input_pitch/protect_value_for_pitch));
                    input_forward_back = (int)(input_gen[5] * th_temp_range_2 /
                        (2.0f + input_pitch * input_pitch / protect_value_for_pitch));
                    time_for_forward = 300;
                }
                //前面是对地形的颠簸
                gen_data = gen_data + 0.1f;
                // Ramps by 0.1 per call while moving, up to the current cap.
                if (gen_data >= max_num_zhendon)
                {
                    gen_data = max_num_zhendon;
                }
            }
            else if (input_speed <= 0)
            {
                // At zero or negative speed the amplitude falls by 0.1 per call down to the
                // minimum.
                gen_data = gen_data - 0.10f;
                if (gen_data <= min_num_zhendon)
                {
                    gen_data = min_num_zhendon;
                }
            }
            inut_forward_back_happend_num_last = inut_forward_back_happend_num;
            input_apped_last = input_speed;
            if (gen_data >= max_num_zhendon)
            {
                gen_data = max_num_zhendon;
            }
            if (gen_data <= min_num_zhendon)
            {
                gen_data = min_num_zhendon;
            }
            // With plane_flag 0 the wave amplitude is dropped, and the result is replaced by the
            // static offsets below.
            if (plane_flag == 0)
            {
                gen_data = 0;
                max_num = 1;
            }
            // step_num is compared with this call's max_num: 2 on the ground flips the direction
            // every third call, and 4 in the air every fifth.
            step_num = step_num + 1;
            if (step_num > max_num)
            {
                step_num = 0;
                if (direction == 1)
                {
                    direction = -1;
                }
                else
                {
                    direction = 1;
                }
            }
            if (max_num > 1)
            {
                max_num = max_num - 1;
            }

            float[] result = new float[sticks_num];
            // Each entry is gen_data × direction × zhendong_rate[i] × bracket_elasticity_all.
            result[0] = ((gen_data * direction) * zhendong_rate[0]) * bracket_elasticity_all;
            result[1] = ((gen_data * direction) * zhendong_rate[1]) * bracket_elasticity_all;
            result[2] = ((gen_data * direction) * zhendong_rate[2]) * bracket_elasticity_all;
            result[3] = ((gen_data * direction) * zhendong_rate[3]) * bracket_elasticity_all;
            result[4] = ((gen_data * direction) * zhendong_rate[4]) * bracket_elasticity_all;
            result[5] = ((gen_data * direction) * zhendong_rate[5]) * bracket_elasticity_all;

            float[] temp_high_frequence_zhendong_target = new float[6];
            temp_high_frequence_zhendong_target[0] = Math.Abs((zhendong_rate[0] * zhendong_rate_all) * 5);
            temp_high_frequence_zhendong_target[1] = Math.Abs((zhendong_rate[1] * zhendong_rate_all) * 5);
            temp_high_frequence_zhendong_target[2] = Math.Abs((zhendong_rate[2] * zhendong_rate_all) * 5);
            temp_high_frequence_zhendong_target[3] = Math.Abs((zhendong_rate[3] * zhendong_rate_all) * 5);
            temp_high_frequence_zhendong_target[4] = Math.Abs((zhendong_rate[4] * zhendong_rate_all) * 5);
            temp_high_frequence_zhendong_target[5] = Math.Abs((zhendong_rate[5] * zhendong_rate_all) * 5);
            // With plane_flag 0, each actuator gets zhendong_offest[i] × bracket_elasticity_all
            // instead.
            if (plane_flag == 0)
            {
                result[0] = (zhendong_offest[0]) * bracket_elasticity_all;
                result[1] = (zhendong_offest[1]) * bracket_elasticity_all;
                result[2] = (zhendong_offest[2]) * bracket_elasticity_all;
                result[3] = (zhendong_offest[3]) * bracket_elasticity_all;
                result[4] = (zhendong_offest[4]) * bracket_elasticity_all;
                result[5] = (zhendong_offest[5]) * bracket_elasticity_all;
            }

            // Moves a third of the gap per call and zeroes values under 1.
            for (int i = 0; i < 6; i++)
            {
                if (temp_high_frequence_zhendong[i] > temp_high_frequence_zhendong_target[i])
                {
                    temp_high_frequence_zhendong[i] = temp_high_frequence_zhendong[i] - (temp_high_frequence_zhendong[i] - temp_high_frequence_zhendong_target[i]) / 3;
                }
                if (temp_high_frequence_zhendong[i] < temp_high_frequence_zhendong_target[i])
                {
                    temp_high_frequence_zhendong[i] = temp_high_frequence_zhendong[i] + (temp_high_frequence_zhendong_target[i] - temp_high_frequence_zhendong[i]) / 3;
                }
                if (Math.Abs(temp_high_frequence_zhendong[i]) < 1.0f)
                {
                    temp_high_frequence_zhendong[i] = 0;
                }
            }
            return result;
        }
        /// <summary>
        /// For plane_flag above 0 and height below 2, actuators 0 and 1 get the second difference
        /// of pitch × pith_agc plus 100 times what suspensiion_simulate_update returns. All other
        /// entries are zero.
        /// </summary>
        public float[] main_calc_Bounced_Landing(int plane_flag, float input_height, float pith_agc)
        {
            float[] result = new float[sticks_num];
            if (plane_flag > 0)
            {
                // Pitches of 10, 12 and 15 on successive calls give speeds of 2 and 3 and a second
                // difference of 1.
                input_pitch_speed = input_pitch - input_pitch_last;
                input_pitch_speed_speed = input_pitch_speed - input_pitch_speed_last;
                input_pitch_last = input_pitch;
                input_pitch_speed_last = input_pitch_speed;
                if (input_height < 2.0f)
                {
                    result[0] = (input_pitch_speed_speed * pith_agc) +
                        100 * (t_suspensiion_simulate_l.suspensiion_simulate_update(input_pitch_speed_speed * pith_agc, 0.05f));
                    result[1] = (input_pitch_speed_speed * pith_agc) +
                        100 * (t_suspensiion_simulate_r.suspensiion_simulate_update(input_pitch_speed_speed * pith_agc, 0.05f));
                    result[2] = (0);
                    result[3] = (0);
                    result[4] = (0);
                    result[5] = (0);
                }
                else
                {
                    result[0] = (0);
                    result[1] = (0);
                    result[2] = (0);
                    result[3] = (0);
                    result[4] = (0);
                    result[5] = (0);
                }
            }
            else
            {
                // Only the second difference is cleared here; input_pitch_last and
                // input_pitch_speed_last keep their old values.
                input_pitch_speed_speed = 0;
                result[0] = (0);
                result[1] = (0);
                result[2] = (0);
                result[3] = (0);
                result[4] = (0);
                result[5] = (0);
            }
            return result;
        }
        /// <summary>
        /// The counter reaches 1 on every call, so the sign flips every call and the output
        /// alternates ±gen × input_faccel on all six actuators.
        /// </summary>
        private float[] six_stick_high_zhendong_to_change_target_real_step_num_forward_or_back(float input_faccel, float gen_value)
        {
            max_zhendon_heigh_num++;
            if (max_zhendon_heigh_num >= 1)
            {
                max_zhendon_heigh_num = 0;
                if (max_zhendon_heigh_direction == 1)
                {
                    max_zhendon_heigh_direction = -1;
                }
                else
                {
                    max_zhendon_heigh_direction = 1;
                }
            }

            float[] result = new float[sticks_num];
            result[0] = gen_value * input_faccel * max_zhendon_heigh_direction;
            result[1] = gen_value * input_faccel * max_zhendon_heigh_direction;
            result[2] = gen_value * input_faccel * max_zhendon_heigh_direction;
            result[3] = gen_value * input_faccel * max_zhendon_heigh_direction;
            result[4] = gen_value * input_faccel * max_zhendon_heigh_direction;
            result[5] = gen_value * input_faccel * max_zhendon_heigh_direction;
            return result;
        }

        /// <summary>
        /// Same sign pattern as six_stick_forward_or_back, scaled by gen.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_forward_or_back(float input_faccel, float gen_value)
        {
            float[] result = new float[sticks_num];
            result[0] = gen_value * input_faccel * -1;
            result[1] = gen_value * input_faccel * -1;
            result[2] = gen_value * input_faccel * 1;
            result[3] = gen_value * input_faccel * -1;
            result[4] = gen_value * input_faccel * -1;
            result[5] = gen_value * input_faccel * 1;
            return result;
        }
        //ADD 增加的能量计算 
        private int six_stick_change_angle_to_change_robo_energy_num_forward_or_back(float input_faccel, float gen_value)
        {
            // 4000 plus 1000 × acceleration, with the acceleration capped at 3 and negatives
            // counted as 0: 2.5 gives 6500, 5 gives 7000 and -2 gives 4000.
            int static_energy = 4000;
            if (input_faccel > 3) input_faccel = 3;
            float temp_float = input_faccel > 0 ? input_faccel : input_faccel * 0;
            return static_energy + (int)((temp_float * 1000));
        }
        //add 速度增加的计算 

        private int six_stick_change_angle_to_change_robo_energy_num_throttle(float input_throttle, float gen_value)
        {
            // Throttle 0.5 gives 4000 + 15000 = 19000; the result is not clamped.
            int static_speed = 4000;
            float temp_speed = 30000 * input_throttle;
            return static_speed + (int)(temp_speed);
        }

        /// <summary>
        /// Integer version of the pitch pattern.
        /// </summary>
        private int[] six_stick_change_angle_to_change_target_real_step_num_forward_or_back_to_pitch(int value, int gen_value)
        {
            int[] result = new int[sticks_num];
            result[0] = gen_value * value;
            result[1] = gen_value * value;
            result[2] = gen_value * value * -1;
            result[3] = gen_value * value * -1;
            result[4] = gen_value * value * -1;
            result[5] = gen_value * value * -1;
            return result;
        }
        /// <summary>
        /// The pattern depends on the sign of gen_value; a gen of 0 returns all zeros.
        /// </summary>
        private float[] six_stick_change_angle_to_change_target_real_step_num_roll_for_left_or_right(float roll, float gen_value)
        {
            float[] result = new float[sticks_num];
            if (gen_value > 0)
            {
                result[0] = gen_value * roll * 1;
                result[1] = gen_value * roll * -1;
                result[2] = gen_value * roll * 1;
                result[3] = gen_value * roll * 1;
                result[4] = gen_value * roll * -1;
                result[5] = gen_value * roll * 1;
            }
            if (gen_value < 0)
            {
                result[0] = gen_value * roll * -1;
                result[1] = gen_value * roll * 1;
                result[2] = gen_value * roll * 1;
                result[3] = gen_value * roll * -1;
                result[4] = gen_value * roll * 1;
                result[5] = gen_value * roll * 1;
            }
            return result;
        }
        /// <summary>
        /// Takes the current raw readings as the new minima. This moves the half-minimum acceptance
        /// threshold in start_timer_main_dof6 to half of each reading.
        /// </summary>
        public void get_min_length()
        {
            for (int index = 0; index < sticks_num; index++)
            {
                real_stick_length_src_min_tmp[index] = real_stick_length_src_tmp[index];
            }
        }
        /// <summary>
        /// Any parse failure returns 0, so "0" and unreadable text give the same result.
        /// </summary>
        private int ParseInt(string oText)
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
        //len state 1 2 3 4 5 6 7 8
        public void get_length_for_single_string(string data)
        {
            // Accepts "length_data 7 N x b0 b1 b2 b3 …". Token 1 must be 7, N selects actuator 1
            // to 6, token 3 is not read, and tokens 4 to 7 hold the length bytes.
            if (data.Contains(" "))
            {
                string[] str_array = data.Split(' ');
                if (str_array.Length >= 9 && str_array[0].Contains("length_data"))
                {
                    if (str_array.Length >= 9 && ParseInt(str_array[1]) == 7)
                    {
                        int num = ParseInt(str_array[2]);
                        // An N outside 1 to 6, including unparsable text that gives 0, drops the
                        // frame.
                        if (num <= 6 && num > 0)
                        {
                            // The four byte tokens are put together low byte first. For example
                            // "10 4 0 0" gives 10 + 4 × 256 = 1034. A token that fails to parse
                            // counts as 0, because ParseInt returns 0 on error.
                            int length = ParseInt(str_array[4]) +
                            ParseInt(str_array[5]) * 256 +
                            ParseInt(str_array[6]) * 256 * 256 +
                            ParseInt(str_array[7]) * 256 * 256 * 256;
                            // Stored as a float in slot N - 1, since N counts from 1.
                            real_stick_length_src_tmp[num - 1] = length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects characters from the first 'l' and hands the frame to
        /// get_length_for_single_string once a newline arrives right after the eighth space.
        /// </summary>
        private void get_data_length_form_str(char data)
        {
            // The state-1 block below also runs in this same call, so the starting 'l' is stored
            // twice and the buffer begins "ll". The Contains test on token 0 still matches.
            if (get_flag == 0)
            {
                blackspace_num = 0;
                if (data == 'l')
                {
                    data_num = 0;
                    str_data[data_num] = data;
                    data_num++;
                    get_flag = 1;
                }
            }
            if (get_flag == 1)
            {
                str_data[data_num] = data;
                data_num++;
                if (data == ' ')
                {
                    blackspace_num++;
                }
                // A frame that does not end before the buffer is full is dropped too.
                if (blackspace_num > 8 || data_num >= str_data.Length)
                {
                    get_flag = 0;
                }
                else if (blackspace_num == 8 && data == '\n')
                {
                    get_flag = 2;
                }
            }
            // The whole 256-character buffer becomes the string, so characters left over from
            // longer earlier frames follow the newline; they fall in tokens after 7, which are not
            // read. The watchdog is fed even if the frame is then rejected.
            if (get_flag == 2)
            {
                string data_str = new string(str_data);
                get_length_for_single_string(data_str);
                get_flag = 0;
                get_length_watch_dog_flag = 100;
            }
        }

        /// <summary>
        /// Decremented once per actuator in each normal start_timer_main_dof6 call outside the
        /// simulated manual mode. A value of 100 therefore lasts 16 full calls plus the first three
        /// actuators of the 17th.
        /// </summary>
        public int get_length_watch_dog_flag = 0;// 底盘响应闭环开关
        /// <summary>
        /// Each byte is cast straight to one char. A frame may be split across calls, because the
        /// receiver state lives in fields.
        /// </summary>
        public void get_string_frame(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                get_data_length_form_str((char)data[i]);
            }
        }
        /// <summary>
        /// With sim_flag also 1, start_timer_main_dof6 skips the PID and the watchdog and moves
        /// each target_motor_speed one step toward 0 per call.
        /// </summary>
        public int manule_motor_flag = 0; //1 启动进行手动油门模式
        /// <summary>
        /// Copies by position: more than six values throw IndexOutOfRangeException, and fewer leave
        /// the rest unchanged. It does not feed get_length_watch_dog_flag.
        /// </summary>
        public void get_agent_frame(int[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                real_stick_length_src_tmp[i] = data[i];
            }
        }

        /// <summary>
        /// Reads the four bytes in machine byte order, the same order BitConverter.GetBytes uses
        /// when save_file writes them.
        /// </summary>
        private static float ToFloat(byte[] data)
        {
            float value = BitConverter.ToSingle(data, 0);
            return value;
        }

        /// <summary>
        /// Feeds the buffered bytes to the parser one at a time and applies each completed frame
        /// with command set 0 by its id. Payloads start at frame index 11, right after the 11-byte
        /// header that make_header builds.
        /// </summary>
        private void cop_main()
        {
            ushort length = coplink_data.u16_get_can_read_length();
            while (length > 0)
            {
                coplink_data.cop_put_char_in(coplink_data.read_a_data());
                // The status is set back to idle after every completed frame, including ids not
                // handled below.
                if (coplink_data.status == coplink_data.get_E_RECEIVE_DONE_status())
                {
                    // Ids 4 to 16 carry one float each and set both the active and the raw value
                    // of one rate.
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 16)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        car_gear_change_all = ToFloat(data_rate);
                        car_gear_change_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 15)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        uav_trye_perruse_all = ToFloat(data_rate);
                        uav_trye_perruse_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 14)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        wind_speed_all = ToFloat(data_rate);
                        wind_speed_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 13)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        brake_rate_all = ToFloat(data_rate);
                        brake_rate_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 12)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        fire_gun_rate_all = ToFloat(data_rate);
                        fire_gun_rate_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 11)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        reverse_rate_all = ToFloat(data_rate);
                        reverse_rate_raw_all = ToFloat(data_rate);
                    }

                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 10)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        flap_rate_all = ToFloat(data_rate);
                        flap_rate_raw_all = ToFloat(data_rate);
                    }

                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 9)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        gear_rate_all = ToFloat(data_rate);
                        gear_rate_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 8)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        vr_offest = ToFloat(data_rate);
                        vr_offest_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 7)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        round_cehua_all = ToFloat(data_rate);
                        round_cehua_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 6)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        centrifugal_force_all = ToFloat(data_rate);
                        centrifugal_force_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 5)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        bracket_elasticity_all = ToFloat(data_rate);
                        bracket_elasticity_raw_all = ToFloat(data_rate);
                    }
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 4)
                    {
                        byte[] data_rate = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        zhendong_rate_all = ToFloat(data_rate);
                        zhendong_rate_raw_all = ToFloat(data_rate);
                    }
                    // Id 3 carries the three PID gains in the order P, I, D.
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 3)
                    {
                        byte[] data_rate_0 = new byte[] {
                            coplink_data.frame[11],
                            coplink_data.frame[12],
                            coplink_data.frame[13],
                            coplink_data.frame[14]};
                        byte[] data_rate_1 = new byte[] {
                            coplink_data.frame[15],
                            coplink_data.frame[16],
                            coplink_data.frame[17],
                            coplink_data.frame[18]};
                        byte[] data_rate_2 = new byte[] {
                            coplink_data.frame[19],
                            coplink_data.frame[20],
                            coplink_data.frame[21],
                            coplink_data.frame[22]};
                        pid[0] = ToFloat(data_rate_0);
                        pid[1] = ToFloat(data_rate_1);
                        pid[2] = ToFloat(data_rate_2);
                    }
                    // Id 1 carries nine bytes, copied into input_reverse.
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 1)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            input_reverse[i] = coplink_data.frame[11 + i];
                        }
                    }
                    // Id 2 carries nine floats that become both input_gen and input_gen_raw.
                    if (coplink_data.get_cmd_set() == 0 && coplink_data.get_cmd_id() == 2)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            byte[] data_rate = new byte[] {
                            coplink_data.frame[11+4*i],
                            coplink_data.frame[12+4*i],
                            coplink_data.frame[13+4*i],
                            coplink_data.frame[14+4*i]};
                            input_gen[i] = ToFloat(data_rate);
                            input_gen_raw[i] = input_gen[i];
                        }

                    }
                    coplink_data.status = coplink_data.get_E_IDEL_status();
                }
                // The loop ends when the parser reports nothing left to read.
                length = coplink_data.u16_get_can_read_length();
            }
        }
        /// <summary>
        /// Name of the last configuration file: the file name up to its first dot.
        /// </summary>
        public string cfg_file_name;
        /// <summary>
        /// Lets the user pick a .bin file and loads it through the same frame path as
        /// load_desk_info_file_init.
        /// </summary>
        public void load_desk_info_file()
        {
            OpenFileDialog ofd1 = new OpenFileDialog();
            ofd1.Multiselect = false;
            ofd1.Title = "请选择文件夹";
            ofd1.Filter = "bin(*.bin)|*.bin";
            if (ofd1.ShowDialog() == DialogResult.OK)
            {
                string path_full = ofd1.FileName;
                // A path ending in a.b.bin gives a cfg_file_name of "a".
                string[] temp_str = path_full.Split("\\");
                cfg_file_name = temp_str[temp_str.Length - 1];
                temp_str = cfg_file_name.Split(".");
                cfg_file_name = temp_str[0];

                string path = path_full;
                try
                {
                    // The whole file is read at once into the coplink buffer and parsed by
                    // cop_main; only IOException is caught.
                    BinaryReader read = new BinaryReader(new FileStream(path, FileMode.Open));
                    long length = read.BaseStream.Length;
                    coplink_data.write_a_arry(read.ReadBytes((int)length), (int)length);
                    cop_main();
                    read.Close();
                    // As in load_desk_info_file_init: the loaded gains replace the built-in defaults.
                    input_gen_config_flag = 1;
                }
                catch (IOException e)
                {
                }
            }
        }
        public bool load_desk_info_file_init(string default_name)
        {
            Console.WriteLine("cfg file open " + default_name);
            // The file is looked up as the current directory, a backslash, the name and ".bin".
            string path_full = System.Environment.CurrentDirectory + "\\" + default_name + ".bin";
            string[] temp_str = path_full.Split("\\");
            cfg_file_name = temp_str[temp_str.Length - 1];
            temp_str = cfg_file_name.Split(".");
            cfg_file_name = temp_str[0];
            string path = path_full;
            try
            {
                BinaryReader read = new BinaryReader(new FileStream(path, FileMode.Open));
                long length = read.BaseStream.Length;
                coplink_data.write_a_arry(read.ReadBytes((int)length), (int)length);
                cop_main();
                read.Close();
                input_gen_config_flag = 1;
                return true;
            }
            catch (IOException e)
            {
                // On failure the flag is cleared, so start_timer_main_dof6 falls back to its
                // built-in gains.
                input_gen_config_flag = 0;
                return false;
            }
        }
        /// <summary>
        /// While this is 0, each normal start_timer_main_dof6 call overwrites input_gen with fixed
        /// values. Loading a file, or any setter that parses its string successfully, sets it to 1.
        /// </summary>
        public int input_gen_config_flag = 0;// DCS读取数据
        /// <summary>
        /// TryParse follows the current culture, and unparsable text leaves both the gain and the
        /// flag unchanged. The index is not range-checked, so values outside 0 to 8 throw.
        /// </summary>
        public void set_gen_value(int index, string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                input_gen[index] = temp;
                input_gen_config_flag = 1;
            }
        }
        /// <summary>
        /// Rescales all nine gains from their raw values by one factor; raw 5 with data 0.5 gives
        /// 2.5. It does not set input_gen_config_flag, so while that flag is 0 the next tick
        /// overwrites the result.
        /// </summary>
        public void set_gen_value_for_int(float data)
        {
            for (int i = 0; i < input_gen.Length; i++)
            {
                input_gen[i] = input_gen_raw[i] * data;
            }
        }
        public void set_pid_value(int index, string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                pid[index] = temp;
                input_gen_config_flag = 1;
            }
        }
        /// <summary>
        /// These setters share one rule: a value that parses replaces exactly one field and marks
        /// the configuration as loaded, while text that does not parse changes nothing.
        /// </summary>
        public void set_zhendong_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                zhendong_rate_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_wind_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                wind_speed_all = temp;
                input_gen_config_flag = 1;
            }

        }
        /// <summary>
        /// Raw setters change only the base; the active value follows once set_public_ui_Agent
        /// runs.
        /// </summary>
        public void set_wind_raw_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                wind_speed_raw_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_car_gear_change_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                car_gear_change_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_car_gear_change_raw_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                car_gear_change_raw_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_trye_perrsue_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                uav_trye_perruse_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_trye_perrsue_raw_rate_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                uav_trye_perruse_raw_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_zhendong_raw_rate_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                zhendong_rate_raw_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_bracket_elasticity_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                bracket_elasticity_all = temp;
                input_gen_config_flag = 1;
            }
        }
        public void set_bracket_elasticity_raw_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                bracket_elasticity_raw_all = temp;
                input_gen_config_flag = 1;
            }
        }
        public void set_centrifugal_force_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                centrifugal_force_all = temp;
                input_gen_config_flag = 1;
            }
        }
        public void set_centrifugal_force_raw_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                centrifugal_force_raw_all = temp;
                input_gen_config_flag = 1;
            }
        }
        public void set_barek_vr_offest_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                vr_offest = temp;
                input_gen_config_flag = 1;
            }

        }
        /// <summary>
        /// Writes through the reference, so any float field can be set with the same parsing rule.
        /// </summary>
        public void set_rate_all_value(ref float data_input, string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                data_input = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_barek_vr_offest_raw_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                vr_offest_raw_all = temp;
                input_gen_config_flag = 1;
            }

        }
        public void set_barek_abs_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                round_cehua_all = temp;
                input_gen_config_flag = 1;
            }
        }
        public void set_barek_abs_raw_all_value(string data)
        {
            float temp = 0;
            bool flag = float.TryParse(data, out temp);
            if (flag == true)
            {
                round_cehua_raw_all = temp;
                input_gen_config_flag = 1;
            }
        }

        /// <summary>
        /// 11-byte header: 0x55, the total frame length as four little-endian bytes, three fixed
        /// bytes, then the command set and id. A length of 17 gives 0x11, 0, 0, 0.
        /// </summary>
        private byte[] make_header(int length, byte cmd_set, byte cmd_id)
        {
            byte[] data = new byte[] { 0x55, (byte)length, (byte)(length >> 8), (byte)(length >> 16),
                (byte)(length >> 24), 0x00, 0x00, 0x0A, 0x00, cmd_set, cmd_id };
            return data;
        }
        /// <summary>
        /// A frame is the header, the payload and then a 16-bit checksum. The checksum is the sum
        /// of every earlier byte, wrapping in the short, stored low byte first; a nine-byte payload
        /// gives a 22-byte frame.
        /// </summary>
        private byte[] make_a_frame_reverse(byte[] input_reverse)
        {
            int input_length = input_reverse.Length;
            int length = input_length + 11 + 2;
            byte[] data = new byte[length];
            byte[] data_want = input_reverse;
            make_header(length, 0, 1).CopyTo(data, 0);
            data_want.CopyTo(data, 11);
            short sum = 0;
            for (int i = 0; i < length - 2; i++)
            {
                sum = (short)(sum + data[i]);
            }
            data[length - 2] = (byte)(sum & 0xFF);
            data[length - 1] = (byte)((sum >> 8) & 0xFF);
            return data;
        }
        /// <summary>
        /// Each gain becomes four bytes from BitConverter.GetBytes, so nine gains give a 49-byte
        /// frame with id 2.
        /// </summary>
        private byte[] make_a_frame_gen(float[] input_gen)
        {
            int input_length = 4 * input_gen.Length;
            int length = input_length + 11 + 2;
            byte[] data = new byte[length];
            byte[] data_want = new byte[input_length];
            for (int i = 0; i < input_gen.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(input_gen[i]), 0, data_want, 4 * i, 4);
            }
            make_header(length, 0, 2).CopyTo(data, 0);
            data_want.CopyTo(data, 11);
            short sum = 0;
            for (int i = 0; i < length - 2; i++)
            {
                sum = (short)(sum + data[i]);
            }
            data[length - 2] = (byte)(sum & 0xFF);
            data[length - 1] = (byte)((sum >> 8) & 0xFF);
            return data;
        }
        /// <summary>
        /// Same layout with id 3 for the three PID gains, giving 25 bytes.
        /// </summary>
        private byte[] make_a_frame_pid(float[] input_pid)
        {
            int input_length = 4 * input_pid.Length;
            int length = input_length + 11 + 2;
            byte[] data = new byte[length];
            byte[] data_want = new byte[input_length];
            for (int i = 0; i < input_pid.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(input_pid[i]), 0, data_want, 4 * i, 4);
            }
            make_header(length, 0, 3).CopyTo(data, 0);
            data_want.CopyTo(data, 11);
            short sum = 0;
            for (int i = 0; i < length - 2; i++)
            {
                sum = (short)(sum + data[i]);
            }
            data[length - 2] = (byte)(sum & 0xFF);
            data[length - 1] = (byte)((sum >> 8) & 0xFF);
            return data;
        }
        /// <summary>
        /// Same as make_a_frame_rate with id 4.
        /// </summary>
        private byte[] make_a_frame_zhendon_rate(float input_value)
        {
            int input_length = 4;
            int length = input_length + 11 + 2;
            byte[] data = new byte[length];
            byte[] data_want = new byte[input_length];
            Array.Copy(BitConverter.GetBytes(input_value), 0, data_want, 0, 4);
            make_header(length, 0, 4).CopyTo(data, 0);
            data_want.CopyTo(data, 11);
            short sum = 0;
            for (int i = 0; i < length - 2; i++)
            {
                sum = (short)(sum + data[i]);
            }
            data[length - 2] = (byte)(sum & 0xFF);
            data[length - 1] = (byte)((sum >> 8) & 0xFF);
            return data;
        }
        /// <summary>
        /// One-float frame of 17 bytes with the given id.
        /// </summary>
        private byte[] make_a_frame_rate(float input_value, byte cmd_id)
        {
            int input_length = 4;
            int length = input_length + 11 + 2;
            byte[] data = new byte[length];
            byte[] data_want = new byte[input_length];
            Array.Copy(BitConverter.GetBytes(input_value), 0, data_want, 0, 4);
            make_header(length, 0, cmd_id).CopyTo(data, 0);
            data_want.CopyTo(data, 11);
            short sum = 0;
            for (int i = 0; i < length - 2; i++)
            {
                sum = (short)(sum + data[i]);
            }
            data[length - 2] = (byte)(sum & 0xFF);
            data[length - 1] = (byte)((sum >> 8) & 0xFF);
            return data;
        }
        /// <summary>
        /// Writes frames with ids 1 to 16, the set that cop_main reads back. Each rate is saved
        /// from its active value, so reloading makes that value the new raw one too.
        /// FileMode.Create replaces any existing file.
        /// </summary>
        public void save_file(string file_name)
        {
            BinaryWriter wirte = new BinaryWriter(new FileStream(
                System.Environment.CurrentDirectory + "\\" + file_name + ".bin", FileMode.Create));
            wirte.Write(make_a_frame_reverse(input_reverse), 0, input_reverse.Length + 13);
            wirte.Write(make_a_frame_gen(input_gen), 0, input_gen.Length * 4 + 13);
            wirte.Write(make_a_frame_pid(pid), 0, pid.Length * 4 + 13);
            wirte.Write(make_a_frame_zhendon_rate(zhendong_rate_all), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(bracket_elasticity_all, 5), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(centrifugal_force_all, 6), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(round_cehua_all, 7), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(vr_offest, 8), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(gear_rate_all, 9), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(flap_rate_all, 10), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(reverse_rate_all, 11), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(fire_gun_rate_all, 12), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(brake_rate_all, 13), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(wind_speed_all, 14), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(uav_trye_perruse_all, 15), 0, 4 + 13);
            wirte.Write(make_a_frame_rate(car_gear_change_all, 16), 0, 4 + 13);
            wirte.Close();
        }




        //************************************************
        //启动计算PID的计算
        //************************************************
        public void start_timer_main_for_zhendon(int plane_flag, int protect)
        {
            // Stores the flag for the pulse players and six_agc_zhendong before computing
            // anything.
            six_plane_flag = plane_flag;
            // A nonzero protect zeroes speedVibrationTarget but leaves bouncedLandingTarget with
            // its last values.
            if (protect == 0)
            {
                speedVibrationTarget = six_stick_change_by_speed(input_fspeed, input_pitch, input_faccel, input_height, input_gen[4], plane_flag);
                bouncedLandingTarget = main_calc_Bounced_Landing(plane_flag, input_height, inner_gen[1]);
            }
            else
            {
                for (int i = 0; i < speedVibrationTarget.Length; i++)
                {
                    speedVibrationTarget[i] = 0;
                }
            }
        }


        /// <summary>
        /// Outputs of three followers that trail the roll rate, the pitch rate and
        /// throttle_is_to_sim, each kept within ±60.
        /// </summary>
        public float roll_simulate_output = 0;
        public float pitch_simulate_output = 0;
        public float height_simulate_output = 0;
        public float temp_throttle_frequence_zhendong = 0;
        /// <summary>
        /// Each call adds (error + change of error) / 500. Starting from 0 toward 10, the error is
        /// 10 and its change 10, so the output becomes 0.04.
        /// </summary>
        private void calc_simulate_roll(float input_roll)
        {
            float speed = 500f;
            float error_temp = input_roll - roll_simulate_output;
            float delt_temp = error_temp - error_roll_last;
            roll_simulate_output = roll_simulate_output + (error_temp + delt_temp) / speed;
            if (roll_simulate_output > 60)
            {
                roll_simulate_output = 60;
            }
            if (roll_simulate_output < -60)
            {
                roll_simulate_output = -60;
            }
            error_roll_last = error_temp;
        }
        /// <summary>
        /// Same follower as calc_simulate_roll, driven by the pitch rate.
        /// </summary>
        private void calc_simulate_pitch(float input_pitch)
        {
            float speed = 500f;
            float error_temp = input_pitch - pitch_simulate_output;
            float delt_temp = error_temp - error_pitch_last;
            pitch_simulate_output = pitch_simulate_output + (error_temp + delt_temp) / speed;
            if (pitch_simulate_output > 60)
            {
                pitch_simulate_output = 60;
            }
            if (pitch_simulate_output < -60)
            {
                pitch_simulate_output = -60;
            }
            error_pitch_last = error_temp;
        }
        private void calc_simulate_height(float input_height)
        {
            float speed = 500f;
            float error_temp = input_height - height_simulate_output;
            float delt_temp = error_temp - error_height_last;
            height_simulate_output = height_simulate_output + (error_temp + delt_temp) / speed;
            if (height_simulate_output > 60)
            {
                height_simulate_output = 60;
            }
            if (height_simulate_output < -60)
            {
                height_simulate_output = -60;
            }
            error_height_last = error_temp;
        }
        //************************************************
        //监视状态
        //************************************************


        public string get_all_sixstick_status()
        {
            // Starting from null works because string concatenation treats null as empty. The line
            // holds a timestamp, nine inputs with three decimals, the coordinates with six, the
            // six centred lengths, then PID_FILE_NAME with no trailing comma; number formatting
            // follows the current culture.
            string log = null;
            log += DateTime.Now.ToString("yyyyMMddHHmmss") + ",";
            log += input_roll.ToString("F3") + ",";
            log += input_pitch.ToString("F3") + ",";
            log += input_yaw.ToString("F3") + ",";
            log += input_height.ToString("F3") + ",";
            log += input_fspeed.ToString("F3") + ",";
            log += input_faccel.ToString("F3") + ",";
            log += input_yspeed.ToString("F3") + ",";
            log += input_throttle.ToString("F3") + ",";
            log += input_hspeed.ToString("F3") + ",";
            log += longtidue.ToString("F6") + ",";
            log += latidue.ToString("F6") + ",";
            for (int i = 0; i < sticks_num; i++)
            {
                log += real_stick_length_calc_tmp[i].ToString() + ",";//--id--7 8 9 10 11 12
            }
            log += PID_FILE_NAME;

            return log;
        }
        /// <summary>
        /// spped_rate = (speed + slip) / (max speed + 1). Speed 50 with a maximum of 99 and no slip
        /// gives 0.5 and a fan rate of 20000. The +1 keeps the divisor above zero while the maximum
        /// is still 0.
        /// </summary>
        private void calc_fans_temp()
        {
            if (input_tyre_slip_max < input_tyre_slip)
            {
                input_tyre_slip_max = input_tyre_slip;
            }
            if (input_fspeed_max < input_fspeed)
            {
                input_fspeed_max = input_fspeed;
            }
            spped_rate = input_fspeed / (input_fspeed_max + 1) + input_tyre_slip / (input_fspeed_max + 1);
            real_fans_rate[0] = (ushort)(spped_rate * 40000);
            real_fans_rate[1] = (ushort)(spped_rate * 40000);
        }
        /// <summary>
        /// A roll jump of more than 100 in one call at a height not above 10 sets crash_flag for
        /// 100 calm calls; another such jump restarts the count.
        /// </summary>
        public void judje_is_crashed()//对crash数值进行监控
        {
            calc_input_roll_speed = input_roll - calc_input_roll_last;
            if (Math.Abs(calc_input_roll_speed) > 100)
            {
                if (!(input_height > 10))
                {
                    crash_flag = 1;
                    calc_input_roll_over_num = 100;
                }
            }
            else
            {
                // Each calm call while crashed resets the protect divisor to 100, and the step
                // below then lowers it to 99. After the crash clears, the divisor falls by 1 per
                // call, so start_timer_main_dof6 brings the targets back gradually.
                if (crash_flag == 1)
                {
                    calc_input_roll_over_num--;
                    calc_crash_protect_num = 100;
                    if (calc_input_roll_over_num == 0)
                    {
                        calc_crash_protect_num = 100;
                        crash_flag = 0;
                    }
                }
            }
            if (calc_crash_protect_num > 1)
            {
                calc_crash_protect_num = calc_crash_protect_num - 1;
            }
            calc_input_roll_last = input_roll;
        }

        /// <summary>
        /// When speed drops from above 3 to below 2 in magnitude, the previous speed is added. The
        /// result is then replaced by its magnitude times the sine of a phase that steps 6 degrees
        /// per call.
        /// </summary>
        public void calc_hspeed_tanxin()
        {
            if (input_hspeed_last != input_hspeed && Math.Abs(input_hspeed) < 2.0f
                && Math.Abs(input_hspeed_last) > 3.0f)
            {
                input_hspeed_tanxin = input_hspeed_tanxin + input_hspeed_last;
                input_hspeed_last = input_hspeed;
            }
            input_hspeed_calc_index += 6;
            double radian = input_hspeed_calc_index * Math.PI / 180;
            input_hspeed_tanxin = (float)(Math.Sqrt(input_hspeed_tanxin * input_hspeed_tanxin) * (Math.Sin(radian)));
        }

        /// <summary>
        /// Reads an approximate pose back from the six targets, truncating each sum to int.
        /// </summary>
        private void calc_target(float[] delt_stick)
        {
            int sum = 0;
            for (int i = 0; i < delt_stick.Length; i++)
            {
                sum = sum + (int)delt_stick[i];
            }
            // Height is the summed targets / 550 / 30; all six at 110 give 660 / 16500 = 0.04.
            calc_height_target = sum / (float)max_value / 30.0f;

            int roll_side_a = (int)(delt_stick[0] + delt_stick[4] + delt_stick[5]);
            int roll_side_b = (int)(delt_stick[1] + delt_stick[2] + delt_stick[3]);
            // Roll compares actuators 1, 2 and 3 with 0, 4 and 5.
            calc_roll_target = -2.0f * ((roll_side_b - roll_side_a) / (float)max_value);

            int pitch_front = (int)(delt_stick[0] + delt_stick[1]);
            int pitch_back = (int)(delt_stick[3] + delt_stick[4]);
            // Pitch uses only actuators 0 and 1 against 3 and 4: 100 each in front and -100 each
            // at the back give 10 × 400 / 550 ≈ 7.27.
            calc_pitch_target = 10.0f * ((pitch_front - pitch_back) / (float)max_value);

            int yaw_side_a = (int)(delt_stick[0] + delt_stick[2] + delt_stick[4]);
            int yaw_side_b = (int)(delt_stick[1] + delt_stick[3] + delt_stick[5]);
            calc_yaw_target = 6.0f * ((yaw_side_a - yaw_side_b) / (float)max_value);

            int forward_outer = (int)((delt_stick[0] + delt_stick[1] + delt_stick[3] + delt_stick[4]) / 4.0f);
            int forward_inner = (int)((delt_stick[2] + delt_stick[5]) / 2.0f);
            // Forward compares the mean of actuators 0, 1, 3 and 4 with the mean of 2 and 5, each
            // mean truncated to int.
            calc_forward_target = -0.2f * ((forward_outer - forward_inner) / (float)max_value);
        }

        //计算增益


        public int force_go_to_certral_position;
        /// <summary>
        /// Loaded with 5000 when forced centering starts; see tringle_reset_flag_run.
        /// </summary>
        public int force_go_to_certral_position_time_out;

        /// <summary>
        /// Counts the startup window down to 0, where it stays.
        /// </summary>
        public void calc_inout_time_out()
        {
            if (input_for_time_out_for_start > 0)
            {
                input_for_time_out_for_start--;
            }
        }

        /// <summary>
        /// Folds angles beyond ±90 back into range: 120 gives 60, -150 gives -30 and 180 gives 0.
        /// Values outside ±180, and NaN, give 0.
        /// </summary>
        float get_roll_retrun(float roll_nput)
        {
            float roll_retrun = 0f;
            float roll_retrun_input = 0f;
            if (Math.Abs(roll_nput) < 90)
            {
                return roll_nput;
            }
            else
            {
                if (roll_nput >= 90 && roll_nput <= 180)
                {
                    roll_retrun_input = 180 - roll_nput;
                    roll_retrun = roll_retrun_input;
                }
                else if (roll_nput <= -90 && roll_nput >= -180)
                {
                    roll_retrun_input = -180 - roll_nput; 
                    roll_retrun = roll_retrun_input;
                }                
            }
            return roll_retrun;
        }

        /// <summary>
        /// Divides the acceleration by 1 + pitch² / protect_value_for_pitch.
        /// </summary>
        float get_faccel_temp(float input_faccel, float input_pitch)
        {
            return input_faccel / (1 + input_pitch * input_pitch / protect_value_for_pitch);
        }

        /// <summary>
        /// Rotates the four corners of a flat rectangle centred on the origin, first by roll about
        /// x and then by pitch about y. It returns each corner's z plus height, times 1000.
        /// </summary>
        public static double[] CalculateVerticesDeltaZ(double platformLength, double platformWidth, double roll, double pitch, double height)
        {
            // 计算4个顶点的局部坐标（以中心为原点）
            double halfLength = platformLength / 2.0;
            double halfWidth = platformWidth / 2.0;

            // Corners in order, using half sizes: (-L, -W), (L, -W), (L, W), (-L, W).
            double[,] vertices = new double[,]
            {
            { -halfLength, -halfWidth, 0 },
            { halfLength, -halfWidth, 0 },
            { halfLength, halfWidth, 0 },
            { -halfLength, halfWidth, 0 }
            };

            // 计算旋转矩阵 R = R_pitch * R_roll (先roll后pitch)
            double cosPitch = Math.Cos(pitch);
            double sinPitch = Math.Sin(pitch);
            double[,] rotationY = new double[,]
            {
            { cosPitch, 0, sinPitch },
            { 0, 1, 0 },
            { -sinPitch, 0, cosPitch }
            };

            double cosRoll = Math.Cos(roll);
            double sinRoll = Math.Sin(roll);
            double[,] rotationX = new double[,]
            {
            { 1, 0, 0 },
            { 0, cosRoll, -sinRoll },
            { 0, sinRoll, cosRoll }
            };

            // 先roll后pitch：R = R_pitch * R_roll
            double[,] rotationMatrix = Multiply3x3Matrices(rotationY, rotationX);

            // 计算旋转后的顶点
            double[] deltaZ = new double[4];
            // The z of a rotated corner works out to -sin(pitch) × x + cos(pitch) × sin(roll) × y.
            // With length 1, pitch 0.1, roll 0 and height 0, corner 0 gives about 49.9 and corner
            // 1 about -49.9.
            for (int i = 0; i < 4; i++)
            {
                double[] rotatedVertex = MultiplyMatrixVector(rotationMatrix, vertices, i);
                deltaZ[i] = (rotatedVertex[2] + height)*1000.0;//单位为米转换为毫米
            }

            return deltaZ;
        }

        /// <summary>
        /// Plain 3×3 product a × b.
        /// </summary>
        private static double[,] Multiply3x3Matrices(double[,] a, double[,] b)
        {
            double[,] result = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    result[i, j] = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        result[i, j] += a[i, k] * b[k, j];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Multiplies the matrix by one row of the corner table.
        /// </summary>
        private static double[] MultiplyMatrixVector(double[,] matrix, double[,] vertices, int vertexIndex)
        {
            double[] result = new double[3];
            double[] vertex = new double[] { vertices[vertexIndex, 0], vertices[vertexIndex, 1], vertices[vertexIndex, 2] };

            for (int i = 0; i < 3; i++)
            {
                result[i] = 0;
                for (int j = 0; j < 3; j++)
                {
                    result[i] += matrix[i, j] * vertex[j];
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the full six-actuator update first, then turns its calc_* pose values into angles
        /// and feeds them to CalculateVerticesDeltaZ.
        /// </summary>
        public void start_timer_main_dof4()
        {
            start_timer_main_dof6();
            if (six_plane_flag == 1)
            {
                // calc_pitch_target 7.27 gives 6 × 7.27 / 180 × -3.145 ≈ -0.76.
                dof4_pitch = 6.0f * calc_pitch_target / 180.0f * (-3.145f);
                dof4_roll = 30.0f * calc_roll_target / 180.0f * (3.145f);
            }
            else
            {
                dof4_pitch = 6.0f * calc_pitch_target / 180.0f * (-3.145f);
                dof4_roll = 30.0f * calc_roll_target / 180.0f * (3.145f);
            }
            dof4_height = calc_height_target;
            double[] delt_z = CalculateVerticesDeltaZ(dof4_platformLength, dof4_platformWidth, dof4_pitch, dof4_roll, dof4_height);
            // Corners 0 to 3 go to actuators 0, 1, 3 and 4; actuators 2 and 5 are held at zero.
            real_stick_length_target_tmp_dof4[0]=(float)delt_z[0];
            real_stick_length_target_tmp_dof4[1]=(float)delt_z[1];
            real_stick_length_target_tmp_dof4[2]=-0.0f;
            real_stick_length_target_tmp_dof4[3] = (float)delt_z[2];
            real_stick_length_target_tmp_dof4[4] = (float)delt_z[3];
            real_stick_length_target_tmp_dof4[5] = -0.0f;
            // Same ±max_value × all_rate clamp as the six-actuator targets.
            for (int i = 0; i < real_stick_length_target_tmp_dof4.Length; i++)
            {
                if (real_stick_length_target_tmp_dof4[i] >= max_value * all_rate)
                {
                    real_stick_length_target_tmp_dof4[i] = (int)(max_value * all_rate);
                }
                if (real_stick_length_target_tmp_dof4[i] <= -(max_value * all_rate))
                {
                    real_stick_length_target_tmp_dof4[i] = -(int)(max_value * all_rate);
                }
            }
        }

        /// <summary>
        /// One control tick: choose the inputs, build and sum the contributions, clamp them, drive
        /// the PID, then update the calc_* pose values and the simulate followers.
        /// </summary>
        public void start_timer_main_dof6()
        {
            // In reset mode the PID loop is skipped, so target_motor_speed keeps its previous
            // values; only calc_target and the follower updates at the end still run.
            if (reset_type == 1)
            {
                //*** 超过设定标记 重置清零
                for (int i = 0; i < real_stick_length_target_tmp.Length; i++) 
                {
                    if (real_stick_length_target_tmp[i] > 0)
                    {
                        real_stick_length_target_tmp[i]--;
                    }
                    if (real_stick_length_target_tmp[i] < 0)
                    {
                        real_stick_length_target_tmp[i]++;
                    }
                }
            }
            else
            {
                calc_inout_time_out();
                // The copy runs before any mapping, so every contribution computed in this call
                // uses the simulated values. The copied pulse amplitudes are also what the
                // calculc_input_* players see next.
                if (sim_flag == 1 || crash_flag == 1 || force_go_to_certral_position == 1 || input_for_time_out_for_start > 0)
                {
                    input_roll = input_roll_sim;
                    input_pitch = input_pitch_sim;
                    input_yaw = input_yaw_sim;
                    input_height = input_height_sim;
                    input_fspeed = input_fspeed_sim;
                    input_faccel = input_faccel_sim;
                    input_yspeed = input_yspeed_sim;
                    input_throttle = input_throttle_sim;
                    input_hspeed = input_hspeed_sim;
                    input_left_right = input_left_right_sim;
                    input_forward_back = input_forward_back_sim;
                    input_up_down = input_up_down_sim;
                    input_roll_accel = input_roll_accel_sim;
                    input_pitch_accel = input_pitch_accel_sim;
                }
                //
                //增益表现不合理的改进
                if (input_gen_config_flag == 0)
                {
                    // These fixed gains replace input_gen on every call until some configuration
                    // sets input_gen_config_flag.
                    input_gen[0] = 5;//fromdcs虚拟反射鞋子 //横滚系数 joyroll
                    input_gen[1] = 5;//fromdcs虚拟反射鞋子 //俯仰系数 joyroll
                    input_gen[2] = 0;//fromdcs虚拟反射鞋子 偏航系数
                    input_gen[3] = 0;
                    input_gen[4] = 0;//fromdcs虚拟反射鞋子加速度
                    input_gen[5] = 10;
                    input_gen[6] = 2;//fromdcs虚拟反射鞋子转弯系数
                    input_gen[7] = 0;
                    input_gen[8] = 20;//fromdcs虚拟反射鞋子 //抬升 joyroll
                }
                // The fan rates are refreshed on every call, before the targets.
                calc_fans_temp();
                // Roll is folded by get_roll_retrun before both the roll mapping and the
                // left/right mapping.
                rollStickTarget = six_stick_change_angle_to_change_target_real_step_num_roll(get_roll_retrun(input_roll), input_gen[0]);
                if (vr_mode_flag == 1 && vr_mode_bypass == 0)
                {
                    temp_0_1 = six_stick_left_or_right(get_roll_retrun(input_roll) * input_gen[0] / vr_offest);
                }
                // Here the left/right share is halved: roll 20 with gain 5 and vr_offest 1 gives
                // 50 instead of the 100 of VR mode.
                if (vr_mode_flag == 0 || vr_mode_bypass == 1)
                {
                    temp_0_1 = six_stick_left_or_right(get_roll_retrun(input_roll) * (input_gen[0] / (vr_offest*2)));
                }
                if (vr_mode_flag == 1 && vr_mode_bypass == 0)
                {
                    pitchStickTarget[0] = 0.0f;
                    pitchStickTarget[1] = 0.0f;
                    pitchStickTarget[2] = 0.0f;
                    pitchStickTarget[3] = 0.0f;
                    pitchStickTarget[4] = 0.0f;
                    pitchStickTarget[5] = 0.0f;
                    temp_1_1 = six_stick_forward_or_back_for_vr(input_pitch * input_gen[1] * inner_gen[1] * 0.5f,vr_pitch_bypass,gt_car_mod);
                }
                else
                {
                    pitchStickTarget = six_stick_change_angle_to_change_target_real_step_num_pitch(input_pitch, input_gen[1] * inner_gen[1]);
                    // The 0.0f factor makes temp_1_1 all zeros in this branch, so pitch comes only
                    // from pitchStickTarget.
                    temp_1_1 = six_stick_forward_or_back(input_pitch * input_gen[1] * inner_gen[1] * 0.0f);
                }
                // forwardBackTarget uses the integrated input_faccel_temp with inner_gen[5], while
                // temp_5_1 uses the current acceleration with input_gen[5]; get_faccel_temp
                // shrinks both at large pitch.
                forwardBackTarget = six_stick_change_angle_to_change_target_real_step_num_forward_or_back(get_faccel_temp(input_faccel_temp, input_pitch), inner_gen[5]);
                temp_5_1 = six_stick_change_angle_to_change_target_real_step_num_forward_or_back(get_faccel_temp(input_faccel, input_pitch), input_gen[5]);
                yawStickTarget = six_stick_change_angle_to_change_target_real_step_num_yaw(input_yaw_calcueate_real, input_gen[6]);

                //ADD前馈油门的关键计算 主要在这个地方类计算
                target_robo_speed = six_stick_change_angle_to_change_robo_energy_num_throttle(input_throttle, input_gen[7]);

                // Vertical speed contribution, limited to ±150.
                hspeedStickTarget = six_stick_change_angle_to_change_target_real_step_num_up_and_down(input_hspeed, input_gen[8]);
                
                //ADD前馈速度的关键计算 
                target_robo_energy = six_stick_change_angle_to_change_robo_energy_num_forward_or_back(get_faccel_temp(input_faccel, input_pitch), input_gen[5]);

                // The *_real pulse outputs are produced by the calculc_input_* players; this step
                // only maps them.
                forwardBackRealTarget = six_stick_forward_or_back(input_forward_back_real);
                leftRightRealTarget = six_stick_left_or_right(input_left_right_real);
                // six_stick_up_down may itself advance the ground up/down pulse here.
                upDownRealTarget = six_stick_up_down(input_up_down_real);
                rollAccelRealTarget = six_stick_roll_accel(input_roll_accel_real);
                pitchAccelRealTarget = six_stick_pitch_accel(get_faccel_temp(input_pitch_accel_real, input_pitch));
                tanxinTarget = six_stick_change_angle_to_change_target_real_step_num_up_and_down(input_hspeed_tanxin, bracket_elasticity_all);
                absInfoTarget = six_stick_change_angle_to_change_target_real_step_num_forward_or_back(input_abs_temp_info, round_cehua_all);
                // This second roll mapping call overwrites roll_is_full and roll_rate_to_sim; the
                // call after calc_target restores the rate.
                centrifugalTarget = six_stick_change_angle_to_change_target_real_step_num_roll(input_yaw_calcueate_real,
                    input_fspeed * centrifugal_force_all);
                // The yaw value times speed and round_cehua_all, negated, drives the left/right
                // pattern.
                yawLeftRightTarget = six_stick_left_or_right(-1*input_yaw_calcueate_real * input_fspeed * round_cehua_all);
                flapMoveTarget = six_get_flap_move(input_height);

                //agc 能量转换计算
                six_agc_zhendong(input_pitch * input_gen[1] * inner_gen[1], input_yaw_calcueate_real * input_gen[6], input_real_stick_agc_zhendong_target);
                // For each actuator: update the measured length, sum the contributions, clamp,
                // apply the overrides, then drive the motor.
                for (int index = 0; index < sticks_num; index++)
                {
                    // With the default minimum of 750, a reading of 300 is ignored and the last
                    // centred length is kept; a reading of 1400 becomes 100.
                    if (real_stick_length_src_tmp[index] >= (real_stick_length_src_min_tmp[index]) / 2)
                    {
                        real_stick_length_calc_tmp[index] = real_stick_length_src_tmp[index] - sectral_value;
                    }
                    real_stick_length_target_tmp[index] = (rollStickTarget[index] + temp_0_1[index] + pitchStickTarget[index] + temp_1_1[index] + speedVibrationTarget[index] + forwardBackTarget[index] + temp_5_1[index] + yawStickTarget[index] +
                        hspeedStickTarget[index] + forwardBackRealTarget[index] + leftRightRealTarget[index] + upDownRealTarget[index] + rollAccelRealTarget[index] + pitchAccelRealTarget[index] + tanxinTarget[index] + centrifugalTarget[index] + yawLeftRightTarget[index] +
                        flapMoveTarget[index] + bouncedLandingTarget[index]);
                    // Values within ±0.01 are set to exactly 0.
                    if (Math.Abs(real_stick_length_target_tmp[index]) < 0.01f)
                    {
                        real_stick_length_target_tmp[index] = 0;
                    }
                    // Clamps to the integer part of ±max_value × all_rate, which is ±550 with the
                    // defaults.
                    if (real_stick_length_target_tmp[index] >= max_value * all_rate)
                    {
                        real_stick_length_target_tmp[index] = (int)(max_value * all_rate);
                    }
                    if (real_stick_length_target_tmp[index] <= -(max_value * all_rate))
                    {
                        real_stick_length_target_tmp[index] = -(int)(max_value * all_rate);
                    }
                    if (input_cmd == 1)
                    {
                        real_stick_length_target_tmp[index] = -(int)(max_value * all_rate) + 100;
                    }
                    // While a crash divisor above 1 is active the target shrinks; 300 / 99 is
                    // about 3.
                    if (calc_crash_protect_num > 1)
                    {
                        real_stick_length_target_tmp[index] = real_stick_length_target_tmp[index] / calc_crash_protect_num;
                    }
                    // continue skips the watchdog and the PID for this actuator, so its PID
                    // history does not advance.
                    if (sim_flag == 1 && manule_motor_flag == 1)
                    {
                        //软件仿真时候 需要互相之间滤波
                        if (target_motor_speed[index] > 0)
                        {
                            target_motor_speed[index]--;
                        }
                        if (target_motor_speed[index] < 0)
                        {
                            target_motor_speed[index]++;
                        }
                        continue;
                    }
                    // The PID runs even when its result is then replaced by 0, so its integral and
                    // last error keep updating.
                    get_length_watch_dog_flag--;
                    target_motor_speed[index] = get_motor_pid(index);
                    // From then on, and from the start until a first frame, every actuator gets
                    // speed 0 until a length frame resets the counter to 100.
                    if (get_length_watch_dog_flag <= 0)
                    {
                        target_motor_speed[index] = 0;
                        get_length_watch_dog_flag = 0;
                    }
                }
                // This override applies after the PID loop; see stick_put_in.
                if (stick_put_in == 1)
                {
                    real_stick_length_target_tmp[0] = real_stick_length_put_in[0];
                    real_stick_length_target_tmp[1] = real_stick_length_put_in[1];
                    real_stick_length_target_tmp[2] = real_stick_length_put_in[2];
                    real_stick_length_target_tmp[3] = real_stick_length_put_in[3];
                    real_stick_length_target_tmp[4] = real_stick_length_put_in[4];
                    real_stick_length_target_tmp[5] = real_stick_length_put_in[5];
                }
            }
            // Runs in both reset and normal modes.
            calc_target(real_stick_length_target_tmp);
            roll_rate_to_sim_calc(get_roll_retrun(input_roll), input_gen[0]);
            pitch_rate_to_sim_calc(input_pitch, input_gen[1] * inner_gen[1]);
            // The followers trail the rates computed just above, not the input angles themselves.
            calc_simulate_roll(roll_rate_to_sim);
            calc_simulate_pitch(pitch_rate_to_sim);
            calc_simulate_height(throttle_is_to_sim);
        }
    }

}
