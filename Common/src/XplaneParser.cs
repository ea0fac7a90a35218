/*
 * Reads attitude from X-Plane UDP DATA packets and scales it into the six-slot pose Executor sends
 * to Platform.RunEura under the xplane protocol. Yaw comes from record 15 or 16 as chosen by
 * 偏航角数据来源, pitch and roll from record 17; settings load from XPlane.xml into the static my, which
 * is written with defaults when missing.
 */
using System;
using System.IO;
using System.Text;

namespace Common
{
    public class XplaneParser : ICommandParser
    {
        /// <summary>
        /// 偏航角数据来源，1为15，2为16
        /// </summary>
        public int 偏航角数据来源 = 1;
        /// <summary>
        /// 偏航角系数
        /// </summary>
        public double 偏航角系数 = 20.0;
        /// <summary>
        /// 俯仰角
        /// </summary>
        public double 俯仰角系数 = 1.0;
        /// <summary>
        /// 横滚角
        /// </summary>
        public double 横滚角系数 = 1.0;
        /// <summary>
        /// 高度 米
        /// </summary>
        public double 高度 = 35;
        public double[] GetPos(byte[] cmd)
        {
            // Only the first four bytes are checked; anything without the "DATA" header gives
            // null.
            string msg_id = Encoding.ASCII.GetString(cmd, 0, 4);
            if (msg_id.StartsWith("DATA"))
            {
                // 41 bytes is the five-byte header plus one 36-byte record; shorter DATA packets
                // are logged in hex when 调试模式 is on and give null.
                if (cmd.Length < 41)
                {
                    if(ClassPlatset.my.调试模式)
                    Applog.Logerr(BitConverter.ToString(cmd));
                    return null;
                }

                double[] ss = new double[6];

                int dataId = 0;
                // Each record is a 4-byte id followed by eight 4-byte floats, read in machine byte
                // order; a 77-byte packet has records at offsets 5 and 41. Ids other than 15, 16
                // and 17 are ignored.
                for (int j = 5; j < cmd.Length; j += 36)
                {
                    dataId = BitConverter.ToInt32(cmd, j);

                    switch (dataId)
                    {
                        case 15:
                            if (偏航角数据来源 == 1)
                            {
                                // Offset 12 is the record's third float.
                                ss[2] = BitConverter.ToSingle(cmd, j + 12) * 偏航角系数;
                            }
                            break;
                        case 16:
                            if (偏航角数据来源 == 2)
                            {
                                ss[2] = BitConverter.ToSingle(cmd, j + 12) * 偏航角系数;
                            }
                            break;
                        case 17:
                            //姿态
                            ss[0] = BitConverter.ToSingle(cmd, j + 4) * 俯仰角系数;
                            ss[1] = BitConverter.ToSingle(cmd, j + 8) * 横滚角系数;
                            // 高度 is set only when record 17 is present; otherwise pitch, roll and
                            // slot 5 stay zero.
                            ss[5] = 高度;
                            break;

                    }
                }
                // Slots 3 and 4 are always zero.
                return ss;
            }
            else
            {
                return null;
            }
        
        }

        public string GetPosString(byte[] cmd)
        {
            throw new NotSupportedException();
        }

        public static XplaneParser GetAppSet()
        {
            string filedir = AppDomain.CurrentDomain.BaseDirectory + @"\配置";
            string appsetpath = filedir+@"\XPlane.xml";

            try
            {
                if (!File.Exists(appsetpath))
                {
                    if (!Directory.Exists(filedir))
                    {
                        Directory.CreateDirectory(filedir);
                    }
                    XplaneParser cs = new XplaneParser();
                    XMLSerialHelper.Serialize(appsetpath, cs, typeof(XplaneParser));
                    return cs;
                }

                object user = XMLSerialHelper.Deserialize(appsetpath, typeof(XplaneParser));
                return user as XplaneParser;
            }
            catch { return new XplaneParser(); }
        }

        /// <summary>
        /// Loaded when the type is first used; Executor reads it for every xplane packet.
        /// </summary>
        public static XplaneParser my = GetAppSet();
    }
}
