using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    public partial class License_load : Form
    {
        public License_load()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The caller tells the two buttons apart by the result: OK for this button, Cancel for
            // the load button.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;

            Close();

        }


        /// <summary>
        /// 选择license.dat文件并复制到指定目录
        /// </summary>
        /// <returns>操作结果信息</returns>
        public static string SelectAndCopyLicenseFile()
        {
            // This path depends on the working directory at launch, not on where the executable
            // sits.
            string sourceDir = Environment.CurrentDirectory+ @"\License"; // 源文件夹
            string targetDir = @"C:\temp\SYDETIA\License";   // 目标文件夹
          
            try
            {
                // 创建文件选择对话框
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "选择license.dat文件";
                    openFileDialog.Filter = "license文件|license.dat|所有文件|*.*";
                    openFileDialog.FilterIndex = 1; // 默认选择license.dat过滤器
                    openFileDialog.RestoreDirectory = true;

                    // 显示对话框
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string selectedFile = openFileDialog.FileName;

                        // 确保源目录存在
                        if (!Directory.Exists(sourceDir))
                        {
                            Directory.CreateDirectory(sourceDir);
                        }

                        // 确保目标目录存在
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }
                        // 目标文件路径
                        string targetFile = Path.Combine(sourceDir, "license.dat");
                        string targetFile2 = Path.Combine(targetDir, "license.dat");
                        // 检查并删除已存在的 license.dat 文件
                        if (File.Exists(targetFile))
                        {
                            try
                            {
                                File.Delete(targetFile);
                                Console.WriteLine("文件已成功删除。");
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("删除文件时出错: " + ex.Message);
                            }
                        }
                        // 复制文件（覆盖已存在的文件）
                        try
                        {
                            // The same file is written to both places under the fixed name
                            // license.dat, whatever the name of the selected file.
                            File.Copy(selectedFile, targetFile, true);
                            File.Copy(selectedFile, targetFile2, true);
                            Console.WriteLine("文件已成功删除。");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("复制文件时出错: " + ex.Message);
                        }

                        return $"成功：license.data已从 {selectedFile} 复制到 {targetFile}" ;
                    }
                    else
                    {
                        return "操作取消：用户未选择文件";
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                return $"错误：无权限访问目录或文件 - {ex.Message}";
            }
            catch (IOException ex)
            {
                return $"错误：文件操作失败 - {ex.Message}";
            }
            catch (Exception ex)
            {
                return $"错误：发生未知异常 - {ex.Message}";
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {

            // The result string is ignored. The dialog closes with Cancel even if the user
            // cancelled the file picker.
            SelectAndCopyLicenseFile();
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void License_load_Load(object sender, EventArgs e)
        {

        }
    }
}
