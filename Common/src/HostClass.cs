/*
 * Listens for UDP datagrams on udpAppServerPort (9800 by default) with a background thread and
 * passes each one from the accepted address to Executor.My.Execute. After each datagram it can
 * answer the sender with a running counter and ok or err. Callers set the port and filter with
 * SetUdpServer, then call startAppUDPsvr; the receive thread and the setters share udpAppServer,
 * RemoteApp_IP and the reply socket without locking.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Common
{
    /// <summary>
    /// 作为一个服务端进程运行,监听UDP,收到UDP后触发事件  
    /// **废弃,不再单个应用上使用,而是使用中间插件来进行通讯
    /// </summary>
    public class HostClass
    {
        private UdpClient udpAppServer;
        private Thread svrthread;
        private UdpClient responseudp;
        public int udpAppServerPort = 9800;

        /// <summary>
        /// 是否建立了UDP通讯
        /// </summary>
        public bool isUdpServerlink = false;

        /// <summary>
        /// 最后一个环节的错误信息
        /// </summary>
        public string lasterr;

        /// <summary>
        /// 应用程序的远端IP,如果不设置,则不检查
        /// </summary>
        public string RemoteApp_IP = null;

        /// <summary>
        /// 接收到上层应用程序的UDP
        /// </summary>
        public event EventHandler AppMsgReceived;

        public event EventHandler ErrMsgReceived;

        private int responsecounter = 0;
        public bool ResponseEnable = true;
        private bool thread_flag = true;

        public HostClass()
        {

        }

        public void SetUdpServer(string clientIp, int serverport)
        {
            // Closing the socket makes the receive thread's pending Receive throw; the loop logs
            // that and then waits for a new socket. The new port takes effect only when
            // startAppUDPsvr runs again.
            if (udpAppServer != null)
            {
                udpAppServer.Close();
                udpAppServer = null;
            }
            // An empty clientIp keeps the previous filter; this method cannot set it back to null.
            if (!string.IsNullOrEmpty( clientIp))
                RemoteApp_IP = clientIp;
            udpAppServerPort = serverport;
        }

        /// <summary>
        ///  关闭回发响应所用的连接
        /// </summary>

        public void SetUdpResponsePort(int remoteport)
        {
            // Closes and forgets the reply socket; the receive loop creates a new one for the next
            // reply.
            try
            {
                if (responseudp != null)
                {
                    responseudp.Close();
                    responseudp = null;
                }
            }
            catch { }

        }

        /// <summary>
        /// 由外部调用,指定一个端口接收指令
        /// </summary>
        public void startAppUDPsvr()
        {
            try
            {
                // Binding fails if the port is already taken; the catch then leaves
                // isUdpServerlink false.
                if (udpAppServer == null)
                    udpAppServer = new UdpClient(udpAppServerPort);
                // The receive thread is started once; after SetUdpServer it goes on with the new
                // socket.
                if (svrthread == null)
                {
                    svrthread = new Thread(udpserverfunc);
                    svrthread.IsBackground = true;
                    svrthread.Start();
                }
                isUdpServerlink = true;
            }
            catch { isUdpServerlink = false; }

        }
        private void stopAppUDPSvr()
        {
            try
            {
                svrthread.Abort();
                if (udpAppServer != null)
                    udpAppServer.Close();
                isUdpServerlink = false;
            }
            catch { }
        }

        private void udpserverfunc()
        {
            // Receive overwrites remoteip with each sender's address and port, which the reply
            // below goes back to.
            IPEndPoint remoteip = new IPEndPoint(IPAddress.Any, 0);
            string response = string.Empty;

            while (thread_flag)
            {
                bool isok = false;
                try
                {
                    // SetUdpServer closes the socket; wait for startAppUDPsvr to open the next one
                    UdpClient server = udpAppServer;
                    if (server == null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    byte[] rec_buffer = server.Receive(ref remoteip);
                    // The filter compares address strings exactly; null accepts every sender.
                    if (RemoteApp_IP == null || RemoteApp_IP == remoteip.Address.ToString())
                    {
                        AppMsgReceived?.Invoke(rec_buffer, EventArgs.Empty);

                        if (Platform.Current != null)
                        {
                            isok = Executor.My.Execute(rec_buffer);
                            if (!isok)
                            {
                                ErrMsgReceived?.Invoke("err", EventArgs.Empty);
                            }

                        }
                        else
                            ErrMsgReceived?.Invoke("no plat file", EventArgs.Empty);

                    }
                    // A reply is sent for every datagram, filtered or not; datagrams from other
                    // addresses or with no Platform.Current are answered with err because isok
                    // stays false.
                    if (ResponseEnable)
                    {
                        if (responseudp == null)
                        {
                            responseudp = new UdpClient();
                        }
                        // The counter counts replies, not successes: the third reply, if it
                        // succeeded, is "3:ok\r\n".
                        responsecounter++;
                        if (isok)
                            response = $"{responsecounter}:ok\r\n";
                        else

                            response = $"{responsecounter}:err\r\n";


                        byte[] buf = Encoding.Default.GetBytes(response);
                        IPEndPoint iep1 = new IPEndPoint(remoteip.Address, remoteip.Port);

                        // The send is not awaited, so its failures are not seen by the catch
                        // below.
                        responseudp.SendAsync(buf, buf.Length, iep1);

                    }

                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on with the next datagram.
                    Applog.Logerr(ex.Message);

                }
            }
        }

    }

}
