/*
 * Asks for a platform width and length, checks that both are positive numbers, and appends them to
 * a text file. IsConfirmed, not DialogResult, tells the caller whether the values were accepted
 * and saved; PlatformWidth and PlatformLength hold them after that.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.IO;

namespace Lunacher
{
    public partial class CustomMessageBox : System.Windows.Window
    {
        public double PlatformWidth { get; private set; }
        public double PlatformLength { get; private set; }
        public bool IsConfirmed { get; private set; }

        public CustomMessageBox()
        {
            InitializeComponent();
            WidthTextBox.Focus();
            WidthTextBox.SelectAll();
        }

        /// <summary>
        /// Checks only the text of each typed input, not the whole box, so digits and points pass
        /// here; ValidateInput makes the final numeric check.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[0-9]*(?:\.[0-9]*)?$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// IsConfirmed is set before saving because SaveToFile clears it if the write fails.
        /// </summary>
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ValidateInput())
            {
                IsConfirmed = true;
                SaveToFile();
                Close();
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Stops at the first bad box and focuses it; the properties are assigned only when both
        /// values parse and are above zero.
        /// </summary>
        private bool ValidateInput()
        {
            if (!double.TryParse(WidthTextBox.Text, out double width) || width <= 0)
            {
                System.Windows.Forms.MessageBox.Show("请输入有效的宽度数值（大于0）", "输入错误");
                WidthTextBox.Focus();
                WidthTextBox.SelectAll();
                return false;
            }

            if (!double.TryParse(LengthTextBox.Text, out double length) || length <= 0)
            {
                System.Windows.Forms.MessageBox.Show("请输入有效的长度数值（大于0）", "输入错误");
                LengthTextBox.Focus();
                LengthTextBox.SelectAll();
                return false;
            }

            PlatformWidth = width;
            PlatformLength = length;
            return true;
        }

        private void SaveToFile()
        {
            string filePath = @"c:\temp\Device.ini";
            string directory = Path.GetDirectoryName(filePath);

            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Each confirmation appends width and length with two decimals, e.g. 1.5 becomes
                // "1.50", followed by a blank line, so earlier entries stay in the file.
                using (StreamWriter writer = File.AppendText(filePath))
                {
                    writer.WriteLine(PlatformWidth.ToString("F2"));
                    writer.WriteLine(PlatformLength.ToString("F2"));
                    writer.WriteLine();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"写入文件时出错：{ex.Message}", "文件错误");
                // The values were not saved, so the dialog closes unconfirmed.
                IsConfirmed = false;
            }
        }
    }
}
