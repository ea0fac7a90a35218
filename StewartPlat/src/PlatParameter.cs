/*
 * Holds a platform's setup numbers, builds its pivot points from them, and saves or loads them as
 * XML. The setters only store values. init turns the spacing fields into top and bottom coordinate
 * arrays through Geometry and caches them as vectors for Algo's solvers. XmlSerializer handles
 * only the public fields, so LoadString calls init after reading to rebuild the private point
 * data. After changing DOF or the spacing fields, init must run again, because the getters rebuild
 * their caches only when these are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using MathNet.Numerics.LinearAlgebra;

namespace StewartPlat
{
    public enum Enum_LegType
    {
        cylinder,
        crank
    }
    /// <summary>
    /// XmlSerializer relies on the public parameterless constructor below and reads and writes each
    /// public field.
    /// </summary>
    [SerializableAttribute]
    public class PlatParameter
    {
        /// <summary>
        ///  自由度,当前只支持3自由度和6自由度，默认6自由度
        /// </summary>
        public int DOF = 6;
        /// <summary>
        /// 运动支链类型
        /// </summary>
        public Enum_LegType legtype = Enum_LegType.cylinder;

        /// <summary>
        /// 驱动油缸最大可伸长长度
        /// </summary>
        public double CylinderMaxlen = 100;
        /// <summary>
        /// 柱塞固有长度 pcmm:  X=713.8
        /// </summary>
        public double CylinFixLen = 639.5;
        /// <summary>
        /// 脉冲数除以单位最大行程值
        /// </summary>
        public double PulseUnit = 3000;
        /// <summary>
        /// 是否伺服电机可以旋转
        /// </summary>
        public bool HasTurnMoto = false;
        /// <summary>
        /// 脉冲数除以单位角度值
        /// </summary>
        public double PulsePerAngle = 1;

        public double PulsePerAngle_crank = 1;

        /// <summary>
        /// 长曲柄长度
        /// </summary>
        public double 长曲柄长度 = 350;
        /// <summary>
        /// 短曲柄长度
        /// </summary>
        public double 短曲柄长度 = 80;

        /// <summary>
        /// 上下平台驱动参数
        /// </summary>
        public double PlatSpacedef1;//跨距 dibian
        public double PlatSpacedef2;//桨毂距  gao
        public double PlatSpacedef3;//保留
        public double PlatSpacedef4;//保留
        /// <summary>
        /// X，Y偏移
        /// </summary>
        public double PlatoffsetX;
        public double PlatoffsetY;
        /// <summary>
        /// Added to the height entry of a pose in Get3dof and Get6dof.
        /// </summary>
        public double PlatBaseHeight;

        public string PlatDriverType;   //运动平台驱动对象
        public string DriverEx;         //平台驱动，参数

        /// <summary>
        /// Flat x,y,z lists with 9 entries for DOF 3 and 18 otherwise; they stay null until init
        /// runs.
        /// </summary>
        private double[] TopPts;   //存放上平台的点
        private double[] BottomPts; //存放下平台的点
        private List<Vector<double>> tops;	//存放上面的点，求解地方会被频繁调用，这样缓存起来
        private List<Vector<double>> bottoms;//存放下面的点

        public PlatParameter()
        {
        }

        /// <summary>
        /// Any DOF other than 3 takes the six-point path.
        /// </summary>
        public void init()
        {
            //判断是三自由度，还是六自由度
            if (DOF == 3)
            {
                TopPts = new double[9];
                BottomPts = new double[9];
                // Both arrays receive the same three points.
                Geometry.Get3DofPlatPoints(PlatSpacedef1, PlatSpacedef2, PlatBaseHeight, TopPts, BottomPts);
                tops = MakeVects(TopPts);	//根据数组求得了上面的点
                bottoms = MakeVects(BottomPts);//求得下面的点
                
            }
            else
            {
                TopPts = new double[18];
                BottomPts = new double[18];
                // Every point gets the x and y offsets and a z of 0.
                Geometry.Get6DofPlatPoints(this.PlatSpacedef1, this.PlatSpacedef2, this.PlatSpacedef3, this.PlatSpacedef4, TopPts, BottomPts,PlatoffsetX,PlatoffsetY,PlatBaseHeight);
                tops = MakeVects(TopPts);	//根据数组求得了上面的点
                bottoms = MakeVects(BottomPts);//求得下面的点
            }
        }

        public void setdriver(string dev,string devex)
        {
            this.PlatDriverType = dev;
            this.DriverEx = devex;
        }

        /// <summary>
        /// Three-leg form: axisval1 is the triangle base and axisval2 its height.
        /// </summary>
        public void setpoints(int dof, double axisval1,double axisval2,double platheight)
        {
            DOF = dof;
            PlatSpacedef1 = axisval1;
            PlatSpacedef2 = axisval2;
            PlatBaseHeight = platheight;
        }
        /// <summary>
        /// Six-leg form: val1 and val2 are the top circle's diameter and the chord between paired
        /// pivots, and val3 and val4 are the same for the bottom.
        /// </summary>
        public void setpoints(int dof, double val1,double val2,double val3,double val4, double platheight)
        {
            DOF = dof;
            PlatSpacedef1 = val1;
            PlatSpacedef2 = val2;
            PlatSpacedef3 = val3;
            PlatSpacedef4 = val4;
            PlatBaseHeight = platheight;
        }

        /// <summary>
        /// PulsePerAngle changes only when canturn is true; otherwise its earlier value stays.
        /// </summary>
        public void setmoto(int pulsunit,bool canturn,int angleunit)
        {
            PulseUnit = pulsunit;
            HasTurnMoto = canturn;
            if (canturn)
                this.PulsePerAngle = angleunit;

        }

        /// <summary>
        /// fixlen is the amount that Get3dof and Get6dof subtract from each span to give a stroke.
        /// </summary>
        public void setcylinder(double fixlen, double len)
        {
            CylinFixLen = fixlen;
            CylinderMaxlen = len;
        }
        //设置传动类型
        public void setlegtype(Enum_LegType _legtype)
        {
            legtype = _legtype;
        }

        public List<Vector<double>> GetTopVects()
        {
            // If init never ran, TopPts is null and MakeVects fails on pts.Length.
            if(tops==null)
                tops = MakeVects(this.TopPts);
            return tops;
        }
        public List<Vector<double>> GetBottomVects()
        {
            if (bottoms == null)
                bottoms = MakeVects(this.BottomPts);
            return bottoms;
        }

        /// <summary>
        /// Returns the stored array itself, so edits made through it change the points but not the
        /// cached vectors that init built.
        /// </summary>
        public double[] GetTopPt3D()
        {
            return TopPts;
        }
        public double[] GetBottomPT3D()
        {
            return BottomPts;
        }
        /// <summary>
        /// Splits x,y,z triples into three-entry vectors; entries after the last full triple are
        /// dropped, so 10 entries give 3 vectors.
        /// </summary>
        public static List<Vector<double>> MakeVects(double[] pts)
        {
            List<Vector<double>> result = new List<Vector<double>>();

            VectorBuilder<double> vb = Vector<double>.Build;
            double[] odata = new double[3];
            for (int i = 0; i < pts.Length / 3; i++)
            {
                Array.Copy(pts, i * 3, odata, 0, 3);

                result.Add(vb.DenseOfArray(odata));
            }

            return result;
        }

        public string GetPointsString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("上平台坐标:\r\n");

            // n comes from TopPts and is used for both loops; init always sizes both arrays alike.
            int n = TopPts.Length / 3;
            for(int i=0;i<n;i++)
            {
                // N2 gives two decimals with group separators in the current culture, padded to 10
                // characters.
                sb.Append(string.Format("P{0}:{1},{2},{3};", i, TopPts[i * 3].ToString("N2").PadLeft(10,' '), TopPts[i * 3 + 1].ToString("N2").PadLeft(10, ' '), TopPts[i * 3 + 2].ToString("N2").PadLeft(10, ' ')));
                sb.Append("\r\n");
            }
            sb.Append("\r\n下平台坐标:\r\n");
     
            for (int i = 0; i < n; i++)
            {
                sb.Append(string.Format("P{0}:{1},{2},{3};", i, BottomPts[i * 3].ToString("N2").PadLeft(10, ' '), BottomPts[i * 3 + 1].ToString("N2").PadLeft(10, ' '), BottomPts[i * 3 + 2].ToString("N2").PadLeft(10, ' ')));
                sb.Append("\r\n");
            }

            return sb.ToString();
        }
         
        /// <summary>
        /// 保存平台信息到文件
        /// </summary>
        /// <param name="filename"></param>
        public bool Save2File(string filename)
        {
            // Returns false when serialization yields null or writing throws, so no exception
            // reaches the caller.
            try
            {
                var ts = this.Save2String();
                if (ts == null) return false;

                File.WriteAllText(filename, ts);

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// 获取约定的文件格式的String
        /// </summary>
        /// <returns></returns>
        public string Save2String()
        {

            XmlSerializer serializer = new XmlSerializer(typeof(PlatParameter));//指定类.

            try
            {
                StringWriter writer = new StringWriter();
                serializer.Serialize(writer, this);//this对应对象,serialize的第二个参数不可以使用结构体类型的参数(
                writer.Close();

                //与文件的方式一样,把writer传递进来保存就可以了
                return writer.ToString();
            }
            catch(Exception)
            {

                // The null return is what Save2File reads as failure.
                return null;
            }

        }

        

        /// <summary>
        /// 转换成系统能加载的对象
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static PlatParameter LoadFile(string filename)
        {
            // A missing file and any read or parse failure both give null.
            if (!File.Exists(filename))
            {
                return null;
            }
            try
            {
                //创建平台类，然后赋值相应的文件内容；
                //***此处文件格式为文本方式保存的xml文件

                var ts = File.ReadAllText(filename);
                return LoadString(ts);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 转换成系统对象
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static PlatParameter LoadString(string content)
        {
            try
            {
                using (StringReader reader = new StringReader(content))
                {
                    // 读取约定格式的文件转换成PLAT
                    XmlSerializer serializer = new XmlSerializer(typeof(PlatParameter));//指定类.
                    var plat = (PlatParameter)serializer.Deserialize(reader);//明确指明类型(看看)

                    // Restores TopPts, BottomPts and the vector caches, which the XML does not
                    // carry; if this throws, the result is also null.
                    plat.init();
                    return plat;
                }
               
            }
            catch
            {
                return null;
            }
        }
    }
}
