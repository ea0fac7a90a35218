using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// A pty pair from stubs/serial/pair.sh: the program opens Port (with the LD_PRELOAD shim that
/// build.sh sets), the test reads and writes Device, the device's end.
/// </summary>
public sealed class SerialPair : IDisposable
{
    public readonly string Port, Device;
    readonly Process socat;

    public SerialPair(string port, string device)
    {
        Port = port;
        Device = device;
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Suite.sln"))) dir = Path.GetDirectoryName(dir);
        socat = Process.Start(new ProcessStartInfo("bash", $"{dir}/stubs/serial/pair.sh {port} {device}") { UseShellExecute = false });
        for (int i = 0; i < 100 && !(File.Exists(port) && File.Exists(device)); i++) Thread.Sleep(50);
    }

    public FileStream OpenDevice() => new FileStream(Device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

    public void Dispose()
    {
        try { socat.Kill(); } catch { }
        File.Delete(Port);
        File.Delete(Device);
    }
}
