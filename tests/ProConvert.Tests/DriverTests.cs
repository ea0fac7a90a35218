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
    public void Pulse_card_gets_commands_and_interval_as_text()
    {
        using (var card = new UdpPeer())
        {
            var pulse = (PulsePlatform)PlatFactory.CreatPlatform(Enum_DriverType.Pulse, Plat("Pulse", ""));
            pulse.setIPPORT("127.0.0.1", card.Port);
            Assert.True(pulse.ProcessCmd("@A6:1,2,3,0,0,0#"));
            Assert.Equal("@A6:1,2,3,0,0,0#", card.NextText());
            pulse.SetInterval(20);
            Assert.Equal("@T:20#", card.NextText());
            Assert.Equal(20, pulse.MoveTime);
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
