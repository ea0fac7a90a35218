/*
 * Drives a motion board over UDP. Text or byte commands are parsed into poses, leg lengths or raw
 * pulses. Poses are clamped, masked by the per-axis enable flags, converted to leg lengths in
 * curpos_mm and then to pulses, and each move is packed into a big-endian binary packet sent to
 * the board's endpoint. Init must run first: it binds the sending socket on local port 8410 and a
 * listener on 8411, whose datagrams go raw to ResponseEvent. All packet builders write into one
 * shared Header array before copying it, so header bytes set by one call remain for the next
 * unless overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using StewartPlat;

namespace Seltara
{
    /// <summary>
    /// Holds the board address, the turn-motor angle limits and the two UDP clients. MoveTime,
    /// curpos_mm, curpos_pulse and Parameter are not declared here and come from the base Platform.
    /// </summary>
    public class SeltaraPlatform : Common.Platform
    {
        /// <summary>
        /// 板卡网络IP
        /// </summary>
        public string IP = "192.168.15.201";
        /// <summary>
        /// 板卡端口
        /// </summary>
        public int Port = 7408;
        /// <summary>
        /// 上位机UDP端口
        /// </summary>
        const int PCport = 8411;
        /// <summary>
        /// 扭转电机基准角度
        /// </summary>
        public double TurnAngleBase = 180;
        /// <summary>
        /// 扭转角度范围
        /// </summary>
        public double TurnAngleMax = 720;

        /// <summary>
        /// Lower clamp for the relative turn angle. Clamping happens before TurnAngleBase is added,
        /// so with the defaults the absolute angle sent ranges from 0 to 900.
        /// </summary>
        public double TurnAngleMin = -180;

        /// <summary>
        /// The builders overwrite bytes 4 to 11 of this one array in place and then copy it into
        /// each packet. Accept and reply bytes written by getRWRegs therefore carry over into later
        /// move packets.
        /// </summary>
        private byte[] Header = new byte[] { 0x55, 0xAA , 0x00, 0x00 ,0x14 ,0x01 ,0x00,0x00,0xff,0xff ,0x00 ,0x00};

        /// <summary>
        /// Third and fourth octets of IP, parsed once in the constructor; setIPPORT does not
        /// refresh them.
        /// </summary>
        public byte ip3 , ip4;

        /// <summary>
        /// Set true when initUDP binds the local socket and false when binding or a Move send
        /// fails; no reply from the board affects it.
        /// </summary>
        public bool isBoardLink;//板块是否在线

        /// <summary>
        /// Built lazily by GetEndpoint and cleared by setIPPORT, so the next send uses the new
        /// address.
        /// </summary>
        private IPEndPoint endpoint;

        /// <summary>
        /// Message of the last initUDP bind failure, kept only for inspection.
        /// </summary>
        string lasterr;

        /// <summary>
        /// Sending socket bound to local port 8410; each initUDP call closes and replaces it.
        /// </summary>
        private UdpClient udpctrlboard;

        /// <summary>
        /// Receiving socket on PCport, created by StartUDPServer.
        /// </summary>
        private UdpClient udpListener;

        public SeltaraPlatform(StewartPlat.PlatParameter pa)
        {
            mototype = Common.Enum_DriverType.Seltara;

            try
            {
                // DriverEx may carry "ip:port" or just an ip, in which case Port keeps its
                // default. An unparsable port resets both fields to their defaults.
                if (!string.IsNullOrEmpty(pa.DriverEx))
                {
                    string[] vs = pa.DriverEx.Split(':');
                    if (vs != null) IP = vs[0];
                    if (vs.Length > 1) Port = int.Parse(vs[1]);
                }
            }
            catch
            {
                IP = "192.168.15.201";
                Port = 7408;
            }

            // Parameter is set here, and GetPulseBymm and every DOF branch below depend on it.
            base.SetParameter(pa);
            // This is outside the try, so an IP without four dot-separated parts, or with octets
            // that do not fit a byte, throws out of the constructor.
            string[] ips = IP.Split('.');
            ip3 = byte.Parse(ips[2]);
            ip4 = byte.Parse(ips[3]);
            State = Common.Enum_PlatFormState.WORK;
        }

        public override void Init()
        {
            // The sending socket is bound first, then the listener. StartUDPServer has no guard,
            // so a busy port 8411 throws out of Init.
            initUDP();
            StartUDPServer();
        }

        public IPEndPoint GetEndpoint()
        {
            if (endpoint == null)
            {
                endpoint = new IPEndPoint(IPAddress.Parse(IP), Port);
            }
            return endpoint;
        }

        public EndPoint GetLocalEp()
        {
            // Null until initUDP has created the sending socket.
            if (udpctrlboard != null) return udpctrlboard.Client.LocalEndPoint;
            return null;
        }

        #region control

        /// <summary>
        /// 板卡网线IP和端口,板卡端口为7408,上位机端口为8411.板卡有自己独立的ip,如192.168.15.201,端口7408
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void setIPPORT(string ip, int port)
        {
            IP = ip;
            Port = port;
            // Clearing the cache makes GetEndpoint rebuild from the new IP and Port, and initUDP
            // rebinds the sending socket.
            endpoint = null;
            initUDP();
        }

        public override bool ProcessCmd(byte[] cmd)
        {
            // Bytes are decoded with Encoding.Default and handled as text.
            return ProcessCmd(Encoding.Default.GetString(cmd));
        }

        public override bool ProcessCmd(string cmd)
        {
            // Stop and start are tested before the state check, so a stopped platform can still be
            // restarted. Every other command is refused unless the state is WORK.
            if (cmd.StartsWith("@stop"))
            {
                State = Common.Enum_PlatFormState.STOP;
                return true;
            }
            else if (cmd.StartsWith("@start"))
            {
                State = Common.Enum_PlatFormState.WORK;
                return true;
            }
            else if (State != Common.Enum_PlatFormState.WORK) return false;

            try
            {
                // Commands look like "@CODE:v1,v2,...#". The trailing '#' and leading '@' are
                // stripped, then the code is split from the comma list at ':'.
                if (cmd.StartsWith("@"))
                {
                    cmd = cmd.TrimEnd('#');
                    string[] cs = cmd.TrimStart('@').Split(':');
                    if (cs[0] == "A3")
                    {
                        // A3 is Rx, Ry, Z; values beyond the first three are ignored.
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[3];
                        for (int i = 0; i < 3; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        RunEura(pos);
                    }
                    else if (cs[0] == "A4")
                    {
                        // A4 adds a fourth value, the relative turn angle handed to
                        // RunEuraWithTurn.
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[3];
                        for (int i = 0; i < 3; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        double jiaodu = double.Parse(bs[3]);
                        RunEuraWithTurn(pos, jiaodu);
                    }
                    else if (cs[0] == "A3T")
                    {
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[3];
                        for (int i = 0; i < 3; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        // The fourth value overrides MoveTime for this one move only. For example,
                        // "@A3T:1,2,30,800#" sends pose (1, 2, 30) with MoveTime 800, then
                        // restores the previous value.
                        int mt = MoveTime;
                        MoveTime = int.Parse(bs[3]);
                        RunEura(pos);
                        MoveTime = mt;
                    }
                    else if (cs[0] == "A6T")
                    {
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[6];
                        for (int i = 0; i < 6; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        // Same as A3T, with six pose values Rx, Ry, Rz, X, Y, Z and the move time
                        // as the seventh.
                        int mt = MoveTime;
                        MoveTime = int.Parse(bs[6]);
                        RunEura(pos);
                        MoveTime = mt;
                    }
                    else if (cs[0] == "A7")
                    {
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[6];
                        for (int i = 0; i < 6; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        // The seventh value is the turn angle.
                        double jiaodu = double.Parse(bs[6]);
                        RunEuraWithTurn(pos, jiaodu);
                    }
                    else if (cs[0] == "A6")
                    {
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[6];
                        for (int i = 0; i < 6; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        RunEura(pos);
                    }
                    else if (cs[0] == "C3")
                    {
                        // C3 and C6 give leg lengths directly, bypassing pose clamping and the
                        // axis enable flags.
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[3];
                        for (int i = 0; i < 3; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        RunLength(pos);
                    }
                    else if (cs[0] == "C6")
                    {
                        string[] bs = cs[1].Split(',');
                        double[] pos = new double[6];
                        for (int i = 0; i < 6; i++)
                        {
                            pos[i] = double.Parse(bs[i]);
                        }
                        RunLength(pos);
                    }
                }
                else return false;
            }
            catch (Exception csex)
            {
                // A missing ':' part, too few values or an unparsable number lands here: the
                // message plus the command goes to cmderr and the call returns false.
                cmderr(csex.Message + ":" + cmd);
                return false;
            }
            // A handled command leaves the platform in WORK. A code after '@' that matches no
            // branch also reaches here and returns true without sending anything.
            State = Common.Enum_PlatFormState.WORK;
            return true;
        }

        /// <summary>
        /// 控制命令为其他为错误
        /// </summary>
        void cmderr(string cmd)
        {
            // The error is raised and logged only when a CommandError handler is attached; with
            // none, nothing is recorded.
            if (CommandError != null)
            {
                CommandError(cmd, EventArgs.Empty);
                Common.Applog.Logerr(cmd);
            }
        }

        public override void RunEura(double[] pos)
        {
            // Handlers receive the very array that is clamped and masked in place below, so the
            // caller's array holds the adjusted values afterwards.
            if (NewCommand != null) NewCommand(pos, EventArgs.Empty);
            // A three-element pose is Rx, Ry, Z. Any other length is taken as Rx, Ry, Rz, X, Y, Z
            // and must have at least six entries.
            if (pos.Length == 3)
            {
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidZ(pos[2]);
                // Disabled axes are zeroed after clamping, so a disabled axis goes to zero
                // whatever the command asked.
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[2] = 0;
                // curpos_mm receives the leg lengths and GetPulseBymm turns them into pulses; the
                // move uses the current MoveTime and effect 0.
                curpos_mm = Algo.Get3dof(Parameter, pos);
                Move(GetPulseBymm(), 0);
            }
            else
            {
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidRz(pos[2]);
                pos[3] = this.ValidX(pos[3]);
                pos[4] = this.ValidY(pos[4]);
                pos[5] = this.ValidZ(pos[5]);
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能RZ旋转) pos[2] = 0;
                if (!Common.ClassPlatset.my.使能X左右运动) pos[3] = 0;
                if (!Common.ClassPlatset.my.使能Y前后运动) pos[4] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[5] = 0;
                curpos_mm = Algo.Get6dof(Parameter, pos);
                Move(GetPulseBymm(), 0);
            }
        }

        /// <summary>
        /// 将顶平台姿态换算成长度变换
        /// </summary>
        /// <param name="pos"></param>
        public void RunEuraAtTop(double[] pos)
        {
            if (NewCommand != null) NewCommand(pos, EventArgs.Empty);
            // The three-element branch matches RunEura; only the six-element branch differs.
            if (pos.Length == 3)
            {
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidZ(pos[2]);
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[2] = 0;
                curpos_mm = Algo.Get3dof(Parameter, pos);
                Move(GetPulseBymm(), 0);
            }
            else
            {
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidRz(pos[2]);
                pos[3] = this.ValidX(pos[3]);
                pos[4] = this.ValidY(pos[4]);
                pos[5] = this.ValidZ(pos[5]);
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能RZ旋转) pos[2] = 0;
                if (!Common.ClassPlatset.my.使能X左右运动) pos[3] = 0;
                if (!Common.ClassPlatset.my.使能Y前后运动) pos[4] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[5] = 0;
                // Lengths come from Get6Len, fed with the parameter's top and bottom point sets, a
                // zero six-element array and CylinFixLen, instead of Get6dof.
                curpos_mm = Algo.Get6Len(Parameter.GetTopPt3D(), new double[6], Parameter.GetBottomPT3D(), pos, Parameter.CylinFixLen);                
                Move(GetPulseBymm(), 0);
            }
        }

        public override void SetInterface(params object[] args)
        {
            // args[0] selects the limit by key and args[1] is parsed as a double. Unknown keys are
            // ignored; a missing or non-numeric args[1] throws to the caller.
            if (args[0].ToString() == "TURNANGLEBASE")
            {
                TurnAngleBase = double.Parse(args[1].ToString());
            }
            else if (args[0].ToString() == "TURNANGLEMAX")
            {
                TurnAngleMax = double.Parse(args[1].ToString());
            }
            else if (args[0].ToString() == "TURNANGLEMIN")
            {
                TurnAngleMin = double.Parse(args[1].ToString());
            }
        }

        public override void ResetPlat()
        {
            // Sends an all-zero curpos_mm over 3000 ms and, with a turn motor, turns to
            // TurnAngleBase (the relative angle 0). The caller's MoveTime is restored afterwards.
            int mt = MoveTime;
            MoveTime = 3000;
            curpos_mm = new double[Parameter.DOF];
            if (Parameter.HasTurnMoto)
            {
                MoveAndTurn(GetPulseBymm(), GetPulseByAngle(TurnAngleBase), 0);
            }
            else
            {
                Move(GetPulseBymm(), 0);
            }
            MoveTime = mt;
        }

        /// <summary>
        /// 运动，带扭转电机，角度加上基准角度后换算为脉冲
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="angle"></param>
        public void RunEuraWithTurn(double[] pos, double angle)
        {
            // The angle is clamped before the base is added. With the defaults, 800 becomes 720
            // and is sent as 900, and -200 becomes -180 and is sent as 0.
            if (angle > TurnAngleMax) angle = TurnAngleMax;
            if (angle < TurnAngleMin) angle = TurnAngleMin;
            angle = TurnAngleBase + angle;
            // The pose is clamped and axis-masked as in RunEura.
            if (Parameter.DOF == 3)
            {
                // Unlike RunEura, the branch follows Parameter.DOF rather than pos.Length, and no
                // NewCommand event is raised.
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidZ(pos[2]);
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[2] = 0;
                curpos_mm = Algo.Get3dof(Parameter, pos);
            }
            else
            {
                pos[0] = this.ValidRx(pos[0]);
                pos[1] = this.ValidRy(pos[1]);
                pos[2] = this.ValidRz(pos[2]);
                pos[3] = this.ValidX(pos[3]);
                pos[4] = this.ValidY(pos[4]);
                pos[5] = this.ValidZ(pos[5]);
                if (!Common.ClassPlatset.my.使能RX旋转) pos[0] = 0;
                if (!Common.ClassPlatset.my.使能RY旋转) pos[1] = 0;
                if (!Common.ClassPlatset.my.使能RZ旋转) pos[2] = 0;
                if (!Common.ClassPlatset.my.使能X左右运动) pos[3] = 0;
                if (!Common.ClassPlatset.my.使能Y前后运动) pos[4] = 0;
                if (!Common.ClassPlatset.my.使能Z上下运动) pos[5] = 0;
                curpos_mm = Algo.Get6dof(Parameter, pos);
            }
            // Leg pulses and turn pulses travel in one packet built by getmoveturndata.
            MoveAndTurn(GetPulseBymm(), GetPulseByAngle(angle), 0);
        }

        /// <summary>
        /// Turns only the turn motor, sending curpos_pulse unchanged as the leg pulses. MoveTime is
        /// set to _movetime and stays at that value afterwards.
        /// </summary>
        public void Run7motoangle(int _movetime, double angle)
        {
            if (angle > TurnAngleMax) angle = TurnAngleMax;
            if (angle < TurnAngleMin) angle = TurnAngleMin;
            angle = TurnAngleBase + angle;
            MoveTime = _movetime;
            MoveAndTurn(curpos_pulse, GetPulseByAngle(angle), 0);
        }
        /// <summary>
        /// 非姿态运动，长度已知
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="angle">扭转角度</param>
        public void RunLen_turnangle(double[] pos, double angle)
        {
            if (angle > TurnAngleMax) angle = TurnAngleMax;
            if (angle < TurnAngleMin) angle = TurnAngleMin;
            angle = TurnAngleBase + angle;
            // Lengths are used as given, with no clamping, masking or NewCommand event. The
            // caller's array itself becomes curpos_mm.
            curpos_mm = pos;
            MoveAndTurn(GetPulseBymm(), GetPulseByAngle(angle), 0);
        }

        public override void RunLength(double[] len)
        {
            if (NewCommand != null) NewCommand(len, EventArgs.Empty);
            // The caller's array is stored by reference, so later changes the caller makes to it
            // also change curpos_mm.
            curpos_mm = len;
            Move(GetPulseBymm(), 0);
        }
        public override void RunPulse(int[] pulse)
        {
            // Pulses go straight to Move, with no conversion or limits.
            Move(pulse, 0);
        }

        #endregion

        #region 数据准备

        public byte[] getmovedata(int timelen, int[] pos, int eff)
        {
            int index;
            //没有扭转电机的时候用这个
            byte[] a = new byte[MySettings.HeaderLen + pos.Length * 4 + 12 + 2];
            byte[] hh = Header;
            hh[MySettings.Addr_Funcode1] = (byte)Enum_FuncCode.相对时间运动;
            hh[MySettings.Addr_Funcode2] = (byte)Enum_FuncCodeType.Host;
            hh[MySettings.Addr_Object1] = 0;
            //1表示6自由度，0表示3自由度,2表示自由长
            byte type;
            // Parameter.DOF 6 gives Six, 3 gives Three, and anything else gives Any.
            if (Parameter.DOF == 6) type = (byte)Enum_BoardDof.Six;
            else if (Parameter.DOF == 3) type = (byte)Enum_BoardDof.Three;
            else type = (byte)Enum_BoardDof.Any;
            hh[MySettings.Addr_Object2] = type;
            hh.CopyTo(a, 0);
            index = Header.Length;
            byte[] t1 = BitConverter.GetBytes(1);
            // Integers are written big-endian, so on little-endian hosts the bytes are reversed.
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);
            index += 4;
            t1 = BitConverter.GetBytes(timelen);
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);
            index += 4;
            for (int i = 0; i < pos.Length; i++)
            {
                t1 = BitConverter.GetBytes(pos[i]);
                if (BitConverter.IsLittleEndian) Array.Reverse(t1);
                t1.CopyTo(a, index);
                index += 4;
            }
            // High then low byte of eff. Only values from 0 to 65535 survive intact.
            a[index] = (byte)(eff >> 8);
            index++;
            a[index] = (byte)(eff % 256);
            return a;
        }
        /// <summary>
        ///使用新代码后，不再需要反复生产数组，直接替换个中间部分就可以
        /// </summary>
        /// <param name="sourcedata"></param>
        /// <param name="pos"></param>
        /// <param name="eff"></param>
        public void fillnextdata(byte[] sourcedata, int[] pos, int eff)
        {
            byte[] t1;
            // Starts at offset 20, where getmovedata puts the first pulse, so a packet from
            // getmovedata can be refreshed in place. pos must have the same length as when the
            // packet was built, or eff is written at another offset.
            int index = MySettings.Addr_MotorPos;

            for (int i = 0; i < pos.Length; i++)
            {
                t1 = BitConverter.GetBytes(pos[i]);
                if (BitConverter.IsLittleEndian) Array.Reverse(t1);
                t1.CopyTo(sourcedata, index);
                index += 4;
            }
            sourcedata[index] = (byte)(eff >> 8);
            index++;
            sourcedata[index] = (byte)(eff % 256);
        }
        /// <summary>
        /// timelen 单位毫秒，pos中不应该有扭转电机的脉冲，角度脉冲另传
        /// </summary>
        /// <param name="timelen"></param>
        /// <param name="pos"></param>
        /// <param name="eff"></param>
        /// <param name="anglepulse"></param>
        public byte[] getmoveturndata(int timelen, int[] pos, int eff, int anglepulse)
        {
            // Fixed 66-byte packet. The header, the 1 and timelen are laid out as in getmovedata,
            // pulses start at 20, the turn pulse follows them, eff sits at 64 to 65, and any gap
            // stays zero; with six pulses the turn pulse is at 44 to 47. pos may hold at most 10
            // pulses, or the turn pulse overlaps eff.
            int index;
            //有扭转电机的时候用这个
            byte[] a = new byte[66];
            byte[] hh = Header;
            hh[MySettings.Addr_Funcode1] = (byte)Enum_FuncCode.相对时间运动;
            hh[MySettings.Addr_Funcode2] = (byte)Enum_FuncCodeType.Host;
            hh[MySettings.Addr_Object1] = 0;
            // The type byte is set to Any regardless of Parameter.DOF.
            hh[MySettings.Addr_Object2] = (byte)Enum_BoardDof.Any;
            hh.CopyTo(a, 0);
            index = Header.Length;
            byte[] t1 = BitConverter.GetBytes(1);
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);
            index += 4;
            t1 = BitConverter.GetBytes(timelen);
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);
            index += 4;
            for (int i = 0; i < pos.Length; i++)
            {
                t1 = BitConverter.GetBytes(pos[i]);
                if (BitConverter.IsLittleEndian) Array.Reverse(t1);
                t1.CopyTo(a, index);
                index += 4;
            }
            t1 = BitConverter.GetBytes(anglepulse);
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);

            a[a.Length - 2] = (byte)(eff >> 8);
            a[a.Length - 1] = (byte)(eff % 256);
            return a;
        }
        public byte[] getRWRegs(Enum_FuncCode func, Enum_ParmType ptype, byte accept1, byte accept2, byte reply1, byte reply2, ushort regaddr,
            ushort regdata)
        {
            int index = 0;
            // 18-byte packet: the register address big-endian at 12 to 13, then bytes 0x00 and
            // 0x01 at 14 to 15, then for a write the value big-endian at 16 to 17. For a read
            // those two bytes stay zero.
            byte[] a = new byte[18];
            byte[] hh = Header;
            hh[MySettings.Addr_Funcode1] = (byte)func;
            hh[MySettings.Addr_Funcode2] = (byte)Enum_FuncCodeType.Host;
            hh[MySettings.Addr_Object1] = 0x00;
            //0x00 DPxx  0x01 PAxx  0x02 DPFx
            hh[MySettings.Addr_Object2] = (byte)ptype;
            hh[MySettings.Addr_Accept1] = accept1;
            hh[MySettings.Addr_Accept2] = accept2;
            hh[MySettings.Addr_Reply1] = reply1;
            hh[MySettings.Addr_Reply2] = reply2;
            hh.CopyTo(a, 0);

            index = Header.Length;
            byte[] t1 = BitConverter.GetBytes(regaddr);
            if (BitConverter.IsLittleEndian) Array.Reverse(t1);
            t1.CopyTo(a, index);
            index += 2;
            t1 = new byte[] { 0x00, 1 };
            t1.CopyTo(a, index);
            // Only a write carries regdata; a read ignores it.
            if (func == Enum_FuncCode.写控制器寄存器)
            {
                index += 2;
                t1 = BitConverter.GetBytes(regdata);
                if (BitConverter.IsLittleEndian) Array.Reverse(t1);
                t1.CopyTo(a, index);
            }
            return a;
        }

        #endregion

        #region 操作板卡
        // UDP方式将命令发送到板卡
        public void ReadRegister(Enum_ParmType p, ushort regaddr)
        {
            // Errors are swallowed, and any reply arrives on the listener socket through
            // ResponseEvent, not as a return value.
            try
            {
                if (udpctrlboard == null) initUDP();
                byte ff = 0xff;
                byte[] data = getRWRegs(Enum_FuncCode.读控制器寄存器, p, ff, ff, ff, ff, regaddr, 0);
                udpctrlboard.Send(data, data.Length, GetEndpoint());
            }
            catch
            {
            }
        }

        public void WriteRegister(Enum_ParmType ptype, ushort addr, ushort regdata)
        {
            try
            {
                // Same send path as ReadRegister, with regdata placed at bytes 16 to 17.
                if (udpctrlboard == null) initUDP();
                byte ff = 0xff;
                byte[] data = getRWRegs(Enum_FuncCode.写控制器寄存器, ptype, ff, ff, ff, ff, addr, regdata);
                udpctrlboard.Send(data, data.Length, GetEndpoint());
            }
            catch
            {
            }
        }

        public void Move(int[] pulse, int effect)
        {
            try
            {
                // Packs the pulses with the current MoveTime. If the link flag is down the socket
                // is rebound first, and a send exception clears the flag and raises "offline", so
                // the next Move retries initUDP.
                byte[] data = getmovedata(MoveTime, pulse, effect);
                if (!isBoardLink) initUDP();
                if (udpctrlboard != null) udpctrlboard.Send(data, data.Length, GetEndpoint());
            }
            catch
            {
                isBoardLink = false;
                if (PlatformEvent != null)
                {
                    PlatformEvent("offline", EventArgs.Empty);
                }
            }
        }
        public void MoveAndTurn(int[] pulse, int turnmotopulse, int effect)
        {
            try
            {
                // Unlike Move, this rebinds only when no socket exists, leaves isBoardLink
                // untouched and drops send errors without any event.
                byte[] data = getmoveturndata(MoveTime, pulse, effect, turnmotopulse);
                if (udpctrlboard == null) initUDP();
                udpctrlboard.Send(data, data.Length, GetEndpoint());
            }
            catch
            {
            }
        }

        public void initUDP()
        {
            try
            {
                // Closing the old client first frees local port 8410 so it can be bound again;
                // that port is fixed, independent of IP and Port.
                if (udpctrlboard != null)
                {
                    udpctrlboard.Close();
                }
                udpctrlboard = new UdpClient(8410);
                isBoardLink = true;
                if (PlatformEvent != null)
                {
                    // Handlers first get the new UdpClient object as sender, then the string
                    // "online". A bind failure raises no event.
                    PlatformEvent(udpctrlboard, EventArgs.Empty);
                    PlatformEvent("online", EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                lasterr = ex.Message;
                isBoardLink = false;
            }
        }

        public void StartUDPServer()
        {
            udpListener = new UdpClient(PCport);
            // Only one receive is pending at a time; each callback arms the next. Nothing in this
            // class closes udpListener.
            udpListener.BeginReceive(new AsyncCallback(UDPReceiveCallback), null);
        }

        private void UDPReceiveCallback(IAsyncResult _result)
        {
            try
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udpListener.EndReceive(_result, ref remote);
                // Re-armed before handlers run, so a slow handler does not delay the next
                // datagram. If EndReceive throws, no receive is armed and reception stops.
                udpListener.BeginReceive(new AsyncCallback(UDPReceiveCallback), null);
                if (ResponseEvent != null)
                {
                    // Handlers get the undecoded datagram bytes as the sender argument.
                    ResponseEvent(data, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// debug
        /// </summary>
        public override string ToString()
        {
            // Lists IP:Port and the MaxRx to MaxZ limits from the base platform, one per line.
            StringBuilder a = new StringBuilder();
            a.AppendLine(string.Format("Vegafu平台-{0}:{1}", IP, Port));
            a.Append("绕X轴最大旋转角度：");
            a.AppendLine(MaxRx.ToString());
            a.Append("绕Y轴最大旋转角度：");
            a.AppendLine(MaxRy.ToString());
            a.Append("绕Z轴最大旋转角度：");
            a.AppendLine(MaxRz.ToString());
            a.Append("X左右最大平移：");
            a.AppendLine(MaxX.ToString());
            a.Append("Y前后最大位移：");
            a.AppendLine(MaxY.ToString());
            a.Append("Z上下最大位移：");
            a.AppendLine(MaxZ.ToString());
            return a.ToString();
        }
    }
}
