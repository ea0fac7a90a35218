using System;
using System.Net.Sockets;
using System.Text;
using Common;
using StewartPlat;

namespace PlatDriver
{
    /// <summary>
    /// 艾思欧 IMC6xE 运控卡（PlatDriverType 为 NIC）：命令字符串经 UDP 发往 DriverEx 给出的 ip:port
    /// </summary>
    public class IMC6xET : Platform
    {
        public string IP;
        public int Port;

        private UdpClient udpctrlboard = new UdpClient();

        public IMC6xET(PlatParameter pa)
        {
            SetParameter(pa);
            mototype = Enum_DriverType.IMC6xE;
            // DriverEx must be "ip:port". Without a colon, vs[1] throws IndexOutOfRangeException,
            // and a non-numeric port throws FormatException.
            string[] vs = pa.DriverEx.Split(':');
            IP = vs[0];
            Port = int.Parse(vs[1]);
            State = Enum_PlatFormState.Initialized;
        }

        public override bool ProcessCmd(byte[] cmd)
        {
            // Both overloads go through Encoding.Default and end in the same send path.
            return ProcessCmd(Encoding.Default.GetString(cmd));
        }

        public override bool ProcessCmd(string cmd)
        {
            byte[] sendbytes = Encoding.Default.GetBytes(cmd);
            // UDP gives no delivery report, so true only means the datagram was handed to the
            // socket.
            udpctrlboard.Send(sendbytes, sendbytes.Length, IP, Port);
            return true;
        }
    }
}
