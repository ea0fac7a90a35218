// Runs the drive stand-in: ModbusDrives.exe [display_cfg_kac.txt] [pty device ends, one per drive]
// Without device ends it answers on the config's gateway ports. Prints the positions every second.
using System;
using System.Linq;
using System.Threading;

namespace ModbusDrives
{
    static class Program
    {
        static void Main(string[] args)
        {
            var bank = new DriveBank(args.Length > 0 ? args[0] : "display_cfg_kac.txt");
            if (args.Length > 1) bank.StartSerial(args.Skip(1).ToList());
            else bank.StartUdp();
            Console.WriteLine("drives " + string.Join(" ", bank.Drives.Select(d => d.Id)) + " and fan box 7 ready");
            while (true)
            {
                Thread.Sleep(1000);
                Console.WriteLine("mm " + string.Join(" ", bank.Drives.Select(d => d.Millimetres.ToString("F1")))
                    + "  speed " + string.Join(" ", bank.Drives.Select(d => (short)d.Read(0x0B00)))
                    + "  fans " + bank.Fans.Read(0) + " " + bank.Fans.Read(1));
            }
        }
    }
}
