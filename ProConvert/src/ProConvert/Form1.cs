/*
 * Runs a motion-platform service window. At construction it builds the current Platform from an
 * XML file, applies app settings, runs a start script and starts a HostClass UDP server; that
 * server's message and error events drive counters and can forward raw packets to a second UDP
 * endpoint. Platform NewCommand events show pose values in the top labels, and closing the form
 * runs an end script, stops the platform and saves the gyro settings. When gyro control is on, a
 * serial port chosen in the combo box feeds 11-byte frames; angle frames update rx/ry/rz, and
 * runplat turns them into a text command for Platform.ProcessCmd. Events raised off the UI thread
 * reach the controls through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Common;

namespace ProConvert
{
    public partial class Form1 : Form
    {
        private Platform curplat=Platform.Current;

        private HostClass host;

        /// <summary>
        /// Counts received app messages; it is also the index of the grid row to highlight, and
        /// clicking the count label resets it to zero.
        /// </summary>
        private int appmsgcount = 0;
        private int errcnt = 0;

        private ClassAppset appset;
        private GyroSet gyroset;
        /// <summary>
        /// Stays true until a combo selection leaves the port open, so serial data is dropped
        /// before then.
        /// </summary>
        private bool bClosed = true;

        /// <summary>
        /// Created on the first forward and set back to null on any failure, so the next packet
        /// builds a new client.
        /// </summary>
        private UdpClient udp转发;
        private IPEndPoint ipEndPoint转发;

        ActFile2 curactfile;
        SerialPort sp;
        /// <summary>
        /// Each read fills the buffer from index 0, so a frame is decoded only when it starts at
        /// the start of a read.
        /// </summary>
        private byte[] RxBuffer = new byte[4096];
        private int rxlen = 0;
        /// <summary>
        /// The last decoded angles in degrees, written on the serial thread and read on the UI
        /// thread.
        /// </summary>
        double rx = 0;
        double ry = 0;
        double rz = 0;
        /// <summary>
        /// A lic value below 9998 is shown in the title. loadplat runs here, before the window
        /// exists, including its one-second sleep and the UDP server start.
        /// </summary>
        public Form1(int lic)
        {

            InitializeComponent();

            if (lic < 9998)
            {
                this.Text += "   (" + lic.ToString() + ")";
            }

            loadplat();

            grid.Visible = Properties.Settings.Default.showgrid;
            this.Height-= grid.Height;
        }



        /// <summary>
        /// The handlers are attached before Init is called. Gyro settings are loaded only when the
        /// gyro panel is shown; the port list is still empty at this point, so Form1_Shown selects
        /// the port.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {


            if (Common.Platform.Current != null)
            {
                log("平台已建立:" + Common.Platform.Current.ToString());
                Common.Platform.Current.NewCommand += NewCommand;
                Common.Platform.Current.PlatformEvent += HandlePlatformEvent;
                Common.Platform.Current.Init();
                if (host.isUdpServerlink)
                    log(string.Format("{0}: 本机UDP服务开始({1})", DateTime.Now.ToString(), host.udpAppServerPort));
                else
                    log(DateTime.Now.ToString() + ": 本机UDP服务创建失败");
                log("数据协议：" + Common.Executor.数据协议.ToString());

            }
            else {
                log("未发现平台参数！");
            }

            pnl陀螺仪.Visible = appset.陀螺仪控制;
            if (pnl陀螺仪.Visible)
            {
                this.gyroset = GyroSet.GetSet();
                Get陀螺仪设置();
            }
        }

        /// <summary>
        /// Only events whose sender is a UdpClient are logged, with that client's local endpoint.
        /// </summary>
        private void HandlePlatformEvent(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(UdpClient))
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    log(string.Format("{0}: 本机发送UDP已建立({1})", DateTime.Now, (sender as UdpClient).Client.LocalEndPoint.ToString()));

                }));
            }
        }
        /// <summary>
        /// The end script runs before the platform stops; the gyro settings are saved even when no
        /// platform exists.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Common.Platform.Current != null)
            {
                runendscript();
                Common.Platform.Current.StopPlat();
                Common.Platform.Current.LogDebug();
            }

            Save陀螺仪设置();
        }
        private void Form1_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The port list is filled only if the saved port is present now; setting SelectedItem
        /// raises SelectedIndexChanged, which opens that port.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            if (this.gyroset != null)
            {
                string tarport = this.gyroset.陀螺仪传感器串口号;
                string[] ports = SerialPort.GetPortNames();
                if (ports.Contains(tarport))
                {
                    this.cmbport.Items.AddRange(ports);
                    this.cmbport.SelectedItem = tarport;
                }
            }
        }
        private void NotifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }
        /// <summary>
        /// Writes straight to the text box, so callers off the UI thread go through BeginInvoke.
        /// </summary>
        private void log(string s)
        {
            txtlog.AppendText(s + "\r\n");
        }
        private void lblcnt_Click(object sender, EventArgs e)
        {
            appmsgcount = 0;
            this.lblcnt.Text = appmsgcount.ToString();
        }
        /// <summary>
        /// The sender is a double array: more than three values are read as Rx, Ry, Rz, X, Y, Z;
        /// otherwise the three values go to Rx, Ry and Z.
        /// </summary>
        private void NewCommand(object sender, EventArgs e)
        {
            if (appset.显示姿态)
            {
                double[] buf = sender as double[];

                BeginInvoke(new MethodInvoker(() =>
                 {
                     if (buf.Length > 3)
                     {
                         txtrx.Text = buf[0].ToString("N2");
                         txtry.Text = buf[1].ToString("N2");
                         txtrz.Text = buf[2].ToString("N2");
                         lblx.Text = buf[3].ToString("N2");
                         lbly.Text = buf[4].ToString("N2");
                         lblz.Text = buf[5].ToString("N2");
                     }
                     else
                     {
                         txtrx.Text = buf[0].ToString("N2");
                         txtry.Text = buf[1].ToString("N2");
                         lblz.Text = buf[2].ToString("N2");
                     }
                 }));
            }
        }
        /// <summary>
        /// Connects to the configured forward IP and port on first use and sends without waiting
        /// for completion; a parse, connect or send exception clears the client so the next call
        /// retries.
        /// </summary>
        public void ReSendudp(byte[] b)
        {

            try
            {
                if (udp转发 == null)
                {
                    udp转发 = new UdpClient();
                    ipEndPoint转发 = new IPEndPoint(IPAddress.Parse(appset.udp转发IP), appset.udp转发端口);
                    udp转发.Connect(ipEndPoint转发);

                }
                udp转发.SendAsync(b, b.Length);
            }
            catch
            {
                udp转发 = null;
            }


        }
        /// <summary>
        /// Raw bytes are forwarded only when a forward IP is set. Example: with 5 rows visible,
        /// message index 5 selects row 5 and scrolls so it is the first displayed row.
        /// </summary>
        private void hostAppMsgRec(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(appset.udp转发IP))
                ReSendudp(sender as byte[]);

            this.BeginInvoke(new MethodInvoker(() =>
            {
                if (appmsgcount < grid.Rows.Count)
                {
                    grid.Rows[appmsgcount].Selected = true;
                    int maxcnt = grid.DisplayedRowCount(false);//当前表格最大行数
                    if (appmsgcount + 1 > maxcnt)
                        grid.FirstDisplayedScrollingRowIndex = appmsgcount;
                }

                    appmsgcount++;
                this.lblcnt.Text = appmsgcount.ToString();

            }));

        }
        private void AppMsgError(object sender, EventArgs e)
        {
            // Attached so that cmderr logs the error; the packet that carried the command is
            // counted once, by ErrMsg.
        }
        /// <summary>
        /// Platform creation may give null, in which case only the UDP host is set up. The protocol
        /// name is parsed case-insensitively.
        /// </summary>
        private void loadplat()
        {

            string fullpath = AppDomain.CurrentDomain.BaseDirectory + "\\配置\\plat.xml";
            Common.Platform.Current = PlatFactory.CreatPlatform(fullpath);

            appset = ClassAppset.GetAppSet();

            // If the setting does not parse, t is the enum's default (zero) value.
            Enum.TryParse(appset.数据协议, true, out ProtocalEnum t);
            Common.Executor.数据协议 = t;


            if (Common.Platform.Current != null)
            {
                Common.Platform.Current.SetParams();

                // Turn-motor limits are passed only to platforms that report a turn motor.
                if (Common.Platform.Current.Parameter.HasTurnMoto)
                {
                    Common.Platform.Current.SetInterface("TURNANGLEBASE", appset.旋转轴复位角度);
                    Common.Platform.Current.SetInterface("TURNANGLEMAX", appset.最大旋转角);
                    Common.Platform.Current.SetInterface("TURNANGLEMIN", appset.最小旋转角);
                }


                runstartscript();

                Common.Platform.Current.CommandError += AppMsgError;


            }
            System.Threading.Thread.Sleep(1000);

            // The host is created whether or not a platform exists; its handlers are attached
            // before the server starts.
            host = new HostClass();
            host.ResponseEnable = appset.udp数据反馈;
            host.SetUdpServer(appset.udp客户端IP, appset.udp服务端口);
            host.AppMsgReceived += hostAppMsgRec;
            host.ErrMsgReceived += ErrMsg;
            host.startAppUDPsvr();
        }
        /// <summary>
        /// The count is incremented on the raising thread and the label shows whatever value it has
        /// when the UI runs the update.
        /// </summary>
        private void ErrMsg(object sender, EventArgs e)
        {
            errcnt++;
            this.BeginInvoke(new MethodInvoker(() =>
            {
                lblerrcnt.Text = errcnt.ToString();
            }));
        }
        /// <summary>
        /// Row headers are zero-based, matching the appmsgcount index used to select rows.
        /// </summary>
        private void addrowheader()
        {
            for (int i = 0; i < grid.RowCount; i++)
            {
                grid.Rows[i].HeaderCell.Value = i.ToString();
            }
        }
        /// <summary>
        /// Names ending in "act" are built with the constructor, anything else is deserialized; any
        /// failure is swallowed and the grid keeps its previous data.
        /// </summary>
        private void loadfile(string filepath)
        {
            if (string.IsNullOrEmpty(filepath)) return;
            try
            {
                ActFile2 act;
                if (filepath.EndsWith("act"))
                {
                    act = new ActFile2(filepath);
                }
                else
                {
                    act = ActFile2.Deserialize(filepath);
                }
                grid.DataSource = act.actdata;
                curactfile = act;
                // Column widths are set only when there are at least three columns.
                if (grid.ColumnCount > 2)
                {
                    grid.Columns[0].Width = 200;
                    grid.Columns[1].Width = 500;
                    grid.Columns[2].Width = 200;
                }
                addrowheader();
            }
            catch
            {
            }
        }
        private void grid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenFileDialog f = new OpenFileDialog();
            f.Title = "打开动作文件";
            if (f.ShowDialog() == DialogResult.OK)
            {
                loadfile(f.FileName);
            }
        }


        /// <summary>
        /// The script path is relative to the application directory; runendscript uses the same
        /// folder.
        /// </summary>
        private void runstartscript()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\脚本\\启动.txt";
            Executor.My.ExecuteScriptFile(path);
        }
        private void runendscript()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\脚本\\结束.txt";
            Executor.My.ExecuteScriptFile(path);
        }


        #region 陀螺仪功能
        /// <summary>
        /// The handler is attached once, when the port object is created. The port is closed before
        /// PortName and BaudRate change; on failure only a log line is written and the port stays
        /// closed.
        /// </summary>
        private void openport(string portname, int baud)
        {
            try
            {
                if (sp == null)
                {
                    sp = new SerialPort();
                    sp.DataReceived -= new SerialDataReceivedEventHandler(Sp_DataReceived);
                    sp.DataReceived += new SerialDataReceivedEventHandler(Sp_DataReceived);
                }
                sp.Close();
                sp.PortName = portname;
                sp.BaudRate = baud;
                sp.Open();
                // Mono 的 SerialPort 不触发 DataReceived，改由线程轮询
                if (Type.GetType("Mono.Runtime") != null) new Thread(poll_port) { IsBackground = true }.Start();
                log("串口已打开:" + sp.PortName);
            }
            catch
            {
                log("串口打开失败");
            }
        }
        /// <summary>
        /// Every 5 ms it calls the receive handler when at least one frame's worth (11 bytes) is
        /// waiting; it ends when the port closes or anything throws.
        /// </summary>
        private void poll_port()
        {
            try
            {
                while (sp.IsOpen)
                {
                    if (sp.BytesToRead >= 11) Sp_DataReceived(sp, null);
                    Thread.Sleep(5);
                }
            }
            catch { }
        }
        private void closeport()
        {

            if (sp != null) sp.Close();
            log("串口已关闭");
        }
        /// <summary>
        /// A frame needs at least 11 bytes, first byte 0x55 and second byte with bits 0x50 set.
        /// Byte 10 must equal the low byte of the sum of bytes 0–9; for 0x55, 0x53 and eight zero
        /// bytes that is 0xA8. The UI update and runplat still run when the checksum fails, reusing
        /// the previous angles.
        /// </summary>
        private void Sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (bClosed) return;
            try
            {
                rxlen = sp.Read(RxBuffer, 0, sp.BytesToRead);

                if (rxlen < 11)
                    return;

                if(!(RxBuffer[0] == 0x55 && (RxBuffer[1] & 0x50) == 0x50))
                    return;

                if ((RxBuffer[0] + RxBuffer[1] + RxBuffer[2] + RxBuffer[3] + RxBuffer[4] + RxBuffer[5] + RxBuffer[6] + RxBuffer[7] + RxBuffer[8] + RxBuffer[9] & 0xFF) == RxBuffer[10])
                    DecodeData(RxBuffer);

                this.BeginInvoke(new Action(() =>
                {
                    // Without a platform (none could be created) the angles are only shown.
                    if (appset.陀螺仪控制 && Platform.Current != null)
                    {
                        runplat();
                    }

                    this.lblrx.Text = rx.ToString("N2");
                    this.lblry.Text = ry.ToString("N2");
                    this.lblrz.Text = rz.ToString("N2");
                }));

            }
            catch (Exception)
            {
                // Any exception discards pending input, so the next read starts on fresh data.
                if (sp != null && sp.IsOpen) sp.DiscardInBuffer();
            }
        }


        /// <summary>
        /// The list is rebuilt on every drop-down, so newly attached ports appear.
        /// </summary>
        private void cmbport_DropDown(object sender, EventArgs e)
        {
            this.cmbport.Items.Clear();
            this.cmbport.Items.AddRange(SerialPort.GetPortNames());
        }
        /// <summary>
        /// An open port is closed before the new one is opened at the saved baud rate. With logging
        /// on, log.dat is overwritten with the last error.
        /// </summary>
        private void cmbport_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbport.SelectedIndex < 0) return;
            try
            {

                if (!bClosed) closeport();
                openport(this.cmbport.Text, gyroset.陀螺仪传感器波特率);

            }
            catch (Exception ex)
            {
                log(ex.Message);
                if (appset.Log) File.WriteAllText("log.dat", DateTime.Now.ToString() + ex.Message + "\r\n");
            }
            // The port's real state after the selection: Sp_DataReceived ignores data while it is
            // closed.
            bClosed = sp == null || !sp.IsOpen;
        }

        /// <summary>
        /// Three 16-bit values are read at offsets 2, 4 and 6 and scaled by 180/32768; for example
        /// 16384 gives 90 degrees. Only frame type 0x53 is handled: the first value becomes rz, the
        /// second negated becomes rx, the third ry. Other types leave the angles unchanged.
        /// </summary>
        void DecodeData(byte[] byteTemp)
        {
            double[] values = new double[4];
            values[0] = BitConverter.ToInt16(byteTemp, 2);
            values[1] = BitConverter.ToInt16(byteTemp, 4);
            values[2] = BitConverter.ToInt16(byteTemp, 6);
            byte bType = byteTemp[1];
            switch (bType)
            {
                case (0x53)://角度输出
                    rz = values[0] / 32768.0d * 180d;
                    rx = -values[1] / 32768.0d * 180d;
                    ry = values[2] / 32768.0d * 180d;
                    break;

            }
        }

        private void runplat()
        {
            double rxv = 0;
            double ryv = 0;
            double rzv = 0;
            string cmd = string.Empty;

            if (chkrxen.Checked)
            {
                rxv = chkrxrev.Checked ? -rx : rx;
            }
            if (chkryen.Checked)
            {
                ryv = chkryrev.Checked ? -ry : ry;
            }
            if (chkrzen.Checked)
            {
                rzv = chkrzrev.Checked ? -rz : rz;
            }

            if (Platform.Current.Parameter.DOF == 3)
                cmd = "@A3:" + rxv.ToString() + "," + ryv.ToString() + "," + platZ.Value.ToString() + "#";
            else
                cmd = "@A6:" + rxv.ToString("N2") + "," + ryv.ToString() + "," + rzv.ToString("N2") + ",0,0," + platZ.Value.ToString() + "#";

            Platform.Current.ProcessCmd(cmd);
        }
        /// <summary>
        /// Creates the settings object when none was loaded, for example when the gyro panel was
        /// hidden. The port is stored only if one is selected, and the height is saved as an
        /// integer.
        /// </summary>
        private void Save陀螺仪设置()
        {

            if (this.gyroset == null) this.gyroset = GyroSet.GetSet();
            if (cmbport.SelectedIndex > -1)
                this.gyroset.陀螺仪传感器串口号 = cmbport.SelectedItem.ToString();
            this.gyroset.陀螺仪运动平台高度 = Convert.ToInt32(platZ.Value);
            gyroset.陀螺仪Rx使能 = chkrxen.Checked;
            gyroset.陀螺仪Rx取反 = chkrxrev.Checked;
            gyroset.陀螺仪Ry使能 = chkryen.Checked;
            gyroset.陀螺仪Ry取反 = chkryrev.Checked;
            gyroset.陀螺仪Rz使能 = chkrzen.Checked;
            gyroset.陀螺仪Rz取反 = chkrzrev.Checked;
            gyroset.Save();
        }
        /// <summary>
        /// The port is selected only if the list already has items. platZ throws if the saved
        /// height lies outside its range, which the designer leaves at the default 0 to 100.
        /// </summary>
        private void Get陀螺仪设置()
        {
            if (this.cmbport.Items.Count > 0)
            {
                this.cmbport.SelectedItem = gyroset.陀螺仪传感器串口号;
            }
            this.platZ.Value = gyroset.陀螺仪运动平台高度;
            this.chkrxen.Checked = gyroset.陀螺仪Rx使能;
            this.chkrxrev.Checked = gyroset.陀螺仪Rx取反;
            this.chkryen.Checked = gyroset.陀螺仪Ry使能;
            this.chkryrev.Checked = gyroset.陀螺仪Ry取反;
            this.chkrzen.Checked = gyroset.陀螺仪Rz使能;
            this.chkrzrev.Checked = gyroset.陀螺仪Rz取反;

        }
        #endregion


    }
}
