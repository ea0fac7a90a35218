/*
 * Uploads a .bin file from the process's current directory to a fixed HTTP endpoint as a
 * multipart/form-data POST and returns the server's reply as text. UploadFileToFolder first checks
 * that the file exists. It then writes a folderName text field, the file part streamed in 4 KB
 * chunks, and the closing boundary, and it reads the response only after the request stream has
 * been closed. Network failures come back as an ApplicationException wrapping the WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    public class BinFileUploader
    {
        /// <summary>
        /// Endpoint that every upload posts to; it is set once in the constructor.
        /// </summary>
        private string _serverUrl;

        public BinFileUploader()
        {
            _serverUrl = "http://updates.example/P2PSPEAK/binup.php";
        }

        public string UploadFileToFolder(string file_name, string folderName)
        {
            // file_name is given without its extension, so "fw" resolves to "<current
            // directory>\fw.bin". Checking here makes a missing file fail before any connection is
            // opened.
            string filePath = Environment.CurrentDirectory + "\\" + file_name + ".bin";
            if (!File.Exists(filePath))
                throw new FileNotFoundException("文件不存在", filePath);

            string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".bin")
                throw new ArgumentException("只支持.bin文件");

            try
            {
                // 创建请求
                WebRequest request = WebRequest.Create(_serverUrl);
                request.Method = "POST";

                // 生成唯一的边界字符串
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // Set before GetRequestStream, because HttpWebRequest rejects header changes once
                // the request stream has been obtained.
                request.ContentType = "multipart/form-data; boundary=" + boundary;

                using (Stream requestStream = request.GetRequestStream())
                {
                    // 添加文件夹名称字段
                    string folderNameFormItem =
                        "--" + boundary + "\r\n" +
                        "Content-Disposition: form-data; name=\"folderName\"\r\n\r\n" +
                        folderName + "\r\n";

                    byte[] folderNameBytes = Encoding.UTF8.GetBytes(folderNameFormItem);
                    requestStream.Write(folderNameBytes, 0, folderNameBytes.Length);

                    // 添加文件
                    string fileHeader =
                        "--" + boundary + "\r\n" +
                        "Content-Disposition: form-data; name=\"binFile\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\n" +
                        "Content-Type: application/octet-stream\r\n\r\n";

                    byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
                    requestStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                    // 写入文件内容
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buffer = new byte[4096];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                    }

                    // 写入结束边界
                    byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                    requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                }

                // 获取响应
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // 处理详细的网络错误
                if (ex.Response != null)
                {
                    // A response attached to the exception carries the server's error body, and
                    // that body becomes the exception message.
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        string errorResponse = reader.ReadToEnd();
                        throw new ApplicationException($"上传错误: {errorResponse}", ex);
                    }
                }
                // With no response, as on a connect or timeout failure, only the exception message
                // is reported. Errors that are not a WebException, such as file read errors,
                // propagate unwrapped.
                throw new ApplicationException($"网络错误: {ex.Message}", ex);
            }
        }
    }


}
