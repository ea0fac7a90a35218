using System;
using System.Collections.Generic;
using System.IO;

namespace CALDARIA
{
    class display_system_cfg
    {
        public int AllocConsole;//是否启用调试控制台;
        /// <summary>
        /// Filled through int.Parse and then a cast. In the default unchecked context, values
        /// outside 0–65535 wrap instead of failing: 70000 becomes 4464.
        /// </summary>
        public ushort time_for_speed_up;

        public int Find_Zero_Static_Speed;
        public int Back_to_Zero_Static_Speed;
        public int Back_to_Central_Static_Speed;
        public int COMMUNICATE_TYPE;
        public int SWITCH_COMMUNICATE_TYPE;
        public int SWITCH_AND_FANS;
        public float MotoCTR_P;
        public float MotoCTR_I;
        public float MotoCTR_D;
        public int KEY1_FUNCTION;
        public int KEY2_FUNCTION;

        /// <summary>
        /// Keeps 150 unless the sixth file line contains speed_agc. ushort.Parse throws on negative
        /// values or values above 65535.
        /// </summary>
        public ushort speed_agc = 150;
        public string modbus_com_1;
        public string modbus_com_2;
        public string modbus_com_3;
        public string modbus_com_4;
        public string modbus_com_5;
        public string modbus_com_6;
        public string kit_com;


        public string LOCAL_IP = "127.0.0.1";
        public string TARGET_IP = "127.0.0.1";
        public int[] TARGET_SEND_PORT = new int[7];
        public int[] TARGET_RECV_PORT = new int[7];
        /// <summary>
        /// Stored as int but parsed with ushort.Parse, so the file value must lie within 0–65535.
        /// </summary>
        public int MIN_SIZE = 5;
        public int[] baudrate = new int[7];
        public int[] parity = new int[7];



        /// <summary>
        /// Sized 7, but the per-axis loop fills only indices 0–5, so index 6 of these per-axis
        /// arrays stays 0.
        /// </summary>
        public int[] SERVER_ID = new int[7];
        public double[] cycle_step = new double[7];
        public double[] cycle_length = new double[7];
        public double[] min_length = new double[7];
        public double[] max_length = new double[7];
        public double[] direction = new double[7];
        public double[] gear_ratio = new double[7];
        public double[] find_zero_max_torque = new double[7];
        public int[] bypass = new int[6];

        public int OFFEST_1;
        public int OFFEST_2;
        public int OFFEST_3;
        public int OFFEST_4;
        public int OFFEST_5;
        public int OFFEST_6;

        public float PROTECT_RATE = 10.0f;//限位保护系数

        /// <summary>
        /// Opened and closed within each display_init call.
        /// </summary>
        private StreamReader re;
        private StreamWriter wr;

        /// <summary>
        /// Receives every line read, in order, whether or not it matched a key. It is never
        /// cleared, so a second display_init call appends a second copy. Missing optional trailing
        /// lines are not added.
        /// </summary>
        IList<string> file_conten = new List<string>();
        public void display_init(string patch)
        {
            // FileMode.Open requires an existing file; if the file is absent, a
            // FileNotFoundException is thrown before any field changes.
            re = new StreamReader(new FileStream(patch, FileMode.Open));
            // Every step follows one pattern: read the next line, record it, test for the key,
            // split on ':' and parse element 1. For example, "speed_agc:150" splits into
            // ["speed_agc","150"], giving 150. A matching line with no colon throws
            // IndexOutOfRangeException.
            string strLine = re.ReadLine();
            file_conten.Add(strLine);
            // Contains tests for a substring, case-sensitively, so a key is recognised anywhere in
            // the line. The setting is identified only by the line's position. A null line here,
            // meaning the file ended early, throws NullReferenceException.
            if (strLine.Contains("AllocConsole"))
            {
                string[] strArray = strLine.Split(':');
                this.AllocConsole = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("time_for_speed_up"))
            {
                string[] strArray = strLine.Split(':');
                this.time_for_speed_up = (ushort)int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("Find_Zero_Static_Speed"))
            {
                string[] strArray = strLine.Split(':');
                this.Find_Zero_Static_Speed = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("Back_to_Zero_Static_Speed"))
            {
                string[] strArray = strLine.Split(':');
                this.Back_to_Zero_Static_Speed = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("Back_to_Central_Static_Speed"))
            {
                string[] strArray = strLine.Split(':');
                this.Back_to_Central_Static_Speed = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("speed_agc"))
            {
                string[] strArray = strLine.Split(':');
                this.speed_agc = ushort.Parse(strArray[1]);
            }

            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_1"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_1 = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_2"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_2 = int.Parse(strArray[1]);
            }

            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_3"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_3 = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_4"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_4 = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_5"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_5 = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("OFFEST_6"))
            {
                string[] strArray = strLine.Split(':');
                this.OFFEST_6 = int.Parse(strArray[1]);
            }


            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("MIN_SIZE"))
            {
                string[] strArray = strLine.Split(':');
                this.MIN_SIZE = ushort.Parse(strArray[1]);
            }

            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("MotoCTR_P"))
            {
                string[] strArray = strLine.Split(':');
                // float.Parse and the double.Parse calls below use the current culture, so the
                // decimal separator the file needs depends on the machine's culture setting.
                this.MotoCTR_P = float.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("MotoCTR_I"))
            {
                string[] strArray = strLine.Split(':');
                this.MotoCTR_I = float.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("MotoCTR_D"))
            {
                string[] strArray = strLine.Split(':');
                this.MotoCTR_D = float.Parse(strArray[1]);
            }
            for (int i = 0; i < 6; i++)
            {
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("SERVER_ID"))
                {
                    string[] strArray = strLine.Split(':');
                    this.SERVER_ID[i] = int.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("cycle_step"))
                {
                    string[] strArray = strLine.Split(':');
                    this.cycle_step[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("cycle_length"))
                {
                    string[] strArray = strLine.Split(':');
                    this.cycle_length[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("min_length"))
                {
                    string[] strArray = strLine.Split(':');
                    this.min_length[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("max_length"))
                {
                    string[] strArray = strLine.Split(':');
                    this.max_length[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("direction"))
                {
                    string[] strArray = strLine.Split(':');
                    this.direction[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("gear_ratio"))
                {
                    string[] strArray = strLine.Split(':');
                    this.gear_ratio[i] = double.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("find_zero_max_torque"))
                {
                    string[] strArray = strLine.Split(':');
                    this.find_zero_max_torque[i] = double.Parse(strArray[1]);
                }
            }

            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_1"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_1 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_2"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_2 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_3"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_3 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_4"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_4 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_5"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_5 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("modbus_com_6"))
            {
                string[] strArray = strLine.Split(':');
                this.modbus_com_6 = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("kit_com"))
            {
                string[] strArray = strLine.Split(':');
                this.kit_com = strArray[1];
            }
            for (int i = 0; i < 7; i++)
            {
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("baudrate"))
                {
                    string[] strArray = strLine.Split(':');
                    this.baudrate[i] = int.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("Parity"))
                {
                    string[] strArray = strLine.Split(':');
                    this.parity[i] = int.Parse(strArray[1]);
                }
            }

            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("COMMUNICATE_TYPE"))
            {
                string[] strArray = strLine.Split(':');
                this.COMMUNICATE_TYPE = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("LOCAL_IP"))
            {
                string[] strArray = strLine.Split(':');
                this.LOCAL_IP = strArray[1];
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("TARGET_IP"))
            {
                string[] strArray = strLine.Split(':');
                this.TARGET_IP = strArray[1];
            }
            for (int i = 0; i < 6; i++)
            {
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("TARGET_SEND_PORT"))
                {
                    string[] strArray = strLine.Split(':');
                    this.TARGET_SEND_PORT[i] = int.Parse(strArray[1]);
                }
                strLine = re.ReadLine();
                file_conten.Add(strLine);
                if (strLine.Contains("TARGET_RECV_PORT"))
                {
                    string[] strArray = strLine.Split(':');
                    this.TARGET_RECV_PORT[i] = int.Parse(strArray[1]);
                }
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("SWITCH_AND_FANS"))
            {
                string[] strArray = strLine.Split(':');
                this.SWITCH_AND_FANS = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("SWITCH_COMMUNICATE_TYPE"))
            {
                string[] strArray = strLine.Split(':');
                this.SWITCH_COMMUNICATE_TYPE = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("TARGET_SEND_PORT"))
            {
                string[] strArray = strLine.Split(':');
                this.TARGET_SEND_PORT[6] = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("TARGET_RECV_PORT"))
            {
                string[] strArray = strLine.Split(':');
                this.TARGET_RECV_PORT[6] = int.Parse(strArray[1]);
            }


            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("KEY1_FUNCTION"))
            {
                string[] strArray = strLine.Split(':');
                this.KEY1_FUNCTION = int.Parse(strArray[1]);
            }
            strLine = re.ReadLine();
            file_conten.Add(strLine);
            if (strLine.Contains("KEY2_FUNCTION"))
            {
                string[] strArray = strLine.Split(':');
                this.KEY2_FUNCTION = int.Parse(strArray[1]);
            }


            // From here on, each line is optional. At end of file, ReadLine returns null and keeps
            // returning null, so once the file runs out, every remaining bypass entry stays 0 and
            // PROTECT_RATE stays 10.0.
            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_0"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[0] = int.Parse(strArray[1]);
                }
            }

            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_1"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[1] = int.Parse(strArray[1]);
                }
            }

            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_2"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[2] = int.Parse(strArray[1]);
                }
            }

            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_3"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[3] = int.Parse(strArray[1]);
                }
            }
            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_4"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[4] = int.Parse(strArray[1]);
                }
            }
            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("BYPASS_5"))
                {
                    string[] strArray = strLine.Split(':');
                    this.bypass[5] = int.Parse(strArray[1]);
                }
            }
            strLine = re.ReadLine();
            if (strLine != null)
            {
                file_conten.Add(strLine);
                if (strLine.Contains("PROTECT_RATE"))
                {
                    string[] strArray = strLine.Split(':');
                    this.PROTECT_RATE = float.Parse(strArray[1]);
                }
            }

            // Reached only if every read and parse above succeeded. Closing the reader also closes
            // the FileStream it wraps, which releases the file.
            re.Close();
        }
    }
}
