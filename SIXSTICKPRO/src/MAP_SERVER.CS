using System;
using System.Collections.Generic;

namespace SIXSTICKPRO
{
    using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

internal class map_server
    {
        public map_server()
        {
        }


    }
}

namespace SIXSTICKPRO //常用工具类
    {
        internal class MotionDataParser
    {
        public static string GetValueByKey(string dataString, string key)
        {
            if (string.IsNullOrEmpty(dataString) || string.IsNullOrEmpty(key))
                return null;

            // 按分号分割每个键值对
            string[] items = dataString.Split(';', StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in items)
            {
                // 按第一个冒号分割键和值
                string[] parts = item.Split(':', 2);
                if (parts.Length == 2)
                {
                    string k = parts[0].Trim();
                    string v = parts[1].Trim();

                    // 忽略大小写匹配键名
                    if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return v;
                    }
                }
            }

            return null; // 未找到
        }

        public static Dictionary<string, string> ParseAllValues(string dataString)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // 忽略大小写

            if (string.IsNullOrEmpty(dataString))
                return result;

            string[] items = dataString.Split(';', StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in items)
            {
                string[] parts = item.Split(':', 2);
                if (parts.Length == 2)
                {
                    string k = parts[0].Trim();
                    string v = parts[1].Trim();

                    // 已存在相同键时保留第一个
                    if (!result.ContainsKey(k))
                    {
                        result.Add(k, v);
                    }
                }
            }

            return result;
        }

        public static double GetNumericValue(string dataString, string key)
        {
            string val = GetValueByKey(dataString, key);
            if (val != null && double.TryParse(val, out double result))
            {
                return result;
            }
            return double.NaN;
        }


    }
}
