/*
 * Turns incoming packets and command strings into calls on Platform.Current. The static 数据协议 picks
 * the path: 默认 treats the bytes as text, while xplane and dcs go through the matching parser and
 * move the platform by the returned pose. Text starting with '#' names a script file that runs
 * line by line on a background task, text starting with '@' goes to Platform.ProcessCmd, and
 * anything else is one command keyed by its first space-separated token. Failures are reported
 * through LastErr and ExecuteErr rather than exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// 命令执行器，可以执行单行命令，也可以执行多行结构的脚本
    /// </summary>
    public class Executor
    {
        /// <summary>
        /// Shared instance that HostClass uses for every received datagram; scripts started through
        /// it keep running while later calls come in.
        /// </summary>
        public static Executor My = new Executor();

        private System.Timers.Timer tm;

        /// <summary>
        /// 暂停命令是否执行完成
        /// </summary>
        public bool TimerOn = false;

        /// <summary>
        /// 执行错误,通常产生在读取文件,字符串转换,解析命令等环节
        /// </summary>
        public event EventHandler ExecuteErr;
        /// <summary>
        /// 脚本中的一条命令开始执行
        /// </summary>
        public event EventHandler BeginExecute;
        /// <summary>
        /// 脚本中的一条命令执行结束
        /// </summary>
        public event EventHandler EndExecute;
        /// <summary>
        /// Text of the most recent failure; it is overwritten, not cleared, so a later success
        /// leaves the old message in place.
        /// </summary>
        public string LastErr;

        /// <summary>
        /// Static, so the protocol applies to every Executor and every packet until it is changed.
        /// </summary>
        public static ProtocalEnum 数据协议 = ProtocalEnum.默认;

        public bool Execute(byte[] b)
        {
            // In default mode the bytes are text, logged verbatim when 调试模式 is on.
            if (数据协议 == ProtocalEnum.默认)
            {
                string cmd = Encoding.Default.GetString(b);
                if (ClassPlatset.my.调试模式)
                    Applog.Loginfo(cmd);
                return Execute(cmd);
            }
            else
            {
                // 微软飞行模拟, 自定义 and any other value leave d null, so such packets are only logged
                // and the call returns false.
                double[] d = null;
                switch (数据协议)
                {
                    case ProtocalEnum.xplane:
                        d = XplaneParser.my.GetPos(b);
                        break;
                    case ProtocalEnum.dcs:
                        d = DCSParser.my.GetPos(b);
                        break;
                    case ProtocalEnum.微软飞行模拟:
                        break;
                    case ProtocalEnum.自定义:
                        break;
                    default:
                        break;
                }
                if (d != null)
                {
                    Platform.Current.RunEura(d);
                    // Both parsers return six values, which this log line indexes as d[0] to d[5].
                    if (ClassPlatset.my.调试模式)
                        Applog.Loginfo(string.Format("@A6:{0:n2},{1:n2},{2:n2},{3:n2},{4:n2},{5:n2}", d[0], d[1], d[2], d[3], d[4], d[5]));
                    return true;
                }
                else
                {
                    string cmd = Encoding.Default.GetString(b);
                    if (ClassPlatset.my.调试模式)
                        Applog.Loginfo(cmd);
                    return false;
                }
            }
        }
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public bool Execute(string cmd)
        {

            if (cmd.StartsWith("#"))
            {
                cmd = cmd.Substring(1);
                // Example: "#demo" runs BaseDirectory\脚本\demo.txt; a name such as "..\other"
                // resolves outside that folder and is rejected by the full-path prefix check
                // below.
                string scriptdir = AppDomain.CurrentDomain.BaseDirectory + "\\脚本\\";
                string scriptpath = scriptdir + cmd + ".txt";
                try
                {
                    string fullscriptdir = Path.GetFullPath(scriptdir);
                    string fullscriptpath = Path.GetFullPath(scriptpath);
                    if (!fullscriptpath.StartsWith(fullscriptdir, StringComparison.OrdinalIgnoreCase))
                    {
                        LastErr = "脚本路径不在脚本目录内:" + cmd;
                        ExecuteErr?.Invoke(this, EventArgs.Empty);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // GetFullPath throws on names with invalid path characters; that is reported
                    // like any other failure.
                    LastErr = ex.Message;
                    ExecuteErr?.Invoke(this, EventArgs.Empty);
                    return false;
                }
                return ExecuteScriptFile(scriptpath);
            }
            else if (cmd.StartsWith("@"))
            {
                // The whole string, '@' included, goes to the platform; the base Platform returns
                // false.
                return Platform.Current.ProcessCmd(cmd);
            }
            else
            {
                return ExecuteCmd(cmd);
            }
        }
        /// <summary>
        /// 执行脚本
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool ExecuteScriptFile(string filename)
        {
            // Only file reading can fail here; the script itself runs later, so its errors arrive
            // through ExecuteErr after this has returned true.
            try
            {
                string _script = File.ReadAllText(filename);
                return ExecuteScript(_script);
            }
            catch (Exception ex)
            {
                LastErr = ex.Message;
                ExecuteErr?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }
        /// <summary>
        /// 执行脚本
        /// </summary>
        /// <param name="_script"></param>
        /// <returns></returns>
        public bool ExecuteScript(string _script)
        {
            // The script runs on a new task and this method returns true at once, before any line
            // has run; two scripts started in turn run at the same time.
            Task tk = new Task(() =>
            {

                // CRLF line ends give no empty commands between them
                string[] cmds = _script.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Empty lines are dropped by the split, so n counts only non-empty lines.
                int n = cmds.Length;
                for (int i = 0; i < n; i++)
                {
                    // Both events carry the constant string "i,n" as sender, not the current index
                    // or count.
                    BeginExecute?.Invoke("i,n", EventArgs.Empty);
                    ExecuteCmd(cmds[i]);
                    // Each non-TM line is followed by a MoveTime wait, e.g. 50 ms with the default
                    // packet interval; a TM line sleeps for its own duration instead. A failing
                    // line still gets the wait and the loop goes on.
                    if (!cmds[i].StartsWith("TM"))
                        System.Threading.Thread.Sleep(Platform.Current.MoveTime);
                    EndExecute?.Invoke("i,n", EventArgs.Empty);
                }
            });
            tk.Start();
            return true;
        }
        /// <summary>
        /// Dispatches one command on its first token and returns true when the token was recognised
        /// and nothing threw; a recognised G or L command with too few numbers does nothing and
        /// still returns true. Numbers are parsed with the current culture, and any parse or index
        /// error is caught below.
        /// </summary>
        private bool ExecuteCmd(string cmd)
        {
            try
            {
                double[] x;
                // Splitting on single spaces keeps empty tokens, so "A3 1  2 3" with two spaces
                // yields an empty field that fails to parse.
                string[] ar = cmd.Trim().Split(' ');

                string head = ar[0];
                // 以角度运动,DOF和指定的命令不符合时,会跳过
                if (head == "G")
                {
                    // G and L read three values on a 3-DOF platform and six otherwise, while A3/A6
                    // and C3/C6 fix the count regardless of DOF. G, A3 and A6 call RunEura; L, C3
                    // and C6 call RunLength.
                    if (Platform.Current.Parameter.DOF == 3)
                    {
                        if (ar.Length > 2)
                        {
                            x = new double[3];
                            x[0] = double.Parse(ar[1]);
                            x[1] = double.Parse(ar[2]);
                            x[2] = double.Parse(ar[3]);
                            Platform.Current.RunEura(x);
                        }
                    }
                    else
                    {
                        if (ar.Length > 5)
                        {

                            x = new double[6];
                            for (int j = 0; j < 6; j++)
                            {
                                x[j] = double.Parse(ar[j + 1]);
                            }
                            Platform.Current.RunEura(x);
                        }
                    }
                }
                //运动指定位置,DOF和指定的命令不符合时,会跳过
                else if (head == "L")
                {
                    if (Platform.Current.Parameter.DOF == 3)
                    {
                        if (ar.Length > 2)
                        {
                            x = new double[3];
                            x[0] = double.Parse(ar[1]);
                            x[1] = double.Parse(ar[2]);
                            x[2] = double.Parse(ar[3]);
                            Platform.Current.RunLength(x);
                        }
                    }
                    else
                    {
                        if (ar.Length > 5)
                        {

                            x = new double[6];
                            for (int j = 0; j < 6; j++)
                            {
                                x[j] = double.Parse(ar[j + 1]);
                            }
                            Platform.Current.RunLength(x);
                        }
                    }
                }
                else if (head == "A3")
                {
                    x = new double[3];
                    for (int j = 0; j < 3; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunEura(x);
                }
                else if (head == "A6")
                {
                    x = new double[6];
                    for (int j = 0; j < 6; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunEura(x);
                }
                else if (head == "C3")
                {
                    if (ar.Length < 3)
                        return false;
                    x = new double[3];
                    for (int j = 0; j < 3; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunLength(x);
                }
                else if (head == "C6")
                {
                    x = new double[6];
                    for (int j = 0; j < 6; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunLength(x);
                }
                else if (head == "TX")
                {
                    // The second token is the effect text, the third the device address and the
                    // fourth a port that must parse as an int.
                    playeffect(ar[1], ar[2], int.Parse(ar[3]));
                }
                else if (head == "TM")
                {
                    // Seconds to milliseconds: "TM 1.5" blocks the calling thread for 1500 ms,
                    // which inside a script holds up the following lines.
                    System.Threading.Thread.Sleep((int)Math.Round(double.Parse(ar[1]) * 1000));
                }
                else if (head == "A3M")
                {
                    //绝对值运动并更改运动时间
                    int i = Platform.Current.MoveTime;
                    // The extra last token is a move time in ms for this one RunEura call: "A3M 1
                    // 2 3 200" moves with MoveTime 200, then the previous value is put back.
                    Platform.Current.MoveTime = int.Parse(ar[4]);

                    x = new double[3];
                    for (int j = 0; j < 3; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunEura(x);
                    Platform.Current.MoveTime = i;
                }
                else if (head == "A6M")
                {
                    int i = Platform.Current.MoveTime;
                    // Same as A3M with six values, so the time is the eighth token.
                    Platform.Current.MoveTime = int.Parse(ar[7]);
                    x = new double[6];
                    for (int j = 0; j < 6; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunEura(x);
                    Platform.Current.MoveTime = i;
                }
                else if (head == "C3M")
                {
                    int i = Platform.Current.MoveTime;
                    Platform.Current.MoveTime = int.Parse(ar[4]);
                    x = new double[3];
                    for (int j = 0; j < 3; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunLength(x);
                    Platform.Current.MoveTime = i;
                }
                else if (head == "C6M")
                {
                    int i = Platform.Current.MoveTime;
                    Platform.Current.MoveTime = int.Parse(ar[7]);
                    x = new double[6];
                    for (int j = 0; j < 6; j++)
                    {
                        x[j] = double.Parse(ar[j + 1]);
                    }
                    Platform.Current.RunLength(x);
                    Platform.Current.MoveTime = i;
                }
                else if (head == "RST")
                {
                    // RST, BOT, TOP and CEN call the platform's virtual reset and position
                    // methods, which do nothing in the base Platform.
                    Platform.Current.ResetPlat();
                }
                else if (head == "BOT")
                {
                    Platform.Current.GoBottom();
                }
                else if (head == "TOP")
                {
                    Platform.Current.GoTop();
                }
                else if (head == "CEN")
                {
                    Platform.Current.GoCenter();
                }
                else
                {
                    // The sender is the command text here but the exception object in the catch
                    // below, so handlers must check the sender's type.
                    ExecuteErr?.Invoke(cmd, EventArgs.Empty);
                    LastErr = "不识别的命令";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the command text is logged, not the exception message.
                Applog.Logerr(cmd);
                ExecuteErr?.Invoke(ex, EventArgs.Empty);
                LastErr = "解析命令遇到错误:" + cmd;
                return false;
            }

        }
        /// <summary>
        /// 执行特效的命令
        /// </summary>
        /// <param name="cmd">命令字符串</param>
        /// <param name="ip">设备IP</param>
        /// <param name="port">设备接收的端口</param>
        void playeffect(string cmd, string ip, int port)
        {
            // A new UdpClient is created for each effect; IPAddress.Parse accepts only a literal
            // address, so a host name throws and ExecuteCmd reports it.
            System.Net.Sockets.UdpClient ss = new System.Net.Sockets.UdpClient();

            System.Net.IPEndPoint iep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), port);

            // Example: "TX smoke" followed by an address and a port sends the text "@,smoke#" to
            // that endpoint.
            string cmd0 = "@," + cmd + "#";

            byte[] buffer = Encoding.Default.GetBytes(cmd0);
            ss.Send(buffer, buffer.Length, iep);
        }
        /// <summary>
        /// 启动定时器
        /// </summary>
        /// <param name="ms"></param>
        private void starttimer(double ms)
        {
            // The timer is created and its handler attached once; later calls only change the
            // interval and restart it.
            if (tm == null)
            {
                tm = new System.Timers.Timer();
                tm.Elapsed += Tm_Elapsed;
            }
            // The argument is taken as seconds: 2 gives a 2000 ms interval.
            tm.Interval = ms * 1000;
            tm.Start();
        }
        /// <summary>
        /// 停止定时器
        /// </summary>
        private void stoptimer()
        {
            if (tm != null)
                tm.Stop();
        }

        private void Tm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Setting TimerOn and stopping makes each start fire once; nothing in this class sets
            // TimerOn back to false.
            TimerOn = true;
            tm.Stop();
        }
    }
}
