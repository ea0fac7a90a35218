/*
 * Sends log text to a configured URL as a form-encoded POST, with an optional token field, and
 * reports success as a bool. UploadLog and UploadLogs join and check the messages, and
 * UploadLogFile checks and reads a file. All three then hand the text to SendToServer, which makes
 * up to MaxRetries blocking attempts and pauses after failed ones. Only an HTTP 200 reply counts
 * as success, and argument and size problems throw before any request is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CALDARIA
{
    public class LogUploader
    {
        // 配置参数
        public string ServerUrl { get; set; }
        public string AuthToken { get; set; }
        /// <summary>
        /// Total number of attempts, not extra ones: at the default 3, a send that throws every
        /// time is tried three times with two pauses of RetryDelay between. Zero or less makes
        /// SendToServer return false without sending.
        /// </summary>
        public int MaxRetries { get; set; } = 3;
        public int RetryDelay { get; set; } = 2000; // 毫秒
        /// <summary>
        /// UploadLogs checks this against the joined text's length in characters, and UploadLogFile
        /// against the file's length in bytes. Both checks come before URL escaping, so the encoded
        /// body can be larger.
        /// </summary>
        public int MaxLogSize { get; set; } = 102400; // 最大日志大小(100KB)

        // 构造函数
        public LogUploader(string serverUrl, string authToken = null)
        {
            ServerUrl = serverUrl ?? throw new ArgumentNullException(nameof(serverUrl));
            AuthToken = authToken;
        }

        // 上传单条日志
        public bool UploadLog(string logMessage)
        {
            if (string.IsNullOrWhiteSpace(logMessage))
            {
                throw new ArgumentException("日志内容不能为空", nameof(logMessage));
            }

            return UploadLogs(new[] { logMessage });
        }

        // 上传多条日志
        public bool UploadLogs(IEnumerable<string> logMessages)
        {
            if (logMessages == null)
            {
                throw new ArgumentNullException(nameof(logMessages));
            }

            StringBuilder sb = new StringBuilder();
            foreach (string log in logMessages)
            {
                // Null, empty and whitespace-only entries are dropped silently; each kept entry
                // ends with a line break, so messages "a" and "b" become "a", newline, "b",
                // newline.
                if (!string.IsNullOrWhiteSpace(log))
                {
                    sb.AppendLine(log);
                }
            }

            // Reached when the sequence is empty or every entry was blank.
            if (sb.Length == 0)
            {
                throw new ArgumentException("没有有效的日志内容", nameof(logMessages));
            }

            if (sb.Length > MaxLogSize)
            {
                throw new InvalidOperationException(
                    $"日志内容超过最大允许大小 ({MaxLogSize} 字节)");
            }

            return SendToServer(sb.ToString());
        }

        // 上传日志文件
        public bool UploadLogFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("日志文件不存在", filePath);
            }

            FileInfo fi = new FileInfo(filePath);
            // The limit is checked from the file's length before reading, so an oversized file is
            // never loaded.
            if (fi.Length > MaxLogSize)
            {
                throw new InvalidOperationException(
                    $"日志文件超过最大允许大小 ({MaxLogSize} 字节)");
            }

            string logContent = File.ReadAllText(filePath);
            // The file text goes out as is, without the blank-line filtering that UploadLogs
            // applies.
            return SendToServer(logContent);
        }

        // 发送日志到服务器
        public bool SendToServer(string logContent)
        {
            int attempts = 0;
            bool success = false;

            // The loop ends on the first attempt that sees status 200 or after MaxRetries
            // attempts; the counter rises at the top of each attempt, so an exception thrown
            // anywhere still uses one up.
            while (attempts < MaxRetries && !success)
            {
                try
                {
                    attempts++;

                    // 创建HTTP请求
                    var request = (HttpWebRequest)WebRequest.Create(ServerUrl);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // The timeout is in milliseconds; a timed-out request or response ends the
                    // attempt with a WebException, which leads to a pause and a retry.
                    request.Timeout = 10000; // 10秒超时

                    // 准备POST数据
                    string postData = $"log_content={Uri.EscapeDataString(logContent)}";

                    // 添加认证令牌（如果有）
                    if (!string.IsNullOrEmpty(AuthToken))
                    {
                        postData += $"&token={Uri.EscapeDataString(AuthToken)}";
                    }

                    // Content and token are both percent-escaped before joining, so an & or =
                    // inside them cannot split the field pairs.
                    byte[] postBytes = Encoding.UTF8.GetBytes(postData);

                    // 设置内容长度
                    request.ContentLength = postBytes.Length;

                    // 写入请求数据
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(postBytes, 0, postBytes.Length);
                    }

                    // 获取响应
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // A non-200 reply that did not throw is logged and the loop goes straight
                        // to the next attempt with no pause, since pausing happens only in the
                        // catch blocks.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var reader = new System.IO.StreamReader(
                                response.GetResponseStream()))
                            {
                                string result = reader.ReadToEnd();
                                Console.WriteLine("服务器响应: " + result);
                                success = true;
                            }
                        }
                        else
                        {
                            Console.WriteLine(
                                $"服务器返回错误状态码: {(int)response.StatusCode} {response.StatusDescription}");
                        }
                    }
                }
                catch (WebException webEx)
                {
                    // 处理网络错误
                    var httpResponse = webEx.Response as HttpWebResponse;
                    // HttpWebRequest throws WebException for error statuses such as 404 or 500 and
                    // attaches the response, whose body is printed; connection failures and
                    // timeouts carry no response, so only the message is printed.
                    if (httpResponse != null)
                    {
                        using (var reader = new System.IO.StreamReader(
                            httpResponse.GetResponseStream()))
                        {
                            string error = reader.ReadToEnd();
                            Console.WriteLine(
                                $"HTTP错误 ({(int)httpResponse.StatusCode}): {error}");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"网络错误: {webEx.Message}");
                    }

                    // 如果不是最后一次尝试，等待后重试
                    if (attempts < MaxRetries)
                    {
                        Thread.Sleep(RetryDelay);
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a malformed ServerUrl rejected by
                    // WebRequest.Create, is logged and retried in the same way.
                    Console.WriteLine($"发送日志时出错: {ex.Message}");

                    // 如果不是最后一次尝试，等待后重试
                    if (attempts < MaxRetries)
                    {
                        Thread.Sleep(RetryDelay);
                    }
                }
            }

            return success;
        }

    }
}
