/*
 * Listens for fixed-size binary telemetry on one UDP endpoint, converts each packet, smooths three
 * channels and sends the result to a second endpoint. StartAsync opens both sockets and starts a
 * background thread. That thread blocks on Receive, decodes with ByteArrayToStructure, converts,
 * filters, then encodes with StructureToByteArray and sends. Stop and Dispose close the sockets
 * that the thread uses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
 
public class UdpTelemetryForwarder : IDisposable
{
    private UdpClient _receiver;
    private UdpClient _sender;
    private bool _isRunning;
    private readonly IPEndPoint _receiveEndPoint;
    private readonly IPEndPoint _sendEndPoint;
    
    public UdpTelemetryForwarder(string receiveIp, int receivePort, string sendIp, int sendPort)
    {
        // IPAddress.Parse throws on a string that is not an IP address, so bad addresses fail here
        // before any socket exists.
        _receiveEndPoint = new IPEndPoint(IPAddress.Parse(receiveIp), receivePort);
        _sendEndPoint = new IPEndPoint(IPAddress.Parse(sendIp), sendPort);
    }
    
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Binding fails if the port is already taken. The catch below logs the error and
            // rethrows it to the caller.
            _receiver = new UdpClient(_receiveEndPoint);
            _sender = new UdpClient();
            _isRunning = true;
            
            Console.WriteLine($"UDP转发服务已启动");
            Console.WriteLine($"监听: {_receiveEndPoint}");
            Console.WriteLine($"转发到: {_sendEndPoint}");
            Console.WriteLine($"输入结构体大小: {Marshal.SizeOf<TelemetryData>()} 字节");
            Console.WriteLine($"输出结构体大小: {Marshal.SizeOf<SPageFilePhysics>()} 字节");
            Console.WriteLine("按Ctrl+C停止服务...");
            
            // The loop runs on a background thread that never ends; the process ends when Main
            // returns.
            start_thread_data_receive();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"启动失败: {ex.Message}");
            throw;
        }
    }
    /// <summary>
    /// On the first pass the inner loop only creates the wildcard endpoint. Every later pass blocks
    /// on Receive, which overwrites that endpoint with the sender's address.
    /// </summary>
    private void thread_data_receive() {
            // thread for udp read, infinite loop
            IPEndPoint RemoteIpEndPoint = null;
 
            while (true)
            {
                // The filters model a random walk with R = 0.01 and Q = 0.1. The first Filter call
                // returns the measurement unchanged. On the second call the predicted covariance
                // is 0.11, so the gain is 0.11 / 0.12, about 0.92. New filters are created only
                // after the inner loop breaks.
                ScalarKalman kfyawrate = new ScalarKalman(0.01, 0.1, 1.0, 0.0, 1.0);
                ScalarKalman kfaccel = new ScalarKalman(0.01, 0.1, 1.0, 0.0, 1.0);
                ScalarKalman kfspeed = new ScalarKalman(0.01, 0.1, 1.0, 0.0, 1.0);
 
                while (true)
                {
                    try {
                        if (RemoteIpEndPoint == null) {
                            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        }
                        else if (_receiver !=null) {
                            byte[] receivedData = _receiver.Receive(ref RemoteIpEndPoint);
 
                            // This length check is the only guard before ByteArrayToStructure.
                            // That method reads Marshal.SizeOf bytes from the array without
                            // checking its length.
                            if (receivedData.Length == Marshal.SizeOf(typeof(TelemetryData)))
                            {
                                var forzaData = TelemetryDataConverter.ConvertToForzaFormat(ByteArrayToStructure<TelemetryData>(receivedData));
                                // Filtering runs on the converted output: yaw rate in index 1,
                                // surge acceleration in index 2, and speed.
                                forzaData.localAngularVel[1] = (float)kfyawrate.Filter(forzaData.localAngularVel[1]);
                                forzaData.accG[2] = (float)kfaccel.Filter(forzaData.accG[2]);
                                forzaData.speedKmh = (float)kfspeed.Filter(forzaData.speedKmh);
                                
                                // 构造输出数据
                                byte[] outputData = StructureToByteArray(forzaData);
 
                                if (_sender != null) {
                                    _sender.Send(outputData, outputData.Length, _sendEndPoint);
                                }
                            } else {
                                Console.WriteLine($"数据包大小不匹配: 期望{ Marshal.SizeOf(typeof(TelemetryData)) }, 实际{receivedData.Length}");
                            }
                        }
                    }
                    catch (OperationCanceledException) {
                        break;
                    }
                    catch (Exception ex) {
                        Console.WriteLine($"处理错误: {ex.Message}");
                    }
                }
            }
    }
    private void start_thread_data_receive() {
        Thread rxThread = new Thread(thread_data_receive);
        rxThread.IsBackground = true;
        rxThread.Start();
    }
    
    private static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
    {
        // The array is pinned so the garbage collector cannot move it while PtrToStructure reads
        // from its address. It is unpinned in the finally block.
        GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            return (T)Marshal.PtrToStructure(
                handle.AddrOfPinnedObject(), typeof(T));
        }
        finally
        {
            handle.Free();
        }
    }
    
    private static byte[] StructureToByteArray<T>(T structure) where T : struct
    {
        int size = Marshal.SizeOf(structure);
        byte[] buffer = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            // false is passed because the unmanaged block was just allocated and holds no earlier
            // structure to free.
            Marshal.StructureToPtr(structure, ptr, false);
            Marshal.Copy(ptr, buffer, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return buffer;
    }
    
    public void Stop()
    {
        // The sockets are closed, but the receive thread is neither signalled nor joined here.
        _isRunning = false;
        _receiver?.Close();
        _sender?.Close();
        Console.WriteLine("UDP转发服务已停止");
    }
    
    public void Dispose()
    {
        Stop();
        _receiver?.Dispose();
        _sender?.Dispose();
    }
}
