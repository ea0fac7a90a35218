using System;
using System.IO;
using System.Net;
using System.Text;

namespace SIXSTICKPRO
{
    /// <summary>
    /// Posts log text as a form field, retrying failed attempts with a fixed pause between them.
    /// </summary>
    public class LogUploader
    {
        // 配置属性
        public string ServerUrl { get; set; }
        public string AuthToken { get; set; }
        /// <summary>
        /// This is the total number of attempts. A value of 0 or less makes SendToServer return
        /// false without sending.
        /// </summary>
        public int MaxRetries { get; set; } = 3;
        /// <summary>
        /// Sleeps between failed attempts, not after the last one, and blocks the calling thread.
        /// </summary>
        public int RetryDelay { get; set; } = 2000; // 毫秒
        /// <summary>
        /// UploadLogs compares the character count, including the line breaks it adds.
        /// UploadLogFile compares the file length in bytes.
        /// </summary>
        public int MaxLogSize { get; set; } = 1024 * 100; // 默认最大日志大小100KB

        public LogUploader(string serverUrl, string authToken = null)
        {
            ServerUrl = serverUrl ?? throw new ArgumentNullException(nameof(serverUrl));
            AuthToken = authToken;
        }

        /// <summary>
        /// 上传单条日志消息
        /// </summary>
        public bool UploadLog(string logMessage)
        {
            if (string.IsNullOrWhiteSpace(logMessage))
                throw new ArgumentException("日志内容不能为空", nameof(logMessage));

            // A blank single message throws here. UploadLogs drops blank entries and throws only
            // when none are left.
            return UploadLogs(new[] { logMessage });
        }

        /// <summary>
        /// 上传多条日志消息
        /// </summary>
        public bool UploadLogs(IEnumerable<string> logMessages)
        {
            if (logMessages == null)
                throw new ArgumentNullException(nameof(logMessages));

            var sb = new StringBuilder();
            foreach (var msg in logMessages)
            {
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    sb.AppendLine(msg);
                }
            }

            if (sb.Length == 0)
                throw new ArgumentException("没有有效的日志内容", nameof(logMessages));

            if (sb.Length > MaxLogSize)
                throw new InvalidOperationException($"日志内容超过最大允许大小 ({MaxLogSize} 字节)");

            return SendToServer(sb.ToString());
        }

        /// <summary>
        /// 上传日志文件
        /// </summary>
        public bool UploadLogFile(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("日志文件不存在", filePath);

            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Length > MaxLogSize)
                throw new InvalidOperationException($"日志文件超过最大允许大小 ({MaxLogSize} 字节)");

            string logContent = File.ReadAllText(filePath);
            return SendToServer(logContent);
        }

        /// <summary>
        /// 发送日志到服务器
        /// </summary>
        public bool SendToServer(string logContent)
        {
            int attempts = 0;
            bool success = false;

            // The loop stops at the first 200 OK. Any other status that does not throw is retried
            // at once, with no delay.
            while (attempts < MaxRetries && !success)
            {
                try
                {
                    attempts++;

                    var request = (HttpWebRequest)WebRequest.Create(ServerUrl);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.Timeout = 10000; // 10秒超时

                    // 添加认证令牌（如果提供了）
                    string postData = "log_content=" + Uri.EscapeDataString(logContent);
                    if (!string.IsNullOrEmpty(AuthToken))
                    {
                        postData += "&token=" + Uri.EscapeDataString(AuthToken);
                    }

                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    // ContentLength must be the UTF-8 byte count, not the string length, or the
                    // body is cut short or the request stalls.
                    request.ContentLength = byteArray.Length;

                    using (Stream dataStream = request.GetRequestStream())
                    {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var reader = new StreamReader(response.GetResponseStream()))
                            {
                                string result = reader.ReadToEnd();
                                Console.WriteLine("服务器响应: " + result);
                                success = true;
                            }
                        }
                        else
                        {
                            Console.WriteLine($"服务器返回错误状态码: {(int)response.StatusCode} {response.StatusDescription}");
                        }
                    }
                }
                catch (WebException ex)
                {
                    // HTTP error statuses arrive here with a response attached. Connection
                    // failures and timeouts carry none.
                    var resp = ex.Response as HttpWebResponse;
                    if (resp != null)
                    {
                        using (var reader = new StreamReader(resp.GetResponseStream()))
                        {
                            Console.WriteLine($"HTTP错误 ({(int)resp.StatusCode}): {reader.ReadToEnd()}");
                        }
                    }
                    else
                    {
                        Console.WriteLine("网络错误: " + ex.Message);
                    }

                    if (attempts < MaxRetries)
                    {
                        System.Threading.Thread.Sleep(RetryDelay);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("发送日志时出错: " + ex.Message);
                    if (attempts < MaxRetries)
                    {
                        System.Threading.Thread.Sleep(RetryDelay);
                    }
                }
            }

            return success;
        }
    }
}
