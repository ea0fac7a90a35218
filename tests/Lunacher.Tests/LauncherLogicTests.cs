using System.Text.Json;
using Lunacher;
using Xunit;

public class LauncherLogicTests
{
    [Fact]
    public void Bat_lines_become_programs_with_their_mode_and_parameters()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lunacher-bats");
        Directory.CreateDirectory(dir);
        string xplane = Path.Combine(dir, "默认使用X-PLANE.bat");
        File.WriteAllText(xplane, "SIXSTICKPRO.exe -PID_FILE_NAME XPLANE -NEED_DEFAULT_DRGONE_M 2500 -RATE 0.5 -NEED_VR_ONLY_LUNCHER\r\n");
        string protect = Path.Combine(dir, "rally_protect.bat");
        File.WriteAllText(protect, "SIXSTICKPRO.exe -NEED_CV_ENABLE 1\r\n");
        string output = Path.Combine(dir, "output", "script_config.json");

        // missing.bat does not exist and is skipped, so two programs come out; the output folder
        // is created for the json.
        BatToJsonConverter.ConvertBatListToJson(new List<string> { xplane, protect, Path.Combine(dir, "missing.bat") }, output);

        JsonElement programs = JsonDocument.Parse(File.ReadAllText(output)).RootElement.GetProperty("programs");
        Assert.Equal(2, programs.GetArrayLength());
        JsonElement vr = programs[0].GetProperty("configs").GetProperty("vr");
        Assert.Equal("VR模式", vr.GetProperty("name").GetString());
        JsonElement p = vr.GetProperty("parameters");
        Assert.Equal("XPLANE", p.GetProperty("-PID_FILE_NAME").GetString());
        Assert.Equal(2500, p.GetProperty("-NEED_DEFAULT_DRGONE_M").GetInt32());
        Assert.Equal(0.5, p.GetProperty("-RATE").GetDouble());
        // A flag with no value reads as 1.
        Assert.Equal(1, p.GetProperty("-NEED_VR_ONLY_LUNCHER").GetInt32());
        // This flag is not on the bat line; the converter adds it to this mode.
        Assert.Equal(1, p.GetProperty("-NEED_ED_IS_BY_SOLTAVO").GetInt32());

        JsonElement rally = programs[1];
        // rally_protect gets its image and its protect mode key from the file name.
        Assert.Equal("/assets/images/games/rally.png", rally.GetProperty("background_image").GetString());
        JsonElement mode = rally.GetProperty("configs").GetProperty("protect");
        // With no -PID_FILE_NAME on the line, the file name without extension is used.
        Assert.Equal("rally_protect", mode.GetProperty("parameters").GetProperty("-PID_FILE_NAME").GetString());

        // An empty list is refused instead of writing a file with no programs.
        Assert.Throws<ArgumentException>(() => BatToJsonConverter.ConvertBatListToJson(new List<string>(), output));
    }

    [Fact]
    public void A_frame_fed_byte_by_byte_is_received_whole_and_a_bad_length_is_dropped()
    {
        var link = new coplink();
        byte[] payload = { 1, 2, 3, 4 };
        byte[] frame = link.make_a_common_frame(payload.Length, payload, 0x0A, 0, 2, 0, 0);
        // Four payload bytes give 17, so each frame adds 13 bytes around its payload.
        Assert.Equal(17, frame.Length);
        var noise = new byte[] { 0x00, 0x12 };
        // The two noise bytes before the frame must be skipped; the last frame byte is held back
        // so the state just before it can be checked.
        foreach (byte b in noise.Concat(frame.Take(16))) link.cop_put_char_in(b);
        Assert.Equal(coplink.E_PLAYLOAD, link.get_status());
        link.cop_put_char_in(frame[16]);
        Assert.Equal(coplink.E_RECEIVE_DONE, link.get_status());
        Assert.Equal(frame, link.frame.Take(17));
        Assert.True(link.get_crc_is_reight());
        Assert.Equal(2, link.get_cmd_id());

        var other = new coplink();
        byte[] bad = (byte[])frame.Clone();
        bad[1] = 0x00; bad[2] = 0x40;   // announces 16 KiB, above the frame limit
        foreach (byte b in bad) other.cop_put_char_in(b);
        Assert.NotEqual(coplink.E_RECEIVE_DONE, other.get_status());
        Assert.NotEqual(coplink.E_PLAYLOAD, other.get_status());
        Assert.False(new coplink().get_crc_is_reight());   // a zero length has no right checksum

        // queued frames: each run stops at a finished one and keeps it until it is taken
        var queued = new coplink();
        byte[] second = queued.make_a_common_frame(payload.Length, payload, 0x0A, 0, 3, 0, 0);
        // Both frames are queued before any run; the first run stops at the finished frame with
        // cmd id 2.
        queued.write_a_arry(frame.Concat(second).ToArray(), frame.Length + second.Length);
        queued.cop_run_main();
        Assert.Equal(coplink.E_RECEIVE_DONE, queued.get_status());
        Assert.Equal(2, queued.get_cmd_id());
        // Setting the status back to idle releases that frame, and the next run parses the queued
        // second one.
        queued.set_status(coplink.E_IDEL);
        queued.cop_run_main();
        Assert.Equal(3, queued.get_cmd_id());
    }
}
