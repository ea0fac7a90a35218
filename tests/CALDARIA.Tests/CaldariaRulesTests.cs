using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CALDARIA;
using ModbusDrives;
using Xunit;

public class CaldariaRulesTests
{
    static string Config => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "display_cfg_kac.txt");

    [Fact]
    public void An_unhandled_ui_exception_is_appended_to_KAC_ErrorLog_and_posted()
    {
        using (var server = new HttpCatcher())
        {
            Environment.SetEnvironmentVariable("http_proxy", server.Proxy);
            Environment.CurrentDirectory = Path.GetTempPath();
            File.Delete("KAC_ErrorLog.txt");
            MethodInfo handler = typeof(Form1).Assembly.GetType("CALDARIA.Program").GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
            handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("drive bus lost")) });
            Assert.Contains("错误信息: drive bus lost", File.ReadAllText("KAC_ErrorLog.txt"));
            string post = server.Next();
            Assert.StartsWith("POST http://www.errorlog.example/P2PSPEAK/ERROR.php", post);
            Assert.Contains("log_content=" + Uri.EscapeDataString("["), post);
            Assert.Contains(Uri.EscapeDataString("drive bus lost"), post);
        }
    }

    [Fact]
    public void Modbus_frames_carry_the_crc_and_replies_of_the_wrong_length_or_crc_fail()
    {
        var master = new modbus_common();
        Assert.Equal(new byte[] { 0x84, 0x0A }, master.CRCCalc(new byte[] { 1, 3, 0, 0, 0, 1 }, 6));

        using (var device = new UdpPeer())
        {
            master.type = 1;
            master.motor_udp_init("127.0.0.1", 16010, "127.0.0.1", device.Port);
            var drive = new Drive(3, 10000, 10, 700, 1450);
            new Thread(() =>
            {
                var request = device.Next();
                device.Send(16010, DriveBank.Answer(drive, request));           // a good reply
                request = device.Next();
                device.Send(16010, new byte[] { 3, 0x83, 2, 0xC1, 0x30 });     // an exception frame, 5 bytes
                request = device.Next();
                byte[] bad = DriveBank.Answer(drive, request);
                bad[bad.Length - 1] ^= 0xFF;
                device.Send(16010, bad);                                        // a broken CRC
            }) { IsBackground = true }.Start();

            ushort[] speed = master.ReadHoldingRegisters(3, 0x0200, 1, out bool ok);
            Assert.True(ok);
            Assert.Equal(new ushort[] { 0 }, speed);
            int errors = master.receive_error;
            master.ReadHoldingRegisters(3, 0x0B34, 1, out ok);
            Assert.False(ok);
            Assert.Equal(errors + 1, master.receive_error);
            master.ReadHoldingRegisters(3, 0x0B34, 1, out ok);
            Assert.False(ok);
        }
    }

    [Fact]
    public void The_config_is_read_by_position()
    {
        string[] lines = File.ReadAllLines(Config);
        var cfg = new display_system_cfg();
        cfg.display_init(Config);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0 }, cfg.SERVER_ID);
        Assert.Equal(new[] { 5001, 5002, 5003, 5004, 5005, 5006, 5007 }, cfg.TARGET_SEND_PORT);
        Assert.Equal(1450, cfg.max_length[5]);
        Assert.Equal(1, cfg.SWITCH_COMMUNICATE_TYPE);

        string renamed = Path.Combine(Path.GetTempPath(), "cfg_renamed.txt");
        File.WriteAllLines(renamed, lines.Select(l => l.StartsWith("MIN_SIZE") ? "MINIMUM:9" : l.StartsWith("max_length") ? "max_length:1000" : l));
        var other = new display_system_cfg();
        other.display_init(renamed);
        Assert.Equal(5, other.MIN_SIZE);           // the line without its key keeps the default
        Assert.Equal(2, other.MotoCTR_P);          // and later lines keep their places
        Assert.Equal(1000, other.max_length[0]);

        string shorter = Path.Combine(Path.GetTempPath(), "cfg_short.txt");
        File.Delete(shorter);
        File.WriteAllLines(shorter, lines.Take(100));
        Assert.ThrowsAny<Exception>(() => new display_system_cfg().display_init(shorter));
        string without = Path.Combine(Path.GetTempPath(), "cfg_without_bypass.txt");   // the failed read keeps the other file open
        File.WriteAllLines(without, lines.Take(106));
        var without_bypass = new display_system_cfg();
        without_bypass.display_init(without);     // the BYPASS and PROTECT_RATE lines may be left out
        Assert.Equal(10f, without_bypass.PROTECT_RATE);

        string fractional = Path.Combine(Path.GetTempPath(), "cfg_fractional.txt");
        File.WriteAllLines(fractional, lines.Select(l => l.StartsWith("cycle_step") ? "cycle_step:10000.5" : l.StartsWith("PROTECT_RATE") ? "PROTECT_RATE:7.5" : l));
        var fine = new display_system_cfg();
        fine.display_init(fractional);
        Assert.Equal(10000.5, fine.cycle_step[5]);
        Assert.Equal(7.5f, fine.PROTECT_RATE);
    }

    [Fact]
    public void A_drive_is_found_and_set_up_over_a_serial_port()
    {
        using (var pair = new SerialPair("/tmp/ttyCALDARIA-drive", "/tmp/ttyCALDARIA-drive-device"))
        {
            var bank = new DriveBank(Config);
            bank.StartSerial(new[] { pair.Device });
            bank.Drives[0].Write(0x0200, 1);   // in position mode: finding it switches it to speed mode
            var ports = new ComboBox();
            ports.Items.AddRange(new object[] { "/tmp/ttyCALDARIA-none", pair.Port });
            var m = new motor_ctrl { id = 1, direction = 1, gear_ratio = 1, speed_agc = 150, time_for_speed_up = 100 };
            m.modbusMaster.type = 0;
            m.modbusMaster.motor_init(new[] { new SerialPort(), new SerialPort() }, ports, 115200, 0);
            for (int i = 0; i < 20 && m.is_online == 0; i++) m.find_serial_port();
            Assert.Equal(1, m.is_online);
            Assert.Equal(m.WAIT_FOR_CMD, m.work_mod);   // and it waits for a command, its errors not yet read
            Assert.Equal(0, bank.Drives[0].Read(0x0200));
            Assert.Equal(1, ports.SelectedIndex);
            Assert.Equal(4000, bank.Drives[0].Read(0x0709));
            Assert.Equal(150, bank.Drives[0].Read(0x0800));
            m.ctrl_rpm(-120);
            Assert.Equal(-120, (short)bank.Drives[0].Read(0x0603));
        }
    }

    [Fact]
    public void A_drive_behind_a_network_gateway_that_misses_its_first_reads_still_waits_for_a_command()
    {
        using (var gateway = new UdpPeer())
        {
            var m = new motor_ctrl { id = 1, direction = 1, gear_ratio = 1 };
            m.modbusMaster.type = 1;
            m.modbusMaster.motor_udp_init("127.0.0.1", 16011, "127.0.0.1", gateway.Port);
            var drive = new Drive(1, 10000, 10, 700, 1450);
            int requests = 0;
            new Thread(() =>
            {
                while (true)
                {
                    byte[] request = gateway.Next(60000);
                    if (++requests > 4) gateway.Send(16011, DriveBank.Answer(drive, request));   // the first four are lost
                }
            }) { IsBackground = true }.Start();
            m.find_serial_port();
            Assert.Equal(1, m.is_online);
            Assert.Equal(m.WAIT_FOR_CMD, m.work_mod);
        }
    }
}
