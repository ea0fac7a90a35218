/*
 * Draws a centre-of-gravity marker over a fixed 600 by 600 image, using six channels of samples
 * held in public arrays. Whoever shows the form must fill data_1 to data_6 and their length fields
 * before it paints, because the form never writes them itself. The Paint handler is hooked up at
 * Load. It averages each channel's magnitudes, blends the averages into X and Y fractions, and
 * draws two guide circles and a red square at the weighted point.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CALDARIA
{
    public class Form2 : Form
    {
        public PictureBox pictureBox1;
        /// <summary>
        /// Count of valid samples in data_1; get_average reads at most this many, and never past
        /// the end of the 4096-element array.
        /// </summary>
        public int data1_length_get = 0;
        public int data2_length_get = 0;
        public int data3_length_get = 0;
        public int data4_length_get = 0;
        public int data5_length_get = 0;
        public int data6_length_get = 0;
        public int[] data_1 = new int[4096];
        public int[] data_2 = new int[4096];
        public int[] data_3 = new int[4096];
        public int[] data_4 = new int[4096];
        public int[] data_5 = new int[4096];
        public int[] data_6 = new int[4096];

        public Form2()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new System.Drawing.Point(2, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(600, 600);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            pictureBox1.Click += new EventHandler(pictureBox1_Click);

            // 
            // Form2
            // 
            ClientSize = new System.Drawing.Size(607, 616);
            Controls.Add(pictureBox1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form2";
            ShowIcon = false;
            Text = "重心位置图，红色方框是重心";
            Load += new EventHandler(Form2_Load);

            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Returns the truncated integer mean of the absolute values of the first min(length,
        /// data.Length) entries, or 0 when that count is zero or negative; for example {3, -5, 4}
        /// with length 3 gives 12 / 3 = 4.
        /// </summary>
        private int get_average(int[] data,int length)
        {
            int all = 0;

            int size = data.Length > length ? length : data.Length;
            int size_sort = 0;

            for (int i = 0; i < size; i++)
            {
                size_sort++;
                all += Math.Abs(data[i]);
            }

            if (size_sort > 0) {
                return (all / size_sort);// 返回平均值
            }
            return 0;
        }

        // 计算矩形框在 bitmap 中的位置
        private void calc_central(ref int x,ref int y)
        {
            // 1.对每个点的数据求平均数，得到权重，算重心
            int a = get_average(data_1, data1_length_get);
            int b = get_average(data_2, data2_length_get);
            int c = get_average(data_3, data3_length_get);
            int d = get_average(data_4, data4_length_get);
            int e = get_average(data_5, data5_length_get);
            int f = get_average(data_6, data6_length_get);

            // 直接计算X、Y的权重
            float Xweight = 0;
            float Yweight = 0;
            // Channels a, f and e pull toward low X and b, c, d toward high X; a and b pull toward
            // low Y and d and e toward high Y, while c and f leave Y alone. With all six averages
            // at 100, Xweight is 300 / 600 = 0.5 and Yweight 200 / 400 = 0.5.
            int Xdown = a + f + e;
            int Xup = b + c + d;
            int Ydown = a + b;
            int Yup = d + e;

            if (Xdown + Xup != 0) {
                Xweight = Xup / (float)(Xdown + Xup);       
            }
            if (Ydown + Yup != 0) {
                Yweight = Yup / (float)(Ydown + Yup);
            }
            // Scales the fraction to the 600-pixel picture and subtracts half of the 50-pixel
            // square so the square is centred on the point: 0.5 gives 275. When every average is
            // 0, both weights stay 0 and the square lands at -25, -25.
            x = (int)(Xweight * 600 - 25);
            y = (int)(Yweight * 600 - 25);
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            int x = 0;
            int y = 0;
            calc_central(ref x, ref y);

            Graphics g = pictureBox1.CreateGraphics();
            // Refresh repaints the picture box at once, wiping the previous overlay before the new
            // shapes go on; these strokes are not retained, so the picture box's next repaint
            // erases them.
            pictureBox1.Refresh();
            Pen pen = new Pen(Color.Blue, 5);

            //  大圆参数
            int x1 = pictureBox1.Width / 4;  // 左上角的 X 坐标
            int y1 = pictureBox1.Height / 4;  // 左上角的 Y 坐标
            int width1 = pictureBox1.Width / 2; // 宽度
            int height1 = pictureBox1.Height / 2;// 高度
            Rectangle rect1 = new Rectangle(x1, y1, width1, height1);

            g.DrawEllipse(pen, rect1);

            // 定义小圆的参数
            Pen pen2 = new Pen(Color.Blue, 5);
                               
            int x2 = (pictureBox1.Width / 2) - 5;  // 小圆左上角的 X 坐标
            int y2 = (pictureBox1.Height / 2) - 5;  // 小圆左上角的 Y 坐标
            int width2 = 10; // 小圆宽度
            int height2 = 10; // 小圆高度
            Rectangle rect2 = new Rectangle(x2, y2, width2, height2);
            g.DrawEllipse(pen2, rect2);


            // 定义一个红色的画笔，并设置线条宽度为 10 像素
            Pen p = new Pen(Color.Red, 10);

            // 定义矩形的边界（左上角坐标和宽度高度）
            int x3 = x;    // 矩形左上角 X 坐标
            int y3 = y;   // 矩形左上角 Y 坐标
            int width = 50;    // 矩形宽度
            int height = 50;   // 矩形高度
            Rectangle rect3 = new Rectangle(x3, y3, width, height);

            // 绘制空心矩形
            g.DrawRectangle(p, rect3);
            
            // 释放资源
            pen.Dispose();
            p.Dispose();
            g.Dispose();
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            // 订阅 Paint 事件
            this.Paint += new PaintEventHandler(Form1_Paint);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }
    }
}
