/*
 * Holds the program's settings: UDP endpoints and ports, the data protocol, rotation-axis reset
 * and angle limits, and display, gyroscope and logging switches. These are saved as appset.xml in
 * the 配置 folder under the base directory through XMLSerialHelper. GetAppSet writes a default file
 * when none exists and otherwise reads the file back. Any exception while doing so gives an
 * in-memory default instead.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Xml.Serialization;

namespace ProConvert
{
    /// <summary>
    /// 加载配置文件的通用类
    /// </summary>
    public class ClassAppset
    {
        public string udp客户端IP = "";
        public int udp服务端口=9800;
        public string udp转发IP = "127.0.0.1";
        public int udp转发端口 = 9900;
        public string 数据协议= "默认";
        /// <summary>
        /// 旋转轴复位角度
        /// </summary>
        public string 旋转轴复位角度 = "0";
        /// <summary>
        /// The angle limits are kept as text, not numbers, so callers must parse them.
        /// </summary>
        public string 最大旋转角 = "180";
        public string 最小旋转角 = "0";
        public bool udp数据反馈 = true;
        public bool 显示姿态 = true;
        public bool 陀螺仪控制 = false;
        /// <summary>
        /// true 默认 写入日志
        /// </summary>
        public bool Log = true;

        /// <summary>
        /// 从xml配置的文件里获取对象实例
        /// </summary>
        public static ClassAppset GetAppSet()
        {
            // The 配置 folder is not created here; if it is missing, the write fails and the catch
            // returns defaults.
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\配置";

            string xmlpath = path + "\\appset.xml";
            try
            {
                if (!File.Exists(xmlpath))
                {
                    ClassAppset cas = new ClassAppset();
                    XMLSerialHelper.Serialize(xmlpath, cas, typeof(ClassAppset));
                    return cas;
                }
                var obj = XMLSerialHelper.Deserialize(xmlpath, typeof(ClassAppset));
                return obj as ClassAppset;
            }
            catch
            {
                return new ClassAppset();
            }
        }

        /// <summary>
        /// 将appset对象保存为XML文件
        /// </summary>
        public void Save()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\配置";
            string xmlpath = path + "\\appset.xml";
            try
            {
                if (File.Exists(xmlpath))
                {
                    // If serialization then fails, the catch swallows the error, so the old file
                    // may already be gone.
                    File.Delete(xmlpath);    //将原来的配置文件删除
                }
                XMLSerialHelper.Serialize(xmlpath, this, typeof(ClassAppset));
            }
            catch { }
        }
    }
}
