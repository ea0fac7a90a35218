using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
namespace SIXSTICKPRO
{
    class KeyBoardCodec
    {
        /// <summary>
        /// Eight channels start at 3000, the neutral value. Both input paths write only the first
        /// six.
        /// </summary>
        public int[] rc_chnanel = { 3000, 3000, 3000, 3000, 3000, 3000, 3000, 3000 };
        public int remote_ctrol_flag;



        public int regester;
        public int key_board_flag;

        public int cap_flag;
        private const int WM_DRAWCLIPBOARD = 0x0308;//剪贴板变化
        private const int WM_CHANGECBCHAIN = 0x030D;//剪贴板查看链变化
        IntPtr mNextClipBoardViewerHWnd;
        private int KEYEVENTF_EXTENDEDKEY = 0x0001;

        private int KEYEVENTF_KEYUP = 0x0002;
        private int get_num;
        byte[] data = new byte[8];
        private int get_key_num;
        public int input_cmd;

        private int send_num;
        private int last_data_num;


        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        public static extern UInt32 RegisterHotKey(IntPtr hWnd, UInt32 id, UInt32 fsModifiers, UInt32 vk);

        [DllImport("user32.dll", EntryPoint = "keybd_event", SetLastError = true)]
        public static extern void keybd_event(
         byte bVk,    //虚拟键值 ESC键对应的是27
         byte bScan,// 0
         int dwFlags,  //这里是整数类型;  0 为按下，2为释放
         int dwExtraInfo  //这里是整数类型 0
        );
        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);



        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        public static extern bool ChangeClipboardChain(IntPtr HWnd, IntPtr HWndNext);



        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);



        public byte vbKeyLButton = 0x01;
        public byte vbKeyRButton = 0x02;
        public byte vbKeyCancel = 0x03;
        public byte vbKeyMButton = 0x04;
        public byte vbKeyBack = 0x08;
        public byte vbKeyTab = 0x09;
        public byte vbKeyClear = 0x0C;
        public byte vbKeyReturn = 0x0D;
        public byte vbKeyShift = 0x10;
        public byte vbKeyControl = 0x11;
        public byte vbKeyAlt = 0x12;
        public byte vbKeyMenu = 0x12;
        public byte vbKeyPause = 0x13;
        public byte vbKeyCapital = 0x14;
        public byte vbKeyEscape = 0x1B;
        public byte vbKeySpace = 0x20;
        public byte vbKeyPageUp = 0x21;
        public byte vbKeyEnd = 0x23;
        public byte vbKeyHome = 0x24;
        public byte vbKeyLeft = 0x25;
        public byte vbKeyUp = 0x26;
        public byte vbKeyRight = 0x27;
        public byte vbKeyDown = 0x28;
        public byte vbKeySelect = 0x29;
        public byte vbKeyPrint = 0x2A;
        public byte vbKeyExecute = 0x2B;
        public byte vbKeySnapshot = 0x2C;
        public byte vbKeyDelete = 0x2E;
        public byte vbKeyHelp = 0x2F;
        public byte vbKeyNumlock = 0x90;
        public byte vbKeyA = 0x41;
        public byte vbKeyB = 0x42;
        public byte vbKeyC = 0x43;
        public byte vbKeyD = 0x44;
        public byte vbKeyE = 0x45;
        public byte vbKeyF = 0x46;
        public byte vbKeyG = 0x47;
        public byte vbKeyH = 0x48;
        public byte vbKeyI = 0x49;
        public byte vbKeyJ = 0x4A;
        public byte vbKeyK = 0x4B;
        public byte vbKeyL = 0x4C;
        public byte vbKeyM = 0x4D;
        public byte vbKeyN = 0x4E;
        public byte vbKeyO = 0x4F;
        public byte vbKeyP = 0x50;
        public byte vbKeyQ = 0x51;
        public byte vbKeyR = 0x52;
        public byte vbKeyS = 0x53;
        public byte vbKeyT = 0x54;
        public byte vbKeyU = 0x55;
        public byte vbKeyV = 0x56;
        public byte vbKeyW = 0x57;
        public byte vbKeyX = 0x58;
        public byte vbKeyY = 0x59;
        public byte vbKeyZ = 0x5A;
        public byte vbKey0 = 0x30;
        public byte vbKey1 = 0x31;
        public byte vbKey2 = 0x32;
        public byte vbKey3 = 0x33;
        public byte vbKey4 = 0x34;
        public byte vbKey5 = 0x35;
        public byte vbKey6 = 0x36;
        public byte vbKey7 = 0x37;
        public byte vbKey8 = 0x38;
        public byte vbKey9 = 0x39;
        public byte vbKeyNumpad0 = 0x60;
        public byte vbKeyNumpad1 = 0x61;
        public byte vbKeyNumpad2 = 0x62;
        public byte vbKeyNumpad3 = 0x63;
        public byte vbKeyNumpad4 = 0x64;
        public byte vbKeyNumpad5 = 0x65;
        public byte vbKeyNumpad6 = 0x66;
        public byte vbKeyNumpad7 = 0x67;
        public byte vbKeyNumpad8 = 0x68;
        public byte vbKeyNumpad9 = 0x69;
        public byte vbKeyMultiply = 0x6A;
        public byte vbKeyAdd = 0x6B;
        public byte vbKeySeparator = 0x6C;
        public byte vbKeySubtract = 0x6D;
        public byte vbKeyDecimal = 0x6E;
        public byte vbKeyDivide = 0x6F;
        public byte vbKeyF1 = 0x70;
        public byte vbKeyF2 = 0x71;
        public byte vbKeyF3 = 0x72;
        public byte vbKeyF4 = 0x73;
        public byte vbKeyF5 = 0x74;
        public byte vbKeyF6 = 0x75;
        public byte vbKeyF7 = 0x76;
        public byte vbKeyF8 = 0x77;
        public byte vbKeyF9 = 0x78;
        public byte vbKeyF10 = 0x79;
        public byte vbKeyF11 = 0x7A;
        public byte vbKeyF12 = 0x7B;
        public void regesster_hot_key(IntPtr hWnd)
        {

            // Registers F8 to F11 (0x77 to 0x7A) with no modifier. The ids must match the ones
            // tested in WndProc. Return values are ignored, so a key another program already holds
            // just never fires.
            UInt32 ret = RegisterHotKey(hWnd, 0xed0d0da, 0x0, 0x0077);
            ret = RegisterHotKey(hWnd, 0xed0d0db, 0x0, 0x0078);
            ret = RegisterHotKey(hWnd, 0xed0d0dc, 0x0, 0x0079);
            ret = RegisterHotKey(hWnd, 0xed0d0dd, 0x0, 0x007A);
            if (this.regester == 1) return;
            this.regester = 1;
        }


        public void WndProc(ref System.Windows.Forms.Message m)
        {
            // 0x0312 is WM_HOTKEY, and WParam carries the id given to RegisterHotKey.
            if (m.Msg == 0x0312)
            {

                if (m.WParam.ToInt32() == 0xed0d0db)
                {
                    input_cmd = 4;
                    return;
                }
                else if (m.WParam.ToInt32() == 0xed0d0dc)
                {
                    cap_flag = 1;
                    input_cmd = 2;
                    return;
                }
                else if (m.WParam.ToInt32() == 0xed0d0dd)
                {
                    cap_flag = 1;
                    input_cmd = 3;
                    return;
                }
                else if (m.WParam.ToInt32() == 0xed0d0da)
                {
                    input_cmd = 5;
                    return;
                }
                else
                {
                    // Id 0xed0d0f9 starts a frame. It resets the index and stores header 0x55 in
                    // slot 0.
                    if (m.WParam.ToInt32() == 0xed0d0f9)
                    {
                        get_key_num = 0;
                        data[get_key_num] = 0x55;
                        get_key_num++;
                        return;


                    }
                    else if (m.WParam.ToInt32() >= 0xed0d0de && m.WParam.ToInt32() <= 0xed0d0f8)
                    {
                        // Ids 0xed0d0de to 0xed0d0f8 carry one value each, as an offset from 0 to
                        // 26.
                        // Values past the 8-byte frame are only counted, so the end id drops it.
                        int temp_num = m.WParam.ToInt32() - 0xed0d0de;
                        if (get_key_num < data.Length)
                            data[get_key_num] = (byte)temp_num;
                        get_key_num++;
                        return;
                    }

                    else if (m.WParam.ToInt32() == 0xed0d0fa)
                    {

                        // Id 0xed0d0fa ends a frame. A frame is accepted only if it is exactly
                        // 0x55, six values, then 0xaa, which is 8 bytes.
                        if (get_key_num < data.Length)
                            data[get_key_num] = 0xaa;
                        get_key_num++;
                        if (get_key_num == 8)
                        {
                            this.key_board_flag = 1000;
                            for (int i = 0; i < 6; i++)
                            {
                                // Offset 12 is neutral, and each step is 1000/12 units. For
                                // example, 0 gives 2000, 12 gives 3000, 24 gives 4000 and 26 gives
                                // 4166.
                                rc_chnanel[i] = (int)((data[1 + i] - 12.0f) / 12.0f * 1000.0f + 3000.0f);

                            }


                            Console.WriteLine("按键数据 " + rc_chnanel[0].ToString() + " " + rc_chnanel[1].ToString() + " " + rc_chnanel[2].ToString() + " " + rc_chnanel[3].ToString());



                        }
                        else
                        {
                            Console.WriteLine("按键数据不对 get_key_num = " + get_key_num.ToString());
                            // A frame of the wrong length is dropped. The flag is cleared, and the
                            // next value waits for a new start id.
                            this.key_board_flag = 0;
                            get_key_num = 0;

                        }
                    }

                }
            }

        }

        public void simulate_key_input(byte key)
        {
            // Each key is sent as a press followed by a release, with the extended-key flag on
            // both.
            keybd_event(key, 0x45, KEYEVENTF_EXTENDEDKEY, 0);   //按下
            keybd_event(key, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0); //释放

        }

        public void send_chanel_value(UInt16[] value_ary)
        {
            // Up arrow and Down arrow bracket the value keys, so the receiver can find where a
            // frame starts and ends.
            simulate_key_input(vbKeyUp);
            foreach (UInt16 value in value_ary)
            {

                float percent = (value - 3000) / 1000.0f;
                // The value is shifted from vbKeyM by up to 13 keys, and the cast truncates. For
                // example, 3000 gives 'M', 4000 gives 'Z', 3500 gives 0x53 'S' and 2000 gives
                // 0x40.
                byte send_cmd = (byte)(vbKeyM + percent * 13.0f);
                simulate_key_input(send_cmd);


            }
            simulate_key_input(vbKeyDown);
        }
        public void send_chanel_float_value(float[] value_ary, int num)
        {
            // The text format is "RATE <seq> v1 ... vn END", and thread_get_copyboard parses it.
            // F3 formatting and float.Parse both use the current culture, so both sides need the
            // same decimal separator.
            string str = "RATE";
            str += " " + send_num.ToString();
            // The sequence number goes up on every send. This lets the reader skip clipboard text
            // it has already applied.
            send_num++;
            for (int i = 0; i < num; i++)
            {
                str += " " + value_ary[i].ToString("F3");


            }
            str += " END";
            this.send_copy_board(str);



            int index = 0;
            simulate_key_input(vbKeyUp);

            foreach (float value in value_ary)
            {

                // A value from -1 to 1 maps to 'B' to 'X' (0x42 to 0x58). For example, 0.5 gives
                // 82.5, which truncates to 'R'.
                byte send_cmd = (byte)(vbKeyM + value * 11.0f);
                simulate_key_input(send_cmd);
                index++;
                if (index >= num) break;

            }


            simulate_key_input(vbKeyDown);
        }

        public void send_copy_board(string data)
        {
            try
            {
                // If setting the clipboard fails, the exception is swallowed and that message is
                // lost. The key sequence is still sent.
                Clipboard.SetText(data); //复制文本
            }
            catch (System.Exception ex)
            {


            }

        }

        public void start_thread_get_copyboard()
        {

            // 创建线程并设置STA模式
            Thread thread = new Thread(thread_get_copyboard) { IsBackground = true };
            // WinForms clipboard access needs an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void thread_get_copyboard()
        {
            // last_text keeps its value between passes. When the clipboard holds no text, the
            // previous string is checked again, and the sequence test stops it being applied
            // twice.
            string last_text = "";
            while (true)
            {
                Console.WriteLine("STEP1");
                IDataObject data = null;
                try
                {
                    data = Clipboard.GetDataObject();
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    // 剪贴板被别的程序占用：下一轮再读
                }
                Console.WriteLine("STEP2");
                if (data != null && data.GetDataPresent(DataFormats.Text))
                {
                    Console.WriteLine("STEP3");
                    last_text = data.GetData(DataFormats.Text) as string;
                    Console.WriteLine("STEP4");
                    Console.WriteLine(last_text);
                }


                if (last_text != "" && last_text != null && last_text.Contains("RATE") && last_text.Contains(" ") && last_text.Contains("END"))
                {

                    string[] split_value = last_text.Split(" ");
                    // At least 8 tokens are needed so that indices 2 to 7, the six channel values,
                    // exist.
                    // Text that is not such a frame (a number that does not parse) is ignored.
                    if (split_value.Length > 7 && int.TryParse(split_value[1], out int num))
                    {
                        if (num != this.last_data_num)
                        {

                            this.key_board_flag = 1000;
                            for (int i = 0; i < 6; i++)
                            {
                                if (!float.TryParse(split_value[2 + i], out float data_temp))
                                    continue;
                                // For example, 0.250 gives 3250 and -1.000 gives 2000.
                                rc_chnanel[i] = (int)((float)data_temp * 1000.0f + 3000.0f);


                            }
                            this.last_data_num = num;
                        }

                    }


                }

                Console.WriteLine("DATA = " + last_text + " " + rc_chnanel[0].ToString() + " " + rc_chnanel[1].ToString() + " " + rc_chnanel[2].ToString() + " " + rc_chnanel[3].ToString() + " " + rc_chnanel[4].ToString() + " " + rc_chnanel[5].ToString() + " ");

                // Polls the clipboard about every 10 ms, forever. The thread has no exit path.
                Thread.Sleep(10);
            }


        }


        /// <summary>
        /// Returns null if the clipboard cannot be opened or holds no CF_TEXT. The clipboard is
        /// closed only after a successful open.
        /// </summary>
        string get_copyboard_data()
        {
            string clipboardText = null;
            if (ClipboardNativeMethods.OpenClipboard(new IntPtr(0)))
            {
                const uint CF_TEXT = 1;
                IntPtr hMem = ClipboardNativeMethods.GetClipboardData(CF_TEXT);
                if (hMem != IntPtr.Zero)
                {

                    clipboardText = Marshal.PtrToStringAuto(hMem);
                }
                ClipboardNativeMethods.CloseClipboard();
            }

            return clipboardText;
        }


    }
}
