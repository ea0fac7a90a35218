namespace SIXSTICKPRO
{
    /// <summary>
    /// 录制与回放（MPX_FILE 下的 .MPX 和 .csv）、FFT 图表、引擎声音和低音回环、增益文件上传
    /// </summary>
    public partial class Form1
    {
        internal FileRecoder recoder = new FileRecoder();
        internal audio sound = new audio();
        internal bool replaying;
        bool sound_started;
        const string status_header = "time,roll,pitch,yaw,height,fspeed,faccel,yspeed,throttle,hspeed,longitude,latitude,length1,length2,length3,length4,length5,length6,profile";

        private void add_record_controls()
        {
            // Stop ends both the .MPX and the .csv. Replay only counts as started when the reader
            // br was opened.
            var buttons = new (string text, Action click)[]
            {
                ("录制", start_record),
                ("停止录制", () => { recoder.Stop_Recoder(); recoder.Stop_Game_Recoder(); }),
                ("回放", () => { recoder.Start_Read_recoder(); replaying = recoder.br != null; }),
                ("FFT图表", () => new C_CHART().Show()),
                ("声音", start_sound),
                ("上传增益文件", upload_profile),
            };
            foreach (var (text, click) in buttons)
            {
                Button button = new Button { Text = text, AutoSize = true };
                button.Click += (s, e) => click();
                panelSources.Controls.Add(button);
            }
        }

        /// <summary>
        /// 每次计算的运动帧录进 MPX_FILE\时间.MPX，状态行录进同名 .csv
        /// </summary>
        internal void start_record()
        {
            // Both files get the same timestamp name to the second, so each .MPX has a .csv of the
            // same name.
            Directory.CreateDirectory(Environment.CurrentDirectory + @"\MPX_FILE");
            string name = DateTime.Now.ToString("yyyyMMddHHmmss");
            recoder.Start_Recoder(name);
            recoder.Start_Game_Recoder(name, status_header);
        }

        /// <summary>
        /// 固定帧：55 AA 01 00、长度 60（小端）、13 个输入（float）
        /// </summary>
        internal byte[] motion_frame()
        {
            float[] values = { v2.input_roll, v2.input_pitch, v2.input_yaw, v2.input_height, v2.input_fspeed, v2.input_faccel, v2.input_yspeed,
                v2.input_throttle, v2.input_hspeed, v2.input_GEAR_RATE, v2.input_flap_rate, v2.input_reverse_trust, v2.input_throttle_max };
            // 4 header bytes + 4 length bytes + 13 floats × 4 = 60. Input i sits at offset 8 + 4i,
            // so the last one (i = 12) fills bytes 56–59.
            byte[] frame = new byte[60];
            new byte[] { 0x55, 0xAA, 0x01, 0x00 }.CopyTo(frame, 0);
            BitConverter.GetBytes(frame.Length).CopyTo(frame, 4);
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(frame, 8 + 4 * i);
            }
            return frame;
        }

        /// <summary>
        /// 回放时读一帧给输入；文件读完就停，回到选中的来源
        /// </summary>
        private bool replay_frame()
        {
            if (!replaying)
            {
                return false;
            }
            // Any result other than 1 ends replay and closes the file, so the next cycle falls
            // back to the selected source.
            if (recoder.Read_a_Frame() != 1)
            {
                recoder.Stop_read_recoder();
                replaying = false;
                return false;
            }
            // Block order must match the value order in motion_frame: index 0 is roll and 12 is
            // throttle_max.
            byte[][] blocks = { recoder.FrameBlock1, recoder.FrameBlock2, recoder.FrameBlock3, recoder.FrameBlock4, recoder.FrameBlock5, recoder.FrameBlock6,
                recoder.FrameBlock7, recoder.FrameBlock8, recoder.FrameBlock9, recoder.FrameBlock10, recoder.FrameBlock11, recoder.FrameBlock12, recoder.FrameBlock13 };
            float[] values = blocks.Select(block => BitConverter.ToSingle(block, 0)).ToArray();
            v2.input_roll = values[0];
            v2.input_pitch = values[1];
            v2.input_yaw = values[2];
            v2.input_height = values[3];
            v2.input_fspeed = values[4];
            v2.input_faccel = values[5];
            v2.input_yspeed = values[6];
            v2.input_throttle = values[7];
            v2.input_hspeed = values[8];
            v2.input_GEAR_RATE = values[9];
            v2.input_flap_rate = values[10];
            v2.input_reverse_trust = values[11];
            v2.input_throttle_max = values[12];
            return true;
        }

        /// <summary>
        /// 每次计算：录制、FFT 窗口（电缸 1 的目标）、声音的转速、车型和喷气输入
        /// </summary>
        private void record(float target)
        {
            recoder.recoder_frame_num();
            recoder.BinaryWriter_Recoder(motion_frame());
            recoder.StreamWrite_Recoder(v2.get_all_sixstick_status());
            recoder.set_fft_fifo(target);
            // For example, spped_rate 0.5 gives 3000 rpm.
            sound.rpm_input = v2.spped_rate * 6000;
            sound.type_input = plane_flag;
            sound.jet_input = v2.input_throttle;
        }

        private string fft_line()
        {
            // At most the first 32 values, each followed by a colon, e.g. "1.5:2:".
            return string.Concat(recoder.fft_ret.Take(32).Select(v => v + ":"));
        }

        private void start_sound()
        {
            // Only the first press starts the voices; later presses do nothing.
            if (sound_started)
            {
                return;
            }
            sound_started = true;
            sound.start_inner_src_voice();
            // 扬声器回环（WASAPI）只在 Windows 上有
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                sound.start_audio_play();
            }
        }

        /// <summary>
        /// 当前增益文件传到服务器上以游戏名命名的文件夹
        /// </summary>
        private void upload_profile()
        {
            // Falls back to PID_FILE_NAME when no cfg file is set. It is read here, before the
            // upload thread starts.
            string profile = v2.cfg_file_name ?? v2.PID_FILE_NAME;
            // The upload runs off the UI thread, and any failure's message is shown in
            // labelSource.
            new Thread(() =>
            {
                try
                {
                    labelSource.Text = "上传：" + new BinFileUploader().UploadFileToFolder(profile, v2.PID_FILE_NAME);
                }
                catch (Exception ex)
                {
                    labelSource.Text = ex.Message;
                }
            }) { IsBackground = true }.Start();
        }
    }
}
