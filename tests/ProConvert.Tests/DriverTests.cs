using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common;
using PlatDriver;
using Pulse;
using Seltara;
using StewartPlat;
using Xunit;

public class DriverTests
{
    static PlatParameter Plat(string driver, string ex)
    {
        // Reads the plat.xml beside the test binaries and changes only its driver and driver
        // address.
        var pa = PlatParameter.LoadFile(System.AppDomain.CurrentDomain.BaseDirectory + "/配置/plat.xml");
        pa.setdriver(driver, ex);
        return pa;
    }

    [Fact]
    public void Without_user_dat_the_licence_check_refuses()
    {
        // The refusal depends on user.dat being absent from the output folder.
        Assert.False(File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "user.dat")));
        Assert.Equal(-1, ClassProduct.Check());
    }

    [Fact]
    public void Pulse_card_named_in_plat_xml_gets_the_service_commands_as_text()
    {
        string dir = System.AppDomain.CurrentDomain.BaseDirectory + "/配置/";
        string plat = File.ReadAllText(dir + "plat.xml"), appset = File.ReadAllText(dir + "appset.xml");
        ProConvert.Form1 form = null;
        using (var card = new UdpPeer())
        using (var game = new UdpPeer())
            try
            {
                // Switches the driver to Pulse and its address to this test's card port; both
                // files are restored in finally.
                File.WriteAllText(dir + "plat.xml", plat.Replace(">Seltara<", ">Pulse<").Replace(">127.0.0.1:7408<", ">127.0.0.1:" + card.Port + "<"));
                File.WriteAllText(dir + "appset.xml", appset.Replace(">9801<", ">9811<")); // beside ProConvertWindow's 9801
                Assert.True(ProConvertWindow.Open(f => form = f).Wait(15000));
                Assert.IsType<PulsePlatform>(Platform.Current);
                // Drops whatever the card was sent while the window started.
                card.Drain();
                foreach (string cmd in new[] { "@A6:1,2,3,0,0,0#", "@T:20#" })
                {
                    game.Send(9811, cmd);
                    Assert.EndsWith(":ok\r\n", game.NextText());
                    Assert.Equal(cmd, card.NextText());
                }

                // a command that fails to go out leaves the card ready for the next
                Platform.Current.SetInterface("IP", "no-address");
                Assert.ThrowsAny<System.Exception>(() => Platform.Current.ProcessCmd("@T:30#"));
                Platform.Current.SetInterface("IP", "127.0.0.1");
                Assert.True(Platform.Current.ProcessCmd("@T:40#"));
                Assert.Equal("@T:40#", card.NextText());
            }
            finally
            {
                File.WriteAllText(dir + "plat.xml", plat);
                File.WriteAllText(dir + "appset.xml", appset);
                form?.Invoke(new System.Action(form.Close));
            }
    }

    [Fact]
    public void The_legs_follow_a_rolled_pose_alike_from_the_parameters_and_from_the_moved_top_points()
    {
        var pa = Plat("Seltara", "127.0.0.1:7408");
        pa.init();
        double[] legs = Algo.Get6dof(pa, new double[] { 0, 0, 5, 0, 0, 0 });
        // Get6Len takes PlatBaseHeight in the last pose slot; with it, both paths must give the
        // same six leg lengths.
        Assert.Equal(legs, Algo.Get6Len(pa.GetTopPt3D(), new double[] { 0, 0, 5, 0, 0, pa.PlatBaseHeight }, pa.GetBottomPT3D(), new double[6], pa.CylinFixLen));

        double[] top = new double[9], bottom = new double[9];
        Geometry.Get3DofPlatPoints(1000, 200, 0, top, bottom);   // a base over twice the height
        // top[1] and top[4] are the second coordinate of two top points; they must differ by the
        // 200 passed in, to six decimals.
        Assert.Equal(200, top[1] - top[4], 6);

        // Legs of 1 cannot reach the top; on a task, a search that never ends fails after 10 s
        // instead of hanging the run.
        Task<double[]> unreachable = Task.Run(() => Algo.ForwardAlgo(pa.GetBottomPT3D(), pa.GetTopPt3D(), new double[] { 1, 1, 1, 1, 1, 1 }, new double[6], 0));
        Assert.True(unreachable.Wait(10000));
    }

    [Fact]
    public void A_pose_with_the_twist_angle_or_on_three_axes_is_held_to_the_limits()
    {
        var pa = Plat("Seltara", "127.0.0.1:7408");
        pa.init();
        var six = new SeltaraPlatform(pa);
        // A pose at exactly MaxRx gives the reference; seven values with the angle 30 past it must
        // leave the position unchanged.
        six.ProcessCmd("@A6:" + six.MaxRx + ",0,0,0,0,0#");
        double[] limit = six.curpos_mm;
        six.ProcessCmd("@A7:" + (six.MaxRx + 30) + ",0,0,0,0,0,0#");
        Assert.Equal(limit, six.curpos_mm);

        pa = Plat("Seltara", "127.0.0.1:7408");
        pa.DOF = 3;
        pa.init();
        var three = new SeltaraPlatform(pa);
        three.ProcessCmd("@A3:0,0," + three.MaxZ + "#");
        limit = three.curpos_mm;
        // 50 past MaxZ must end at the same position as MaxZ.
        three.ProcessCmd("@A3:0,0," + (three.MaxZ + 50) + "#");
        Assert.Equal(limit, three.curpos_mm);
    }

    [Fact]
    public void The_command_service_moved_to_another_port_answers_there_and_waits_quietly_meanwhile()
    {
        var errors = new log4net.Appender.MemoryAppender();
        log4net.Config.BasicConfigurator.Configure(errors);
        var host = new HostClass();
        // Ports away from the 9801 the window fixture uses.
        host.SetUdpServer(null, 19811);
        host.startAppUDPsvr();
        using (var app = new UdpPeer())
        {
            app.Send(19811, "RST");
            Assert.EndsWith("\r\n", app.NextText());
            // Moving the port closes the old socket; the pause lets its pending receive end before
            // the service starts again.
            host.SetUdpServer(null, 19812);
            Thread.Sleep(300);
            host.startAppUDPsvr();
            Assert.True(host.isUdpServerlink);
            app.Send(19812, "RST");
            Assert.EndsWith("\r\n", app.NextText());
        }
        Assert.InRange(errors.GetEvents().Length, 0, 2);   // at most the receive that the close ended
    }

    [Fact]
    public void Plat_file_driver_type_picks_the_driver()
    {
        string file = Path.Combine(Path.GetTempPath(), "plat_nic.xml");
        using (var card = new UdpPeer())
        {
            Assert.True(Plat("NIC", "127.0.0.1:" + card.Port).Save2File(file));
            // The driver type saved in the file picks the class, and the command bytes reach the
            // card unchanged.
            var nic = PlatFactory.CreatPlatform(file);
            Assert.IsType<IMC6xET>(nic);
            Assert.True(nic.ProcessCmd(System.Text.Encoding.Default.GetBytes("@C6:1,2,3,4,5,6#")));
            Assert.Equal("@C6:1,2,3,4,5,6#", card.NextText());
        }
        Assert.True(Plat("Seltara", "127.0.0.1:7408").Save2File(file));
        Assert.IsType<SeltaraPlatform>(PlatFactory.CreatPlatform(file));
        // Driver names match case-sensitively, so a lowercase seltara gives no platform.
        Assert.True(Plat("seltara", "127.0.0.1").Save2File(file));
        Assert.Null(PlatFactory.CreatPlatform(file));
        // A missing file also gives null instead of throwing.
        Assert.Null(PlatFactory.CreatPlatform(Path.Combine(Path.GetTempPath(), "missing.xml")));
    }
}
