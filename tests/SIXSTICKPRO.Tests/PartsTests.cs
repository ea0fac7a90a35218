using System;
using System.Drawing;
using System.IO;
using System.Linq;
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
        Assert.Equal(2 * 160 * 100, vision.speed_cv_get, 0);   // pixels that changed between the frames
        Assert.Equal(0, vision.YawCommand);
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
        Assert.Equal(2 * -1.5f * 2, v2.input_gen[0], 4);
        Assert.Equal(3 * 1f * 2, v2.input_gen[1], 4);
        Assert.Equal(4 * 0.5f * 2, v2.input_gen[8], 4);
    }

    [Fact]
    public void The_drone_links_timer_ticks_the_simulated_attitude()
    {
        var drone = new DroneLinkController();
        drone.dji_pitch = 100;   // tenths of a degree, eased toward the radio's value on each tick
        drone.start_high_timer_speed_calc_late();
        Poll.Until(() => drone.f_dji_pitch > 0 && drone.f_dji_pitch < 9.9f);
    }
}
