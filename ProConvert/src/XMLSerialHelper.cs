using System;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// XML文件对对象进行序列化到XML文件
/// </summary>
public class XMLSerialHelper
{

    /// <summary>
    /// 
    /// 返回一个对象
    /// </summary>
    /// <param name="xmlpath"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static object Deserialize(string xmlpath,Type t)
    {
        object o;
        // Throws if the file does not exist. The stream is closed whether or not deserialization
        // succeeds.
        using (FileStream fs = new FileStream(xmlpath, FileMode.Open))
        {
            XmlSerializer xs = new XmlSerializer(t);
            //实例化对象
            o = xs.Deserialize(fs);
        }
        return o;
    }
    /// <summary>
    /// 序列化
    /// </summary>
    /// <param name="xmlpath"></param>
    /// <param name="o"></param>
    /// <param name="t"></param>
    public static void Serialize(string xmlpath, Object o, Type t)
    {
        // FileMode.Create truncates an existing file, so the old content is lost even if
        // serialization then fails.
        using (FileStream fs2 = new FileStream(xmlpath, FileMode.Create, FileAccess.Write))
        {
            XmlSerializer xs2 = new XmlSerializer(t);
            xs2.Serialize(fs2, o);
        }
        return;
    }
}
