/*
 * Sends text commands over UDP to a motion-control board at a configured IP and port, and computes
 * platform positions from pose values. The constructor reads the target address from the
 * parameters' DriverEx and leaves the platform Initialized, which ProcessCmd requires before it
 * sends anything. The UDP socket opens on the first command or through setIPPORT, and isBoardLink
 * records whether that open succeeded. Interval changes go out as "@T:<value>#" commands through
 * the same ProcessCmd path.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Common;
using StewartPlat;



namespace Pulse
{
    /// <summary>
    /// 运控卡脉冲并口
    /// </summary>
    public class PulsePlatform : Platform
    {
        /// <summary>
        /// 连接状态
        /// </summary>
        public bool isBoardLink = false;

        // 网络信息
        const int PCport = 9800;
        public string IP = "192.168.1.255";
        public int Port = 9800;

        /// <summary>
        /// Built from IP and Port on first use and then reused; setIPPORT clears it so the next
        /// send picks up the new address.
        /// </summary>
        IPEndPoint endpoint;

        private string lasterr;

        private UdpClient udpctrlboard = null;

        public PulsePlatform(PlatParameter pa)
        {
            mototype = Enum_DriverType.Pulse;
            // DriverEx is "ip" or "ip:port", as for SeltaraPlatform.
            try
            {
                if (!string.IsNullOrEmpty(pa.DriverEx))
                {
                    string[] vs = pa.DriverEx.Split(':');
                    IP = vs[0];
                    if (vs.Length > 1) Port = int.Parse(vs[1]);
                }
            }
            catch
            {
                // Reached when the port part is not a valid integer; both values return to the
                // defaults, dropping an IP already parsed.
                IP = "192.168.1.255";
                Port = 9800;
            }
            SetParameter(pa);
            State = Enum_PlatFormState.Initialized;
        }

        public IPEndPoint GetEndpoint()
        {
            if (endpoint == null)
            {
                // IPAddress.Parse throws on a malformed IP, so a bad address shows up at the first
                // send rather than at construction.
                endpoint = new IPEndPoint(IPAddress.Parse(IP), Port);
            }
            return endpoint;
        }
        /// <summary>
        /// 设置ip和port
        /// </summary>
        public void setIPPORT(string ip, int port)
        {
            IP = ip;
            Port = port;
            endpoint = null;
            initUDP();
        }

        /// <summary>
        /// 发送运控指令
        /// </summary>
        /// <param name="cmd"></param>
        public override bool ProcessCmd(byte[] cmd)
        {
            // The bytes are decoded with the system default encoding, and the string overload
            // encodes them again the same way.
            return ProcessCmd(Encoding.Default.GetString(cmd));
        }

        /// <summary>
        /// 发送运控指令
        /// </summary>
        /// <param name="cmd"></param>
        public override bool ProcessCmd(string cmd)
        {
            if (State != Enum_PlatFormState.Initialized)
                return false;

            State = Enum_PlatFormState.Running;

            byte[] sendbytes = Encoding.Default.GetBytes(cmd);

            if (udpctrlboard == null)
                initUDP();
            // The send is bracketed by Running and Initialized, so a call made while another send
            // is in progress returns false instead of sending. Without a local socket (its bind
            // failed, see lasterr) nothing is sent; if Send throws, the state is still restored.
            try
            {
                if (!isBoardLink)
                    return false;
                udpctrlboard.Send(sendbytes, sendbytes.Length, GetEndpoint());
            }
            finally
            {
                State = Enum_PlatFormState.Initialized;
            }

            return true;
        }

        public override void RunEura(double[] pos)
        {
            // Exactly three values take the 3-DOF path, and any other length goes to Get6dof. Only
            // curpos_mm is updated; nothing is sent to the board.
            if (pos.Length == 3)
            {
                //进行3自由度的正解
                curpos_mm = Algo.Get3dof(Parameter, pos);
            }
            else
            {
                curpos_mm = Algo.Get6dof(Parameter, pos);
            }
        }

        /// <summary>
        /// 设置接口参数
        /// </summary>
        /// <param name="args"></param>
        public override void SetInterface(params object[] args)
        {
            if (args[0].ToString() == "IP")
            {
                // Only the address changes; the current Port is kept and the socket is reopened.
                setIPPORT(args[1].ToString(), Port);
            }
            else if (args[0].ToString() == "MoveTime")
            {
                ProcessCmd("@T:" + args[1].ToString() + "#");
            }
        }

        public override void SetInterval(int interval)
        {
            MoveTime = interval;
            ProcessCmd("@T:" + interval.ToString() + "#");
        }

        public void initUDP()
        {
            try
            {
                if (udpctrlboard != null)
                {
                    udpctrlboard.Close();
                }
                // Binds the fixed local PCport, so this throws if that port is already in use.
                // Broadcast is enabled so a broadcast target such as the default address can be
                // reached.
                udpctrlboard = new UdpClient(PCport);
                udpctrlboard.EnableBroadcast = true;
                isBoardLink = true;
                if (PlatformEvent != null)
                {
                    PlatformEvent("online", EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // isBoardLink stays false, so ProcessCmd returns false without sending until
                // initUDP succeeds.
                lasterr = e.Message;
                isBoardLink = false;
            }
        }

        public override string ToString()
        {
            return String.Format("脉冲控制平台-" + IP);
        }
    }
}
