namespace SIXSTICKPRO
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class Form1 : Form
    {
        public Form1(string[] args)
        {
            InitializeComponent();
        }
    }
}
