/*
 * Drives the launcher's WPF window. It syncs config files and a license with C:\temp\SYDETIA,
 * lists .bin profiles and .bat launch scripts, and starts, embeds and kills the programs those
 * scripts name. A selected profile is fed byte by byte through coplink_data into the axis, pid and
 * single-value fields. Sliders and text boxes adjust those fields, and button_7_Copy_Click writes
 * them back as frames built by make_header and the frame builders. The constructor must resolve
 * the Wi-Fi address before binding the UDP socket the style buttons use, and must sync files
 * before the lists are read. Other handlers inspect network adapters, set a static address through
 * WMI, and copy per-platform files from KAC_ALL.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Diagnostics;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using Newtonsoft.Json; // 需要安装Newtonsoft.Json包
using Newtonsoft.Json.Linq;
using System.Management;
using System.Xml.Linq;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using System.Net.Http;
using System.Reflection;
using Microsoft.Win32;
using System.Linq.Expressions;




namespace Lunacher
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the first IPv4 address of an up wireless interface, or loopback when there is
        /// none. send_data_init binds the socket to this address and send_data also sends to it, so
        /// commands go from and to the same machine.
        /// </summary>
        public string ip_address;
        /// <summary>
        /// Each *_all value is what the boxes show and what a profile save writes. Its *_raw_all
        /// twin is written only when a profile frame is decoded, and it is the base the matching
        /// slider scales from. So a slider move starts again from the loaded value, not from the
        /// last edit.
        /// </summary>
        public float zhendong_rate_all = 0;
        public float zhendong_rate_raw_all = 0;
        public float bracket_elasticity_all = 0;
        public float bracket_elasticity_raw_all = 0;
        public float round_cehua_all = 0;
        public float round_cehua_raw_all = 0;
        public float centrifugal_force_all = 0;
        public float centrifugal_force_raw_all = 0;

        /// <summary>
        /// _winFormHost and _hostPanel are replaced on each EmbedApp call whose host name exists.
        /// _embededWindowHandle records the last window that was reparented.
        /// </summary>
        private System.Windows.Forms.Panel _hostPanel;
        private WindowsFormsHost _winFormHost;
        internal nint _embededWindowHandle;
        /// <summary>
        /// StartAndEmbedProcess works on whatever process is stored here, so it has to be assigned
        /// and started before that call.
        /// </summary>
        private Process _process;
        /// <summary>
        /// The socket is bound once in send_data_init and reused for every send. send_data does
        /// nothing while this is null.
        /// </summary>
        private UdpClient LocalclientForRemote;
        private IPEndPoint remotePoint_remote_openflay;

        /// <summary>
        /// Selects tableItem1 and prompts for a platform type when C:\temp\Device.ini is absent;
        /// otherwise it selects tableItem2. The file check runs on a pool thread and the selection
        /// is marshalled back to the dispatcher, so the UI thread is not blocked while the disk is
        /// checked. Device.ini is written by CopyKacFilesToCurrentDirectory, so choosing a platform
        /// once changes which tab is selected on later starts.
        /// </summary>
        public static async Task CheckDeviceIniAndUpdateUI(object tableItem1, object tableItem2, TabControl targetItemsControl)
        {
            string filePath = @"C:\temp\Device.ini";

            // 异步检查文件是否存在
            bool fileExists = await Task.Run(() => File.Exists(filePath));

            if (!fileExists)
            {
                // 文件不存在时操作（带空值检查）
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The prompt is shown even when UpdateUIWithTableItem skipped the selection
                    // because the control was hidden.
                    UpdateUIWithTableItem(tableItem1, targetItemsControl);
                    MessageBox.Show("还没选择平台类型，请在这个页面进行选择DOF6是六轴，DOFX_XXX就是几轴平台+多少W的电机功率数");
                });
            }
            else
            {
                // 文件存在时操作（带空值检查）
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    UpdateUIWithTableItem(tableItem2, targetItemsControl);
                });
            }
        }

        // 更新UI的统一方法（自动处理null检查）
        private static void UpdateUIWithTableItem(object tableItem, TabControl targetItemsControl)
        {
            try
            {
                // A selection requested while the control is still hidden is dropped, not deferred
                // until it becomes visible.
                if (targetItemsControl == null || !targetItemsControl.IsVisible)
                {
                    return; // 如果控件不可见，则不执行任何操作
                }

                // Any exception from this assignment is swallowed by the empty catch, so the
                // caller gets no failure signal.
                targetItemsControl.SelectedItem = tableItem;

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Walks interfaces in the order the OS reports them. It returns the first IPv4 unicast
        /// address of the first up wireless interface that has one. Null means none qualified,
        /// which the constructor turns into loopback.
        /// </summary>
        private string get_ip_wifi()
        {
            // 获取本机的所有网络接口
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                // 只处理WiFi接口
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && ni.OperationalStatus == OperationalStatus.Up)
                {
                    // 获取IP属性  
                    IPInterfaceProperties ipProps = ni.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                    {
                        // 检查是否为IPv4地址
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            Console.WriteLine("WIFI IP Address: " + ip.Address.ToString());
                            return ip.Address.ToString();
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Binds the UDP socket to ip_address on port 447. Binding throws a SocketException if that
        /// port is already taken on that address, and this runs inside the constructor.
        /// </summary>
        private void send_data_init()
        {
            // 远程端点设备信息 
            IPEndPoint local_remote_point = new IPEndPoint(IPAddress.Parse(ip_address), 447);
            LocalclientForRemote = new UdpClient(local_remote_point);
        }

        /// <summary>
        /// Sends push_data as one datagram from the bound port to port 512 on ip_address. The
        /// endpoint is rebuilt from the current ip_address on each call. Errors are written to the
        /// console and swallowed, so callers never learn that a send failed. Example: 'STYLE 1.4 0
        /// 0.5' is plain ASCII, so it goes out as 15 bytes.
        /// </summary>
        private void send_data(string push_data)
        {
            if (LocalclientForRemote != null)
            {
                remotePoint_remote_openflay = new IPEndPoint(IPAddress.Parse(ip_address), 512);
                try
                {
                    byte[] packet_data = Encoding.Default.GetBytes(push_data);
                    LocalclientForRemote.Send(packet_data, packet_data.Length, remotePoint_remote_openflay);
                }
                catch (SocketException ex) when (ex.ErrorCode == 10051)
                {
                    Console.WriteLine("远端链接已关闭或者无法到达。");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("发送UDP数据包时发生错误: " + ex.Message);
                }
            }
        }

        // 新增：自定义协议控制变量
        private coplink coplink_data = new coplink();
        /// <summary>
        /// Holds the names of .bat files whose names contain "默认". This same list instance is
        /// listBox's ItemsSource, so listBox.SelectedIndex indexes into it directly.
        /// </summary>
        private List<string> bat_list = new List<string>();
        /// <summary>
        /// pid keeps these three defaults until a cmd_id 3 frame is decoded. All three floats are
        /// written back on profile save.
        /// </summary>
        public float[] pid = { 2f, 0f, 0.5f };
        /// <summary>
        /// input_reverse takes nine raw bytes from a cmd_id 1 frame. input_gen takes nine floats
        /// from a cmd_id 2 frame, in the order ui_update shows them: ROLL, PITCH, YAW, HEIGHT,
        /// FSPEED, FACCEL, YSPEED, THROTLE, HSPEED. input_gen_raw keeps the decoded floats as the
        /// slider base.
        /// </summary>
        public byte[] input_reverse = new byte[9];
        public float[] input_gen = new float[9];
        public float[] input_gen_raw = new float[9];

        /// <summary>
        /// Reset at the start of each StartAndEmbedProcess call, and set by its polling thread once
        /// the target process reports a main window handle.
        /// </summary>
        private ManualResetEvent _eventDone = new ManualResetEvent(false);

        /// <summary>
        /// Reads the first four bytes as a float in the machine's byte order. The frame decoders
        /// always pass four-byte slices taken from the payload.
        /// </summary>
        private static float ToFloat(byte[] data)
        {
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Holds the lines of display_cfg_kac.txt in file order. set_cfg edits them in memory, and
        /// the SAVE_CFG_FILE handlers write them back to disk.
        /// </summary>
        private List<string> cfg_file_for_kac = new List<string>();
        /// <summary>
        /// Makes sure the SYDETIA folder and its License folder exist before the sync copies into
        /// them. Directory creation does nothing when the folder already exists.
        /// </summary>
        private void create_sydetia()
        {
            // Directory creation also makes any missing parents, so C:\temp exists after this
            // runs. CopyKacFilesToCurrentDirectory later writes Device.ini there and relies on
            // that.
            string saveFilePath = @"C://temp//SYDETIA";

            if (!Directory.Exists(saveFilePath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(saveFilePath);
                dirInfo.Create();
            }

            string license_path = @"C://temp//SYDETIA//License";
            if (!Directory.Exists(license_path))
            {
                DirectoryInfo dirInfo1 = new DirectoryInfo(license_path);
                dirInfo1.Create();
            }

        }


        /// <summary>
        /// Pushes the local config files, every .bin and .bat in the working directory, and the
        /// license to C:\temp\SYDETIA, overwriting what is there. Run this after the platform type
        /// changes so the stored copies follow the new KAC files.
        /// </summary>
        private void update_all_file()
        {
            string saveFilePath = @"C://temp//SYDETIA";
            string license_path = @"C://temp//SYDETIA//License";
            // Only the returned arrays are used here; the calls also rebind fileListView and
            // rebuild bat_list as a side effect. File names come from the executable folder while
            // sources are read from the working directory, so the copies need both to be the same
            // folder.
            FileInfo[] fileInfos = LoadFiles();
            FileInfo[] fileInfos1 = LoadBat();
            string 完整路径1 = saveFilePath + "//" + "display_cfg.txt";
            // File.Copy throws when a source file is missing and nothing here catches it. One
            // missing file therefore stops all the copies after it.
            File.Copy(Environment.CurrentDirectory + @"\display_cfg.txt", 完整路径1, true);
            string 完整路径2 = saveFilePath + "//" + "display_cfg_kac.txt";
            File.Copy(Environment.CurrentDirectory + @"\display_cfg_kac.txt", 完整路径2, true);

            // 遍历文件，判断是否存在，如果存在则复制，并覆盖
            for (int i = 0; i < fileInfos.Length; i++)
            {
                string 完整路径7 = saveFilePath + "//" + fileInfos[i].Name;
                File.Copy(Environment.CurrentDirectory + @"\" + fileInfos[i].Name, 完整路径7, true);
            }

            for (int i = 0; i < fileInfos1.Length; i++)
            {
                string 完整路径8 = saveFilePath + "//" + fileInfos1[i].Name;
                File.Copy(Environment.CurrentDirectory + @"\" + fileInfos1[i].Name, 完整路径8, true);
            }

            string 完整路径9 = license_path + "//" + "license.dat";
            File.Copy(Environment.CurrentDirectory + @"\License\license.dat", 完整路径9, true);

        }

        /// <summary>
        /// Syncs in both directions. The copy under C:\temp\SYDETIA wins when it exists; otherwise
        /// it is seeded from the copy in the working directory. The list and preview box are then
        /// loaded from the working-directory copy.
        /// </summary>
        private void judje_bin_file_exited()
        {
            string saveFilePath = @"C://temp//SYDETIA";
            string license_path = @"C://temp//SYDETIA//License";
            // These calls only refresh fileListView and bat_list; their return values are not used
            // in this method.
            LoadFiles();
            LoadBat();
            string 完整路径1 = saveFilePath + "//" + "display_cfg.txt";
            string 完整路径4 = Environment.CurrentDirectory + @"\display_cfg.txt";
            // Each file pair is settled the same way. A missing C:\temp copy is seeded from the
            // working directory; otherwise the C:\temp copy overwrites the working copy. Example:
            // after SAVE_CFG_FILE changes only the working copy, the next start replaces it with
            // the C:\temp copy.
            if (!File.Exists(完整路径1))
            {
                File.Copy(完整路径4, 完整路径1, true);
            }
            else
            {
                File.Copy(完整路径1, 完整路径4, true);
            }

            string 完整路径2 = saveFilePath + "//" + "display_cfg_kac.txt";
            string 完整路径5 = Environment.CurrentDirectory + @"\display_cfg_kac.txt";
            if (!File.Exists(完整路径2))
            {
                File.Copy(完整路径5, 完整路径2, true);
            }
            else
            {
                File.Copy(完整路径2, 完整路径5, true);
            }

            // Clearing first makes a repeated call rebuild the list instead of appending a second
            // copy of every line.
            cfg_file_for_kac.Clear();

            richTextBox1.Document.Blocks.Clear();

            // The working copy is read here because by this point it equals the C:\temp copy
            // whenever that one existed.
            StreamReader cfg_first = new StreamReader(完整路径5);

            string line;
            while ((line = cfg_first.ReadLine()) != null)
            {
                cfg_file_for_kac.Add(line);
                // Each line gets a trailing carriage return so the box shows one entry per line.
                // set_cfg redraws the box the same way.
                richTextBox1.AppendText(line + "\r");
            }
            cfg_first.Close();

            string 完整路径9 = license_path + "//" + "license.dat";
            string 完整路径10 = Environment.CurrentDirectory + @"\License\license.dat";
            if (!File.Exists(完整路径9))
            {
                File.Copy(完整路径10, 完整路径9, true);
            }
            else
            {
                File.Copy(完整路径9, 完整路径10, true);
            }

        }

        /// <summary>
        /// create_sydetia has to run first so the copies into C:\temp\SYDETIA and its License
        /// folder have a target.
        /// </summary>
        private void load_cfg_file_and_license()
        {
            create_sydetia();
            judje_bin_file_exited();

        }

        /// <summary>
        /// Replaces the value of every line whose text before the first colon equals key exactly,
        /// then redraws richTextBox1 from the whole list. Only memory changes until a SAVE_CFG_FILE
        /// button writes the list. Example: 'MotoCTR_P:20' with set_cfg("MotoCTR_P", "12") becomes
        /// 'MotoCTR_P:12'. A matched line is rebuilt from its first two parts only, so text after a
        /// second colon is dropped.
        /// </summary>
        private void set_cfg(string key, string value)
        {
            // 将 cfg_file 配置好的键值对，显示在 richTextBox1 里面
            richTextBox1.Document.Blocks.Clear();
            for (int i = 0; i < cfg_file_for_kac.Count; i++)
            {
                // 使用 Split 方法进行分割，指定 ":" 作为分割标记
                string[] parts = cfg_file_for_kac[i].Split(":");
                if (parts[0] == key)
                {
                    parts[1] = value;
                    cfg_file_for_kac[i] = parts[0] + ":" + parts[1];
                }
                richTextBox1.AppendText(cfg_file_for_kac[i] + "\r");
            }
        }
        /// <summary>
        /// Pushes input_gen and the four *_all values into their boxes using current-culture
        /// formatting. Each assignment can raise that box's TextChanged handler, which parses the
        /// same text back into the same field and calls ui_update again.
        /// </summary>
        private void ui_update()
        {
            ROLL.Text = input_gen[0].ToString();
            PITCH.Text = input_gen[1].ToString();
            YAW.Text = input_gen[2].ToString();
            HEIGHT.Text = input_gen[3].ToString();
            FSPEED.Text = input_gen[4].ToString();
            FACCEL.Text = input_gen[5].ToString();
            YSPEED.Text = input_gen[6].ToString();
            THROTLE.Text = input_gen[7].ToString();
            HSPEED.Text = input_gen[8].ToString();
            ZHENGDONG.Text = zhendong_rate_all.ToString();
            ZHENGDONG_TANXIN.Text = bracket_elasticity_all.ToString();
            ZHUANGXIANG_CEHUA.Text = round_cehua_all.ToString();
            CENTRI.Text = centrifugal_force_all.ToString();
        }

        /// <summary>
        /// Drains every byte that coplink_data has buffered and feeds them through its frame state
        /// machine one at a time. Each time a frame completes, its payload is decoded by command
        /// id, and the state is set back to idle so the next frame can start.
        /// </summary>
        private void cop_main()
        {
            UInt16 length;
            length = coplink_data.u16_get_can_read_length();
            while (length != 0)
            {
                // One byte is fed per pass, so a buffer holding several frames completes several
                // frames within this one call.
                coplink_data.cop_put_char_in(coplink_data.read_a_data());

                if (coplink_data.status == coplink_data.get_E_RECEIVE_DONE_status())
                {
                    // Every decode reads the payload from frame index 11, just after header bytes
                    // 0 to 10. The ids map as follows: 4 is zhendong_rate, 5 bracket_elasticity, 6
                    // centrifugal_force and 7 round_cehua, the same ids button_7_Copy_Click writes
                    // them with. Each sets both the shown value and its raw twin, so any slider
                    // scaling of that value is undone.
                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 7))
                    {
                        byte[] frame_u32 = new byte[] { coplink_data.frame[11], coplink_data.frame[12], coplink_data.frame[13], coplink_data.frame[14], };
                        round_cehua_all = (ToFloat(frame_u32));
                        round_cehua_raw_all = (ToFloat(frame_u32));
                    }
                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 6))
                    {
                        byte[] frame_u32 = new byte[] { coplink_data.frame[11], coplink_data.frame[12], coplink_data.frame[13], coplink_data.frame[14], };
                        centrifugal_force_all = (ToFloat(frame_u32));
                        centrifugal_force_raw_all = (ToFloat(frame_u32));
                    }
                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 5))
                    {
                        byte[] frame_u32 = new byte[] { coplink_data.frame[11], coplink_data.frame[12], coplink_data.frame[13], coplink_data.frame[14], };
                        bracket_elasticity_all = (ToFloat(frame_u32));
                        bracket_elasticity_raw_all = (ToFloat(frame_u32));
                    }
                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 4))
                    {
                        byte[] frame_u32 = new byte[] { coplink_data.frame[11], coplink_data.frame[12], coplink_data.frame[13], coplink_data.frame[14], };
                        zhendong_rate_all = (ToFloat(frame_u32));
                        zhendong_rate_raw_all = (ToFloat(frame_u32));
                    }

                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 3))
                    {
                        // Three consecutive floats at offsets 11, 15 and 19 fill pid in order.
                        byte[] frame_pid1 = new byte[] { coplink_data.frame[11], coplink_data.frame[12], coplink_data.frame[13], coplink_data.frame[14], };
                        byte[] frame_pid2 = new byte[] { coplink_data.frame[15], coplink_data.frame[16], coplink_data.frame[17], coplink_data.frame[18], };
                        byte[] frame_pid3 = new byte[] { coplink_data.frame[19], coplink_data.frame[20], coplink_data.frame[21], coplink_data.frame[22], };
                        pid[0] = (ToFloat(frame_pid1));
                        pid[1] = (ToFloat(frame_pid2));
                        pid[2] = (ToFloat(frame_pid3));
                    }
                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 1))
                    {
                        // Nine single bytes, at offsets 11 to 19, are copied as they are.
                        for (int i = 0; i < 9; i++)
                        {
                            input_reverse[i] = coplink_data.frame[11 + i];
                        }
                    }

                    if ((coplink_data.get_cmd_set() == 0) && (coplink_data.get_cmd_id() == 2))
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            // Float i starts at offset 11 + 4i. For i = 8 that is bytes 43 to 46,
                            // so this frame carries a 36-byte payload.
                            byte[] frame = new byte[] { coplink_data.frame[11 + 0 + 4 * i], coplink_data.frame[12 + 0 + 4 * i], coplink_data.frame[13 + 0 + 4 * i], coplink_data.frame[14 + 0 + 4 * i], };
                            input_gen[i] = (ToFloat(frame));
                            input_gen_raw[i] = input_gen[i];
                        }
                    }



                    // Frames with any other command set or id fall through every branch and are
                    // only reset here, so their content has no effect.
                    coplink_data.status = coplink_data.get_E_IDEL_status();
                }

                length = coplink_data.u16_get_can_read_length();
            }
        }

        public MainWindow()
        {
            InitializeComponent();

            // The address must be known before send_data_init binds the socket to it.
            ip_address = get_ip_wifi();
            if (ip_address == null)
            {
                MessageBox.Show("本计算机没有连接WIFI，只能使用本地模式");
                ip_address = "127.0.0.1";
            }

            send_data_init();
            load_cfg_file_and_license();

            // Rebinds fileListView a second time; load_cfg_file_and_license has already done this
            // through judje_bin_file_exited.
            LoadFiles();

            //左侧背景图片初始化
            time_init();

            // 读数据到listbox
            listbox_init();
            // The call is not awaited. The catch sees only exceptions raised before its first
            // await, and the tab selection happens later on the dispatcher.
            try
            {
                //首次加载控制项
                CheckDeviceIniAndUpdateUI(select_device, BatList, tabControl);
            }
            catch
            {
                MessageBox.Show("启动器启动失败");
            }



        }

        /// <summary>
        /// Appends one line to the log box and scrolls so the newest entry stays visible. The IP
        /// tools report all their progress through this method.
        /// </summary>
        private void set_data(string data)
        {
            richTextBox.AppendText(data + "\r"); // 将数据追加到RichTextBox中  
            richTextBox.ScrollToEnd(); // 滚动到末尾
        }
        /// <summary>
        /// Uses WMI to find the first adapter configuration that lists current among its addresses.
        /// It gives that adapter the fixed static address, mask and gateway below, then returns.
        /// Every address examined before the match is logged. If no adapter lists current, nothing
        /// changes and only the log lines appear.
        /// </summary>
        private void set_ip_address(string current)
        {
            // 定义新的IP地址、子网掩码和网关
            string newIPAddress = "192.168.191.180";
            string subnetMask = "255.255.255.0";
            string gateway = "192.168.191.1";

            // 获取网络配置
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                // IPADDRESS can be null for configurations that have no address bound; those
                // entries are skipped.
                string[] ipAddresses = (string[])objMO["IPADDRESS"];

                if (ipAddresses != null)
                {
                    // 遍历IP地址数组
                    foreach (string ip in ipAddresses)
                    {
                        set_data("修改前的IP address = " + ip);
                        // 判断网口IP是否是当前的IP
                        if (ip == current)
                        {
                            try
                            {
                                // EnableStatic and SetGateways take arrays even for a single
                                // value, which is why one-element arrays are built below.
                                ManagementBaseObject setIP = objMO.GetMethodParameters("EnableStatic");
                                ManagementBaseObject newGateway = objMO.GetMethodParameters("SetGateways");

                                // 设置IP地址和子网掩码
                                setIP["IPAddress"] = new string[] { newIPAddress };
                                setIP["SubnetMask"] = new string[] { subnetMask };
                                objMO.InvokeMethod("EnableStatic", setIP, null);

                                // 设置网关
                                newGateway["DefaultIPGateway"] = new string[] { gateway };
                                newGateway["GatewayCostMetric"] = new int[] { 1 };
                                objMO.InvokeMethod("SetGateways", newGateway, null);

                                set_data("IP地址和网关设置成功！");
                                set_data("修改后的IP是！" + newIPAddress);

                                // Both paths return after the first match, so at most one adapter
                                // is changed per call, even if another also lists current.
                                return;
                            }
                            catch (Exception ex)
                            {
                                set_data("设置IP地址或网关时出错: " + ex.Message);
                                return; // 一旦过程出错也直接终止函数
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes a fixed exit_kill list of process names into the JSON file, starting from an
        /// empty object when the file does not exist. The merge with Replace swaps out any existing
        /// exit_kill array instead of appending to it, so repeated calls leave one copy of the
        /// list. Other top-level keys are kept. Failures are logged to the console and not
        /// rethrown.
        /// </summary>
        public static void AddExitKillList(string filePath)
        {
            // 创建要添加的新对象
            JObject exitKillObject = new JObject
            {
                ["exit_kill"] = JToken.FromObject(new List<string>
                {
                    "EasyWebSvr.exe",
                    "SIXSTICKPRO.exe",
                    "CHAIR.exe",
                    "AudioVisualizer.exe",
                    "SharedMemoryExample.exe",
                    "F4_DEMO.exe",
                    "ETS_SERVER.exe",
                    "RBR_TELEMETRY.exe",
                    "GT7TEST.exe",
                    "COMMON.exe"
                })
            };

            try
            {
                // 读取JSON文件
                JObject jsonData;
                if (File.Exists(filePath))
                {
                    jsonData = JObject.Parse(File.ReadAllText(filePath));
                }
                else
                {
                    jsonData = new JObject();
                }

                // 合并对象，已存在的数组被替换
                jsonData.Merge(exitKillObject, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace
                });

                // 保存修改后的JSON数据
                string resultJson = jsonData.ToString(Newtonsoft.Json.Formatting.Indented);
                // The whole file is rewritten in indented form, so any earlier formatting of the
                // file is not kept.
                File.WriteAllText(filePath, resultJson);

                Console.WriteLine("成功将 exit_kill 对象添加到 " + filePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("操作失败: " + ex.Message);
            }
        }

        public void SetIPAddress(string ipaddress)
        {
            set_ip_address(ipaddress);
        }

        /// <summary>
        /// LoadBat must run first, because the list it fills is both the ListBox source and the
        /// input to the JSON conversion. AddExitKillList runs after the conversion, so its
        /// exit_kill array replaces any array already stored under that key.
        /// </summary>
        private void listbox_init()
        {
            // 读数据到listbox
            LoadBat();

            // The ListBox holds this very List instance, and later LoadBat calls clear and refill
            // it in place.
            listBox.ItemsSource = bat_list;

            // 解析bat文件并检查 exit_kill_
            BatToJsonConverter.ConvertBatListToJson(bat_list, @"output\script_config.json");

            // 读取json数据
            AddExitKillList(@"output\script_config.json");

            // 启用预览鼠标左键按下和松开事件
            listBox.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(ListBoxItem_PreviewMouseLeftButtonUp), true);
        }

        /// <summary>
        /// This handler was registered with handledEventsToo set to true, so it runs even after
        /// another element has marked the mouse-up as handled.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The message appears only when the element under the pointer is the ListBoxItem
            // itself, not an element inside its template.
            if (e.OriginalSource is ListBoxItem item)
            {
                string itemText = (string)item.Content;
                MessageBox.Show($"You clicked on {itemText}");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Button Clicked sender" + e.ToString());
        }

        /// <summary>
        /// The DispatcherTimer drives the background. time_tick counts 100 ms ticks, back_index
        /// picks the next idle image, and Game_index_time counts the remaining profile-image swaps.
        /// </summary>
        DispatcherTimer timer1 = null;
        int back_index = 0;
        int Game_index_time = 0;
        int time_tick = 0;
        /// <summary>
        /// Counts CheckIP_Click calls; its parity decides which snapshot, nis_first or nis_last,
        /// the next click overwrites. nis always points at the most recent snapshot, and listBox1
        /// and SETIP_Click both follow its order.
        /// </summary>
        int get_ip_num = 0;
        NetworkInterface[] nis;
        NetworkInterface[] nis_first;
        NetworkInterface[] nis_last;
        string name_network;
        string name_ipaddress;
        /// <summary>
        /// Receives the listed IPv4 addresses in listBox1 row order, with room for 100 entries.
        /// </summary>
        string[] name_ipaddress_arry = new string[100];
        int change_ip_num = 0;

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so timer_Tick can change Grid1 directly
        /// without marshalling.
        /// </summary>
        void time_init()
        {
            timer1 = new DispatcherTimer();//实例化
            timer1.Interval = new TimeSpan(0, 0, 0, 0, 100);//ms等于1/1000秒， 0，0，0 天，小时，分钟，秒
            timer1.Start();//使能计时器

            timer1.Tick += new System.EventHandler(timer_Tick);


        }
        /// <summary>
        /// Swaps the background every 20 ticks, about 2 s. While idle it cycles B1 to B4:
        /// back_index 3 loads B4.jpg and wraps to 0. Otherwise it shows G{Game_index}.png and
        /// counts Game_index_time down. get_game_index sets that to 3 and time_tick to 20, so the
        /// image appears on the next tick and is reloaded after about 2 s and 4 s. The third load
        /// hands back to the idle cycle, whose next image comes about 2 s later.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            time_tick++;
            if (Game_index == -1)
            {
                if (time_tick >= 20)
                {
                    string image_path = System.AppDomain.CurrentDomain.BaseDirectory + @"//LUNACH_SRC//" + "B" + (back_index + 1).ToString() + ".jpg";
                    // 设置背景图片
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(image_path));
                    Grid1.Background = brush;
                    time_tick = 0;
                    back_index++;
                    if (back_index == 4)
                    {
                        back_index = 0;
                    }
                }
            }
            else
            {
                if (time_tick >= 20)
                {
                    string image_path = System.AppDomain.CurrentDomain.BaseDirectory + @"//LUNACH_SRC//" + "G" + Game_index.ToString() + ".png";
                    // 设置背景图片
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(image_path));
                    Grid1.Background = brush;
                    time_tick = 0;
                    Game_index_time--;
                    if (Game_index_time <= 0)
                    {
                        Game_index_time = 0;
                        Game_index = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Game_index is -1 while idle. Game_img_index keeps the last value get_game_index chose
        /// even after Game_index returns to -1, and show_usb_error_windows uses it to pick its
        /// picture.
        /// </summary>
        private int Game_index = -1;
        private int Game_img_index = -1;
        /// <summary>
        /// Loads a whole profile file into coplink_data's buffer and decodes it at once through
        /// cop_main, updating the raw and shown fields for each frame found. Only IOException is
        /// caught, and FileNotFoundException is one, so a missing file leaves every value
        /// unchanged. Callers call ui_update afterwards to show the results.
        /// </summary>
        public void load_desk_info_file(string desk_info_file_path)
        {
            try
            {
                BinaryReader reader = new BinaryReader(new FileStream(desk_info_file_path, FileMode.Open));
                long bytes = reader.BaseStream.Length;


                coplink_data.write_a_arry(reader.ReadBytes((int)bytes), (int)(bytes));
                cop_main();

                reader.Close();

            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Returns the first line of a file in the working directory; here that is a .bat command
        /// line. A missing file gives null through the catch, and an empty file gives null from
        /// ReadLine. Callers put the result straight into BAT_VALUE.Text.
        /// </summary>
        public string load_Game_info_file(string desk_info_file_path)
        {
            try
            {
                StreamReader fp = new StreamReader(new FileStream(Environment.CurrentDirectory + "\\" + desk_info_file_path, FileMode.Open));
                string line = fp.ReadLine()!;
                fp.Close();
                return line;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the top-level *.bin files of the executable folder, binds them to fileListView and
        /// returns them. Only update_all_file uses the returned array; the other callers want the
        /// rebinding.
        /// </summary>
        private FileInfo[] LoadFiles()
        {
            // 获取当前目录
            DirectoryInfo directoryInfo = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);

            // 调用GetFiles方法获取指定扩展名的所有文件
            FileInfo[] fileInfos = directoryInfo.GetFiles("*.bin", SearchOption.TopDirectoryOnly);

            fileListView.ItemsSource = fileInfos;

            return fileInfos;
        }

        /// <summary>
        /// Rebuilds bat_list with only the names containing "默认", but returns every *.bat file
        /// found, and update_all_file copies all of those.
        /// </summary>
        private FileInfo[] LoadBat()
        {
            bat_list.Clear();
            DirectoryInfo directoryInfo = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);

            // 调用GetFiles方法获取指定扩展名的所有文件
            FileInfo[] fileInfos = directoryInfo.GetFiles("*.bat", SearchOption.TopDirectoryOnly);

            for (int i = 0; i < fileInfos.Length; i++)
            {
                if (fileInfos[i].Name.Contains("默认"))
                {
                    bat_list.Add(fileInfos[i].Name);
                }
            }
            return fileInfos;
        }

        private string file_name;
        /// <summary>
        /// Remembers the chosen name for button_7_Copy_Click, then loads that file from the working
        /// directory. The list was filled from the executable folder, so both paths name the same
        /// file only when the two folders are the same.
        /// </summary>
        private void fileListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FileInfo selectedFile = fileListView.SelectedItem as FileInfo;
            if (selectedFile != null)
            {
                // 获取选中的文件名
                file_name = selectedFile.Name;
                string 完整路径 = System.Environment.CurrentDirectory + "\\" + selectedFile.Name;
                load_desk_info_file(完整路径);
                ui_update();
            }
        }

        /// <summary>
        /// Each launcher button starts one .bat through the shell, minimized. With UseShellExecute
        /// set to true the redirect flags have to stay false, as they are here. Process.Start
        /// returns once the process has started and does not wait for it.
        /// </summary>
        private void button_1_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用X-PLANE.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_2_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用DCS_WORLD.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_3_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用地平线参数.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        /// <summary>
        /// Starts the same .bat as button_1, button_5 and button_5_cpoy.
        /// </summary>
        private void button_4_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用X-PLANE.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_5_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用X-PLANE.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_5_cpoy_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用X-PLANE.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }
        private void button_6_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用全屏识别.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_7_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"默认使用无人机高级配置视角不动.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        private void button_1_MouseEnter(object sender, MouseEventArgs e)
        {
            MessageBox.Show("Mouse entered the button!");
        }

        /// <summary>
        /// Scales the loaded ROLL value by 1 + slider/10, always starting from input_gen_raw, so
        /// repeated moves do not compound. Example: raw 2.0 with the slider at 5 gives 2.0 + 2.0 ×
        /// 0.5 = 3.0, and at 0 it gives 2.0 back. A value typed into the box is replaced by the
        /// next slider move. The other slider handlers apply the same rule to indexes 1 to 8 and to
        /// the four single values.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 0;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 1;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 2;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy1.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 3;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy2.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 4;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy3.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 5;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy4.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 6;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy5.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 7;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy6.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy7_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int ii = 8;
            input_gen[ii] = input_gen_raw[ii] + ((input_gen_raw[ii]) * ((float)slider_Copy7.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy8_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            zhendong_rate_all = zhendong_rate_raw_all + ((zhendong_rate_raw_all) * ((float)slider_Copy8.Value / 10.0f));
            ui_update();
        }
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// On hover, the item's DataContext, a .bat file name, picks the profile background, and
        /// the .bat's first line goes into BAT_VALUE. Value_1 to Value_15 are then filled from that
        /// line. Name box textBoxN is compared with each space-separated token, and on a match the
        /// token after it goes into Value_N. The sender is expected to be a TextBlock from the item
        /// template.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock clickedItem = sender as TextBlock;
            get_game_index(clickedItem!.DataContext.ToString()!);
            textBox.Text = clickedItem.Text;
            BAT_VALUE.Text = load_Game_info_file(clickedItem!.DataContext.ToString()!);

            TextBox[] tb = { textBox1, textBox2, textBox3, textBox4, textBox5, textBox6, textBox7, textBox8, textBox9, textBox10, textBox11, textBox12, textBox13, textBox14, textBox15 };
            TextBox[] tb_rec = { Value_1, Value_2, Value_3, Value_4, Value_5, Value_6, Value_7, Value_8, Value_9, Value_10, Value_11, Value_12, Value_13, Value_14, Value_15 };
            // Example: with the line 'APP.exe -NEED_VOICED_RUN 1' and textBox3 holding
            // '-NEED_VOICED_RUN', Value_3 becomes '1'. When several tokens contain the same name,
            // the last matching token wins.
            string[] batch_split = BAT_VALUE.Text.Split(" ");
            // 先清空显示列表
            for (int t = 0; t < tb.Length; t++)
            {
                tb_rec[t].Text = "";
            }

            // 检查 字典中有的数据并进行更新
            // The final token has no value after it, so it is not matched.
            for (int i = 0; i < batch_split.Length - 1; i++)
            {
                for (int t = 0; t < tb.Length; t++)
                {
                    // Contains matches on substrings; an empty name box names nothing.
                    if (tb[t].Text != "" && batch_split[i].Contains(tb[t].Text))
                    {
                        tb_rec[t].Text = batch_split[i + 1];
                    }
                }
            }
        }
        private void listBox_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Maps a .bat name to a background image number n, shown as G{n}.png, by substring tests.
        /// The tests are independent, so when a name matches several of them the last matching test
        /// wins: a name containing both FPV and 无人机 ends at 14. Each match sets time_tick to 20 so
        /// the image shows on the next tick, and allows three swaps before the idle cycle resumes.
        /// A name that matches nothing leaves all four fields unchanged.
        /// </summary>
        private void get_game_index(string name)
        {
            if (name.Contains("DCS_WORLD"))
            {
                time_tick = 20;
                Game_index = 17;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("X-PLANE"))
            {
                time_tick = 20;
                Game_index = 2;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("尘埃参数"))
            {
                time_tick = 20;
                Game_index = 7;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("地平线参数"))
            {
                time_tick = 20;
                Game_index = 10;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("神力科莎"))
            {
                time_tick = 20;
                Game_index = 1;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("FLYPT参数"))
            {
                time_tick = 20;
                Game_index = 22;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("SIMTOOLS参数"))
            {
                time_tick = 20;
                Game_index = 24;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("SRS参数"))
            {
                time_tick = 20;
                Game_index = 23;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("esoft_unity"))
            {
                time_tick = 20;
                Game_index = 15;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("全屏识别"))
            {
                time_tick = 20;
                Game_index = 19;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("FPV"))
            {
                time_tick = 20;
                Game_index = 19;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("观影"))
            {
                time_tick = 20;
                Game_index = 25;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("无人机"))
            {
                time_tick = 20;
                Game_index = 14;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }

            if (name.Contains("遥控车"))
            {
                time_tick = 20;
                Game_index = 26;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("EAWRC"))
            {
                time_tick = 20;
                Game_index = 27;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("BEAMNG"))
            {
                time_tick = 20;
                Game_index = 28;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("WRCG"))
            {
                time_tick = 20;
                Game_index = 29;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("WARTHUNDER"))
            {
                time_tick = 20;
                Game_index = 30;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("MSFS"))
            {
                time_tick = 20;
                Game_index = 31;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
            if (name.Contains("F4BMS"))
            {
                time_tick = 20;
                Game_index = 32;
                Game_index_time = 3;
                Game_img_index = Game_index;
            }
        }

        /// <summary>
        /// Starts KILLALL.bat and returns without waiting for it. The launch loop in
        /// listBox_MouseDoubleClick calls this repeatedly and polls the process list between calls.
        /// KILLSIXSTICKPRO_Click runs the same script.
        /// </summary>
        private void kill_sixstick_function()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"KILLALL.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }



        private void KILLSIXSTICKPRO_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Environment.CurrentDirectory + "\\" + @"KILLALL.bat",
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
            };

            // 启动进程
            Process.Start(startInfo);
        }

        /// <summary>
        /// The new file holds placeholder text, not the frames that button_7_Copy_Click writes. The
        /// list is refreshed from the executable folder, so a file saved in another folder does not
        /// appear in it.
        /// </summary>
        private void button_7_Copy1_Click(object sender, RoutedEventArgs e)
        {
            // 弹出对话框让用户创建并命名名称
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text files (*.bin)|*.bin";
            saveFileDialog.FilterIndex = 1;

            if (saveFileDialog.ShowDialog() == true)
            {
                // 创建文件
                File.WriteAllText(saveFileDialog.FileName, "File content here.");
                MessageBox.Show("File created successfully.");
                LoadFiles();
            }
        }

        /// <summary>
        /// Builds the fixed header. Byte 0 is coplink's magic word and bytes 1 to 4 hold the total
        /// frame length, header and checksum included, low byte first. Bytes 5 to 8 are fixed, and
        /// bytes 9 and 10 are the command set and id that cop_main tests. Example: a length of 300
        /// is stored as 0x2C, 0x01, 0, 0. PACKET_HEADER_SIZE has to be at least 11, since indexes
        /// up to 10 are written.
        /// </summary>
        private byte[] make_header(int length, byte cmd_set, byte cmd_id)
        {
            byte[] header = new byte[coplink.PACKET_HEADER_SIZE];
            header[0] = coplink.HEADER_MAGIC_WORD;
            header[1] = (byte)(length & 0xff);
            header[2] = (byte)((length >> 8) & 0xff);
            header[3] = (byte)((length >> 16) & 0xff);
            header[4] = (byte)((length >> 24) & 0xff);
            header[5] = 0;
            header[6] = 0;
            header[7] = 10;
            header[8] = 0;
            header[9] = cmd_set;
            header[10] = cmd_id;

            return header;
        }

        /// <summary>
        /// Lays out the header, then the payload, then a two-byte checksum, low byte first, that
        /// sums every byte before it. sum is a short and wraps in the default unchecked context, so
        /// the two bytes hold the byte total modulo 65536. Example: if the preceding bytes add up
        /// to 300, the tail is 0x2C, 0x01.
        /// </summary>
        private byte[] make_a_frame_reverse(byte[] input_reverse)
        {
            int length = coplink.PACKET_HEADER_SIZE + input_reverse.Length + 2;
            byte[] frame = new byte[length];

            make_header(length, 0x00, 1).CopyTo(frame, 0);
            input_reverse.CopyTo(frame, coplink.PACKET_HEADER_SIZE);
            short sum = 0x00;
            for (int i = 0; i < (length - 2); i++)
            {
                sum += frame[i];
            }
            frame[length - 2] = (byte)(sum & 0xff);
            frame[length - 1] = (byte)((sum >> 8) & 0xff);

            return frame;

        }

        /// <summary>
        /// Each float becomes its four machine-order bytes at offset 4i, the layout cop_main
        /// decodes for cmd_id 2; nine floats make a 36-byte payload.
        /// </summary>
        private byte[] make_a_frame_gen(float[] input_gen)
        {
            int length = coplink.PACKET_HEADER_SIZE + 4 * (input_gen.Length) + 2;
            byte[] frame = new byte[length];
            byte[] value = new byte[4 * (input_gen.Length)];
            for (int i = 0; i < input_gen.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(input_gen[i]), 0, value, 4 * i, 4);
            }

            make_header(length, 0x00, 2).CopyTo(frame, 0);
            value.CopyTo(frame, coplink.PACKET_HEADER_SIZE);
            short sum = 0x00;
            for (int i = 0; i < (length - 2); i++)
            {
                sum += frame[i];
            }
            frame[length - 2] = (byte)(sum & 0xff);
            frame[length - 1] = (byte)((sum >> 8) & 0xff);

            return frame;

        }

        /// <summary>
        /// Same layout as make_a_frame_gen, under cmd_id 3; pid's three floats make a 12-byte
        /// payload.
        /// </summary>
        private byte[] make_a_frame_pid(float[] input_pid)
        {
            int length = coplink.PACKET_HEADER_SIZE + 4 * (input_pid.Length) + 2;
            byte[] frame = new byte[length];
            byte[] value = new byte[4 * (input_pid.Length)];
            for (int i = 0; i < input_pid.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(input_pid[i]), 0, value, 4 * i, 4);
            }

            make_header(length, 0x00, 3).CopyTo(frame, 0);
            value.CopyTo(frame, coplink.PACKET_HEADER_SIZE);
            short sum = 0x00;
            for (int i = 0; i < (length - 2); i++)
            {
                sum += frame[i];
            }
            frame[length - 2] = (byte)(sum & 0xff);
            frame[length - 1] = (byte)((sum >> 8) & 0xff);

            return frame;

        }

        /// <summary>
        /// Produces the same bytes as make_a_frame_rate called with cmd_id 4.
        /// </summary>
        private byte[] make_a_frame_zhendon_rate(float input_value)
        {
            int length = coplink.PACKET_HEADER_SIZE + 4 + 2;
            byte[] frame = new byte[length];
            byte[] value = new byte[4];
            Array.Copy(BitConverter.GetBytes(input_value), 0, value, 0, 4);

            make_header(length, 0x00, 4).CopyTo(frame, 0);
            value.CopyTo(frame, coplink.PACKET_HEADER_SIZE);
            short sum = 0x00;
            for (int i = 0; i < (length - 2); i++)
            {
                sum += frame[i];
            }
            frame[length - 2] = (byte)(sum & 0xff);
            frame[length - 1] = (byte)((sum >> 8) & 0xff);

            return frame;

        }

        /// <summary>
        /// Builds a one-float frame under the given id. button_7_Copy_Click passes 5, 6 and 7,
        /// matching the ids cop_main decodes.
        /// </summary>
        private byte[] make_a_frame_rate(float input_value, byte cmd_id)
        {
            int length = coplink.PACKET_HEADER_SIZE + 4 + 2;
            byte[] frame = new byte[length];
            byte[] value = new byte[4];
            Array.Copy(BitConverter.GetBytes(input_value), 0, value, 0, 4);

            make_header(length, 0x00, cmd_id).CopyTo(frame, 0);
            value.CopyTo(frame, coplink.PACKET_HEADER_SIZE);
            short sum = 0x00;
            for (int i = 0; i < (length - 2); i++)
            {
                sum += frame[i];
            }
            frame[length - 2] = (byte)(sum & 0xff);
            frame[length - 1] = (byte)((sum >> 8) & 0xff);

            return frame;

        }
        /// <summary>
        /// Rewrites the selected profile from scratch, since FileMode.Create truncates it, as seven
        /// frames: reverse, axes, pid, then ids 4 to 7. It saves input_gen and the shown *_all
        /// values, not the raw ones, so slider and text edits are what get stored. Reloading the
        /// file puts them into the raw fields as well.
        /// </summary>
        private void button_7_Copy_Click(object sender, RoutedEventArgs e)
        {
            // file_name is set only when a profile is selected in fileListView.
            if (string.IsNullOrEmpty(file_name))
            {
                MessageBox.Show("请先选择一个配置文件");
                return;
            }
            BinaryWriter writer = new BinaryWriter(new FileStream(Environment.CurrentDirectory + "\\" + file_name, FileMode.Create));
            // Each count is the payload length plus 13, which covers header bytes 0 to 10 and the
            // two checksum bytes.
            writer.Write(make_a_frame_reverse(input_reverse), 0, input_reverse.Length + 13);
            writer.Write(make_a_frame_gen(input_gen), 0, input_gen.Length * 4 + 13);
            writer.Write(make_a_frame_pid(pid), 0, pid.Length * 4 + 13);
            writer.Write(make_a_frame_zhendon_rate(zhendong_rate_all), 0, 4 + 13);
            writer.Write(make_a_frame_rate(bracket_elasticity_all, 5), 0, 4 + 13);
            writer.Write(make_a_frame_rate(centrifugal_force_all, 6), 0, 4 + 13);
            writer.Write(make_a_frame_rate(round_cehua_all, 7), 0, 4 + 13);
            writer.Close();
            MessageBox.Show("Save File successfully.");
            LoadFiles();
        }

        private void slider_Copy9_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            bracket_elasticity_all = bracket_elasticity_raw_all + ((bracket_elasticity_raw_all) * ((float)slider_Copy9.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy10_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            round_cehua_all = round_cehua_raw_all + ((round_cehua_raw_all) * ((float)slider_Copy10.Value / 10.0f));
            ui_update();
        }

        private void slider_Copy11_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            centrifugal_force_all = centrifugal_force_raw_all + ((centrifugal_force_raw_all) * ((float)slider_Copy11.Value / 10.0f));
            ui_update();
        }

        private void ROLL_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 0;
            // Empty or non-numeric text, such as while the user is clearing the box, keeps the
            // last value. The value is parsed with the current culture.
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void PITCH_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 1;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void YAW_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 2;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void HEIGHT_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 3;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void FSPEED_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 4;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void FACCEL_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 5;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void YSPEED_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 6;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void THROTLE_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 7;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        private void HSPEED_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int ii = 8;
            if (float.TryParse(textBox.Text, out float value)) input_gen[ii] = value;
            ui_update();
        }

        /// <summary>
        /// The four single-value boxes follow the same parsing rule as the axis boxes. None of them
        /// touches a *_raw field, so the next slider move on that value replaces the typed number.
        /// </summary>
        private void ZHENGDONG_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (float.TryParse(textBox.Text, out float value)) zhendong_rate_all = value;
            ui_update();
        }

        private void ZHENGDONG_TANXIN_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (float.TryParse(textBox.Text, out float value)) bracket_elasticity_all = value;
            ui_update();
        }

        private void ZHUANGXIANG_CEHUA_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (float.TryParse(textBox.Text, out float value)) round_cehua_all = value;
            ui_update();
        }

        private void CENTRI_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (float.TryParse(textBox.Text, out float value)) centrifugal_force_all = value;
            ui_update();
        }



        /// <summary>
        /// The new file holds placeholder text. LoadBat keeps only names containing "默认", so a file
        /// named without it stays out of bat_list.
        /// </summary>
        private void SAVE_START_BAT_Click(object sender, RoutedEventArgs e)
        {
            // 弹出对话框让用户创建并命名名称
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text files (*.bat)|*.bat";
            saveFileDialog.FilterIndex = 1;

            if (saveFileDialog.ShowDialog() == true)
            {
                // 创建文件
                File.WriteAllText(saveFileDialog.FileName, "File content here.");
                MessageBox.Show("File created successfully.");
                LoadBat();
            }
        }

        /// <summary>
        /// Looks up the host named PART_Host{windows_index}, gives it a fresh WinForms Panel, and
        /// makes the process's main window a child of that panel through SetParent. It retries up
        /// to 50 times, 10 ms apart, which is about half a second, and blocks the calling thread
        /// while it does. A nonzero return counts as success. If no host has that name, the panel
        /// from an earlier call is used.
        /// </summary>
        private bool EmbedApp(Process process, int windows_index)
        {
            _winFormHost = FindName("PART_Host" + windows_index.ToString()) as WindowsFormsHost;
            if (_winFormHost != null)
            {
                _hostPanel = new System.Windows.Forms.Panel();
                _winFormHost.Child = _hostPanel;
            }
            bool result = false;
            nint childHandle = process.MainWindowHandle;
            nint parentHandle = _hostPanel.Handle;
            if (childHandle != 0 && parentHandle != 0)
            {
                for (int i = 0; !result && i < 50; i++)
                {
                    result = Win32Api.SetParent(childHandle, parentHandle) != 0;
                    Thread.Sleep(10);
                }
            }
            if (result)
                _embededWindowHandle = process.MainWindowHandle;
            return result;
        }
        /// <summary>
        /// _process must already be started. WaitForInputIdle blocks until the process is idle. A
        /// background thread then polls for a main window handle and signals _eventDone, and the
        /// wait gives up after 10 s and returns false. If the window appears but cannot be
        /// reparented, the process is killed.
        /// </summary>
        public bool StartAndEmbedProcess(int windows_index)
        {
            bool success = false;
            // Resetting first keeps a signal left over from an earlier call from satisfying this
            // wait.
            _eventDone.Reset();
            if (_process == null)
                return false;
            _process.WaitForInputIdle();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    if (_process.MainWindowHandle != 0)
                    {
                        _eventDone.Set();
                        break;
                    }
                    Thread.Sleep(10);
                }
            });
            thread.Start();
            if (_eventDone.WaitOne(10000))
            {
                success = EmbedApp(_process, windows_index);
                if (!success)
                    CloseApp(_process);
            }
            return success;
        }

        /// <summary>
        /// Kills the process only while it is still running; for a null or exited process it does
        /// nothing.
        /// </summary>
        private void CloseApp(Process process)
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }


        /// <summary>
        /// Counts running processes whose name contains processName as a case-sensitive substring,
        /// so longer names that include it also count. A result of 0 means none match.
        /// </summary>
        public static int IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcesses();
            var items = from item in processes where item.ProcessName.Contains(processName) select item;
            return items.Count();
        }

        /// <summary>
        /// The picture is G{Game_img_index}.png, from the last profile hovered; before any hover
        /// that is G-1.png.
        /// </summary>
        private void show_usb_error_windows(string title, string content)
        {
            // 检查消息是否为空
            if (string.IsNullOrEmpty(content))
            {
                MessageBox.Show("内容不能为空");
                return;
            }

            // 直接调用封装的方法并传递参数
            AlertForm.ShowWay showway = AlertForm.ShowWay.Fade;
            int fontsize = 100;
            int GuangHuanRoundRadius = 20000; // 发光圈弧度
            int popupwidth = 800;
            int alterformpathiconsize_width = 400;
            int alterformpathiconsize_height = 200;


            AlertForm notice = new AlertForm();
            string file_direction = System.AppDomain.CurrentDomain.BaseDirectory + @"//LUNACH_SRC//" + "G" + Game_img_index.ToString() + ".png";
            notice.picture_path = file_direction;
            //通知
            notice.Show(content, title, showway, alterformpathiconsize_width, alterformpathiconsize_height, fontsize, GuangHuanRoundRadius, popupwidth);
        }


        /// <summary>
        /// Launch sequence. After confirmation it loops, killing SIXSTICKPRO through KILLALL.bat
        /// once per second until no matching process is left. It then starts the selected profile's
        /// program and embeds its window in the first host, and finally starts CALDARIA. That loop
        /// runs on the UI thread, so the window freezes while it waits.
        /// </summary>
        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string 程序路径 = null;    //要启动的控制台程序的路径
            string installpath = null;    // 安装参数
            string 完整路径 = null;
            Process proc = new Process();

            // 弹出确认框
            MessageBoxResult result = MessageBox.Show("确认打开？", "确认对话框", MessageBoxButton.YesNo);

            // 根据用户选择进行操作
            if (result == MessageBoxResult.Yes)
            {
                while (true)
                {
                    if (IsProcessRunning("SIXSTICKPRO") == 0)
                    {
                        break;
                    }
                    kill_sixstick_function();
                    Thread.Sleep(1000);
                }

                try
                {


                    // SelectedIndex is -1 when nothing is selected. The list indexer then throws,
                    // and the catch below shows the not-found message.
                    BAT_VALUE.Text = load_Game_info_file(bat_list[listBox.SelectedIndex].ToString());

                    // Example: for the line 'APP.exe -NEED_VOICED_RUN 1', 程序路径 is 'APP.exe' and
                    // installpath becomes ' -NEED_VOICED_RUN 1 -NEED_OPENWITH_LUNCHER 1'. A line
                    // with no arguments leaves only the appended flag. Splitting on the program
                    // text means a later repeat of that text cuts the arguments short.
                    程序路径 = BAT_VALUE.Text.Split(' ')[0];
                    installpath = BAT_VALUE.Text.Split(程序路径)[1] + " " + @"-NEED_OPENWITH_LUNCHER 1";
                    完整路径 = Environment.CurrentDirectory + "\\" + 程序路径;


                    // The program path is resolved against the working directory, not against the
                    // folder the .bat file came from.
                    ProcessStartInfo startInfo = new ProcessStartInfo(完整路径, installpath);
                    proc.StartInfo = startInfo;
                    // The properties set below still apply, because proc.StartInfo refers to this
                    // same startInfo object until Start is called.
                    proc.EnableRaisingEvents = true;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = true;
                    startInfo.RedirectStandardError = false;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Normal;  // 设置窗口状态为正常
                    proc.Start();
                    // _process is overwritten with CALDARIA just below. Embedding must happen before
                    // that, so it is called right here.
                    _process = proc;
                    StartAndEmbedProcess(1);

                }
                catch
                {
                MessageBox.Show(完整路径 + installpath + " is not found");
                }

                try
                {
                    Process proc1 = new Process();
                    // The companion program is taken from the assembly's folder, which
                    // CopyKacFilesToCurrentDirectory fills from KAC_ALL when a platform is chosen.
                    string exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    完整路径 = exePath + @"\CALDARIA.exe";
                    proc1.StartInfo.FileName = exePath + @"\CALDARIA.exe";
                    proc1.StartInfo.UseShellExecute = true;
                    proc1.StartInfo.CreateNoWindow = true; // 隐藏窗口 
                    proc1.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;  // 设置窗口状态为最小化
                    proc1.Start();
                    // _process now refers to CALDARIA, not to the embedded program.
                    _process = proc1;


                }
                catch
                {
                MessageBox.Show(完整路径 + " is not found");
                }
                // 使用自定义方法显示提示框（参数：标题，内容）
                show_usb_error_windows("打开成功", "打开成功");

            }
        }

        private void UPDATE_FILE_Click(object sender, RoutedEventArgs e)
        {
            update_all_file();
        }

        /// <summary>
        /// Runs KILLALLKAC.bat only on Yes; the dialog asks the user to confirm that every cylinder
        /// is at its lowest first.
        /// </summary>
        private void KILLKACPRO_Click(object sender, RoutedEventArgs e)
        {
            // 弹出确认框
            MessageBoxResult result = MessageBox.Show("确认要关闭KACPRO吗，确认所有缸在最低", "强行关闭可能有风险", MessageBoxButton.YesNo);

            // 根据用户选择进行操作
            switch (result)
            {
                case MessageBoxResult.Yes:
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = Environment.CurrentDirectory + "\\" + @"KILLALLKAC.bat",
                        CreateNoWindow = true,
                        UseShellExecute = true,
                        RedirectStandardError = false,
                        RedirectStandardInput = false,
                        RedirectStandardOutput = false,
                        WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
                    };

                    // 启动进程
                    Process.Start(startInfo);
                    break;
                case MessageBoxResult.No:
                    break;
            }

        }

        /// <summary>
        /// Takes a fresh interface snapshot, into nis_first on even counts and nis_last on odd
        /// ones, then lists and logs every IPv4 address. After two clicks with a cable pulled or
        /// plugged in between, CheckChange_Click can compare the snapshots. After three clicks it
        /// compares the third snapshot with the second.
        /// </summary>
        private void CheckIP_Click(object sender, RoutedEventArgs e)
        {
            // 如果选择是偶数次数，检查IP的时候需要把循环使用的网口配置改了，否则会找不到设备了，这里用两次循环确认一次
            if ((get_ip_num % 2) == 0)
            {
                nis_first = NetworkInterface.GetAllNetworkInterfaces();
                nis = nis_first;
            }
            else
            {
                nis_last = NetworkInterface.GetAllNetworkInterfaces();
                nis = nis_last;
            }
            // listBox1 rows are added in the same interface and address order that SETIP_Click
            // walks again, which is how its SelectedIndex maps back to an address.
            listBox1.Items.Clear();

            set_data("需要通过插拔网线，确认电脑用的是那个网口设备，请自行判断电脑是那个网口");
            set_data("---------------------------------------------------------------------------------------------------------------");
            int indexxx = 0;
            foreach (NetworkInterface network in nis)
            {
                foreach (var ip in network.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        set_data("当前的网口设备名称 = " + network.Name + " IP ADDRESS：" + ip.Address?.ToString() + " 网线状态：" + network.OperationalStatus.ToString());
                        set_data("> 设备类型：" + network.Description);
                        set_data(" ");
                        listBox1.Items.Add(network.Name + " IP ADDRESS：" + ip.Address?.ToString() + " 网线状态：" + network.OperationalStatus.ToString() + " > 设备类型：" + network.Description);
                        name_ipaddress_arry[indexxx] = ip.Address.ToString();
                        indexxx++;

                    }
                }
            }
            get_ip_num++;
            set_data("***************************************************************************************************************");
        }

        /// <summary>
        /// Pairs interfaces from the two snapshots by Name and counts those whose operational
        /// status differs. Exactly one change identifies the port whose cable was moved. Zero
        /// changes, or several, are reported as inconclusive.
        /// </summary>
        private void CheckChange_Click(object sender, RoutedEventArgs e)
        {
            // Both snapshots exist only after at least two CheckIP_Click calls.
            if (get_ip_num < 2)
            {
                set_data("插拔网线，点两下上面的按钮");
                return;
            }
            change_ip_num = 0;
            set_data("---------------------------------------------------------------------------------------------------------------");
            // 查找网络接口状态有变化的网口
            foreach (NetworkInterface current in nis_first)
            {
                foreach (NetworkInterface last in nis_last)
                {
                    if (current.Name == last.Name && (current.OperationalStatus != last.OperationalStatus))
                    {
                        // Every changed interface overwrites name_network and name_ipaddress,
                        // taking its last IPv4 address from the nis_first snapshot. With several
                        // changes, the summary line therefore names the last one.
                        change_ip_num++;
                        name_network = current.Name;
                        foreach (var ip in current.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                name_ipaddress = ip.Address.ToString();
                            }
                        }
                        set_data(">> " + current.Name + " 网口状态有变更 当前的IP地址是：" + name_ipaddress);
                    }
                }
            }
            if (change_ip_num == 1)
            {
                set_data(">> " + name_network + " 确认是真实的网口 当前的IP地址是：" + name_ipaddress);
            }
            else if (change_ip_num == 0)
            {
                set_data("你前后两次查看IP肯定没有插拔网线");
            }
            else
            {
                set_data("你的网口有点奇怪，最好找售后看看");
            }
            set_data("***************************************************************************************************************");
        }

        /// <summary>
        /// Walks nis again with the same IPv4 filter as CheckIP_Click to find the address on
        /// listBox1's selected row. set_ip_address then reconfigures the adapter that holds it. If
        /// no index matches, name_ipaddress keeps its previous value. Any exception is swallowed.
        /// </summary>
        private void SETIP_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {
                try
                {
                    int indexx = 0;
                    foreach (NetworkInterface network in nis)
                    {
                        foreach (var ip in network.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (indexx == listBox1.SelectedIndex)
                                {
                                    name_ipaddress = ip.Address.ToString();
                                }
                                indexx++;
                            }
                        }
                    }
                    SetIPAddress(name_ipaddress);
                }
                catch
                {
                }
            }
            else
            {
                MessageBox.Show("请在下面的网口中选择一个");
            }
        }

        /// <summary>
        /// Finds a physical Ethernet interface and then sets a static address on an Ethernet
        /// configuration through WMI, reporting each step in message boxes.
        /// </summary>
        public class NetworkAdapterHelper
        {
            /// <summary>
            /// 检查适配器是否为物理适配器
            /// </summary>
            private static bool IsPhysicalAdapter(NetworkInterface adapter)
            {
                // Reads PnpInstanceID from the adapter's Connection key under the network class
                // key, and an ID starting with PCI or USB counts as physical. A missing key, a
                // missing value or a registry error falls back to the type test below, which
                // accepts any Ethernet interface.
                try
                {
                    // 方法1：通过注册表检查是否为物理设备
                    string keyPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath);

                    if (regKey != null)
                    {
                        string pnpInstanceId = regKey.GetValue("PnpInstanceID", "").ToString();
                        // 物理适配器通常有PCI或USB设备ID
                        if (!string.IsNullOrEmpty(pnpInstanceId) &&
                            (pnpInstanceId.StartsWith("PCI") || pnpInstanceId.StartsWith("USB")))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    // 忽略注册表访问异常，继续使用其他方法
                }

                // 方法2：回退到基本类型检查
                return (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            }

            /// <summary>
            /// 查找并设置物理以太网适配器的静态IP
            /// </summary>
            /// <param name="ipAddress">要设置的静态IP地址</param>
            /// <param name="subnetMask">子网掩码</param>
            /// <param name="gateway">默认网关（可选）</param>
            /// <returns>是否成功</returns>
            public static bool SetStaticIPForPhysicalEthernet(string ipAddress, string subnetMask, string gateway = null)
            {
                // The physical-adapter search only decides whether to go on. The WMI query then
                // picks IP-enabled configurations whose description contains Ethernet, and the
                // first result is changed, which need not be the adapter found in step 2. Returns
                // true once the address is set, even if the gateway call fails. A nonzero
                // EnableStatic result returns false.
                try
                {
                    // 1. 获取所有网络接口
                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    string targetAdapterDescription = null;

                    Console.WriteLine("正在搜索物理以太网适配器...");

                    // 2. 筛选物理以太网适配器
                    foreach (var ni in interfaces)
                    {
                        // 检查是否为以太网且是物理适配器
                        if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                            IsPhysicalAdapter(ni))
                        {
                            MessageBox.Show($"找到物理以太网适配器: {ni.Description}");
                            targetAdapterDescription = ni.Description;
                            break; // 找到第一个物理以太网适配器后停止
                        }
                    }

                    if (string.IsNullOrEmpty(targetAdapterDescription))
                    {
                        MessageBox.Show("未找到物理以太网适配器。");
                        return false;
                    }

                    // 3. 使用WMI查找并修改IP配置
                    ManagementScope scope = new ManagementScope(@"root\CIMV2");
                    scope.Connect();

                    // 查询已启用IP的以太网适配器
                    string query = $"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Description LIKE '%Ethernet%' AND IPEnabled = true";
                    ObjectQuery objectQuery = new ObjectQuery(query);
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery);
                    ManagementObjectCollection adapters = searcher.Get();

                    if (adapters.Count == 0)
                    {
                        MessageBox.Show($"未找到描述为 '{targetAdapterDescription}' 的已启用IP的适配器配置。");
                        return false;
                    }

                    foreach (ManagementObject adapter in adapters)
                    {
                        // --- 设置静态IP地址 ---
                        ManagementBaseObject setIP = adapter.GetMethodParameters("EnableStatic");
                        setIP["IPAddress"] = new string[] { ipAddress };
                        setIP["SubnetMask"] = new string[] { subnetMask };

                        ManagementBaseObject ipResult = adapter.InvokeMethod("EnableStatic", setIP, null);
                        // A ReturnValue of 0 means success; any other code is shown as a number
                        // only.
                        uint ipReturnValue = (uint)ipResult["ReturnValue"];

                        if (ipReturnValue == 0)
                        {
                            MessageBox.Show($"成功设置静态IP: {ipAddress}, 子网掩码: {subnetMask}");
                        }
                        else
                        {
                            MessageBox.Show($"设置静态IP失败，返回值: {ipReturnValue}");
                            return false;
                        }

                        // --- 设置默认网关（如果提供了）---
                        if (!string.IsNullOrEmpty(gateway))
                        {
                            ManagementBaseObject setGateway = adapter.GetMethodParameters("SetGateways");
                            setGateway["DefaultIPGateway"] = new string[] { gateway };
                            setGateway["GatewayCostMetric"] = new int[] { 1 };

                            ManagementBaseObject gwResult = adapter.InvokeMethod("SetGateways", setGateway, null);
                            uint gwReturnValue = (uint)gwResult["ReturnValue"];

                            if (gwReturnValue == 0)
                            {
                                Console.WriteLine($"成功设置默认网关: {gateway}");
                            }
                            else
                            {
                                Console.WriteLine($"设置默认网关失败，返回值: {gwReturnValue}");
                            }
                        }

                        return true; // 只处理找到的第一个匹配适配器
                    }
                }
                catch (ManagementException mex)
                {
                    MessageBox.Show($"WMI管理异常: {mex.Message}");
                }
                catch (SystemException sysEx)
                {
                    MessageBox.Show($"系统异常: {sysEx.Message}");
                }

                return false;
            }
        }

        /// <summary>
        /// Builds a dialog with width and length spin boxes, each ranging from 100 to 2000 with a
        /// default of 500 and two decimals. The inputs are local variables, so this class does not
        /// expose the values entered.
        /// </summary>
        public class CustomInputDialog : Xceed.Wpf.Toolkit.MessageBox
        {
            public CustomInputDialog()
            {
                // 设置对话框标题和内容
                this.Caption = "4轴平台参数设置";
                this.Text = "请输入平台尺寸参数";
                this.OkButtonContent = MessageBoxButton.OK;

                // 创建输入控件集合
                StackPanel inputPanel = new StackPanel { Orientation = Orientation.Vertical };

                // 宽度输入控件
                Xceed.Wpf.Toolkit.DoubleUpDown widthInput = new Xceed.Wpf.Toolkit.DoubleUpDown
                {
                    Value = 500, // 默认值500mm
                    Minimum = 100,
                    Maximum = 2000,
                    FormatString = "F2",
                    Watermark = "请输入平台宽度 (mm)"
                };

                // 长度输入控件
                Xceed.Wpf.Toolkit.DoubleUpDown lengthInput = new Xceed.Wpf.Toolkit.DoubleUpDown
                {
                    Value = 500, // 默认值500mm
                    Minimum = 100,
                    Maximum = 2000,
                    FormatString = "F2",
                    Watermark = "请输入平台长度 (mm)"
                };

                // 将控件添加到面板
                inputPanel.Children.Add(new TextBlock { Text = "宽度:" });
                inputPanel.Children.Add(widthInput);
                inputPanel.Children.Add(new TextBlock { Text = "长度:" });
                inputPanel.Children.Add(lengthInput);

                // 将控件关联到对话框
                this.Content = inputPanel;
            }
        }

        /// <summary>
        /// The SET_ACC buttons change time_for_speed_up only in cfg_file_for_kac and the preview
        /// box. A SAVE_CFG_FILE button must follow for the change to reach disk.
        /// </summary>
        private void SET_ACC_40_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "40");
        }

        private void SET_ACC_60_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "60");
        }

        private void SET_ACC_80_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "80");

        }

        private void SET_ACC_100_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "100");
        }

        /// <summary>
        /// Each style button sends one STYLE text command with three numbers through send_data;
        /// nothing is sent while the UDP client is null.
        /// </summary>
        private void button_style_1_Click(object sender, RoutedEventArgs e)
        {
            send_data("STYLE 1.4 0 0.5");
        }

        private void button_style_2_Click(object sender, RoutedEventArgs e)
        {
            send_data("STYLE 3.0 0 0.2");
        }

        private void button_style_3_Click(object sender, RoutedEventArgs e)
        {
            send_data("STYLE 0.3 0 0.1");
        }

        private void button_style_4_Click(object sender, RoutedEventArgs e)
        {
            send_data("STYLE 0.3 0.1 0.1");
        }

        private void button_style_5_Click(object sender, RoutedEventArgs e)
        {
            send_data("STYLE 1.2 1.1 0.3");
        }
        /// <summary>
        /// Writes cfg_file_for_kac over the working-directory copy only. On the next start
        /// judje_bin_file_exited copies the C:\temp\SYDETIA copy over it when that exists, so this
        /// change lasts only until a restart.
        /// </summary>
        private void SAVE_CFG_FILE_Click(object sender, RoutedEventArgs e)
        {
            StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + @"\display_cfg_kac.txt", false);
            for (int i = 0; i < cfg_file_for_kac.Count; i++)
            {
                sw.WriteLine(cfg_file_for_kac[i]);
            }
            sw.Close();

        }

        /// <summary>
        /// Writes the same lines to the working copy and to C:\temp\SYDETIA, so the startup sync
        /// keeps them instead of restoring older text.
        /// </summary>
        private void SAVE_CFG_FILE_FORVER_Click(object sender, RoutedEventArgs e)
        {
            string saveFilePath = @"C://temp//SYDETIA";
            string CFG_PATH = saveFilePath + "//" + "display_cfg_kac.txt";
            StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + @"\display_cfg_kac.txt", false);
            for (int i = 0; i < cfg_file_for_kac.Count; i++)
            {
                sw.WriteLine(cfg_file_for_kac[i]);
            }
            sw.Close();

            sw = new StreamWriter(CFG_PATH, false);
            for (int i = 0; i < cfg_file_for_kac.Count; i++)
            {
                sw.WriteLine(cfg_file_for_kac[i]);
            }
            sw.Close();

        }
        /// <summary>
        /// Writes one command line, with M after -NEED_DEFAULT_DRGONE_M, to 默认使用全屏观影.bat in both
        /// the working directory and C:\temp\SYDETIA, keeping the two in step for the startup sync.
        /// Each SET_ACC_x000 button passes its own M; SET_ACC_1000 passes 2500.
        /// </summary>
        private void SAVE_VIDEO_WATCH_FILE_Click(int M)
        {
            string sw1 = "SIXSTICKPRO.exe " + "-NEED_DEFAULT_DRGONE_M " + M.ToString() + " -NEED_CV_ENABLE 1 -NEED_SCREEN_ENABLE 1 -PID_FILE_NAME FOR_LORVONO -NEED_VOICED_RUN 1";
            string saveFilePath = @"C://temp//SYDETIA";
            string CFG_PATH = saveFilePath + "//" + "默认使用全屏观影.bat";
            StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + @"\默认使用全屏观影.bat", false);
            sw.WriteLine(sw1);
            sw.Close();

            sw = new StreamWriter(CFG_PATH, false);
            sw.WriteLine(sw1);
            sw.Close();

            MessageBox.Show("设置成功，下载打开观影模式时生效");

        }
        private void SET_ACC_1000_Click(object sender, RoutedEventArgs e)
        {
            SAVE_VIDEO_WATCH_FILE_Click(2500);
        }

        private void SET_ACC_2000_Click(object sender, RoutedEventArgs e)
        {
            SAVE_VIDEO_WATCH_FILE_Click(3500);
        }

        private void SET_ACC_3000_Click(object sender, RoutedEventArgs e)
        {
            SAVE_VIDEO_WATCH_FILE_Click(4500);
        }

        private void SET_ACC_4000_Click(object sender, RoutedEventArgs e)
        {
            SAVE_VIDEO_WATCH_FILE_Click(5500);
        }

        /// <summary>
        /// The SET_P buttons set MotoCTR_P the same way, in memory only, until a SAVE_CFG_FILE
        /// button writes the list.
        /// </summary>
        private void SET_P_10_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "10");
        }

        private void SET_P_12_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "12");
        }

        private void SET_P_14_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "14");
        }

        private void SET_P_16_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "16");
        }

        private void SET_P_18_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "18");
        }

        private void SET_P_20_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "20");
        }

        private void SET_P_22_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "22");
        }

        private void SET_P_24_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "24");
        }

        private void SET_WIGHT_70_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_WIGHT_80_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_ITI_100_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_ITI_150_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void SET_ITI_200_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void SET_ITI_250_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void SET_LEAD_5_Click(object sender, RoutedEventArgs e)
        {
            

        }
        private void SET_LEAD_8_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void SET_LEAD_10_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void SET_WIGHT_50_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_ACC_35_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "35");
        }

        private void SET_P_26_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "26");
        }

        private void SET_P_28_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "28");
        }

        private void SET_P_30_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "30");
        }

        private void SET_P_32_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "32");
        }

        private void SET_P_34_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "34");
        }

        private void SET_P_36_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "36");
        }

        private void SET_P_38_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("MotoCTR_P", "38");
        }

        private void SET_WIGHT_60_Click(object sender, RoutedEventArgs e)
        {
        }


        private void SET_WIGHT_90_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_WIGHT_100_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_WIGHT_150_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SET_WIGHT_BIGER_150_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Yes runs KILLALLKAC.bat, the same script KILLKACPRO_Click runs; No does nothing.
        /// </summary>
        private void USED_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("确认要重启KACPRO吗，需要确认所有缸在最低，还需要确认SIXSTICKPRO主程序在位", "重启KACPRO程序以使阐述生效", MessageBoxButton.YesNo);

            // 根据用户选择进行操作
            switch (result)
            {
                case MessageBoxResult.Yes:
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = Environment.CurrentDirectory + "\\" + @"KILLALLKAC.bat",
                        CreateNoWindow = true,
                        UseShellExecute = true,
                        RedirectStandardError = false,
                        RedirectStandardInput = false,
                        RedirectStandardOutput = false,
                        WindowStyle = ProcessWindowStyle.Minimized  // 设置窗口状态为最小化
                    };

                    // 启动进程
                    Process.Start(startInfo);
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        private void SET_ACC_120_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "120");
        }

        private void SET_ACC_140_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "140");
        }

        private void SET_ACC_180_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "180");
        }

        private void SET_ACC_200_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "200");
        }

        private void SET_ACC_220_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "220");
        }
        private void SET_ACC_160_Click(object sender, RoutedEventArgs e)
        {
            set_cfg("time_for_speed_up", "160");

        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnGrid1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnGrid2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnGrid3_Click(object sender, RoutedEventArgs e)
        {

        }

        // 按设备名称复制对应的KAC文件到当前目录
        public static int CopyKacFilesToCurrentDirectory(string buttonName)
        {
            // Copies six fixed files from KAC_ALL\<buttonName> into the executable folder,
            // overwriting, then writes buttonName to Device.ini so CheckDeviceIniAndUpdateUI
            // selects the second tab next time. A missing file only warns and is not counted. A
            // missing source folder is shown and rethrown, and Device.ini is not written. Example:
            // with five of six files present, it reports 5 and still writes Device.ini.
            int copiedFilesCount = 0;

            try
            {

                // 获取当前程序运行目录
                string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // 构建KAC_ALL文件夹路径
                string sourceDirectory = Path.Combine(currentDirectory, "KAC_ALL", buttonName);

                // 源文件夹不存在时抛出异常
                if (!Directory.Exists(sourceDirectory))
                {
                    throw new DirectoryNotFoundException($"源文件夹不存在: {sourceDirectory}");
                }

                // 要复制的文件列表
                string[] filesToCopy = new string[]
                {
                    "CALDARIA.dll",
                    "CALDARIA.exe",
                    "CALDARIA.pdb",
                    "CALDARIA.runtimeconfig.json",
                    "CALDARIA.deps.json",
                    "display_cfg_kac.txt"
                };

                // 复制每个文件到当前目录
                foreach (string fileName in filesToCopy)
                {
                    string sourcePath = Path.Combine(sourceDirectory, fileName);
                    string destinationPath = Path.Combine(currentDirectory, fileName);

                    if (File.Exists(sourcePath))
                    {
                        File.Copy(sourcePath, destinationPath, true);
                        copiedFilesCount++;
                        Console.WriteLine($"已复制: {fileName}");
                    }
                    else
                    {
                        MessageBox.Show($"警告: 文件不存在 {sourcePath}");
                    }
                }

                MessageBox.Show($"复制完成! 成功复制 {copiedFilesCount} 个文件");


            }
            catch (Exception ex)
            {
                MessageBox.Show($"复制过程中发生错误: {ex.Message}");
                throw;
            }

            // C:\temp exists by this point because create_sydetia created C:\temp\SYDETIA during
            // startup.
            StreamWriter sw = new StreamWriter(@"c://temp//"+"Device.ini", false);

            sw.WriteLine(buttonName);
            sw.Close();

            return copiedFilesCount;
            // 返回成功复制的文件数量
        }

        /// <summary>
        /// The button's Name serves as the KAC_ALL subfolder and as the text stored in Device.ini,
        /// so renaming the button changes which folder is used. If the copy throws, the exception
        /// leaves this handler and update_all_file does not run.
        /// </summary>
        private void DOF6_400_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                string buttonName = button.Name;
                // 执行复制并显示结果
                CopyKacFilesToCurrentDirectory(buttonName);
                MessageBox.Show("整体设备为: " + button.Name);

                // Pushes the newly copied display_cfg_kac.txt and the other files to
                // C:\temp\SYDETIA, so the startup sync does not restore the previous platform's
                // copy.
                update_all_file();
            }

        }

        private void DOF6_750_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                string buttonName = button.Name;
                // 执行复制并显示结果
                CopyKacFilesToCurrentDirectory(buttonName);
                MessageBox.Show("整体设备为: " + button.Name);

                update_all_file();
            }

        }

        private void DOF4_750_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // 执行复制并显示件数
                CopyKacFilesToCurrentDirectory(button.Name);

                // ShowDialog blocks until the dialog is closed; only then does update_all_file
                // run.
                CustomMessageBox DOF4_750 = new CustomMessageBox();
                DOF4_750.ShowDialog();

                update_all_file();
            }
        }
    }

}
