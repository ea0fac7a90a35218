using System.IO;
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
        var pa = PlatParameter.LoadFile(System.AppDomain.CurrentDomain.BaseDirectory + "/配置/plat.xml");
        pa.setdriver(driver, ex);
        return pa;
    }

    [Fact]
    public void Without_user_dat_the_licence_check_refuses()
    {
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
                File.WriteAllText(dir + "plat.xml", plat.Replace(">Seltara<", ">Pulse<").Replace(">127.0.0.1:7408<", ">127.0.0.1:" + card.Port + "<"));
                File.WriteAllText(dir + "appset.xml", appset.Replace(">9801<", ">9811<")); // beside ProConvertWindow's 9801
                Assert.True(ProConvertWindow.Open(f => form = f).Wait(15000));
                Assert.IsType<PulsePlatform>(Platform.Current);
                card.Drain();
                foreach (string cmd in new[] { "@A6:1,2,3,0,0,0#", "@T:20#" })
                {
                    game.Send(9811, cmd);
                    Assert.EndsWith(":ok\r\n", game.NextText());
                    Assert.Equal(cmd, card.NextText());
                }
            }
            finally
            {
                File.WriteAllText(dir + "plat.xml", plat);
                File.WriteAllText(dir + "appset.xml", appset);
                form?.Invoke(new System.Action(form.Close));
            }
    }

    [Fact]
    public void Plat_file_driver_type_picks_the_driver()
    {
        string file = Path.Combine(Path.GetTempPath(), "plat_nic.xml");
        using (var card = new UdpPeer())
        {
            Assert.True(Plat("NIC", "127.0.0.1:" + card.Port).Save2File(file));
            var nic = PlatFactory.CreatPlatform(file);
            Assert.IsType<IMC6xET>(nic);
            Assert.True(nic.ProcessCmd(System.Text.Encoding.Default.GetBytes("@C6:1,2,3,4,5,6#")));
            Assert.Equal("@C6:1,2,3,4,5,6#", card.NextText());
        }
        Assert.True(Plat("Seltara", "127.0.0.1:7408").Save2File(file));
        Assert.IsType<SeltaraPlatform>(PlatFactory.CreatPlatform(file));
        Assert.True(Plat("seltara", "127.0.0.1").Save2File(file));
        Assert.Null(PlatFactory.CreatPlatform(file));
        Assert.Null(PlatFactory.CreatPlatform(Path.Combine(Path.GetTempPath(), "missing.xml")));
    }
}
