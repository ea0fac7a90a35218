/*
 * Base class for motion platforms: the static Current holds the active instance that Executor and
 * HostClass drive. It keeps the platform parameters, current leg positions in mm and pulses, and
 * motion limits copied from ClassPlatset.my when an instance is built. Motion and control methods
 * are virtual and empty here, so every action depends on the derived class. SetParameter must run
 * before ToString or the pulse helpers, since they use Parameter and the arrays it sizes by DOF.
 */
using System;

namespace Common
{
    /// <summary>
    /// 驱动类型
    /// </summary>
    public enum Enum_DriverType
    {
        /// <summary>
        /// 通过UDP字符串方式收发
        /// </summary>
        UdpCommon = 0,
        /// <summary>
        /// CANOPEN模式下的台达伺服电机
        /// </summary>
        Delta_CANopen,
        /// <summary>
        /// CANOPEN模式下的丰多电机
        /// </summary>
        Seltara_CAN,
        /// <summary>
        /// 通过脉冲方式驱动
        /// </summary>
        Pulse,
        /// <summary>
        /// 艾思欧电机
        /// </summary>
        IMC6xE,
        Seltara,
        AutoSearch,
        NIC
    }

    /// <summary>
    /// Implemented by XplaneParser and DCSParser: GetPos returns a six-slot pose, or null when the
    /// packet is not in that format.
    /// </summary>
    public interface ICommandParser
    {
        double[] GetPos(byte[] cmd);
        string GetPosString(byte[] cmd);
    }
    /// <summary>
    /// 协议
    /// </summary>
    public enum ProtocalEnum
    {
        /// <summary>
        /// 默认 makes Executor treat packets as text commands; only xplane and dcs have parsers
        /// there.
        /// </summary>
        默认,
        xplane,
        dcs,
        微软飞行模拟,
        自定义
    }

    /// <summary>
    /// 状态
    /// </summary>
    public enum Enum_PlatFormState
    {
        init,
        /// <summary>
        /// 平台伸缩杆回零,这一点必须在实现中进行处理
        /// </summary>
        idle,
        /// <summary>
        /// 运动暂停,对于平台并不存在暂停,而只存在运动和静止,所以这一点需要在实现中进行处理
        /// </summary>
        pause,
        /// <summary>
        /// 正在运动中
        /// </summary>
        busy,
        /// <summary>
        /// 平台出错,一般是电机异常,需要重启驱动
        /// </summary>
        err,
        WORK,
        STOP,
        Initialized,
        Running
    }
    /// <summary>
    /// 平台抽象类,每种不同的驱动模式可以生成该实现
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// Executor calls it without a null check, while HostClass checks for null before
        /// executing.
        /// </summary>
        public static Platform Current;

        /// <summary>
        /// 平台事件发生时
        /// </summary>
        public EventHandler PlatformEvent;
        /// <summary>
        /// 收到一条新的驱动命令
        /// </summary>
        public EventHandler NewCommand;
        /// <summary>
        /// 设置错误命令
        /// </summary>
        public EventHandler CommandError;
        /// <summary>
        /// 向脚本返回响应
        /// </summary>
        public EventHandler ResponseEvent;
        /// <summary>
        /// 平台参数
        /// </summary>
        public StewartPlat.PlatParameter Parameter;

        /// <summary>
        /// 最后发生的错误
        /// </summary>
        public string LastErr;

        /// <summary>
        /// Leg lengths in mm, one per DOF; GetPulseBymm clamps them in place.
        /// </summary>
        public double[] curpos_mm;
        public int[] curpos_pulse;
        /// <summary>
        /// 电机驱动类型
        /// </summary>
        public Enum_DriverType mototype = Enum_DriverType.UdpCommon;

        public Enum_PlatFormState State;
     
        /// <summary>
        /// Copied once per instance, so later changes to ClassPlatset.my do not reach it;
        /// Executor's A3M, A6M, C3M and C6M commands change MoveTime for one move.
        /// </summary>
        public int MoveTime = ClassPlatset.my.数据包间隔;
        public double MaxRx = ClassPlatset.my.绕X轴旋转角度最大值;
        public double MaxRy = ClassPlatset.my.绕Y轴旋转角度最大值;
        public double MaxRz = ClassPlatset.my.绕Z轴旋转角度最大值;
        public double MaxX = ClassPlatset.my.X左右运动最大值;
        public double MaxY = ClassPlatset.my.Y前后运动最大值;
        public double MaxZ = ClassPlatset.my.Z上下运动最大值;

        public void SetParameter(StewartPlat.PlatParameter pa) {

            this.Parameter = pa;
            curpos_mm = new double[pa.DOF];
            curpos_pulse = new int[pa.DOF];
            // Enum.Parse matches PlatDriverType against member names case-sensitively and throws
            // on an unknown name, after Parameter and the arrays have already been replaced.
            this.mototype = (Enum_DriverType)Enum.Parse(this.mototype.GetType(), pa.PlatDriverType);
        }

        #region  设置填写本实现的类
        public override string ToString()
        {
            // Example: DOF 6 gives "6自由度平台".
            return Parameter.DOF.ToString() + "自由度平台";
        }
        /// <summary>
        /// 初始化化平台
        /// </summary>
       public virtual void Init()
        {
        }

        /// <summary>
        /// Sets MoveTime, the wait Executor puts after each script line.
        /// </summary>
        public virtual void SetInterval(int interval)
        {
            MoveTime = interval;
        }
        /// <summary>
        /// 设置平台回零
        /// </summary>
        public virtual void ResetPlat() {


        }
        /// <summary>
        /// 平台运动到最大位置,即初始化后的位置
        /// </summary>
        public virtual void GoTop() { }
        /// <summary>
        /// 平台运动到最低位置
        /// </summary>
        public virtual void GoBottom() { }
        /// <summary>
        /// 平台运动到中间位置
        /// </summary>
        public virtual void GoCenter() { }

        public virtual void StopPlat() { }
        /// <summary>
        /// 设置接口参数，设置后的效果有待体现
        /// </summary>
        /// <param name="args"></param>
        public virtual void SetInterface(params object[] args) { }
        /// <summary>
        /// 处理特殊指令,比如以@开头的,增加一个平台命令助手,
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public virtual bool ProcessCmd(string cmd) { return false; }
        /// <summary>
        /// 处理特殊指令,比如以@开头的,增加一个平台命令助手
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public virtual bool ProcessCmd(byte[] cmd) { return false; }
        /// <summary>
        /// 写调试信息,调试信息和日志信息稍有区别,调试信息需要定义一定的格式,以便于使用EX程序进行条件解析
        /// </summary>
        public virtual void LogDebug() { }
        /// <summary>
        /// 设置电机参数,每个实现根据参数和实际处理方式自行实现这一点
        /// </summary>
        public virtual bool SetParams()
        {
            return false;
        }

        /// <summary>
        /// 以角度运动,这是目前运动命令的基本方式,其它的基于用两种可以转化为基本的命令
        /// </summary>
        public virtual void RunEura(double[] pos)
        {
        }
        /// <summary>
        /// 以伸长mm值运动
        /// </summary>
        /// <param name="len"></param>
        public virtual void RunLength(double[] len)
        {

        }
        /// <summary>
        /// 以绝对脉冲值运动,不推荐
        /// </summary>
        /// <param name="pulse"></param>
        public virtual void RunPulse(int[] pulse) {
        
        }

        public virtual void DoCmd(params object[] args)
        {

        }
        /// <summary>
        /// Each Valid method clamps to a symmetric range: with MaxX 10, 12.5 gives 10 and -15 gives
        /// -10. NaN fails both comparisons and comes back unchanged.
        /// </summary>
        public double ValidX(double x)
        {
            if (x > MaxX) x = MaxX;
            else if (x < -MaxX) x = -MaxX;
            return x;
        }
        public double ValidY(double y)
        {
            if (y > MaxY) y = MaxY;
            else if (y < -MaxY) y = -MaxY;
            return y;
        }

        public double ValidZ(double x)
        {

            if (x > MaxZ) x = MaxZ;
            else if (x < -MaxZ) x = -MaxZ;
            return x;
        }

        public double ValidRx(double rx)
        {
            if (rx > MaxRx) rx = MaxRx;
            else if (rx < -MaxRx) rx = -MaxRx;
            return rx;
        }

        public double ValidRy(double ry)
        {
            if (ry > MaxRy) ry = MaxRy;
            else if (ry < -MaxRy) ry = -MaxRy;
            return ry;
        }
        public double ValidRz(double rz)
        {
            if (rz > MaxRz) rz = MaxRz;
            else if (rz < -MaxRz) rz = -MaxRz;
            return rz;
        }

        #endregion

        #region 工具函数
        /// <summary>
        /// 根据当前的伸缩杆的距离值获取脉冲值
        /// </summary>
        /// <returns></returns>
        public int[] GetPulseBymm()
        {
            // Allocates pulses lazily from curpos_mm, which SetParameter must already have
            // created.
            if (curpos_pulse == null)
                curpos_pulse = new int[curpos_mm.Length];
            if (Parameter.legtype == StewartPlat.Enum_LegType.cylinder)
            {
                for (int i = 0; i < curpos_mm.Length; i++)
                {
                    // Cylinder legs: the length is clamped into [0, CylinderMaxlen], written back,
                    // and scaled by PulseUnit. Example: PulseUnit 100 and 12.346 mm give 1235
                    // pulses.
                    if (curpos_mm[i] < 0) curpos_mm[i] = 0;
                    if (curpos_mm[i] > Parameter.CylinderMaxlen)
                        curpos_mm[i] = Parameter.CylinderMaxlen;

                    // Math.Round rounds halves to even, so 1234.5 becomes 1234.
                    curpos_pulse[i] = (int)Math.Round(Parameter.PulseUnit * curpos_mm[i], 0);

                }
            }
            else
            {
                //单伸缩杆的单轴的计算通过余弦定理算出全长,然后求出两边相连的角度,再根据比率换算出脉冲值
                double total = Parameter.CylinderMaxlen;
                double angles_crankobj;
                for (int i = 0; i < curpos_mm.Length; i++)
                {
                    // Crank legs: a length at or below zero maps to 0 pulses and one at or above
                    // CylinderMaxlen to 180 degrees of crank, with the length clamped in place in
                    // both cases.
                    if (curpos_mm[i] <= 0)
                    {
                        curpos_mm[i] = 0;
                        curpos_pulse[i] = 0;
                    }
                    else if (curpos_mm[i] >= total)
                    {
                        curpos_mm[i] = total;
                        curpos_pulse[i] = (int)Math.Round(Parameter.PulsePerAngle_crank * 180);
                    }
                    else
                    {
                        //先求曲柄连杆中伸缩杆与曲柄接触点的对边的角度,也就是求出曲柄对伸缩的角度
                        angles_crankobj = Math.PI - StewartPlat.Geometry.GetAngleByEdges(curpos_mm[i] + Parameter.CylinFixLen, Parameter.短曲柄长度, Parameter.长曲柄长度);
                        // The angle from GetAngleByEdges for the lengths (leg plus CylinFixLen,
                        // short crank, long crank) is taken from π and converted from radians to
                        // degrees, so PulsePerAngle_crank scales degrees.
                        angles_crankobj = angles_crankobj * 180 / Math.PI;

                        curpos_pulse[i] = (int)Math.Round(Parameter.PulsePerAngle_crank * angles_crankobj, 0);
                    }
                }
            }
            // Returns the field itself, so a later call changes arrays the caller still holds.
            return curpos_pulse;
        }
        /// <summary>
        /// 将中间角度转成对应的脉冲值
        /// </summary>
        /// <param name="angles"></param>
        /// <returns></returns>
        public int[] GetPulseByAngle(double[] angles)
        {
            // angles may have at most DOF entries, the length of curpos_pulse; each is scaled by
            // PulsePerAngle_crank. Example: factor 10 and 12.34 degrees give 123.
            for (int i = 0; i < angles.Length; i++)
            {
                curpos_pulse[i] = GetCrankPulseByAngle(angles[i]);
            }
            return curpos_pulse;
        }

        /// <summary>
        /// 根据曲柄角度换算为脉冲
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public int GetCrankPulseByAngle(double angle)
        {
            return (int)Math.Round(Parameter.PulsePerAngle_crank * angle, 0);
        }
        /// <summary>
        /// 根据角度换算为脉冲
        /// </summary>

        /// <param name="angle"></param>
        /// <returns></returns>
        public int GetPulseByAngle(double angle)
        {
            // Uses PulsePerAngle rather than the crank factor of GetCrankPulseByAngle.
            return (int)Math.Round(Parameter.PulsePerAngle * angle, 0);
        }
        #endregion
    }
}
