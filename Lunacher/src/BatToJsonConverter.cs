/*
 * Turns a list of launcher batch files into one JSON configuration file. ConvertBatListToJson
 * sends each existing path through ParseBatFile. ParseBatFile takes the game name and mode from
 * the file name, and takes the command-line parameters after SIXSTICKPRO.exe from the file text.
 * Each batch file becomes one program entry holding one mode entry, and the program list is joined
 * with a fixed list of twelve intensity settings and written, indented, to the output path. A file
 * that is missing or fails to parse is reported on the console and left out without stopping the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.IO;
using System.Text.Json.Nodes;
namespace Lunacher
{
    public class BatToJsonConverter
    {
        /// <summary>
        /// One program entry in the output; the serializer's camel-case policy leaves these already
        /// lower-case property names unchanged, so they appear in the JSON as written here.
        /// </summary>
        public class ProgramConfig
        {
            public string name { get; set; }
            public string background_image { get; set; }
            /// <summary>
            /// ParseBatFile never sets this, so every generated entry carries this default
            /// executable path.
            /// </summary>
            public string executable { get; set; } = "Release/net8.0-windows/SIXSTICKPRO.exe";
            /// <summary>
            /// Keyed by mode name such as "vr" or "normal"; ParseBatFile puts exactly one mode in
            /// it.
            /// </summary>
            public Dictionary<string, GameConfig> configs { get; set; } = new Dictionary<string, GameConfig>();
        }

        public class GameConfig
        {
            public string name { get; set; }
            public string desc { get; set; }
            /// <summary>
            /// Maps switch names, leading dash included, to an int, double or string; dictionary
            /// keys are not changed by PropertyNamingPolicy, so "-PID_FILE_NAME" is written as is.
            /// </summary>
            public Dictionary<string, object> parameters { get; set; } = new Dictionary<string, object>();
        }

        public class RootObject
        {
            public List<ProgramConfig> programs { get; set; } = new List<ProgramConfig>();

            /// <summary>
            /// Filled from GetDefaultProConfig, independent of the batch files that were read.
            /// </summary>
            public List<ProConfigItem> config_pro { get; set; } = new List<ProConfigItem>();
        }
        public class ProConfigItem
        {
            public string id { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string icon { get; set; }
            public string switchDescription { get; set; }
            /// <summary>
            /// Range bounds for the setting; every default item uses 0 to 2000.
            /// </summary>
            public int min { get; set; }
            public int max { get; set; }
        }
        /// <summary>
        /// Throws ArgumentException for a null or empty list; otherwise it always writes a file,
        /// even when every path was skipped and programs is empty.
        /// </summary>
        public static void ConvertBatListToJson(List<string> batList, string outputPath)
        {
            if (batList == null || batList.Count == 0)
            {
                throw new ArgumentException("bat文件列表不能为空");
            }

            List<ProgramConfig> programList = new List<ProgramConfig>();

            foreach (string batFile in batList)
            {
                // Missing paths are skipped with a warning instead of failing the whole run.
                if (!File.Exists(batFile))
                {
                    Console.WriteLine($"警告: 文件不存在，已跳过: {batFile}");
                    continue;
                }

                var programConfig = ParseBatFile(batFile);
                // ParseBatFile returns null when reading or parsing throws, so failed files are
                // dropped here.
                if (programConfig != null)
                {
                    programList.Add(programConfig);
                }
            }

            var rootObject = new RootObject
            {
                programs = programList,
                config_pro = GetDefaultProConfig()
            };

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All)
            };

            var jsonString = JsonSerializer.Serialize(rootObject, options);

            // GetDirectoryName is empty for a bare file name; the file then goes to the current
            // directory and no directory is created.
            var directory = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // WriteAllText replaces any existing file at this path.
            File.WriteAllText(outputPath, jsonString);

            Console.WriteLine($"成功生成JSON配置文件: {outputPath}");
            Console.WriteLine($"共处理 {programList.Count} 个程序配置");
        }

        /// <summary>
        /// Builds one program entry from a single batch file; any exception while reading or
        /// parsing is caught and turned into a null result, which the caller skips.
        /// </summary>
        private static ProgramConfig ParseBatFile(string batFilePath)
        {
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(batFilePath);
                // The game name loses one known suffix, so "Forza_vr" and "Forza_pro" share the
                // image "/assets/images/games/Forza.png", while the entry name keeps the full file
                // name.
                string gameName = ExtractGameName(fileName);
                string backgroundImage = $"/assets/images/games/{gameName}.png";

                string batContent = File.ReadAllText(batFilePath);
                // Parameters get the full file name, not the stripped game name, so the PID
                // default keeps the suffix.
                var parameters = ParseBatParameters(batContent, fileName);

                // The mode comes from both the file name and the file text, so a flag inside the
                // script can set the mode even when the name has no suffix.
                string configMode = DetermineConfigMode(fileName, batContent);

                var config = new ProgramConfig
                {
                    name = fileName,
                    background_image = backgroundImage,
                    configs = new Dictionary<string, GameConfig>
                    {
                        [configMode] = new GameConfig
                        {
                            name = GetConfigDisplayName(configMode),
                            desc = GetConfigDescription(configMode),
                            parameters = parameters
                        }
                    }
                };

                Console.WriteLine($"已处理: {gameName} -> {configMode}模式");
                return config;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"解析文件 {batFilePath} 时出错: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Removes at most one suffix, the first in the list that the name ends with, compared
        /// without case, so "Race_DEBUG" becomes "Race"; a name with no listed suffix is returned
        /// unchanged.
        /// </summary>
        private static string ExtractGameName(string fileName)
        {
            string[] suffixesToRemove = { "_vr", "_normal", "_dr", "_pro", "_protect", "_basic", "_advanced", "_debug", "_quad" };
            string result = fileName;

            foreach (string suffix in suffixesToRemove)
            {
                if (fileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    result = fileName.Substring(0, fileName.Length - suffix.Length);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads switches from the first line containing SIXSTICKPRO.exe followed by whitespace;
        /// the capture stops at the line end because . does not match a newline. Example:
        /// "SIXSTICKPRO.exe -A 3 -B -C 1.5 -D name" gives -A=3, -B=1, -C=1.5, -D="name", plus the
        /// two defaults added below.
        /// </summary>
        private static Dictionary<string, object> ParseBatParameters(string batContent, string fileName)
        {
            var parameters = new Dictionary<string, object>();

            try
            {
                var match = Regex.Match(batContent, @"SIXSTICKPRO\.exe\s+(.+)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    string argsString = match.Groups[1].Value.Trim();

                    var args = SplitArgs(argsString);

                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];

                        // Only tokens starting with '-' become keys; a token that is not a key and
                        // does not follow one is ignored.
                        if (arg.StartsWith("-"))
                        {
                            string key = arg;
                            // A switch with no value after it is stored as 1, acting as an on
                            // flag.
                            object value = 1;

                            // The next token is taken as the value only if it does not start with
                            // '-', so a token like "-5" is read as another key rather than a
                            // number.
                            if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                            {
                                string valueStr = args[i + 1];

                                // Int is tried first, so "3" is stored as an int and "1.5" as a
                                // double, and anything else stays a string; each branch advances i
                                // past the consumed value.
                                if (int.TryParse(valueStr, out int intValue))
                                {
                                    value = intValue;
                                    i++;
                                }
                                else if (double.TryParse(valueStr, out double doubleValue))
                                {
                                    value = doubleValue;
                                    i++;
                                }
                                else
                                {
                                    value = valueStr;
                                    i++;
                                }
                            }

                            // A repeated key keeps its last value; keys are compared with case, so
                            // "-pid_file_name" does not count as "-PID_FILE_NAME".
                            parameters[key] = value;
                        }
                    }
                }

                // Both defaults are filled only when the script did not set them; the PID name is
                // the full file name in lower case.
                if (!parameters.ContainsKey("-PID_FILE_NAME"))
                {
                    parameters["-PID_FILE_NAME"] = fileName.ToLower();
                }

                if (!parameters.ContainsKey("-NEED_ED_IS_BY_SOLTAVO"))
                {
                    parameters["-NEED_ED_IS_BY_SOLTAVO"] = 1;
                }
            }
            catch (Exception ex)
            {
                // If parsing throws, both defaults are still written, overwriting those keys, so
                // the returned dictionary carries both either way.
                Console.WriteLine($"解析参数时出错: {ex.Message}");
                parameters["-PID_FILE_NAME"] = fileName.ToLower();
                parameters["-NEED_ED_IS_BY_SOLTAVO"] = 1;
            }

            return parameters;
        }

        /// <summary>
        /// Splits on whitespace outside double quotes and drops the quote characters themselves;
        /// runs of whitespace give no empty tokens. Example: -N "My Game" -X gives "-N", "My Game",
        /// "-X", and an empty pair "" yields no token.
        /// </summary>
        private static string[] SplitArgs(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];

                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }

                if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (current.Length > 0)
                    {
                        args.Add(current.ToString());
                        current.Clear();
                    }
                    continue;
                }

                current.Append(c);
            }

            if (current.Length > 0)
            {
                args.Add(current.ToString());
            }

            return args.ToArray();
        }

        /// <summary>
        /// Checks run in a fixed order and Contains matches anywhere in the name, so the first tag
        /// found wins: "race_pro_basic" gives "pro". Both strings are lowered first, so neither
        /// tags nor content flags depend on case; with no match the mode is "normal".
        /// </summary>
        private static string DetermineConfigMode(string fileName, string batContent)
        {
            string lowerFileName = fileName.ToLower();
            string lowerContent = batContent.ToLower();

            if (lowerFileName.Contains("_vr") || lowerContent.Contains("-need_vr_only_luncher"))
                return "vr";

            // _protect is checked before _pro, which it contains.
            if (lowerFileName.Contains("_protect"))
                return "protect";

            if (lowerFileName.Contains("_pro") || lowerContent.Contains("-need_dr_mod_flag"))
                return "pro";

            if (lowerFileName.Contains("_dr"))
                return "dr";

            if (lowerFileName.Contains("_advanced"))
                return "advanced";

            if (lowerFileName.Contains("_debug"))
                return "debug";

            if (lowerFileName.Contains("_quad"))
                return "quad";

            if (lowerFileName.Contains("_basic"))
                return "basic";

            return "normal";
        }

        /// <summary>
        /// Any mode missing from this table falls back to the standard-mode label.
        /// </summary>
        private static string GetConfigDisplayName(string configMode)
        {
            var displayNames = new Dictionary<string, string>
            {
                ["vr"] = "VR模式",
                ["pro"] = "专业模式",
                ["dr"] = "DR模式",
                ["protect"] = "保护模式",
                ["advanced"] = "高级配置",
                ["debug"] = "调试配置",
                ["quad"] = "4轴模式",
                ["basic"] = "低级配置",
                ["normal"] = "标准模式"
            };

            return displayNames.ContainsKey(configMode) ? displayNames[configMode] : "标准模式";
        }

        /// <summary>
        /// Same nine keys and the same fallback rule as GetConfigDisplayName.
        /// </summary>
        private static string GetConfigDescription(string configMode)
        {
            var descriptions = new Dictionary<string, string>
            {
                ["vr"] = "虚拟现实模式，需要VR头盔支持",
                ["pro"] = "专业模式，动作类型更多",
                ["dr"] = "更专业的模拟悬架模式",
                ["protect"] = "保护模式，动作幅度更小",
                ["advanced"] = "高级配置，支持更多功能",
                ["debug"] = "用于调试和测试的配置",
                ["quad"] = "专用四轴无人机控制模式",
                ["basic"] = "基础配置模式",
                ["normal"] = "普通游戏模式"
            };

            return descriptions.ContainsKey(configMode) ? descriptions[configMode] : "普通游戏模式";
        }

        /// <summary>
        /// Builds a fresh list of twelve settings on each call, with ids "0" to "11", each icon
        /// path named after its id and each range 0 to 2000.
        /// </summary>
        private static List<ProConfigItem> GetDefaultProConfig()
        {
            return new List<ProConfigItem>
            {
                new ProConfigItem
                {
                    id = "0",
                    name = "上下颠簸强度",
                    description = "走烂路的时候，车身上下颠簸，以及飞坡落地的感觉",
                    icon = "/assets/images/pro_config/0.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "1",
                    name = "左右侧倾强度",
                    description = "车身的左右侧倾强度",
                    icon = "/assets/images/pro_config/1.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "2",
                    name = "前后俯仰强度",
                    description = "车身的前后俯仰强度",
                    icon = "/assets/images/pro_config/2.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "3",
                    name = "转向旋转强度",
                    description = "车身的转向旋转强度",
                    icon = "/assets/images/pro_config/3.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "4",
                    name = "加速感强度",
                    description = "车身的加速感强度",
                    icon = "/assets/images/pro_config/4.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "5",
                    name = "转向离心力强度",
                    description = "车身的转向离心力强度",
                    icon = "/assets/images/pro_config/5.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "6",
                    name = "起落架强度",
                    description = "飞机在收放起落架的时候的低频震动",
                    icon = "/assets/images/pro_config/6.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "7",
                    name = "悬架振动强度",
                    description = "车身的悬架振动强度",
                    icon = "/assets/images/pro_config/7.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "8",
                    name = "路感反馈强度",
                    description = "车身的路感反馈强度",
                    icon = "/assets/images/pro_config/8.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "9",
                    name = "换挡冲击强度",
                    description = "车身的换挡冲击强度",
                    icon = "/assets/images/pro_config/9.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "10",
                    name = "发动机震动强度",
                    description = "所有发动机转起来来后的整机低频小幅度的震动",
                    icon = "/assets/images/pro_config/10.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                },
                new ProConfigItem
                {
                    id = "11",
                    name = "机炮震动强度",
                    description = "飞机在开炮的时候的机舱震动",
                    icon = "/assets/images/pro_config/11.ico",
                    switchDescription = "反转方向",
                    min = 0,
                    max = 2000
                }
            };
        }
    }
}
