/*
 * Presents a borderless, semi-transparent picker with four buttons, one per platform model. A
 * click first copies that model's program files from the KAC_ALL subfolder of the executable's
 * folder into the executable's folder and records the model name in c:\temp\Device.ini. Then
 * update_all_file copies the two display config files and every .bin and .bat file from the
 * executable's folder into C:\temp\YFDOF, and the form closes. The copy steps must run in that
 * order, because the second step picks up the display_cfg_kac.txt that the first step has just
 * placed.
 */
namespace SIXSTICKPRO
{
    public class device_selcet : Form
    {
        private System.ComponentModel.IContainer components;
        private Button button1;
        private Button button2;
        private Button button3;
        private Button button4;

        public device_selcet()
        {
            InitializeComponent();
            Opacity = 0.7;
        }
        /// <summary>
        /// Looks only at the top level of the executable's folder, not its subfolders; with no
        /// match the loop in update_all_file copies nothing.
        /// </summary>
        private FileInfo[] LoadFiles()
        {
            DirectoryInfo TheFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string moveout_filefilter = "*.bin";
            //遍历文件  

            return TheFolder.GetFiles(moveout_filefilter, SearchOption.TopDirectoryOnly);
        }
        //加载文件
        private FileInfo[] LoadBat()
        {
            DirectoryInfo TheFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string bat_filefilter = "*.bat";
            //遍历文件  
            return TheFolder.GetFiles(bat_filefilter, SearchOption.TopDirectoryOnly);
        }

        //更新文件
        private void update_all_file()
        {
            // 设置目标文件夹
            string targetFolder = "C://temp//YFDOF";

            // 获取BIN文件和批处理文件
            FileInfo[] binFiles = LoadFiles();
            // Same folder and search rule as the .bin list, so both lists come from the folder
            // that CopyKacFilesToCurrentDirectory fills.
            FileInfo[] batFiles = LoadBat();

            // 复制display_cfg.txt
            string displayCfgDestPath = targetFolder + "//display_cfg.txt";
            // Sources come from the executable's folder, where the file lists come from and where
            // the model's files were just copied, whatever the working directory is.
            System.IO.File.Copy(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "display_cfg.txt"),
                displayCfgDestPath, true);

            // 复制display_cfg_kac.txt
            string kacCfgDestPath = targetFolder + "//display_cfg_kac.txt";
            // The target folder is not created here, so it must already exist; otherwise File.Copy
            // throws and none of the later .bin or .bat files are copied.
            System.IO.File.Copy(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "display_cfg_kac.txt"),
                kacCfgDestPath, true);

            // 复制BIN文件到目标文件夹（保持原名称）
            for (int i = 0; i < binFiles.Length; i++)
            {
                // Keeps the source file name and overwrites existing files.
                string destPath = targetFolder + "//" + binFiles[i].Name;
                // Copies in the order GetFiles returns the files; a failure partway leaves the
                // earlier copies in place.
                System.IO.File.Copy(
                    binFiles[i].FullName,
                    destPath, true);
            }

            // 复制批处理文件到目标文件夹（保持原名称）
            for (int i = 0; i < batFiles.Length; i++)
            {
                // Same rule as the .bin loop: keeps the file name and overwrites any file already
                // there.
                string destPath = targetFolder + "//" + batFiles[i].Name;
                System.IO.File.Copy(
                    batFiles[i].FullName,
                    destPath, true);
            }
        }




        /// <summary>
        /// Copies the selected model's program files from KAC_ALL\buttonName into the executable's
        /// folder, overwriting what is there. A missing file only triggers a warning and is not
        /// counted. A missing folder is shown and then rethrown, so Device.ini is not written.
        /// </summary>
        public static int CopyKacFilesToCurrentDirectory(string buttonName)
        {
            // Counts only files actually copied, so the result ranges from 0 to 6; for example,
            // one missing file gives 5.
            int copiedCount = 0;

            try
            {
                // 获取当前可执行文件所在的目录
                string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // 构建源文件夹路径
                string sourceFolder = Path.Combine(currentDirectory, "KAC_ALL", buttonName);

                // 检查源文件夹是否存在
                if (!Directory.Exists(sourceFolder))
                {
                    // Thrown inside the try, so the catch below shows it to the user before
                    // rethrowing it.
                    throw new DirectoryNotFoundException($"源文件夹不存在: {sourceFolder}");
                }

                // 定义要复制的文件列表
                string[] filesToCopy = new[]
                {
                "CALDARIA.dll",
                "CALDARIA.exe",
                "CALDARIA.pdb",
                "CALDARIA.runtimeconfig.json",
                "CALDARIA.deps.json",
                "display_cfg_kac.txt"
            };

                // 复制每个文件
                foreach (string fileName in filesToCopy)
                {
                    // Source and target use the same file name, so each file replaces its namesake
                    // in the executable's folder.
                    string sourceFile = Path.Combine(sourceFolder, fileName);
                    string targetFile = Path.Combine(currentDirectory, fileName);

                    // 检查源文件是否存在
                    if (File.Exists(sourceFile))
                    {
                        // 复制文件（true参数表示覆盖已存在的文件）
                        File.Copy(sourceFile, targetFile, true);
                        copiedCount++;
                        Console.WriteLine($"已复制: {fileName}");
                    }
                    else
                    {
                        // Warns and moves on to the next name; the loop does not stop.
                        MessageBox.Show($"警告: 文件不存在 {sourceFile}");
                    }
                }

                MessageBox.Show($"复制完成! 成功复制 {copiedCount} 个文件");
            }
            catch (Exception ex)
            {
                MessageBox.Show("复制过程中发生错误: " + ex.Message);
                // Any failure, including a failed File.Copy, leaves the files already copied in
                // place and skips writing Device.ini.
                throw;
            }
            // Records the chosen model name as the only line of the file, replacing earlier
            // content. This needs c:\temp to exist.
            StreamWriter sw = new StreamWriter("c://temp//Device.ini", false);
            sw.WriteLine(buttonName);//写入数据
            sw.Close();
            return copiedCount;
        }

        /// <summary>
        /// Copies the model's files first, so the display_cfg_kac.txt just placed here is what
        /// update_all_file copies onward. If the copy throws, the form stays open.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
          CopyKacFilesToCurrentDirectory("DOF6_400");
            update_all_file();
            this.Close();
        }

        /// <summary>
        /// Same sequence as button1; the model string must match a subfolder name under KAC_ALL.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
             CopyKacFilesToCurrentDirectory("DOF4_400");
            update_all_file();
            this.Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
           CopyKacFilesToCurrentDirectory("DOF6_750");
            update_all_file();
            this.Close();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            CopyKacFilesToCurrentDirectory("DOF4_750");
            update_all_file();
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the four buttons out in a column at 99-pixel steps and removes the border and
        /// control box, so the window has no title bar.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            button4 = new Button();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Font = new System.Drawing.Font("Microsoft YaHei UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            button1.Location = new System.Drawing.Point(12, 12);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(739, 93);
            button1.TabIndex = 0;
            button1.Text = "斯图尔特6轴400瓦电机平台";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.Font = new System.Drawing.Font("Microsoft YaHei UI", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            button2.Location = new System.Drawing.Point(12, 111);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(739, 93);
            button2.TabIndex = 1;
            button2.Text = "斯图尔特4轴400瓦电机平台";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.Font = new System.Drawing.Font("Microsoft YaHei UI", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            button3.Location = new System.Drawing.Point(12, 210);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(739, 93);
            button3.TabIndex = 2;
            button3.Text = "斯图尔特6轴750瓦电机平台";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // button4
            // 
            button4.Font = new System.Drawing.Font("Microsoft YaHei UI", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            button4.Location = new System.Drawing.Point(12, 309);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(739, 93);
            button4.TabIndex = 3;
            button4.Text = "传统立式4轴750瓦电机平台";
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // device_selcet
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(763, 409);
            ControlBox = false;
            Controls.Add(button4);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.None;
            Name = "device_selcet";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "device_selcet";
            ResumeLayout(false);
        }
    }
}
