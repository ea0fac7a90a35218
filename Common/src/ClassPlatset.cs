/*
 * Holds the platform's packet interval, per-axis motion limits, axis enable switches and debug
 * flag, loaded once into the static my from platset.xml under the 配置 folder beside the executable.
 * Other code reads ClassPlatset.my directly, and Platform copies the interval and limits into its
 * own fields when an instance is built.
 */
using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// 存放平台给定的参数
    /// </summary>
    public class ClassPlatset
    {
        /// <summary>
        /// 给定命令的间隔时间，ms,即数据包的间隔时间
        /// </summary>
        public int 数据包间隔 = 50;
        /// <summary>
        /// 最大角度
        /// </summary>
        public double 绕X轴旋转角度最大值 = 30;
        public double 绕Y轴旋转角度最大值 = 30;
        public double 绕Z轴旋转角度最大值 = 30;

        public double X左右运动最大值 = 10;
        public double Y前后运动最大值 = 10;
        public double Z上下运动最大值 = 10;

        public bool 使能X左右运动 = true;
        public bool 使能Y前后运动 = true;
        public bool 使能Z上下运动 = true;

        public bool 使能RX旋转 = true;
        public bool 使能RY旋转 = true;
        public bool 使能RZ旋转 = true;

        public bool 调试模式 = true;

        /// <summary>
        /// Loaded once per process; calling GetAppSet again returns a separate instance and does
        /// not replace my.
        /// </summary>
        public static ClassPlatset my = GetAppSet();

        public static ClassPlatset GetAppSet()
        {
            string appsetpath = AppDomain.CurrentDomain.BaseDirectory + @"\配置\platset.xml";

            try
            {
                // A missing file is written from the defaults, but the 配置 directory is not created
                // here, so a missing directory makes the write throw and the catch returns unsaved
                // defaults.
                if (!File.Exists(appsetpath))
                {
                    ClassPlatset cs = new ClassPlatset();
                    XMLSerialHelper.Serialize(appsetpath, cs, typeof(ClassPlatset));
                    return cs;
                }

                object user = XMLSerialHelper.Deserialize(appsetpath, typeof(ClassPlatset));
                return user as ClassPlatset;
            }
            catch { return new ClassPlatset(); }
        }

        /// <summary>
        /// Overwrites the file with the current field values; any failure is ignored.
        /// </summary>
        public void Save()
        {
            string appsetpath = AppDomain.CurrentDomain.BaseDirectory + @"\配置\platset.xml";

            try
            {
                XMLSerialHelper.Serialize(appsetpath, this, typeof(ClassPlatset));
            }
            catch { }
        }
    }
}
