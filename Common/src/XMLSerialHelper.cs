/*
 * Reads and writes one object as XML with XmlSerializer over a FileStream. Deserialize needs an
 * existing file and returns an object to cast; Serialize creates or truncates the file. Exceptions
 * reach the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Common
{
    public class XMLSerialHelper
    {
        public static object Deserialize(string xmlpath, Type t)
        {
            object r;

            System.IO.FileStream ifs = new System.IO.FileStream(xmlpath, FileMode.Open);
            XmlSerializer xs = new XmlSerializer(t);
            r = xs.Deserialize(ifs);
            ifs.Close();

            return r;
        }

        public static void Serialize(string xmlpath, object o, Type t)
        {
            System.IO.FileStream ofs = new System.IO.FileStream(xmlpath, FileMode.Create, FileAccess.Write);
            XmlSerializer xs = new XmlSerializer(t);
            xs.Serialize(ofs, o);
            ofs.Close();
        }
    }
}
