/*
 * Turns screen-capture bitmaps into control values, either by reading six bar gauges or by
 * following a bright blob across frames. show_bitmap chooses the path: type 1 crops a fixed
 * region, finds narrow contours, places seven strips from the leftmost bar and turns each strip's
 * mean gray into a value in cv_stick. Any other type scales the frame to 640×480 and counts
 * changed pixels against the stored previous frame. Then get_roll_and_pitch turns the centroid of
 * above-mean pixels into the clamped roll_cv/pith_cv commands, and YawCommand for the car mode.
 * Both paths share the fields below, so frames must arrive one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;

namespace SIXSTICKPRO
{
    class VisionTracker
    {
        /// <summary>
        /// CV_TYPE and UAV_TYPE both start at 0, so until one is assigned get_roll_and_pitch takes
        /// its UAV branch and zeroes YawCommand.
        /// </summary>
        public int CAR_TYPE = 1;
        public int UAV_TYPE;
        public int num = 0;
        /// <summary>
        /// roll_cv and pith_cv are the output commands, kept within -30..30 by get_roll_and_pitch.
        /// </summary>
        public float roll_cv;
        public float pith_cv;
        public float YawCommand;
        public float height_cv;
        /// <summary>
        /// The *_get fields hold the centroid mapped to about -15..15; the *_last pair is the
        /// reference captured on a seeding call.
        /// </summary>
        public float roll_cv_get;
        public float pith_cv_get;
        public float roll_cv_get_last;
        public float pith_cv_get_last;
        /// <summary>
        /// Value from the previous non-seeding call, used to derive roll_cv_speed and
        /// pith_cv_speed.
        /// </summary>
        public float roll_cv_fresh_last=0;
        public float pith_cv_fresh_last=0;
        public float roll_cv_speed;
        public float pith_cv_speed;
        public float cv_mode_simulate_roll;
        public float cv_mode_simulate_pith;

        /// <summary>
        /// Base divisor for the roll/pitch steps; the _raw copy lets offsets be applied without
        /// piling up.
        /// </summary>
        public float cv_mode_simulate_m;
        public float cv_mode_simulate_m_raw;
        SIMULATE_UAV sIMULATE_CAR = new SIMULATE_UAV();

        public float speed_cv_get;
        public float speed_cv_get_last;
        public int CV_TYPE;
        /// <summary>
        /// Six gauge readings, each clamped to -550..550 and left unchanged on frames where the
        /// bars aren't found.
        /// </summary>
        public int[] cv_stick=new int[6];
        public string VOICE_RUN_FLAG="";
        public int VOICE_TEMP=0;
        public int VOICE_BASE_TEMP=0;
        /// <summary>
        /// Sets both the working divisor and the base that set_cv_modem_m_offest adds to.
        /// </summary>
        public void set_cv_modem_m(float m)
        {
            cv_mode_simulate_m = m;
            cv_mode_simulate_m_raw = m;
        }
        /// <summary>
        /// The offset is always added to the raw base, so calls don't compound: with base 1000, an
        /// offset of 50 gives 1050 and a later offset of 20 gives 1020.
        /// </summary>
        public void set_cv_modem_m_offest(float m)
        {
            cv_mode_simulate_m = cv_mode_simulate_m_raw+m;
        }
        public float fire_gun_rate = 0;
        public void test_function(String img_path)
        {
            Image<Bgr, byte> img = new Image<Bgr, byte>(img_path);
            CvInvoke.Imshow("my_test", img);
        }
        public System.Drawing.Image ConvertBitmapToImage(Bitmap bitmap)
        {
            // 直接返回 Bitmap，因为 Bitmap 是 Image 的子类
            return bitmap;
        }
        /// <summary>
        /// Binary thresholding at 1.0 turns every pixel brighter than 1 into 255, so the moments
        /// give the centroid of all non-dark pixels. An image with no such pixels returns (0,0).
        /// </summary>
        public static PointF GetBlackCenter(Image<Gray, byte> grayImage, double avg)
        {
            // 使用 Mat 进行阈值处理
            Mat binaryImage = grayImage.Mat; // 转换为 Mat 类型
            Mat thresholdImage = new Mat();
            CvInvoke.Threshold(binaryImage, thresholdImage, 1.0, 255, ThresholdType.Binary);

            // 使用 Moments 方法计算矩
            Moments moments = CvInvoke.Moments(thresholdImage, false);

            // 检查零阶矩以避免除零
            if (moments.M00 == 0)
            {
                return new PointF(0, 0);
            }

            // 计算中心坐标
            float centerX = (float)(moments.M10 / moments.M00);
            float centerY = (float)(moments.M01 / moments.M00);

            return new PointF(centerX, centerY);
        }

        /// <summary>
        /// Pixels above 1 are set to avg and the rest to 0, and the result is shown in a window.
        /// The returned point is the integer-truncated centroid, or the image centre when nothing
        /// is lit.
        /// </summary>
        public static PointF GetWhiteCenter(Image<Gray, byte> grayImage, double avg)
        {
            // 应用阈值处理，获取二值化图像
            Image<Gray, byte> binaryImage = grayImage.ThresholdBinary(new Gray(1), new Gray(avg));

            CvInvoke.Imshow("white", binaryImage);
            // 使用 Moments 方法计算矩
            Moments moments = CvInvoke.Moments(binaryImage, false);

            // 计算中心坐标
            if (moments.M00 > 0)
            {
                double centerX = moments.M10 / moments.M00;
                double centerY = moments.M01 / moments.M00;
                return new System.Drawing.Point((int)centerX, (int)centerY);
            }

            // 如果没有白色区域，则返回图像中心
            return new System.Drawing.Point(grayImage.Width / 2, grayImage.Height / 2);
        }
        /// <summary>
        /// Maps a point to roll/pitch and moves roll_cv/pith_cv toward it, with a step size that
        /// depends on direction and motion. num cycles 1..10, so one call in every ten only
        /// re-seeds the references and returns.
        /// </summary>
        public void get_roll_and_pitch(int max_length, int max_height, float point_x, float point_y)
        {
            num++;
            //坐标线转换为roll和pitch数据
            roll_cv_get = -30 * (point_x - (max_length / 2f)) / max_length;
            pith_cv_get = -30 * (point_y - (max_height / 2f)) / max_height;
            // On a seeding call the divisors reset to cv_mode_simulate_m and the current reading
            // becomes the reference for the next nine calls. The fresh_last values are not touched
            // here.
            if (num <= 1)
            {
                cv_mode_simulate_roll = cv_mode_simulate_m;
                cv_mode_simulate_pith = cv_mode_simulate_m;
                roll_cv_get_last = roll_cv_get;
                pith_cv_get_last = pith_cv_get;
                return;
            }
            // The simulator gets the current divisor and the offset from the reference before num
            // can wrap.
            sIMULATE_CAR.SIMULATE_UAV_M = cv_mode_simulate_m;
            sIMULATE_CAR.car_simulate(roll_cv_get - roll_cv_get_last, pith_cv_get - pith_cv_get_last);            
            // Resetting at 10 makes the next call reach num = 1 and seed again.
            if (num >= 10) num = 0;

            // When the offset and the current command share a sign, the step is
            // 250*offset/divisor. Otherwise the divisor is cut to a tenth, making the step ten
            // times larger. With divisor 1950 and offset 1, that is about 0.13 versus 1.3.
            if (((roll_cv_get - roll_cv_get_last) / 10) * roll_cv > 0)
            {
                roll_cv += 250 * (roll_cv_get - roll_cv_get_last) / (cv_mode_simulate_roll);
            }
            else
            {
                roll_cv += 250 * (roll_cv_get - roll_cv_get_last) / ((cv_mode_simulate_roll) / 10);
            }
            if (((pith_cv_get - pith_cv_get_last) / 10) * pith_cv > 0)
            {
                pith_cv += 250 * (pith_cv_get - pith_cv_get_last) / (cv_mode_simulate_pith);
            }
            else
            {
                pith_cv += 250 * (pith_cv_get - pith_cv_get_last) / ((cv_mode_simulate_pith) / 10);
            }
            // Clamps both commands to -30..30 before any car-mode overwrite.
            if (roll_cv > 30) roll_cv = 30;
            if (pith_cv > 30) pith_cv = 30;
            if (roll_cv < -30) roll_cv = -30;
            if (pith_cv < -30) pith_cv = -30;

            // If UAV_TYPE and CAR_TYPE are set equal, this first branch wins. In car mode the
            // clamped commands are replaced outright by the simulator outputs.
            if (CV_TYPE == UAV_TYPE)
            {
                YawCommand = 0;
            }
            else if (CV_TYPE == CAR_TYPE)
            {
                roll_cv = sIMULATE_CAR.roll_simulate_output;
                pith_cv = sIMULATE_CAR.pitch_simulate_output;
                YawCommand = sIMULATE_CAR.yaw_simulate_output;
            }
            // Speed is the change since the previous non-seeding call, and it scales the next
            // divisor.
            roll_cv_speed = roll_cv_get - roll_cv_fresh_last;
            pith_cv_speed = pith_cv_get - pith_cv_fresh_last;
            if (roll_cv_speed == 0)
            {
                cv_mode_simulate_roll = cv_mode_simulate_m;
            }
            else
            {
                // A moving target enlarges the divisor and so shrinks later steps: m = 1000 and
                // speed 2 give 0.65*1000*3 = 1950, while zero speed restores m.
                cv_mode_simulate_roll = 0.65f* cv_mode_simulate_m * (1 + Math.Abs(roll_cv_speed));
            }
            if (pith_cv_speed == 0)
            {
                cv_mode_simulate_pith = cv_mode_simulate_m;
            }
            else
            {
                cv_mode_simulate_pith = 0.65f * cv_mode_simulate_m * (1 + Math.Abs(pith_cv_speed));
            }
            roll_cv_fresh_last = roll_cv_get;
            pith_cv_fresh_last = pith_cv_get;
        }
        ZXing_adapter zXing_Adapter=new ZXing_adapter();
        /// <summary>
        /// Hands a clone to the QR adapter, so the caller's bitmap isn't passed on.
        /// </summary>
        public void get_coder(Bitmap bitmap)
        {
            Bitmap bitmap_t= bitmap.Clone() as Bitmap;
            zXing_Adapter.DecodeQRCodes(bitmap_t);
        }
        /// <summary>
        /// Returns the most frequent value. Ties go to the value that appears first, because
        /// GroupBy keeps first-appearance order and OrderByDescending is stable. For example,
        /// [5,7,5,7] gives 5, and an empty array gives -1.
        /// </summary>
        int get_same_data(int[] array)
        {
            var mostFrequentNumber = array.GroupBy(x => x)
                                      .OrderByDescending(g => g.Count())
                                      .FirstOrDefault();

            if (mostFrequentNumber != null)
            {
                return mostFrequentNumber.Key;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// The most common top edge among the bars becomes the shared strip top.
        /// </summary>
        void get_stick_y_data_form_bitmap(int[] stick_y,ref int min_y_get)
        {
            min_y_get = get_same_data(stick_y);
        }
        /// <summary>
        /// Sorts the caller's array in place, then checks whether the smallest x values form a run
        /// of tightly spaced bars. It returns 0 with the leftmost x and the last accepted x, or -1.
        /// num is expected to equal stick_x.Length and be at least 1.
        /// </summary>
        int get_stick_area(int[] stick_x,int num, ref int min_x_index, ref int max_x_index)
        {
            int min_x = 1080;
            int max_x = 0;
            int get_reight_step_num = 0;
            int[] stick_x_last=new int[stick_x.Length - 1];
            Array.Sort(stick_x);
            // The leftmost candidate must sit within 60 px of the crop's left edge; otherwise both
            // outputs are -1.
            if (stick_x[0] > 60)
            {
                min_x_index = -1;
                max_x_index = -1;
                return -1;
            }
            // Gaps between neighbours after sorting; e.g. [5,14,23] gives gaps [9,9].
            for (int j = 0; j < num; j++)
            {
                if (j > 0)
                {
                    stick_x_last[j - 1] = stick_x[j] - stick_x[j - 1];
                }
            }
            for (int i = 0; i < num; i++)
            {

                if (min_x > stick_x[i]) min_x = stick_x[i];
                // A value counts as a step when the gap to its neighbour is at most 10 and it lies
                // within 10*i of the first. For [5,14,23], 14 and 23 both pass, so there are two
                // steps and max_x is 23.
                if (max_x < stick_x[i] && i > 0 && stick_x_last[i - 1] <= 10
                    && stick_x[i] - stick_x[0] <= 10 * i)
                {
                    get_reight_step_num++;
                    max_x = stick_x[i];
                }
            }
            min_x_index = min_x;
            max_x_index = max_x;
            // At least two such steps (three closely spaced bars) are needed to accept the layout.
            if (get_reight_step_num >= 2)
                return 0;
            else
                return -1;
        }
        /// <summary>
        /// Copies the given rectangle of the source into a new Width×Height bitmap that the caller
        /// owns. Parts of the rectangle outside the source keep the new bitmap's initial pixels.
        /// </summary>
        public Bitmap CropImage(Image originalImage, int x, int y, int Width, int Height)
        {           
                // 创建一个新的Bitmap实例来存放裁剪后的图片
                Bitmap croppedImage = new Bitmap(Width, Height);
            System.Drawing.Rectangle cropArea= new Rectangle(x, y, Width, Height);
                // 使用Graphics类来执行绘制操作
                using (Graphics graphics = Graphics.FromImage(croppedImage))
                {
                    // 绘制裁剪后的图像
                    graphics.DrawImage(originalImage, new Rectangle(0, 0, croppedImage.Width, croppedImage.Height), cropArea, GraphicsUnit.Pixel);
                }

            return croppedImage;
        }
        /// <summary>
        /// Counts distinct ARGB values by calling GetPixel on every pixel, so the cost grows with
        /// the image area.
        /// </summary>
        public int CountColorsInImage(Bitmap bitmap)
        {
            // 使用Dictionary来存储颜色和其出现次数
            // 注意：这里的颜色是Color结构体，而不是RGB值，这样可以确保完整的颜色信息被考虑在内
            Dictionary<System.Drawing.Color, int> colorCounts = new Dictionary<System.Drawing.Color, int>();

            // 遍历图像中的所有像素
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Drawing.Color color = bitmap.GetPixel(x, y);

                    // 检查颜色是否已经在Dictionary中
                    if (!colorCounts.ContainsKey(color))
                    {
                        // 如果不在，添加颜色并设置计数为1
                        colorCounts.Add(color, 1);
                    }
                    else
                    {
                        // 如果已经存在，增加当前颜色的计数
                        colorCounts[color]++;
                    }
                }
            }
            // 返回图像中的总颜色数量
            return colorCounts.Count;
        }
        /// <summary>
        /// Reads six gauge bars inside the given region of a frame into cv_stick, with a seventh
        /// strip as the reference level.
        /// </summary>
        void get_stick_data_form_bitmap(Bitmap bitmap_input, int input_x, int input_y, int width, int height)
        {
            int rec_step=0;
            Rectangle[] rects = new Rectangle[128];
            int[] xArray = new int[128]; // 存储每个轮廓的X坐标
            int[] yArray = new int[128]; // 存储每个轮廓的Y坐标
            int[] Width = new int[128]; // 存储每个轮廓的宽度
            int[] Height = new int[128]; // 存储每个轮廓的高度
            int y_get = 0;
            int min_x_index = 0, max_x_index = 0;           
            
            Image<Bgr, byte> resizedImg = null;
            Image< Gray, byte> resizedImg_gray = null;
            // Two separate crops are converted, one colour copy for drawing boxes and one gray
            // copy for contour search; each crop is disposed right after conversion.
            using (Bitmap crop = CropImage(bitmap_input, input_x, input_y, width, height)) resizedImg = crop.ToImage<Bgr, byte>();
            using (Bitmap crop = CropImage(bitmap_input, input_x, input_y, width, height)) resizedImg_gray = crop.ToImage<Gray, byte>();
            // Counts colours over the whole input, not the crop. A count of 20 or more only logs a
            // message and processing continues.
            int color_num= CountColorsInImage(bitmap_input);
            if (color_num >= 20)
            {
                Console.WriteLine("图不对 cnt = "+color_num.ToString());
                CvInvoke.WaitKey(1);
            }

            // Seven clones of the full input serve as crop sources for the seven strips. Their
            // coordinates match the region only because show_bitmap crops from the origin.
            Image resizedImg1 = (Image)bitmap_input.Clone();
            Image resizedImg2 = (Image)bitmap_input.Clone();
            Image resizedImg3 = (Image)bitmap_input.Clone();
            Image resizedImg4 = (Image)bitmap_input.Clone();
            Image resizedImg5 = (Image)bitmap_input.Clone();
            Image resizedImg6 = (Image)bitmap_input.Clone();
            Image resizeing = (Image)bitmap_input.Clone();
            // 寻找轮廓
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                // FindContours treats every non-zero gray pixel as foreground, so the bars are
                // found without an explicit threshold.
                CvInvoke.FindContours(resizedImg_gray, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);
                for (int i = 0; i < contours.Size; i++)
                {
                    var rect = CvInvoke.BoundingRectangle(contours[i]);
                    // Only boxes 3 to 12 px wide are taken as bars, and at most 128 are kept. Each
                    // is outlined in red on the colour copy.
                    if (rect.Width < 13 && rect.Width > 2)
                    {
                        rects[rec_step] = rect;
                        
                        xArray[rec_step] = rect.X;
                        yArray[rec_step] = rect.Y;
                        Width[rec_step] = rect.Width;
                        Height[rec_step] = rect.Height;
                        CvInvoke.Rectangle(resizedImg, rect, new Bgr(Color.Red).MCvScalar, 1, LineType.EightConnected);
                        rec_step++;
                        if (rec_step >= xArray.Length)
                        {
                            break;
                        }

                    }
                }
                
                // Fewer than six bars means no usable layout; cv_stick keeps its previous values.
                if(rec_step < 6)
                {
                    CvInvoke.WaitKey(1);
                    foreach (Image copy in new[] { resizedImg1, resizedImg2, resizedImg3, resizedImg4, resizedImg5, resizedImg6, resizeing })
                        copy.Dispose();
                    return;
                }
                int[] xArray_last = new int[rec_step];
                for (int i = 0; i < rec_step; i++)
                {
                    xArray_last[i] = xArray[i]; // 将X坐标按行优先存储到一维数组
                }
                int[] yArray_last = new int[rec_step];
                for (int i = 0; i < rec_step; i++)
                {
                    yArray_last[i] = yArray[i]; // 将Y坐标按行优先存储到一维数组
                }
                // Passes copies trimmed to the found count, so sorting and the mode ignore unused
                // array slots.
                int ret = get_stick_area(xArray_last, rec_step, ref min_x_index, ref max_x_index);
                get_stick_y_data_form_bitmap(yArray_last, ref y_get);
                if (ret==0)
                {
                    // Strips start at fixed offsets from the leftmost bar. Each is 6 px wide,
                    // starts at the common top y_get and spans the full region height.
                    int[] min_x = new int[7];
                    min_x[0] = min_x_index;
                    min_x[1] = min_x_index + 9;
                    min_x[2] = min_x_index + 18;
                    min_x[3] = min_x_index + 26;
                    min_x[4] = min_x_index + 35;
                    min_x[5] = min_x_index + 43;
                    min_x[6] = min_x_index + 52;
                    Bitmap resizedImg_b1 = CropImage(resizedImg1, min_x[0], y_get, 6, height);
                    Bitmap resizedImg_b2 = CropImage(resizedImg2, min_x[1], y_get, 6, height);
                    Bitmap resizedImg_b3 = CropImage(resizedImg3, min_x[2], y_get, 6, height);
                    Bitmap resizedImg_b4 = CropImage(resizedImg4, min_x[3], y_get, 6, height);
                    Bitmap resizedImg_b5 = CropImage(resizedImg5, min_x[4], y_get, 6, height);
                    Bitmap resizedImg_b6 = CropImage(resizedImg6, min_x[5], y_get, 6, height);
                    Bitmap resizedImg_b7 = CropImage(resizeing, min_x[6], y_get, 6, height);
                    Image<Gray, byte> resizedImg_gray1 = resizedImg_b1.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray2 = resizedImg_b2.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray3 = resizedImg_b3.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray4 = resizedImg_b4.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray5 = resizedImg_b5.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray6 = resizedImg_b6.ToImage<Gray, byte>();
                    Image<Gray, byte> resizedImg_gray7 = resizedImg_b7.ToImage<Gray, byte>();
                    foreach (Bitmap strip in new[] { resizedImg_b1, resizedImg_b2, resizedImg_b3, resizedImg_b4, resizedImg_b5, resizedImg_b6, resizedImg_b7 })
                        strip.Dispose();
                    double ch1 = Emgu.CV.CvInvoke.Mean(resizedImg_gray1, null).ToArray()[0];
                    double ch2 = Emgu.CV.CvInvoke.Mean(resizedImg_gray2, null).ToArray()[0];
                    double ch3 = Emgu.CV.CvInvoke.Mean(resizedImg_gray3, null).ToArray()[0];
                    double ch4 = Emgu.CV.CvInvoke.Mean(resizedImg_gray4, null).ToArray()[0];
                    double ch5 = Emgu.CV.CvInvoke.Mean(resizedImg_gray5, null).ToArray()[0];
                    double ch6 = Emgu.CV.CvInvoke.Mean(resizedImg_gray6, null).ToArray()[0];
                    double linefeed = Emgu.CV.CvInvoke.Mean(resizedImg_gray7, null).ToArray()[0];
                    // Each reading scales by the reference strip: ch = 100 with reference 50 gives
                    // (50/100)*550 = 275, ch = 150 gives 0, and ch equal to the reference gives
                    // 550.
                    cv_stick[0] = (int)(((150 - ch1) / (150 - linefeed)) * 550);
                    cv_stick[1] = (int)(((150 - ch2) / (150 - linefeed)) * 550);
                    cv_stick[2] = (int)(((150 - ch3) / (150 - linefeed)) * 550);
                    cv_stick[3] = (int)(((150 - ch4) / (150 - linefeed)) * 550);
                    cv_stick[4] = (int)(((150 - ch5) / (150 - linefeed)) * 550);
                    cv_stick[5] = (int)(((150 - ch6) / (150 - linefeed)) * 550);
                    for (int i = 0;i < 6; i++)
                    {
                        if (cv_stick[i] > 550) cv_stick[i] = 550;
                        if (cv_stick[i] < -550) cv_stick[i] = -550;
                    }

                }
                // WaitKey(1) lets HighGUI repaint the window that shows the outlined bars.
                CvInvoke.Imshow("Img_show_point", resizedImg);
                CvInvoke.WaitKey(1);
            }
            // The copies only served the crops above; release them every frame (the early return
            // above, with fewer than six bars, releases them too).
            foreach (Image copy in new[] { resizedImg1, resizedImg2, resizedImg3, resizedImg4, resizedImg5, resizedImg6, resizeing })
                copy.Dispose();
        }
        /// <summary>
        /// Previous frame at 640×480 gray; it is overwritten on each IMU-path call.
        /// </summary>
        Image<Gray, byte> resizedImage_last = new Image<Gray, byte>(640, 480);
        /// <summary>
        /// Scales each frame to 640×480 gray, measures the change against the stored frame and
        /// tracks the bright region to update roll and pitch.
        /// </summary>
        void get_imu_data_form_bit_map(Bitmap bitmap)
        {
            Image<Gray, byte> resizedImg = bitmap.ToImage<Gray, byte>();
            Image<Gray, byte> resizedImg_t = new Image<Gray, byte>(640, 480);
            CvInvoke.Resize(resizedImg, resizedImg_t, new System.Drawing.Size(640, 480), 0, 0, Inter.Linear);
            Mat differenceImg = new Mat();
            // speed_cv_get becomes the number of pixels that differ at all from the previous
            // frame, not a sum of differences.
            CvInvoke.AbsDiff(resizedImg_t, resizedImage_last, differenceImg); // 计算绝对差

            speed_cv_get = CvInvoke.CountNonZero(differenceImg);
            // The stored frame is updated before any further processing, so the next call compares
            // against this frame even if the rest is skipped.
            CvInvoke.Resize(resizedImg, resizedImage_last, new System.Drawing.Size(640, 480), 0, 0, Inter.Linear);
            // 计算平均亮度        
            double average_num = CvInvoke.Mean(resizedImg_t, null).ToArray()[0];
            // Frames with mean brightness of 30 or less are treated as having nothing to track.
            if (average_num > 30)
            {
                // Pixels brighter than the frame's own mean become 255, so the threshold adapts to
                // overall exposure.
                Image<Gray, byte> binaryImage = resizedImg_t.ThresholdBinary(new Gray(average_num), new Gray(255));
                Mat kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new System.Drawing.Size(3, 3), new System.Drawing.Point(-1, -1));
                // Ten closing passes with a 3×3 cross merge nearby bright patches into larger
                // regions.
                CvInvoke.MorphologyEx(binaryImage, binaryImage, MorphOp.Close, kernel, new System.Drawing.Point(-1, -1), 10, BorderType.Reflect101, new MCvScalar(0, 0, 0));
                using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
                {
                    // 寻找轮廓
                    CvInvoke.FindContours(binaryImage, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

                    // 遍历所有轮廓，找出最大的外接矩形
                    Rectangle boundingBox = Rectangle.Empty;
                    for (int i = 0; i < contours.Size; i++)
                    {
                        var rect = CvInvoke.BoundingRectangle(contours[i]);
                        // Keeps the contour with the largest bounding-box area; the 10 px white
                        // outline drawn around it afterwards is part of the image whose centroid
                        // is taken.
                        if (boundingBox == Rectangle.Empty || boundingBox.Width * boundingBox.Height < rect.Width * rect.Height)
                        {
                            boundingBox = rect;
                        }
                    }
                    // 标出轮廓最大外切矩形框
                    CvInvoke.Rectangle(binaryImage, boundingBox, new Bgr(System.Drawing.Color.White).MCvScalar, 10);
                }
                Mat edgeImage = new Mat();
                // 使用Canny边缘检测器检测边缘
                CvInvoke.Canny(binaryImage, edgeImage, 50, 150, 3, false);
                // The centroid covers all non-zero pixels of the closed image, including the drawn
                // outline.
                System.Drawing.PointF center = GetBlackCenter(binaryImage, average_num);

                // In voice mode the divisor uses integer division: VOICE_TEMP = 2 gives 30000/3 =
                // 10000.
                if (VOICE_RUN_FLAG == "1")
                {
                    cv_mode_simulate_m = 30000 / (1 + VOICE_TEMP);
                    height_cv = VOICE_BASE_TEMP;
                }
                // Coordinates are in the 640×480 scaled frame, so the centre (320,240) maps to
                // zero roll and pitch.
                get_roll_and_pitch(resizedImg_t.Width, resizedImg_t.Height, center.X, center.Y);
                System.Drawing.Point centerPoint = new System.Drawing.Point();
                centerPoint.X = (int)center.X;
                centerPoint.Y = (int)center.Y;
                CvInvoke.Circle(binaryImage, centerPoint, 30, new MCvScalar(255, 255, 255), -1);
            }
            else
            {
                // Without a target, both commands move 0.1 toward zero per frame. The two checks
                // run in turn, so 0.05 goes to -0.05 and back to 0.05 and never settles at zero.
                if (roll_cv > 0) { roll_cv -= 0.1f; }
                if (roll_cv < 0) { roll_cv += 0.1f; }
                if (pith_cv > 0) { pith_cv -= 0.1f; }
                if (pith_cv < 0) { pith_cv += 0.1f; }
            }
            // Keeps the OpenCV windows responsive on every call, whichever branch ran.
            CvInvoke.WaitKey(1);
        }
        /// <summary>
        /// Type 1 reads gauges from an 80×550 region at the origin; any other value runs the
        /// tracking path.
        /// </summary>
        public void show_bitmap(Bitmap bitmap,int type)
        {
            if(type == 1)
            {
                get_stick_data_form_bitmap(bitmap,0,0,80,550);
            }
            else
            {
                get_imu_data_form_bit_map(bitmap);
            }

        }
        /// <summary>
        /// Shows the frame upscaled to 1920×1080 in its own window, without analysing it.
        /// </summary>
        public void show_continue_bitmap(Bitmap bitmap)
        { 
            Image<Bgr, byte> img = bitmap.ToImage<Bgr, byte>();
            Image<Bgr, byte> resizedImg = new Image<Bgr, byte>(1920, 1080);
            CvInvoke.Resize(img, resizedImg, new System.Drawing.Size(1920, 1080), 0, 0, Inter.Linear);
            CvInvoke.Imshow("Img_show", resizedImg);
            CvInvoke.WaitKey(1);
        }

    }
}
