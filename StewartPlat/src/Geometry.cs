using System;

namespace StewartPlat
{
    /// <summary>
    /// Helpers for triangle angles and for laying out the joint points of 3- and 6-leg platforms.
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// 通过三边求得对边的夹角
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c">c边所对的角</param>
        /// <returns></returns>
        public static double GetAngleByEdges(double a,double b,double c)
        {
            // This is the law of cosines, with the result in radians. A or b equal to 0, or edges
            // that cannot form a triangle, give NaN.
            return  Math.Acos((a*a+b*b-c*c)/(2*a*b));
        }

        /// <summary>
        /// 计算3DOF的柱塞位置
        /// </summary>
        /// <param name="dibian"></param>
        /// <param name="gao"></param>
        /// <param name="platheight"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        public static void Get3DofPlatPoints(double dibian, double gao,double platheight, double[] top, double[] bottom)
        {
            // The three points lie on the circumscribed circle of an isosceles triangle with base
            // dibian and height gao. Radius = edge²/(2·gao). For example, dibian 600 and gao 400
            // give edge 500, radius 312.5 and deltaZ 87.5. deltaZ is the centre's height above
            // the base, negative when the base is more than twice the height: dibian 1000 and
            // gao 200 give radius 725 and deltaZ -525.
            double areg = dibian / 2;
            double edge3 = Math.Sqrt(gao * gao + areg * areg);
            double radium = edge3 * edge3 / gao / 2;
            double deltaZ = gao - radium;
            // The y values run from +radius down to -deltaZ, so their spread equals gao. The z
            // value is always 0, and platheight is not used.
            double[] datas = { 0, radium, 0, -areg, -deltaZ, 0, areg, -deltaZ, 0 };
            for (int i = 0;i<datas.Length; i++)
            {
                // Top and bottom joints are identical, so the legs are vertical at zero pose.
                top[i] = bottom[i] = datas[i];
            }
        }
        /// <summary>
        /// 值求出上下平台的初始位置（正三角型）pts传出正三角形上的支撑点（6个点,每个点3个坐标位置）
        /// </summary>
        /// <param name="R1"></param>上平台直径
        /// <param name="distance1"></param>上平台边长
        /// <param name="R2"></param>下平台直径
        /// <param name="distance2"></param>下平台边长
        /// <param name="top"></param>传入上平台6个点，每个点3个坐标
        /// <param name="bottom"></param>传入下平台6个点，每个点3个坐标
        /// <param name="xpos"></param>偏移位置X
        /// <param name="ypos"></param>偏移位置Y
        /// <param name="zpos"></param>偏移位置Z（未使用）
        public static void Get6DofPlatPoints(double R1, double distance1,double R2,double distance2, double[] top,double[] bottom,double xpos,double ypos,double zpos)
        {
            double theta = 0;

            double R = R1 / 2;
            double ret = distance1;

            // the is half the angle that a chord of length distance1 subtends on a circle of
            // diameter R1. Each joint pair sits at ±the around 90°, 210° and 330°. A chord longer
            // than R1 gives NaN.
            double the = Math.Acos((2 * R * R - ret * ret) / (2 * R * R));
            the = the / 2;
            for (int i = 0; i < 6; i++)
            {
                if (i == 0)
                {
                    theta = Math.PI / 2 - the;
                }
                else if (i == 1)
                {
                    theta = Math.PI / 2 + the;
                }
                else if (i == 2)
                {
                    theta = Math.PI / 6 * 7 - the;
                }
                else if (i == 3)
                {
                    theta = Math.PI / 6 * 7 + the;
                }
                else if (i == 4)
                {
                    theta = Math.PI / 6 * 11 - the;
                }
                else if (i == 5)
                {
                    theta = Math.PI / 6 * 11 + the;
                }
                top[i * 3] = R * Math.Cos(theta) + xpos;
                top[i * 3 + 1] = R * Math.Sin(theta) + ypos;
                top[i * 3 + 2] = 0;


            }

            R = R2 / 2;
            ret = distance2;
            the = Math.Acos((2 * R * R - ret * ret) / (2 * R * R));
            the = the / 2;
            // The bottom pairs are centred on 30°, 150° and 270°, which is offset 60° from the top
            // pairs. Bottom joint 5 sits at 30°-the, next to joint 0.
            for (int i = 0; i < 6; i++)
            {
                if (i == 0)
                {
                    theta = Math.PI / 6 + the;
                }
                else if (i == 1)
                {
                    theta = Math.PI / 6 * 5 - the;
                }
                else if (i == 2)
                {
                    theta = Math.PI / 6 * 5 + the;
                }
                else if (i == 3)
                {
                    theta = Math.PI / 6 * 9 - the;
                }
                else if (i == 4)
                {
                    theta = Math.PI / 6 * 9 + the;
                }
                else if (i == 5)
                {
                    theta = Math.PI / 6 - the;
                }
                bottom[i * 3] = R * Math.Cos(theta) + xpos;
                bottom[i * 3 + 1] = R * Math.Sin(theta) + ypos;
                bottom[i * 3 + 2] = 0;

            }

        }


    }
}
