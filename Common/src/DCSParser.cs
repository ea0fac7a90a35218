/*
 * Extracts pitch, roll and yaw from a text packet and scales each by its coefficient, giving the
 * six-slot pose that Executor passes to Platform.RunEura under the dcs protocol. The coefficients
 * and the fixed height come from DCS.xml, loaded into the static my.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Common
{
    public class DCSParser : ICommandParser
    {
        /// <summary>
        /// 偏航角系数
        /// </summary>
        public double 偏航角系数 = 1.0;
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

        string data;
        string strregex = @":1=[(-?\d+)(\.\d+),]+";

        /// <summary>
        /// 解析DCS数据包
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public double[] GetPos(byte[] cmd)
        {
            // The bytes are decoded with Encoding.Default; a match must begin with ":1=" followed
            // by a run of numbers and commas, otherwise null is returned.
            data = Encoding.Default.GetString(cmd);
            Match mtch = Regex.Match(data, strregex);
            if (mtch.Success)
            {
                // Drops the three-character prefix; fields 0, 1 and 5 become pitch, roll and yaw,
                // slots 3 and 4 stay zero and slot 5 holds 高度. Example with coefficients 1:
                // ":1=2.5,-1,0,0,0,90" gives {2.5, -1, 90, 0, 0, 35}. Fewer than six fields makes
                // the indexing throw to the caller.
                string newstr = mtch.Value.Remove(0,3);
                string[] datas = newstr.Split(',');
                double[] results = new double[6];
                
                results[0] = double.Parse(datas[0]) * 俯仰角系数;
                results[1] = double.Parse(datas[1]) * 横滚角系数;
                results[2] = double.Parse(datas[5]) * 偏航角系数;
                results[5] = 高度;
                return results;
            }
            else {
                return null;
            }
        }

        public string GetPosString(byte[] cmd)
        {
            throw new NotSupportedException();
        }

        public static DCSParser my = GetAppSet();


        public static DCSParser GetAppSet()
        {
            string filedir = AppDomain.CurrentDomain.BaseDirectory + @"\配置";
            string appsetpath = filedir + @"\DCS.xml";

            try
            {
                // Unlike ClassPlatset, this creates the 配置 directory before writing the defaults;
                // a read or parse failure falls back to unsaved defaults.
                if (!File.Exists(appsetpath))
                {
                    if (!Directory.Exists(filedir))
                    {
                        Directory.CreateDirectory(filedir);
                    }
                    DCSParser cs = new DCSParser();
                    XMLSerialHelper.Serialize(appsetpath, cs, typeof(DCSParser));
                    return cs;
                }

                object user = XMLSerialHelper.Deserialize(appsetpath, typeof(DCSParser));
                return user as DCSParser;
            }
            catch { return new DCSParser(); }
        }
    }
}
