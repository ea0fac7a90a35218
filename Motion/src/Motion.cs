using System.Net;
using System.Net.Sockets;
using System;
using System.Text;
using System.Threading;
using UnityEngine;

public class Motion : MonoBehaviour
{

    //3d 运动工程 
    //udp 通讯 
    Thread g_udp_thread;
    UdpClient g_udp_listener;
    public GameObject chair;

    public float roll = 0.0f;

    public float yaw = 0.0f;

    public float pitch = 0.0f;

    public float height = 0.0f;

    public float foward = 0.0f;

    public float transverse = 0.0f;

    /// <summary>
    /// Parse uses the current culture, and any unparsable text becomes 0 rather than an error.
    /// </summary>
    float ParseFloat(string oText)

    {
        try
        {

            return float.Parse(oText);

        }
        catch
        {

            return 0;

        }
    }


    float get_value_for_key(string data, string key_word)
    {
        // Without a ';' anywhere the whole datagram yields 0, so a payload carrying a single "R=5"
        // with no separator sets nothing.
        if (data.Contains(";"))
        {
            var spl1 = data.Split(';');
            for (int i = 0; i < spl1.Length; i++)
            {
                // Contains matches the key anywhere in the field, so the first field holding that
                // letter wins, whatever precedes the '='.
                if (spl1[i].Contains(key_word))
                {
                    var spl2 = spl1[i].Split('=');
                    if (spl2.Length < 2)
                    {
                        continue;
                    }

                    return ParseFloat(spl2[1]);
                }
            }

        }

        return 0.0f;
    }
    // Start is called before the first frame update
    void Start()
    {
        start_udp_thread();
    }

    void start_udp_thread()
    {

        g_udp_thread = new Thread(new ThreadStart(thread_function));
        g_udp_thread.IsBackground = true;
        g_udp_thread.Start();
    }


    private void thread_function()
    {
        //建立本地IPEndpoint对象，可以理解为IP包的header包的源IP源端口
        //主要作用是绑定发送端口，以及限定接收信息的IP地址和端口
        IPEndPoint localep = new IPEndPoint(IPAddress.Any, 64);
        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        UdpClient UdpListener = g_udp_listener = new UdpClient(localep);

        // Receive blocks until a datagram arrives; OnDestroy closes the socket, which ends it and
        // the thread with it.
        while (true)
        {

            Byte[] buffer;
            try
            {
                buffer = UdpListener.Receive(ref sender);
            }
            catch (Exception)
            {
                return;
            }

            string data = Encoding.ASCII.GetString(buffer);
            // These fields are written here and read by Update on the main thread without locking,
            // so one frame may mix values from two datagrams.
            roll = get_value_for_key(data, "R");


            yaw = get_value_for_key(data, "Y");
            pitch = get_value_for_key(data, "P");
            height = get_value_for_key(data, "H");

            foward = get_value_for_key(data, "F");
            transverse = get_value_for_key(data, "T");

        }
    }


    // The scene is unloaded or the application quits: the port is released for the next scene.
    void OnDestroy()
    {
        g_udp_listener?.Close();
    }

    // Update is called once per frame
    void Update()
    {
        // Axes are filled as (roll, yaw, pitch), so x takes roll and z takes pitch.
        chair.transform.eulerAngles = new Vector3(roll, yaw, pitch);
        chair.transform.position = new Vector3(foward, height, transverse);
    }
}
