// Device stand-in for CALDARIA's hardware: six Modbus-RTU servo drives in speed mode and the fan and
// switch box (slave 7). Each drive keeps its holding registers, moves its position with the speed
// command (0x0603) while enabled, stops at the travel ends and reports a high torque while it pushes
// against one (CALDARIA homes on that), and keeps the error code a peer writes to 0x0B34 until a
// second after the reset register 0x0D01 is written, as a drive takes a moment to leave its fault.
// It answers FC03 and FC06 frames whose CRC checks, behind the UDP-to-RS485 gateway ports or on the
// device ends of pty pairs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDrives
{
    public class Drive
    {
        public readonly byte Id;
        public readonly Dictionary<ushort, ushort> Registers = new Dictionary<ushort, ushort>();
        /// <summary>Position in encoder counts, between Bottom and Top.</summary>
        public double Counts;
        public readonly double Bottom, Top, CountsPerMm, CountsPerRev;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastSeconds;
        private double clearAt = double.MaxValue;

        /// <summary>A drive with its travel from the config (mm), resting 20 mm above its lower end.</summary>
        public Drive(byte id, double cycleStep, double cycleLength, double minLength, double maxLength)
        {
            Id = id;
            CountsPerRev = cycleStep;
            CountsPerMm = cycleStep / cycleLength;
            Bottom = 100000;
            Top = Bottom + (maxLength - minLength) * CountsPerMm;
            Counts = Bottom + 20 * CountsPerMm;
            Registers[0x0200] = 0;   // speed mode
            Registers[0x0303] = 1;   // enabled
        }

        public double Millimetres { get { lock (this) { Update(); return (Counts - Bottom) / CountsPerMm; } } }

        private short Command => Registers.TryGetValue(0x0603, out ushort v) && Registers[0x0303] == 1 && Registers[0x0200] == 0 ? (short)v : (short)0;

        private bool Blocked => (Command < 0 && Counts <= Bottom) || (Command > 0 && Counts >= Top);

        private void Update()
        {
            double now = clock.Elapsed.TotalSeconds;
            Counts = Math.Max(Bottom, Math.Min(Top, Counts + Command * CountsPerRev / 60 * (now - lastSeconds)));
            lastSeconds = now;
            if (now >= clearAt)
            {
                Registers[0x0B34] = 0;
                clearAt = double.MaxValue;
            }
        }

        public virtual ushort Read(ushort address)
        {
            lock (this)
            {
                Update();
                switch (address)
                {
                    case 0x0B00: return (ushort)(Blocked ? 0 : Command);
                    case 0x0B02: return (ushort)(short)(Blocked ? 300 * Math.Sign(Command) : 20 * Math.Sign(Command));
                    case 0x0B07: return (ushort)((uint)Counts & 0xFFFF);
                    case 0x0B08: return (ushort)((uint)Counts >> 16);
                }
                return Registers.TryGetValue(address, out ushort value) ? value : (ushort)0;
            }
        }

        public virtual void Write(ushort address, ushort value)
        {
            lock (this)
            {
                Update();
                Registers[address] = value;
                if (address == 0x0D01 && clearAt == double.MaxValue && Registers.TryGetValue(0x0B34, out ushort error) && error != 0) clearAt = lastSeconds + 1;
            }
        }
    }

    /// <summary>The fan and switch box: registers 0 and 1 are the fans, 2 and 3 the switches.</summary>
    public class FanBox : Drive
    {
        public FanBox() : base(7, 1, 1, 0, 0)
        {
            Registers.Clear();
        }

        public override ushort Read(ushort address) { lock (this) return Registers.TryGetValue(address, out ushort value) ? value : (ushort)0; }

        public override void Write(ushort address, ushort value) { lock (this) Registers[address] = value; }
    }

    public class DriveBank
    {
        public readonly List<Drive> Drives = new List<Drive>();
        public readonly FanBox Fans = new FanBox();
        private readonly string ip;
        private readonly List<int> ports;

        /// <summary>Reads the drives and the gateway ports from CALDARIA's display_cfg_kac.txt.</summary>
        public DriveBank(string configPath)
        {
            var values = new Dictionary<string, List<string>>();
            foreach (string line in File.ReadAllLines(configPath))
            {
                string[] kv = line.Split(':');
                if (kv.Length < 2) continue;
                if (!values.ContainsKey(kv[0])) values[kv[0]] = new List<string>();
                values[kv[0]].Add(kv[1].Trim());
            }
            double Value(string key, int i) => double.Parse(values[key][i]);
            for (int i = 0; i < 6; i++)
                Drives.Add(new Drive((byte)Value("SERVER_ID", i), Value("cycle_step", i), Value("cycle_length", i), Value("min_length", i), Value("max_length", i)));
            ip = values["TARGET_IP"][0];
            ports = values["TARGET_SEND_PORT"].Select(int.Parse).ToList();
        }

        /// <summary>Gateway mode: drive i answers on TARGET_SEND_PORT i, the fan box on the seventh.</summary>
        public void StartUdp()
        {
            for (int i = 0; i < 7; i++)
            {
                Drive drive = i < 6 ? Drives[i] : Fans;
                var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), ports[i]));
                Background(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = Answer(drive, udp.Receive(ref from));
                    if (reply != null) udp.Send(reply, reply.Length, from);
                });
            }
        }

        /// <summary>Serial mode: drive i answers on the device end of pty pair i.</summary>
        public void StartSerial(IList<string> devices)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                Drive drive = i < 6 ? Drives[i] : Fans;
                var port = new FileStream(devices[i], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                Background(() =>
                {
                    var request = new byte[8];
                    for (int got = 0; got < 8;) got += port.Read(request, got, 8 - got);
                    byte[] reply = Answer(drive, request);
                    if (reply != null) port.Write(reply, 0, reply.Length);
                });
            }
        }

        private static void Background(Action serve)
        {
            new Thread(() => { while (true) serve(); }) { IsBackground = true }.Start();
        }

        /// <summary>The reply to an 8-byte FC03 or FC06 request for this drive, or null.</summary>
        public static byte[] Answer(Drive drive, byte[] request)
        {
            if (request.Length != 8 || request[0] != drive.Id || !Crc(request, 6).SequenceEqual(request.Skip(6))) return null;
            ushort address = (ushort)(request[2] << 8 | request[3]);
            ushort value = (ushort)(request[4] << 8 | request[5]);
            if (request[1] == 0x06)
            {
                drive.Write(address, value);
                return request;
            }
            if (request[1] != 0x03) return null;
            var reply = new List<byte> { drive.Id, 0x03, (byte)(value * 2) };
            for (int i = 0; i < value; i++)
            {
                ushort register = drive.Read((ushort)(address + i));
                reply.Add((byte)(register >> 8));
                reply.Add((byte)register);
            }
            reply.AddRange(Crc(reply.ToArray(), reply.Count));
            return reply.ToArray();
        }

        /// <summary>Modbus CRC-16 (0xA001), low byte first.</summary>
        public static byte[] Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
