using System;
using System.IO;
using System.Windows.Forms;
using DalriZa;
using Interface_PluginAPI;
using Xunit;

/// <summary>The plug-in as a host drives it, with its saved settings under a folder of the test's own.</summary>
public class PluginTests
{
    static PluginTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "dalriza-tests"));
    }

    static UserControl_Settings Window(IPlugin_Interface plugin, int number)
    {
        plugin.WhatInterface = number;
        return (UserControl_Settings)plugin.GetSettingsWindow();
    }

    /// <summary>What a user does in the settings window: port, axes per slot, Save.</summary>
    static void Save(UserControl_Settings settings, string port, params string[] axes)
    {
        using (var form = new Form())
        {
            form.Controls.Add(settings);
            form.Show();
            settings.cb_ComPort.Text = port;
            for (int i = 0; i < 8; i++) ((ComboBox)settings.Controls["cb_Axis" + (i + 1)]).Text = axes[i];
            ((Button)settings.Controls["btn_Save"]).PerformClick();
            form.Controls.Remove(settings);
        }
    }

    [Fact]
    public void Axis_values_leave_the_serial_port_as_20_byte_frames()
    {
        using (var pair = new SerialPair("/tmp/ttyDALRIZA", "/tmp/ttyDALRIZA-device"))
        using (var device = pair.OpenDevice())
        {
            IPlugin_Interface plugin = new InterfacePlugin();
            Save(Window(plugin, 1), pair.Port, "Axis1a", "Axis2a", "Axis3a", "Axis4a", "Axis1b", "-", "Axis2a", "-");
            plugin.Initialize();
            Assert.True(plugin.Has_Initialized);
            Assert.True(plugin.GameStart());
            plugin.Game_SendValues(0, 1, -1, 0.5, 0, 0, -0.25, 0, 0, 0, 0, 0);
            var frame = new byte[20];
            for (int got = 0; got < 20;) got += device.Read(frame, got, 20 - got);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0x7F, 0xFF, 0xFF, 0xFE, 0x00, 0x00, 0xBF, 0xFE, 0x5F, 0xFF, 0x7F, 0xFF, 0xFF, 0xFE, 0x7F, 0xFF, 0x0A, 0x0D }, frame);
            plugin.GameEnd();
            plugin.ShutDown();
        }
    }

    [Fact]
    public void A_preset_saved_and_loaded_keeps_the_axis_assignments()
    {
        IPlugin_Interface plugin = new InterfacePlugin();
        var settings = Window(plugin, 2);
        Save(settings, "/tmp/ttyNONE", "Axis6b", "Axis5b", "-", "-", "-", "-", "-", "Axis1a");
        plugin.SavePreset("seat");
        plugin.ResetSettingsWindow();
        Assert.Equal("-", settings._InterfaceSettings._Axis1);
        plugin.LoadPreset("seat");
        Assert.Equal(new[] { "Axis6b", "Axis5b", "Axis1a" }, new[] { settings._InterfaceSettings._Axis1, settings._InterfaceSettings._Axis2, settings._InterfaceSettings._Axis8 });

        var again = Window(new InterfacePlugin(), 2);
        Assert.Equal("/tmp/ttyNONE", again._InterfaceSettings._ComPort);
        Assert.Equal("Axis5b", again._InterfaceSettings._Axis2);
    }

    [Fact]
    public void GameStart_without_saved_settings_or_with_a_missing_port_fails()
    {
        IPlugin_Interface plugin = new InterfacePlugin();
        Window(plugin, 5);
        Assert.False(plugin.GameStart());

        IPlugin_Interface other = new InterfacePlugin();
        Save(Window(other, 6), "/tmp/ttyMISSING", "Axis1a", "-", "-", "-", "-", "-", "-", "-");
        Assert.False(other.GameStart());
        Assert.False(new ComWorker { PortName = "/tmp/ttyMISSING" }.WriteData("frame"));   // refused, not thrown
    }
}
