using System.Net.Sockets;
using System.Text;

namespace SIXSTICKPRO
{
    /// <summary>
    /// 给 Python 脚本用的外部接口：把字符串经 UDP 发到 target_address:target_port
    /// </summary>
    class third_api
    {
        public string target_address;
        public int target_port;
        UdpClient udp = new UdpClient();

        public void third_api_init_remote_endpoint(string ip, int port)
        {
            target_address = ip;
            target_port = port;
        }

        public void third_api_send_string(string data)
        {
            byte[] bytes = Encoding.Default.GetBytes(data);
            udp.Send(bytes, bytes.Length, target_address, target_port);
        }
    }
}
