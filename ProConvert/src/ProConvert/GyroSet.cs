/*
 * Stores the gyroscope sensor settings as XML in a fixed file under the application's base
 * directory. GetSet loads that file, or writes and returns the defaults when the file is absent.
 * Save replaces the file with the current values.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ProConvert
{
    public class GyroSet
    {
        public static GyroSet GetSet()
        {
            string initDir1 = AppDomain.CurrentDomain.BaseDirectory + "\\配置";
            string fileName = initDir1 + "\\陀螺仪.xml";
            try
            {
                // On a first run this leaves a file holding the field defaults, so later loads
                // read the same values.
                if (!File.Exists(fileName))
                {
                    GyroSet ns = new GyroSet();
                    XMLSerialHelper.Serialize(fileName, ns, typeof(GyroSet));
                    return ns;
                }
                else
                {
                    object ioob = XMLSerialHelper.Deserialize(fileName, typeof(GyroSet));
                    return ioob as GyroSet;
                }
            }
            catch
            {
                // A failure while reading or writing returns the defaults and leaves the file as
                // it was.
                return new GyroSet();
            }
        }

        public void Save()
        {
            string initDir1 = AppDomain.CurrentDomain.BaseDirectory + "\\配置";
            string fileName = initDir1 + "\\陀螺仪.xml";
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                XMLSerialHelper.Serialize(fileName, this, typeof(GyroSet));
            }
            catch (Exception e1)
            {
                // 保存失败要告诉用户，否则陀螺仪设置悄悄丢失
                MessageBox.Show(e1.Message, "陀螺仪设置保存失败");
            }
        }

        //陀螺仪传感器-----------------
        public string 陀螺仪传感器串口号 = "COM1";
        /// <summary>
        /// These initializers supply the values used when no file exists or loading fails.
        /// </summary>
        public int 陀螺仪传感器波特率 = 460800;
        public int 陀螺仪运动平台高度 = 50;
        public bool 陀螺仪Rx使能 = true;
        public bool 陀螺仪Rx取反 = true;
        public bool 陀螺仪Ry使能 = true;
        public bool 陀螺仪Ry取反 = true;
        public bool 陀螺仪Rz使能 = true;
        public bool 陀螺仪Rz取反 = true;
    }
}
