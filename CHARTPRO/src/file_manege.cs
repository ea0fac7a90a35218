/*
 * Reads a text file line by line. The first line names the columns, and each later line adds one
 * number per column to a file_column in filelist. The first field of a row may be a time of four
 * colon-separated parts, turned into milliseconds, or a plain number; every other field must be a
 * number. At the end of the file, or at the first field that fails to parse, the reader is closed
 * and reading stops. A failure also shows a message box, and everything read so far stays in
 * filelist.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace CHARTPRO
{
    /// <summary>
    /// Reads one comma-separated file into one file_column per header column.
    /// </summary>
    class file_manege
    {
        private string file_path;
        /// <summary>
        /// Opened by read_file and closed on each path that returns from it.
        /// </summary>
        private StreamReader stream_reader;

        /// <summary>
        /// Set from the header line; a file with no lines leaves it as it was before the call.
        /// </summary>
        public file_column[] filelist;
        /// <summary>
        /// Gives 0 for text that Convert.ToInt32 rejects or that overflows an int, e.g. "abc".
        /// </summary>
        private int ParseInt(string oText)
        {
            try
            {
                return Convert.ToInt32(oText);
            }
            catch
            {
                return 0;
            }
        }
        public void read_file(string file_path)
        {
            this.stream_reader = new StreamReader(new FileStream(file_path, FileMode.Open));
            // Only backslashes split the path, so the part after the last backslash names the
            // columns: C:\data\run.csv with a header field Temp gives run.csv_Temp.
            String[] strArray = file_path.Split('\\');
            int len_s = strArray.Length;

            string file_name = strArray[len_s - 1];
            int index = 0;
            while (true)
            {
                String s1 = this.stream_reader.ReadLine();
                if (s1 == null)
                {
                    this.stream_reader.Close();
                    return;
                }
                String[] strArray2 = s1.Split(',');
                if (index == 0)
                {
                    // The header's field count fixes the number of columns; later rows cannot add
                    // more.
                    int ele_num = strArray2.Length;
                    this.filelist = new file_column[ele_num];
                    for (int i = 0; i < ele_num; i++)
                    {
                        filelist[i] = new file_column();
                        filelist[i].list_name = file_name + "_" + strArray2[i];
                    }
                }
                else
                {
                    // Fields past the header's columns (a trailing comma) have no column and are
                    // left out.
                    int ele_num = Math.Min(strArray2.Length, filelist.Length);
                    // A row shorter than the header adds only to its first columns, so columns can
                    // end up with different counts.
                    for (int i = 0; i < ele_num; i++)
                    {
                        //按行读取数据
                        if (i == 0)
                        {
                            if (strArray2[i].Contains(":"))
                            {
                                string[] strT = strArray2[i].Split(':');
                                // Exactly four parts are required, so 12:30:05 with three parts is
                                // rejected; each part may have any number of digits.
                                if (strT.Length == 4)
                                {
                                    int hours,minutes,seconds,milliseconds;

                                    bool bHour = int.TryParse(strT[0], out hours);
                                    bool bMin = int.TryParse(strT[1], out minutes);
                                    bool bsecond = int.TryParse(strT[2], out seconds);
                                    bool bmillisecond = int.TryParse(strT[3], out milliseconds);
                                    if (bHour && bMin && bsecond && bmillisecond)
                                    {
                                        // Worked case: 01:02:03:004 gives 3,600,000 + 120,000 +
                                        // 3,000 + 4 = 3,723,004 ms.
                                        double total_milliseconds= hours * 3600 * 1000 + minutes * 60 * 1000 + seconds * 1000 + milliseconds;
                                        filelist[i].list_data.Add(total_milliseconds);
                                    }
                                    else
                                    {
                                        // The reader is closed before the message box. Rows read
                                        // so far, including earlier fields of this row, stay in
                                        // filelist.
                                        this.stream_reader.Close();
                                        MessageBox.Show(strArray2[i] + "时间格式不正确");
                                        return;
                                    }
                                }
                                else
                                {
                                    this.stream_reader.Close();
                                    MessageBox.Show("时间格式不正确，需要XX:XX:XX:XXX格式");
                                    return;
                                }
                               
                            }
                            else
                            {
                                // A first field without a colon is taken as a number as it stands.
                                if (float.TryParse(strArray2[i], out float _out))
                                {
                                    // Numbers are parsed as float and widened to double, so only
                                    // about seven significant digits survive: 16777217 is stored
                                    // as 16777216.
                                    filelist[i].list_data.Add(_out);
                                }
                                else
                                {
                                    this.stream_reader.Close();
                                    MessageBox.Show("第" + index.ToString() + "行,第" + i.ToString() + "列数据：" + strArray2[i] + "有问题");
                                    return;
                                }
                            }
                        }
                        else if (i > 0)
                        {
                            if (float.TryParse(strArray2[i], out float _out))
                            {
                                filelist[i].list_data.Add(_out);
                            }
                            else
                            {
                                this.stream_reader.Close();
                                MessageBox.Show("第" + index.ToString() + "行,第" + i.ToString() + "列数据：" + strArray2[i] + "有问题");
                                return;
                            }
                        }
                    }
                }
                index++;
            }
        }
    }

}
