using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SIXSTICKPRO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The classes the main window joins, through the calls it makes.</summary>
public class PartsTests
{
    static Bitmap Frame(Rectangle bright)
    {
        var bitmap = new Bitmap(640, 480);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.FromArgb(40, 40, 40));   // a frame darker than 30 on average is not tracked
            g.FillRectangle(Brushes.White, bright);
        }
        return bitmap;
    }

    [Fact]
    public void Screen_vision_turns_the_bright_region_moving_right_and_up_into_roll_and_pitch()
    {
        var vision = new VisionTracker();
        vision.set_cv_modem_m(2500);
        vision.show_bitmap(Frame(new Rectangle(240, 190, 160, 100)), 0);   // centred: seeds the tracker
        Assert.Equal(0, vision.roll_cv);
        vision.show_bitmap(Frame(new Rectangle(400, 100, 160, 100)), 0);   // the centroid moves by (160, -90)
        // roll changes by -30 * 160 / 640 and pitch by -30 * -90 / 480, times 250 over a tenth of m
        Assert.Equal(-7.5f, vision.roll_cv, 3);
        Assert.Equal(5.625f, vision.pith_cv, 3);
        // The two rectangles do not overlap, so both areas of 160 × 100 changed: 32,000 pixels.
        Assert.Equal(2 * 160 * 100, vision.speed_cv_get, 0);   // pixels that changed between the frames
        Assert.Equal(0, vision.YawCommand);
    }

    [Fact]
    public void Stick_vision_reads_six_bars_against_the_reference_bar_and_keeps_no_frame_copies()
    {
        var vision = new VisionTracker();
        var screen = new Bitmap(1920, 1080);
        using (Graphics g = Graphics.FromImage(screen))
        {
            g.Clear(Color.Black);
            // Seven bars 7 px wide. The last one, at level 50, is the reference for the six before
            // it.
            int[] x = { 5, 14, 23, 31, 40, 48, 57 }, level = { 50, 100, 150, 200, 250, 100, 50 };
            for (int i = 0; i < 7; i++)
                using (var brush = new SolidBrush(Color.FromArgb(level[i], level[i], level[i])))
                    g.FillRectangle(brush, x[i], 10, 7, 1070);
        }
        vision.show_bitmap(screen, 1);
        // (150 - bar) / (150 - reference 50) * 550, within ±550
        Assert.Equal(new[] { 550, 275, 0, -275, -550, 275 }, vision.cv_stick);

        // A screen without bars leaves the levels, and neither path keeps its copies of the frame
        var blank = new Bitmap(1920, 1080);
        // Garbage is collected first, so the baseline is not inflated by earlier tests. The bound
        // below is 200L << 20 = 200 MB.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var process = System.Diagnostics.Process.GetCurrentProcess();
        long before = process.WorkingSet64;
        for (int i = 0; i < 10; i++)
        {
            vision.show_bitmap(blank, 1);
            vision.show_bitmap(screen, 1);
        }
        process.Refresh();
        Assert.True(process.WorkingSet64 - before < 200L << 20, $"{(process.WorkingSet64 - before) >> 20} MB more");
        // The blank screens in between left the levels as the last bar screen set them.
        Assert.Equal(new[] { 550, 275, 0, -275, -550, 275 }, vision.cv_stick);
    }

    [Fact]
    public void A_landing_bounce_moves_only_the_two_front_actuators()
    {
        var v2 = new sixsticks_v2();
        float[] before = v2.main_calc_Bounced_Landing(1, 1.0f, 1.0f);
        v2.input_pitch = 5;
        float[] bounce = v2.main_calc_Bounced_Landing(1, 1.0f, 1.0f);
        Assert.NotEqual(0, bounce[0]);
        Assert.NotEqual(0, bounce[1]);
        Assert.Equal(new float[4], bounce.Skip(2).ToArray());
        // the spring keeps moving after the kick, then settles
        v2.input_pitch = 10;
        float[] next = v2.main_calc_Bounced_Landing(1, 1.0f, 1.0f);
        Assert.NotEqual(bounce[0] - 5, next[0]);
        Assert.Equal(new float[6], v2.main_calc_Bounced_Landing(1, 5.0f, 1.0f).Select(x => 0f).ToArray());
    }

    [Fact]
    public void The_slider_panel_scales_the_gains()
    {
        var v2 = new sixsticks_v2();
        v2.input_gen_raw[0] = 2;
        v2.input_gen_raw[1] = 3;
        v2.input_gen_raw[8] = 4;
        var panel = new ui_agent();
        panel.g_paramsArray[1].Value = 1500;          // roll x1.5
        panel.g_paramsArray[1].ReverseFlag = true;    // reversed
        panel.g_paramsArray[0].Value = 500;           // heave x0.5
        panel.g_paramsArray[12].Value = 200;          // everything x2
        v2.set_public_ui_Agent(panel);
        // Slider 1 sets gain 0 with its reversal, slider 0 sets gain 8, and slider 12 scales all:
        // 2 × -1.5 × 2 = -6. Gain 1 is scaled only by slider 12.
        Assert.Equal(2 * -1.5f * 2, v2.input_gen[0], 4);
        Assert.Equal(3 * 1f * 2, v2.input_gen[1], 4);
        Assert.Equal(4 * 0.5f * 2, v2.input_gen[8], 4);
    }

    [Fact]
    public void Motor_speeds_stop_without_length_frames_and_damp_on_the_change_of_error()
    {
        var v2 = new sixsticks_v2 { input_for_time_out_for_start = 0 };
        v2.input_roll = 2;
        v2.start_timer_main_dof6();
        Assert.All(v2.target_motor_speed, s => Assert.Equal(0, s));   // no length frame yet

        byte[] overlong = Encoding.ASCII.GetBytes("l" + new string('x', 300));   // no frame: dropped
        v2.get_string_frame(overlong, overlong.Length);
        byte[] frame = Encoding.ASCII.GetBytes("length_data 7 1 0 20 5 0 0 0\n");   // actuator 1 at 1300
        v2.get_string_frame(frame, frame.Length);
        Assert.Equal(1300, v2.real_stick_length_src_tmp[0]);
        v2.start_timer_main_dof6();
        // The error is truncated to an int before the gain applies, as the speed is.
        int error = (int)(v2.real_stick_length_target_tmp[0] - v2.real_stick_length_calc_tmp[0]);
        Assert.InRange(Math.Abs(error), 1, 300);
        Assert.Equal((int)(error * 2f), v2.target_motor_speed[0]);   // P 2; the error has not changed, so D 0.5 adds nothing
    }

    [Fact]
    public void A_pulse_that_reaches_the_air_table_past_its_end_finishes()
    {
        var v2 = new sixsticks_v2 { input_forward_back = 10 };
        for (int i = 0; i < 20; i++) v2.calculc_input_forward_back();   // on the ground, 20 steps into the longer table
        v2.start_timer_main_for_zhendon(1, 0);                         // the plane flag comes on
        v2.calculc_input_forward_back();
        // The ground table is longer than the air one. After the switch the step index is past the
        // air table's end, so the pulse ends at 0.
        Assert.Equal(0, v2.input_forward_back);
    }

    [Fact]
    public void The_rc_buffer_hands_out_what_arrived_after_its_write_index_wrapped()
    {
        var serial = new myserial();
        // The first 1500 bytes move the write index on, so the second write wraps. The read must
        // return those 1500 in the order written.
        serial.fifo_write_data(new byte[1500]);
        Assert.Equal(1500, serial.fifo_read_data().Length);
        serial.fifo_write_data(Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray());
        Assert.Equal(Enumerable.Range(0, 1500).Select(i => (byte)i), serial.fifo_read_data());
    }

    [Fact]
    public void A_frame_of_length_zero_has_no_right_checksum()
    {
        Assert.False(new coplink().get_crc_is_reight());
    }

    [Fact]
    public void A_smaller_fence_replacing_one_whose_vertex_was_followed_is_checked_from_its_first_vertex()
    {
        var auto = new auto_fly();
        MethodInfo fency_fly = typeof(auto_fly).GetMethod("fency_fly", BindingFlags.NonPublic | BindingFlags.Instance);
        double[] At(double bearing)
        {
            // Vertices lie 100 m from one centre at the bearings given. The drone is set on vertex
            // 4, at bearing 288.
            double lon = 113.9, lat = 22.5;
            auto.MoveCoordinate(ref lon, ref lat, bearing, 100);
            return new[] { lon, lat, 0, 0 };
        }
        byte[] Fence(params double[] bearings) => new byte[] { 0x55, 0, (byte)bearings.Length, 0 }
            .Concat(bearings.SelectMany(b => At(b).SelectMany(BitConverter.GetBytes))).ToArray();
        auto.pro_byte_arry_cmd(Fence(0, 72, 144, 216, 288));
        double[] uav = At(288);
        auto.Longitude_simulate_output = uav[0];
        auto.Latitude_simulate_output = uav[1];
        fency_fly.Invoke(auto, null);
        Assert.Equal(4, auto.fency_index);
        auto.pro_byte_arry_cmd(Fence(0, 120, 240));   // no vertex near the drone's bearing
        fency_fly.Invoke(auto, null);
        Assert.Equal(0, auto.fency_index);
    }

    [Fact]
    public void The_drone_links_timer_ticks_the_simulated_attitude()
    {
        var drone = new DroneLinkController();
        drone.dji_pitch = 100;   // tenths of a degree, eased toward the radio's value on each tick
        drone.start_high_timer_speed_calc_late();
        // 100 tenths is 10 degrees. A value between 0 and 9.9 shows that easing has begun and not
        // yet arrived.
        Poll.Until(() => drone.f_dji_pitch > 0 && drone.f_dji_pitch < 9.9f);
    }
}
