/*
 * Loads device protocol blocks from a text file into protocl_Commons and brings up the one chosen
 * for use. Each block runs from a start marker line to an end marker line. Inside a block, lines
 * are split on ':' and matched by key substring in a fixed order, filling the protocl_common at
 * the current index. A block whose name contains the requested device text is enabled and its
 * index kept in need_index. At each end marker, an enabled block may launch its THIRD_EXE and open
 * a UDP or COM receiver. A background thread, started before parsing, copies the four *_all tuning
 * fields into the selected block every 100 ms, so later changes to them take effect.
 */
using System;
using System.IO;
using System.Threading;

namespace SIXSTICKPRO
{
    class ProtocolConfigLoader
    {
        /// <summary>
        /// Device text matched against each block's name by substring, set by display_init; null
        /// selects no block.
        /// </summary>
        public string need_open_device;
        /// <summary>
        /// The four *_all values are copied into the selected block when its ENABLE line is read,
        /// and again every 100 ms by update_cfg_agcs.
        /// </summary>
        public float zhendong_rate_all;
        public float bracket_elasticity_all;
        public float round_cehua_all;
        public float centrifugal_force_all;

        /// <summary>
        /// Runs forever on its background thread. Until a block has been selected, need_index stays
        /// -1 and each pass only sleeps.
        /// </summary>
        public void update_cfg_agcs()
        {
            while (true)
            {
                if (need_index != -1)
                {
                    //更新总配置的参数
                    protocl_Commons[need_index].zhendong_rate_all = zhendong_rate_all;
                    protocl_Commons[need_index].bracket_elasticity_all = bracket_elasticity_all;
                    protocl_Commons[need_index].round_cehua_all = round_cehua_all;
                    protocl_Commons[need_index].centrifugal_force_all = centrifugal_force_all;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns quietly, without starting the copy thread, when the file cannot be opened.
        /// Parsing runs on the calling thread to the end of the file. A parse exception from bad
        /// numeric text leaves this method after the copy thread has already started.
        /// </summary>
        public void display_init(string patch, string need_device)
        {
            need_open_device = need_device;

            StreamReader sr;
            try
            {
                sr = new StreamReader(patch, System.Text.Encoding.Default);
            }
            catch
            {
                return;
            }

            //创建一个线程定时注入当前节点参数
            Thread my_thread = new Thread(update_cfg_agcs) { IsBackground = true };
            my_thread.Start();

            //开始处理节点参数
            string s;
            // Index of the block being filled. It advances only at an end marker, so every key
            // line must follow a start marker that created the entry at this index.
            int index = 0;
            while (true)
            {
                s = sr.ReadLine();


                if (s == null) break;

                // A start marker creates a fresh entry at index and gives every stick slot its own
                // stick_data before init_mu_data runs.
                if (s.Contains("-----------------start-----------------") == true)
                {
                    protocl_Commons[index] = new protocl_common();

                    for (int i = 0; i < (protocl_Commons[index].t_stick_data).Length; i++)
                    {
                        protocl_Commons[index].t_stick_data[i] = new protocl_common.stick_data();
                    }

                    protocl_Commons[index].init_mu_data();
                }
                else if (s.Contains("name") == true)
                {
                    // Branches are tried top to bottom, and the first key found anywhere in the
                    // line wins, so a line holding two keys is handled by the earlier branch. Any
                    // line containing lowercase name lands here; the text after the first ':'
                    // becomes the name, and anything after a second ':' is dropped.
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].name = substrs[1];
                }
                else if (s.Contains("ENABLE") == true)
                {
                    // The name line must come before ENABLE in a block, because the match below
                    // reads it.
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].ENABLE = substrs[1];
                    //打开我们需要使用的设备模式
                    if (need_open_device != null)
                    {
                        // Substring match: device text ABC selects a block named xABCy. Each
                        // matching block is enabled, and the last one read is kept in need_index.
                        if (protocl_Commons[index].name.Contains(need_open_device) == true)
                        {
                            need_index = index;
                            // Forcing ENABLE makes the end-marker step open this block's receiver
                            // even when the file said otherwise.
                            protocl_Commons[index].ENABLE = "true";
                            protocl_Commons[index].zhendong_rate_all = zhendong_rate_all;
                            protocl_Commons[index].bracket_elasticity_all = bracket_elasticity_all;
                            protocl_Commons[index].round_cehua_all = round_cehua_all;
                            protocl_Commons[index].centrifugal_force_all = centrifugal_force_all;
                        }
                    }
                }
                else if (s.Contains("DATA_TYPE") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].DATA_TYPE = substrs[1];
                }
                else if (s.Contains("THIRD_EXE") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].THIRD_EXE = substrs[1];
                    Console.WriteLine("THIRD_EXE = " + protocl_Commons[index].THIRD_EXE);
                }
                else if (s.Contains("RECEIVE_COM") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].RECEIVE_COM = substrs[1];
                }
                else if (s.Contains("RECEIVE_PORT") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // A value containing NULL stores port 0; any other text must parse as a
                    // decimal integer.
                    if (substrs[1].Contains("NULL") == true)
                    {
                        protocl_Commons[index].RECEIVE_PORT = 0;
                    }
                    else
                    {
                        protocl_Commons[index].RECEIVE_PORT = int.Parse(substrs[1]);
                    }
                }
                else if (s.Contains("FORWARD_PORT") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    if (substrs[1].Contains("NULL") == true)
                    {
                        protocl_Commons[index].FORWARD_PORT = 0;
                    }
                    else
                    {
                        protocl_Commons[index].FORWARD_PORT = int.Parse(substrs[1]);
                    }
                }
                else if (s.Contains("MAGIC_HEAD_WORD_NUM") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Must appear before the MAGIC_HEAD_WORD: line in the block, since that line
                    // reads this count.
                    protocl_Commons[index].MAGIC_HEAD_WORD_NUM = int.Parse(substrs[1]);
                }
                else if (s.Contains("MAGIC_HEAD_WORD:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Reads MAGIC_HEAD_WORD_NUM hex fields after the key. With a count of 2,
                    // MAGIC_HEAD_WORD:01:7F stores 0x01 and 0x7F; fields beyond the count are
                    // ignored.
                    for (int i = 0; i < protocl_Commons[index].MAGIC_HEAD_WORD_NUM; i++)
                    {
                        protocl_Commons[index].MAGIC_HEAD_WORD[i] = (byte)Convert.ToInt32(substrs[i + 1], 16);
                    }
                }
                else if (s.Contains("PAYLOAD_SINGLE_SIZE") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].PAYLOAD_SINGLE_SIZE = int.Parse(substrs[1]);
                }
                else if (s.Contains("PAYLOAD_NUM") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].PAYLOAD_NUM = int.Parse(substrs[1]);
                }
                else if (s.Contains("PAYLOAD_CENTRAL") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Parsed as hexadecimal text, so a value of 80 stores 128.
                    protocl_Commons[index].PAYLOAD_CENTRAL = Convert.ToInt32(substrs[1], 16);
                }
                else if (s.Contains("PAYLOAD_BIGORSMALL_FIRST") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].PAYLOAD_BIGORSMALL_FIRST = int.Parse(substrs[1]);
                }
                else if (s.Contains("MAGIC_END_WORD_NUM") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Must appear before the MAGIC_END_WORD: line, for the same reason as the
                    // head-word count.
                    protocl_Commons[index].MAGIC_END_WORD_NUM = int.Parse(substrs[1]);
                }
                else if (s.Contains("MAGIC_END_WORD:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Reads MAGIC_END_WORD_NUM hex bytes from fields 1 upward, as the head word does.
                    for (int i = 0; i < protocl_Commons[index].MAGIC_END_WORD_NUM; i++)
                    {
                        protocl_Commons[index].MAGIC_END_WORD[i] = (byte)Convert.ToInt32(substrs[i + 1], 16);
                    }
                }
                else if (s.Contains("BYTE_STREAM:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Only the text between the first and second ':' is kept.
                    protocl_Commons[index].BYTE_STREAM = substrs[1];
                }
                else if (s.Contains("GET_STICK_") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // Stick numbers in the file start at 1, so a field 1 of 3 fills
                    // t_stick_data[2]. Fields 3, 5, 7 and 9 carry the type, start offset, minimum
                    // and maximum; the even fields between them are not read.
                    int stick_index = int.Parse(substrs[1]) - 1;

                    protocl_Commons[index].t_stick_data[stick_index].Type = substrs[3];
                    protocl_Commons[index].t_stick_data[stick_index].start_index = int.Parse(substrs[5]);

                    // Integer types take hexadecimal minimum and maximum values and set
                    // data_length to their byte size. FLOAT takes decimal text parsed by
                    // float.Parse with the current culture.
                    if (protocl_Commons[index].t_stick_data[stick_index].Type == "UINT8")
                    {
                        protocl_Commons[index].t_stick_data[stick_index].u8_min_data = (byte)Convert.ToInt32(substrs[7], 16);
                        protocl_Commons[index].t_stick_data[stick_index].u8_max_data = (byte)Convert.ToInt32(substrs[9], 16);
                        protocl_Commons[index].t_stick_data[stick_index].data_length = 1;
                    }
                    else if (protocl_Commons[index].t_stick_data[stick_index].Type == "UINT16")
                    {
                        protocl_Commons[index].t_stick_data[stick_index].u16_min_data = (ushort)Convert.ToInt32(substrs[7], 16);
                        protocl_Commons[index].t_stick_data[stick_index].u16_max_data = (ushort)Convert.ToInt32(substrs[9], 16);
                        protocl_Commons[index].t_stick_data[stick_index].data_length = 2;
                    }
                    else if (protocl_Commons[index].t_stick_data[stick_index].Type == "UINT32")
                    {
                        protocl_Commons[index].t_stick_data[stick_index].u32_min_data = (uint)Convert.ToInt32(substrs[7], 16);
                        protocl_Commons[index].t_stick_data[stick_index].u32_max_data = (uint)Convert.ToInt32(substrs[9], 16);
                        protocl_Commons[index].t_stick_data[stick_index].data_length = 4;
                    }
                    else if (protocl_Commons[index].t_stick_data[stick_index].Type == "FLOAT")
                    {
                        protocl_Commons[index].t_stick_data[stick_index].f_min_data = float.Parse(substrs[7]);
                        protocl_Commons[index].t_stick_data[stick_index].f_max_data = float.Parse(substrs[9]);
                        protocl_Commons[index].t_stick_data[stick_index].data_length = 4;
                    }
                    else
                    {
                        // Any other type name gets a length of 2 and keeps its previous minimum
                        // and maximum.
                        protocl_Commons[index].t_stick_data[stick_index].data_length = 2;
                    }
                }
                else if (s.Contains("IMU:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // The name in field 1 picks one of 34 fixed slots, 0 to 33, by exact,
                    // case-sensitive comparison. Every if below runs, but at most one can match.
                    int imu_index = -1;

                    if (substrs[1] == "ROLL")
                    {
                        imu_index = 0;
                    }

                    if (substrs[1] == "PITCH")
                    {
                        imu_index = 1;
                    }

                    if (substrs[1] == "YAW")
                    {
                        imu_index = 2;
                    }

                    if (substrs[1] == "HEIGHT")
                    {
                        imu_index = 3;
                    }

                    if (substrs[1] == "FSPEED")
                    {
                        imu_index = 4;
                    }

                    if (substrs[1] == "XACCEL")
                    {
                        imu_index = 5;
                    }

                    if (substrs[1] == "ZACCEL")
                    {
                        imu_index = 6;
                    }

                    if (substrs[1] == "YSPEED")
                    {
                        imu_index = 7;
                    }

                    if (substrs[1] == "THROTLE")
                    {
                        imu_index = 8;
                    }

                    if (substrs[1] == "HSPEED")
                    {
                        imu_index = 9;
                    }

                    if (substrs[1] == "XSPEED")
                    {
                        imu_index = 10;
                    }

                    if (substrs[1] == "ZSPEED")
                    {
                        imu_index = 11;
                    }

                    if (substrs[1] == "SUSPENSION_SPEED_BL")
                    {
                        imu_index = 12;
                    }

                    if (substrs[1] == "SUSPENSION_SPEED_BR")
                    {
                        imu_index = 13;
                    }

                    if (substrs[1] == "SUSPENSION_SPEED_FL")
                    {
                        imu_index = 14;
                    }

                    if (substrs[1] == "SUSPENSION_SPEED_FR")
                    {
                        imu_index = 15;
                    }

                    if (substrs[1] == "LEFT_X_COMP")
                    {
                        imu_index = 16;
                    }

                    if (substrs[1] == "LEFT_Y_COMP")
                    {
                        imu_index = 17;
                    }

                    if (substrs[1] == "LEFT_Z_COMP")
                    {
                        imu_index = 18;
                    }

                    if (substrs[1] == "FORW_X_COMP")
                    {
                        imu_index = 19;
                    }

                    if (substrs[1] == "FORW_Y_COMP")
                    {
                        imu_index = 20;
                    }

                    if (substrs[1] == "FORW_Z_COMP")
                    {
                        imu_index = 21;
                    }

                    if (substrs[1] == "UP_X_COMP")
                    {
                        imu_index = 22;
                    }

                    if (substrs[1] == "UP_Y_COMP")
                    {
                        imu_index = 23;
                    }

                    if (substrs[1] == "UP_Z_COMP")
                    {
                        imu_index = 24;
                    }

                    if (substrs[1] == "X_SPEED")
                    {
                        imu_index = 25;
                    }

                    if (substrs[1] == "Y_SPEED")
                    {
                        imu_index = 26;
                    }

                    if (substrs[1] == "Z_SPEED")
                    {
                        imu_index = 27;
                    }

                    if (substrs[1] == "THROTLE_MAX")
                    {
                        imu_index = 28;
                    }

                    if (substrs[1] == "WHEEL_SPLIT_BL")
                    {
                        imu_index = 29;
                    }

                    if (substrs[1] == "WHEEL_SPLIT_BR")
                    {
                        imu_index = 30;
                    }

                    if (substrs[1] == "WHEEL_SPLIT_FL")
                    {
                        imu_index = 31;
                    }

                    if (substrs[1] == "WHEEL_SPLIT_FR")
                    {
                        imu_index = 32;
                    }

                    if (substrs[1] == "CARGEAR")
                    {
                        imu_index = 33;
                    }

                    // Only IMU slots named in the file get enable set to 1. The field layout is
                    // the same as for the stick lines.
                    protocl_Commons[index].t_imu_data[imu_index].name = substrs[1];
                    protocl_Commons[index].t_imu_data[imu_index].enable = 1;
                    protocl_Commons[index].t_imu_data[imu_index].Type = substrs[3];
                    protocl_Commons[index].t_imu_data[imu_index].start_index = int.Parse(substrs[5]);

                    if (protocl_Commons[index].t_imu_data[imu_index].Type == "UINT8")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].u8_min_data = (byte)Convert.ToInt32(substrs[7], 16);
                        protocl_Commons[index].t_imu_data[imu_index].u8_max_data = (byte)Convert.ToInt32(substrs[9], 16);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 1;
                    }
                    else if (protocl_Commons[index].t_imu_data[imu_index].Type == "UINT16")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].u16_min_data = (ushort)Convert.ToInt32(substrs[7], 16);
                        protocl_Commons[index].t_imu_data[imu_index].u16_max_data = (ushort)Convert.ToInt32(substrs[9], 16);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 2;
                    }
                    else if (protocl_Commons[index].t_imu_data[imu_index].Type == "UINT32")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].u32_min_data = (uint)Convert.ToInt32(substrs[7]);
                        protocl_Commons[index].t_imu_data[imu_index].u32_max_data = (uint)Convert.ToInt32(substrs[9]);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 4;
                    }
                    else if (protocl_Commons[index].t_imu_data[imu_index].Type == "FLOAT")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].f_min_data = float.Parse(substrs[7]);
                        protocl_Commons[index].t_imu_data[imu_index].f_max_data = float.Parse(substrs[9]);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 4;
                        // rad_or_angle_or_line is 0 for FLOAT and 1 for both FLOAT_RAD and
                        // FLOAT_MPS; the other types leave it unchanged.
                        protocl_Commons[index].t_imu_data[imu_index].rad_or_angle_or_line = 0;
                    }
                    else if (protocl_Commons[index].t_imu_data[imu_index].Type == "FLOAT_RAD")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].f_min_data = float.Parse(substrs[7]);
                        protocl_Commons[index].t_imu_data[imu_index].f_max_data = float.Parse(substrs[9]);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 4;
                        protocl_Commons[index].t_imu_data[imu_index].rad_or_angle_or_line = 1;
                    }
                    else if (protocl_Commons[index].t_imu_data[imu_index].Type == "FLOAT_MPS")
                    {
                        protocl_Commons[index].t_imu_data[imu_index].f_min_data = float.Parse(substrs[7]);
                        protocl_Commons[index].t_imu_data[imu_index].f_max_data = float.Parse(substrs[9]);
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 4;
                        protocl_Commons[index].t_imu_data[imu_index].rad_or_angle_or_line = 1;
                    }
                    else
                    {
                        protocl_Commons[index].t_imu_data[imu_index].data_length = 2;
                    }
                }
                else if (s.Contains("FRONT_LEFT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    // This and the wheel and direction keys that follow each take one decimal
                    // integer from field 1.
                    protocl_Commons[index].FRONT_LEFT = int.Parse(substrs[1]);
                }
                else if (s.Contains("FRONT_RIGHT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].FRONT_RIGHT = int.Parse(substrs[1]);
                }
                else if (s.Contains("REAR_LEFT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].REAR_LEFT = int.Parse(substrs[1]);
                }
                else if (s.Contains("REAR_RIGHT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].REAR_RIGHT = int.Parse(substrs[1]);
                }
                else if (s.Contains("TL_LEFT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].TL_LEFT = int.Parse(substrs[1]);
                }
                else if (s.Contains("TL_RIGHT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].TL_RIGHT = int.Parse(substrs[1]);
                }
                else if (s.Contains("VT_LEFT_RIGHT:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].VT_LEFT_RIGHT = int.Parse(substrs[1]);
                }
                else if (s.Contains("PITH_DIRECTION:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].PITH_DIRECTION = int.Parse(substrs[1]);
                }
                else if (s.Contains("ROLL_DIRECTION:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].ROLL_DIRECTION = int.Parse(substrs[1]);
                }
                else if (s.Contains("YAW_DIRECTION:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].YAW_DIRECTION = int.Parse(substrs[1]);
                }
                else if (s.Contains("HIGH_DIRECTION:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].HIGH_DIRECTION = int.Parse(substrs[1]);
                }
                else if (s.Contains("VT_DIRECTION:") == true)
                {
                    string[] substrs = s.Split(new Char[] { ':' });
                    protocl_Commons[index].VT_DIRECTION = int.Parse(substrs[1]);
                }
                else if (s.Contains("-----------------end-----------------") == true)
                {
                    // Only enabled blocks start anything. First the THIRD_EXE process runs, if one
                    // was given. Then a UDP receiver opens when RECEIVE_COM is exactly UDP, or a
                    // serial port when it contains COM.
                    if (protocl_Commons[index].ENABLE == "true")
                    {
                        if (protocl_Commons[index].THIRD_EXE != null)
                        {
                            Console.WriteLine("function_open_processName = " + protocl_Commons[index].THIRD_EXE);
                            protocl_Commons[index].function_open_processName(protocl_Commons[index].THIRD_EXE);
                        }

                        if (protocl_Commons[index].RECEIVE_COM == "UDP")
                        {
                            protocl_Commons[index].protocl_udp_init();
                        }
                        else if (protocl_Commons[index].RECEIVE_COM.Contains("COM") == true)
                        {
                            protocl_Commons[index].open_servor_stick(protocl_Commons[index].RECEIVE_COM);
                        }
                    }
                    // Advancing here makes the next start marker fill a new slot; with 128 slots,
                    // the file can hold at most 128 blocks.
                    index++;
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Reads Protocl_cfg.txt from the process's current working directory and selects the block
        /// matching need_device.
        /// </summary>
        public void get_cfg_ini(string need_device)
        {
            string patch;
            patch = Environment.CurrentDirectory + "\\Protocl_cfg.txt"; //获取系统配置文件
            display_init(patch, need_device);
        }

        /// <summary>
        /// Stays -1 until a block's name matches need_open_device. It is written by the parse and
        /// read by the copy thread.
        /// </summary>
        public int need_index = -1;
        public int used_index = -1;
        /// <summary>
        /// Fixed table of 128 entries filled in file order; slots past the last block stay null.
        /// </summary>
        public protocl_common[] protocl_Commons = new protocl_common[128];
    }
}
