/*
 * Records and replays binary frame files, writes text logs, and keeps a running FFT of a sample
 * stream. The binary recorder and the CSV logger each run a small flag cycle. A Start method opens
 * the file and sets the flag to 1, and each per-frame write call appends while the flag is 1. A
 * Stop method sets the flag to 0, and the next write call closes the file and returns the flag to
 * -1 so Start can run again. Playback picks a .MPX file with a dialog, then Read_a_Frame is called
 * repeatedly to parse one record at a time into the block fields. Both start methods overwrite the
 * shared file_name and path fields, so those hold whichever file was opened last.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;


namespace SIXSTICKPRO
{
    public class FileRecoder
    {
        public string file_name=null;
        public string path=null;
        /// <summary>
        /// Open only from Start_Recoder until the write call that sees the stop flag. Write calls
        /// made while the flag is not 1 do not write any data through it.
        /// </summary>
        public BinaryWriter wr;

        public BinaryReader br;
        public StreamWriter sr;


        /// <summary>
        /// Set to the file length when a file is chosen for playback and reduced by each byte
        /// Read_a_Frame consumes, so it is the count of unread bytes. Read_a_Frame reports end of
        /// data once it reaches zero or below.
        /// </summary>
        public long sizeInBytes;


        public int Frame_num;

        /// <summary>
        /// Starts at 1 and is set to 0 by Start_Read_recoder when the chosen path contains
        /// "no_window_change". Nothing shown sets it back to 1.
        /// </summary>
        public int need_windows_change = 1;

        /// <summary>
        /// The values are -1 for idle (Start allowed), 1 for writing, and 0 for a stop that is
        /// requested while the file is still open. Start_GAME_Flag uses the same values for the CSV
        /// writer.
        /// </summary>
        public int Start_Recoder_Flag = -1;
        public int Start_GAME_Flag = -1;

        /// <summary>
        /// Read_a_Frame fills these. FrameBlock1 to FrameBlock13 get the thirteen 4-byte groups of
        /// a fixed record, and LengthBlock keeps the raw length field of the last record read.
        /// SpareBlock16 is used only for its length of 4 when reading a header.
        /// </summary>
        public byte[] SpareBlock0 = new byte[4];
        public byte[] FrameBlock1 = new byte[4];
        public byte[] FrameBlock2 = new byte[4];
        public byte[] FrameBlock3 = new byte[4];
        public byte[] FrameBlock4 = new byte[4];
        public byte[] FrameBlock5 = new byte[4];
        public byte[] FrameBlock6 = new byte[4];
        public byte[] FrameBlock7 = new byte[4];
        public byte[] FrameBlock8 = new byte[4];
        public byte[] FrameBlock9 = new byte[4];
        public byte[] FrameBlock10 = new byte[4];
        public byte[] FrameBlock11 = new byte[4];
        public byte[] FrameBlock12 = new byte[4];
        public byte[] FrameBlock13 = new byte[4];
        public byte[] LengthBlock = new byte[4];
        public byte[] SpareBlock14 = new byte[4];
        public byte[] SpareBlock16 = new byte[4];

        /// <summary>
        /// Read_a_Frame replaces this with a new array sized to the payload of each variable
        /// record, so its length changes from record to record.
        /// </summary>
        public byte[] PayloadBuffer = new byte[4];


        /// <summary>
        /// fft_fifo is the 64-sample input window filled by set_fft_fifo. fft_ret holds the
        /// magnitudes of the last full window and keeps them until the next 64 samples arrive.
        /// </summary>
        public double[] fft_fifo = new double[64];
        public double[] fft_ret = new double[64];

        /// <summary>
        /// ready_flag is 0 before the first sample, 1 while filling, and 2 when the window is full,
        /// a state that lasts only within one call. write_num is the next index into fft_fifo.
        /// </summary>
        public int ready_flag;
        public int write_num;

        /// <summary>
        /// Forward FFT of real input. Each value becomes a complex number with a zero imaginary
        /// part, Accord transforms that array in place, and the magnitude of each bin is returned
        /// in a new array of the same length. The input array is not modified.
        /// </summary>
        public double[] FFT(double[] data)
        {
            double[] fft = new double[data.Length];
            System.Numerics.Complex[] fftComplex = new System.Numerics.Complex[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                fftComplex[i] = new System.Numerics.Complex(data[i], 0.0);
            }

            Accord.Math.FourierTransform.FFT(fftComplex, Accord.Math.FourierTransform.Direction.Forward);

            for (int i = 0; i < data.Length; i++)
            {
                fft[i] = fftComplex[i].Magnitude;
            }

            return fft;
        }

        /// <summary>
        /// Fills the window one sample per call. Each time 64 samples are stored, fft_ret is
        /// computed from them and the window fills again from the start.
        /// </summary>
        public void set_fft_fifo(float data)
        {
            // The very first call starts the window at index 0 and switches to filling mode.
            if (ready_flag == 0)
            {
                write_num = 0;
                ready_flag = 1;
                fft_fifo[write_num] = data;
                ++write_num;
            }
            else if (ready_flag == 1)
            {
                fft_fifo[write_num] = data;
                ++write_num;
                if (write_num >= fft_fifo.Length)
                {
                    ready_flag = 2;
                }
            }

            // This is checked after the branches so that the FFT runs in the same call that stores
            // the 64th sample.
            if (ready_flag == 2)
            {
                fft_ret = FFT(fft_fifo);
                write_num = 0;
                ready_flag = 1;
            }
        }


        /// <summary>
        /// Counts frames while recording and resets the count when a stop is pending. It has to run
        /// before BinaryWriter_Recoder in the tick that handles the stop, because that call moves
        /// the flag from 0 to -1 and the reset here would then be skipped.
        /// </summary>
        public void recoder_frame_num()
        {
            if (Start_Recoder_Flag == 1)
            {
                Frame_num++;
            }
            if (Start_Recoder_Flag == 0)
            {
                Frame_num = 0;
            }
        }

        // 2. write data to file.
        public void BinaryWriter_Recoder(byte[] data)
        {
            // The whole array is written as-is; no length or header is added here.
            if (Start_Recoder_Flag == 1)
            {
                wr.Write(data, 0, data.Length);
            }
            // A pending stop closes the writer and returns to idle. The data passed in this call
            // is not written.
            if (Start_Recoder_Flag == 0)
            {
                Start_Recoder_Flag = -1;
                wr.Close();
            }
        }

        /// <summary>
        /// Same flag cycle as BinaryWriter_Recoder, for the CSV log. Each string becomes one line
        /// while the flag is 1, and the call after Stop_Game_Recoder closes the writer without
        /// writing its line.
        /// </summary>
        public void StreamWrite_Recoder(string data)
        {
            if (Start_GAME_Flag == 1)
            {
                sr.WriteLine(data);
            }
            if (Start_GAME_Flag == 0)
            {
                Start_GAME_Flag = -1;
                sr.Close();
            }
        }

        // 1. open/init file.
        public void Start_Recoder(string file_name_input)
        {
            // Ignored unless idle, so a second start during recording or a pending stop keeps the
            // current file. The MPX_FILE folder under the current working directory must already
            // exist, and FileMode.Create replaces an existing file of the same name.
            if (Start_Recoder_Flag == -1)
            {
                file_name = file_name_input;

                path = System.Environment.CurrentDirectory + "\\MPX_FILE\\" + file_name + ".MPX";

                wr = new BinaryWriter(new FileStream(path, FileMode.Create));

                Start_Recoder_Flag = 1;
            }
        }

        /// <summary>
        /// Same rules as Start_Recoder, but the file is a .csv and first_line is written before any
        /// data. file_name and path are overwritten even if a binary recording is running.
        /// </summary>
        public void Start_Game_Recoder (string file_name_input, String first_line)
        {
            if (Start_GAME_Flag == -1)
            {
                file_name = file_name_input;

                path = System.Environment.CurrentDirectory + "\\MPX_FILE\\" + file_name + ".csv";


                sr = new StreamWriter(new FileStream(path, FileMode.Create));

                sr.WriteLine(first_line);

                Start_GAME_Flag = 1;
            }
        }

        /// <summary>
        /// If the dialog is cancelled, br and sizeInBytes are left unchanged. On OK it stores the
        /// file length, opens the file for reading from the start, and takes the window-change
        /// setting from the file path.
        /// </summary>
        public void Start_Read_recoder()
        {
            string filePath;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;//是否支持同时选中多个文件。true：支持//false：不支持
            openFileDialog.Title = "请选择文件夹";
            openFileDialog.Filter = "MPX(*.MPX)|*.MPX";//筛选文件类型

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = openFileDialog.FileName;
                //有窗口切换，单屏，竖直，横屏，向来切换。
                if (filePath.Contains("no_window_change"))
                {
                    need_windows_change = 0;
                }

                FileInfo fileInfo = new FileInfo(filePath);
                sizeInBytes = fileInfo.Length;

                br = new BinaryReader(new FileStream(filePath, FileMode.Open));
            }
        }

        public void Stop_read_recoder()
        {
            // br is set only when a file was chosen in Start_Read_recoder; it is cleared so that a
            // cancelled dialog does not replay the closed file.
            br.Close();
            br = null;
        }

   


        /// <summary>
        /// Returns 1 for a fixed record, 2 for a variable record, or -1 at end of data or on an
        /// unusable length. Headers are read in 4-byte steps, and a group that matches neither
        /// marker is skipped before the loop reads the next 4 bytes. Because of this, the parser
        /// realigns only on 4-byte boundaries. The length field counts the 4-byte header and
        /// itself, which is why the payload is the length minus 8.
        /// </summary>
        public int Read_a_Frame()
        {
                //入口
                int command;

                //设置
                command = 0;

            
            while ( true)
            {
                if (command == 0)
                {
                    //读取4个字节的数据
                    var header = br.ReadBytes(SpareBlock16.Length);
                    // The remaining count is checked after subtracting the header, so a header
                    // that ends exactly at the end of the file is reported as end of data.
                    sizeInBytes -= 4;
                    //如果读取的字节数组为空，则返回“文件结束”
                    if (header == null || sizeInBytes <= 0)
                    {
                        return -1;
                    }

                    // 55 AA 01 00 marks a fixed record and 55 AA 01 01 marks a variable one. Any
                    // other group leaves command at 0.
                    if (header[0] == 0X55 && header[1] == 0xAA && header[2] == 0x01 && header[3] == 0x00)
                    {
                        command = 1;
                    }
                    if (header[0] == 0X55 && header[1] == 0xAA && header[2] == 0x01 && header[3] == 0x01)
                    {
                        command = 2;
                    }
                }


                if (command == 1)
                {
                    //使用索引循环建立数据

                    Int32 Check = 0;
                    for (int i = 0; i < LengthBlock.Length; i++)
                    {
                        //读取4个字节的数据
                        LengthBlock[i] = br.ReadByte();
                        sizeInBytes--;
                        // Assembles the length little-endian, so the bytes 3C 00 00 00 give 60.
                        Check += (Int32)((UInt32)LengthBlock[i] << (i * 8));

                    }

                    // A fixed record must declare 60 bytes: 8 for the header and length field plus
                    // thirteen 4-byte blocks, which make 52.
                    if (Check != 60)
                    {
                        return -1;
                    }
                    FrameBlock1 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock2 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock3 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock4 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock5 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock6 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock7 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock8 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock9 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock10 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock11 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock12 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;
                    FrameBlock13 = br.ReadBytes(LengthBlock.Length);
                    sizeInBytes -= 4;

                    return 1;
                }






                if (command == 2)
                {


                    Int32 Check_1 = 0;
                    for (int i = 0; i < LengthBlock.Length; i++)
                    {
                        //读取4个字节的数据
                        LengthBlock[i] = br.ReadByte();
                        sizeInBytes--;
                        Check_1 += (Int32)((UInt32)LengthBlock[i] << (i * 8));

                    }
                    // For example, a length of 20 leaves 12 payload bytes, which are read one by
                    // one into a new PayloadBuffer. A length of 8 or less means there is no
                    // payload, and reading ends with -1.
                    if (Check_1 > 8)
                    {
                        Check_1 = Check_1 - 8;
                        PayloadBuffer = new byte[Check_1];
                        for (int i = 0; i < Check_1; i++)
                        {
                            PayloadBuffer[i] = br.ReadByte();
                            sizeInBytes--;

                        }

                        return 2;
                    }
                    return -1;






                }
            }
        }

        /// <summary>
        /// Only requests the stop. The file is closed by the next BinaryWriter_Recoder call, so at
        /// least one more write call is needed to close it.
        /// </summary>
        public void Stop_Recoder()
        {
            if (Start_Recoder_Flag == 1)
            {
                Start_Recoder_Flag = 0;
            }
        }
        /// <summary>
        /// Same deferred stop for the CSV log: closing waits for the next StreamWrite_Recoder call.
        /// </summary>
        public void Stop_Game_Recoder()
        {
            if (Start_GAME_Flag == 1)
            {
                Start_GAME_Flag = 0;
            }
        }

    }
}
