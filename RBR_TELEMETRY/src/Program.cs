using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
 
public class Program
{
    /// <summary>
    /// Cancelled only by the Ctrl+C handler; StartAsync returns as soon as the receive thread has
    /// been started, and Main then waits on this token.
    /// </summary>
    private static readonly CancellationTokenSource _cancellationTokenSource = new 
        CancellationTokenSource();
    private static UdpTelemetryForwarder _forwarder;
 
    public static async Task Main(string[] args)
    {
        Console.WriteLine("RBR遥测数据转发器 - C#版本");
        Console.WriteLine("================================");
 
        // 处理Ctrl+C退出
        Console.CancelKeyPress += (sender, e) =>
        {
            // Setting Cancel keeps the process alive so the cancellation can be signalled instead
            // of the runtime ending it at once.
            e.Cancel = true;
            _cancellationTokenSource.Cancel();
            Console.WriteLine("\n正在停止服务...");
        };
 
        try
        {
            // 创建并启动转发器
            _forwarder = new UdpTelemetryForwarder(
                receiveIp: "127.0.0.1",
                receivePort: 6776,
                sendIp: "127.0.0.1",
                sendPort: 20419
            );
 
            // The ports must match the sending game's output port and the receiving application's
            // input port; the bind fails if 6776 is already taken.
            await _forwarder.StartAsync(_cancellationTokenSource.Token);
            // Runs until Ctrl+C cancels the token.
            await Task.Delay(Timeout.Infinite, _cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("服务已正常停止");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"服务异常: {ex.Message}");
        }
    }
}
