/*
 * Turns a platform pose into leg lengths, and measured leg lengths back into a pose, for a three-
 * or six-leg parallel platform. Angles arrive in degrees and are converted to radians. The methods
 * build a rotation R = Rz(pos[2])·Ry(pos[1])·Rx(pos[0]), with Get3dof leaving out the z turn, and
 * measure each leg as |t + R·top − bottom|. Get3dof and Get6dof take their pivot points from a
 * PlatParameter after init, while InverseAlgo and Get6Len take raw x,y,z arrays. ForwardAlgo calls
 * InverseAlgo repeatedly, correcting a guessed pose until the lengths agree.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace StewartPlat
{
    public class Algo
    {
        //已知待求平台的位置姿态D，计算出各个支链的LEN
        public static double[] Get3dof(PlatParameter plat, double[] pos)
        {
            // pos holds two angles and a height: pos[0] turns about x, pos[1] about y, and pos[2]
            // is added to PlatBaseHeight, because the stored pivot points all sit at z 0.
            double hengdong = pos[0] * Math.PI / 180,//pos角度单位，要转成弧度
                    dongfu = pos[1] * Math.PI / 180,
                    height = pos[2] + plat.PlatBaseHeight;

            Vector<double> vtpos1 = DenseVector.OfArray(new double[] { 0, 0, height });
            double singm, singn, cosgm, cosgn;
            singm = Math.Sin(hengdong);
            singn = Math.Sin(dongfu);
            cosgm = Math.Cos(hengdong);
            cosgn = Math.Cos(dongfu);
            // Ry(pos[1])·Rx(pos[0]), which is the six-axis matrix with its z angle at zero; the
            // literal 1 and 0 factors are the cosine and sine of that zero angle.
            double[,] rot_z_fun2_tem1 = { { 1 * cosgn, 1 * singn * singm - 0 * cosgm, 0 * singm + 1 * singn * cosgm },
                                          {0 * cosgn,1 * cosgm + 0 * singn * singm,-1 * singm +0 * singn * cosgm },
                                          { -singn, cosgn * singm, cosgn * cosgm } };


            Matrix<double> rot_z_fun2_tem2 = DenseMatrix.OfArray(rot_z_fun2_tem1);
            // Needs init to have run; only the first three points are read.
            List<Vector<double>> tops = plat.GetTopVects();
            List<Vector<double>> bottoms = plat.GetBottomVects();
            double[] result = new double[3];

            for (int i = 0; i < 3; i++)
            {
                // Leg vector: the top pivot is rotated, then moved by the translation, and the
                // bottom pivot is subtracted.
                Vector<double> tem = vtpos1 + (rot_z_fun2_tem2 * tops[i] - bottoms[i]);
                // Rounds to whole units, with halves going to the even neighbour, so 700.5 becomes
                // 700.
                result[i] = Math.Round(tem.L2Norm(), 0);
                // Subtracting the fixed length leaves the stroke: a span of 700 with the default
                // 639.5 gives 60.5.
                result[i] = result[i] - plat.CylinFixLen;
            }
            return result;
        }
        //已知待求平台的位置姿态D，计算出各个支链的LEN
        public static double[] Get6dof(PlatParameter plat, double[] pos)
        {
            // The pose layout is {angle about x, angle about y, angle about z in degrees, x, y,
            // height}, with the height offset by PlatBaseHeight.
            double heading = pos[0] * Math.PI / 180,//pos角度单位，要转成弧度
               pitch = pos[1] * Math.PI / 180,
               roll = pos[2] * Math.PI / 180,
               x = pos[3],
               y = pos[4],
                height = pos[5] + plat.PlatBaseHeight;
            Vector<double> vtpos1 = DenseVector.OfArray(new double[] { x, y, height });

            double singin = Math.Sin(heading),
                singn = Math.Sin(pitch),
                singm = Math.Sin(roll),
            cosgin = Math.Cos(heading),
                cosgn = Math.Cos(pitch),
                cosgm = Math.Cos(roll);

            // At all-zero angles this is the identity, so each leg is simply (x, y, height) + top
            // − bottom.
            double[,] re = { {cosgm * cosgn, cosgm * singn * singin - singm * cosgin, singm * singin + cosgm * singn * cosgin },
                                          {singm*cosgn,cosgm*cosgin + singm*singn*singin,-cosgm*singin +singm*singn*cosgin },
                                         { -singn, cosgn * singin, cosgn * cosgin } };


            Matrix<double> rot_inv = DenseMatrix.OfArray(re);

            List<Vector<double>> tops = plat.GetTopVects();
            List<Vector<double>> bottoms = plat.GetBottomVects();

            double[] result = new double[6];
            // Reads six points, so the platform must use the six-point layout; a DOF 3 setup holds
            // only three and the indexing fails.
            for (int i = 0; i < 6; i++)
            {
                Vector<double> tem = vtpos1 + (rot_inv * tops[i] - bottoms[i]);
                result[i] = Math.Round(tem.L2Norm(), 0);

                result[i] = result[i]-plat.CylinFixLen;
            }

            return result;

        }

        /// <summary>
        /// 逆解求长度
        /// </summary>
        /// <param name="B"></param>底部支点坐标
        /// <param name="P"></param>上部支点坐标
        /// <param name="pos"></param>上平台位姿
        /// <param name="H"></param>上平台高度
        /// <returns></returns>
        public static double[] InverseAlgo(double[] B, double[] P, double[] pos, double H)
        {
            // Same pose layout and rotation as Get6dof, but H takes the place of PlatBaseHeight
            // and the points come from raw arrays.
            double heading = pos[0] * Math.PI / 180,//pos角度单位，要转成弧度
                pitch = pos[1] * Math.PI / 180,
                roll = pos[2] * Math.PI / 180,
                x = pos[3],
                y = pos[4],
                height = pos[5] + H;
            Vector<double> vtpos1 = DenseVector.OfArray(new double[] { x, y, height });

            double singin = Math.Sin(heading),
                singn = Math.Sin(pitch),
                singm = Math.Sin(roll),
            cosgin = Math.Cos(heading),
                cosgn = Math.Cos(pitch),
                cosgm = Math.Cos(roll);

            double[,] re = { {cosgm * cosgn, cosgm * singn * singin - singm * cosgin, singm * singin + cosgm * singn * cosgin },
                                          {singm*cosgn,cosgm*cosgin + singm*singn*singin,-cosgm*singin +singm*singn*cosgin },
                                         { -singn, cosgn * singin, cosgn * cosgin } };


            Matrix<double> rot_inv = DenseMatrix.OfArray(re);

            // P and B need at least 18 entries, an x,y,z triple for each of the six pivots.
            List<Vector<double>> tops = PlatParameter.MakeVects(P);
            List<Vector<double>> bottoms = PlatParameter.MakeVects(B);
            double[] result = new double[6];
            for (int i = 0; i < 6; i++)
            {
                Vector<double> tem = vtpos1 + (rot_inv * tops[i] - bottoms[i]);
                // No fixed length is subtracted, so each result is the full pivot-to-pivot span,
                // not a stroke.
                result[i] = Math.Round(tem.L2Norm(), 0);
            }
            return result;
        }
        /// <summary>
        /// 正交迭代法求位置姿态
        /// </summary>
        /// <param name="B"></param>底部支点坐标
        /// <param name="P"></param>上部支点坐标
        /// <param name="len"></param>液压缸长度
        /// <param name="eura0"></param>额定位置姿态
        /// <param name="H"></param>上平台底部高度
        /// <returns></returns>
        public static double[] ForwardAlgo(double[] B, double[] P, double[] len, double[] eura0, double H)
        {
            // The loop ends when the length error norm drops below 1, or after 100 steps, when the
            // last estimate is returned.
            double e = 50;//默认阈值为50
            bool tips = true;
            int steps = 0;
            Matrix<double> Om0m=null;//雅可比矩阵 Om0的m次方

            // len must hold six full spans, the measure InverseAlgo returns, not strokes.
            Vector<double> v_len = DenseVector.OfArray(len);
            Vector<double> v_liLen;//反解算出来的长度
            Vector<double> v_x0e = DenseVector.OfArray(new double[6]);//平台位姿误差

            Vector<double> x0m = DenseVector.OfArray(eura0);//额定的位姿；作者由于假设电缸长度在零位时应该和液压缸类似，这里假定零位和额定一致。
            while (tips && steps++ < 100)
            {
                // H is 0 here, so the guess's sixth entry is taken as the full height.
                v_liLen = DenseVector.OfArray(InverseAlgo(B, P, x0m.AsArray(), 0));//反解算长度 
                v_x0e = v_len - v_liLen;//支链长度和期望支链长度的差值

                // The pose angles are in degrees, heading at index 0 as InverseAlgo reads them.
                double heading = x0m.AsArray()[0] * Math.PI / 180;
                double pitch = x0m.AsArray()[1] * Math.PI / 180;

                // The step solves Om0m·deltar = length error. At zero angles the matrix only
                // reorders, giving deltar = (e3, e4, e5, e0, e1, e2). An error of 2 on leg 0 alone
                // raises x by 2, and an error of 2 on leg 3 alone raises the first angle by 2
                // degrees. Non-zero angles mix the errors of legs 0 to 2 across the x, y and z
                // steps.
                Om0m = DenseMatrix.OfArray(new double[,] {
                    { 0, 0, 0, Math.Cos(heading) * Math.Cos(pitch), -Math.Sin(heading), 0 },
                    { 0, 0, 0, Math.Sin(heading) * Math.Cos(pitch), Math.Cos(heading), 0 },
                    {0, 0, 0, -Math.Sin(pitch), 0, 1 },
                    {1, 0, 0, 0, 0, 0 },
                    {0, 1, 0, 0, 0, 0 },
                    {0, 0, 1, 0, 0, 0 }
                });//计算雅可比矩阵

                // Errors of (3, 4, 0, 0, 0, 0) give a norm of 5, so the loop goes on.
                e = v_x0e.L2Norm();//计算增量x0e的范数,矩阵2范数
                if (e < 1)//如果增量小于1mm则跳出循环
                {
                    break;
                }
                // This step fails or jumps if Om0m is singular. That happens when the cos(pitch)
                // column drops out, at a pitch of 90 degrees.
                Vector<double> deltar = Om0m.Inverse() * v_x0e;//求解量：方向向量*当前位姿与额定位姿的增量；  
                
                x0m += deltar;//增加方向偏移
            }
            return x0m.AsArray();
        }
        /// <summary>
        /// 左手坐标变换，获取变换矩阵
        /// </summary>
        /// <param name="pos"></param>平台位置姿态
        /// <returns></returns>
        public static Matrix<double> GetPosMatrixLeftHand(double[] pos)
        {
            // No base height is added here; pos[5] is used as the final height.
            double heading = pos[0] * Math.PI / 180,//pos角度单位，要转成弧度
               pitch = pos[1] * Math.PI / 180,
               roll = pos[2] * Math.PI / 180,
               x = pos[3],
               y = pos[4],
               height = pos[5];

            double singin = Math.Sin(heading),
                singn = Math.Sin(pitch),
                singm = Math.Sin(roll),
            cosgin = Math.Cos(heading),
                cosgn = Math.Cos(pitch),
                cosgm = Math.Cos(roll);

            double[,] re = { {cosgm * cosgn, cosgm * singn * singin - singm * cosgin, singm * singin + cosgm * singn * cosgin },
                             {singm*cosgn,cosgm*cosgin + singm*singn*singin,-cosgm*singin +singm*singn*cosgin },
                             { -singn, cosgn * singin, cosgn * cosgin } };


            // A 4x4 transform for the row vector [x y z 1] that Rotate6 multiplies: the rotation
            // (transposed, since the vector stands on the left) and the translation in the last
            // row, so a point moves as in Get6dof.
            Matrix<double> dm = DenseMatrix.Create(4, 4, 0);
            dm.SetSubMatrix(0, 0, DenseMatrix.OfArray(re).Transpose());
            dm.SetRow(3, new double[] { x, y, height, 1 });
            return dm;
        }
        /// <summary>
        /// 左手坐标变换某一点
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static double[] Rotate6(double[] pt, double[] pos)
        {
            // The point is rotated and moved by the pose; the result is {x, y, z, 1}.
            var mre = GetPosMatrixLeftHand(pos);
            // Only the first three entries of pt are read.
            var posvtOriginal = new double[] { pt[0], pt[1], pt[2],1 };
            var p1 = Vector<double>.Build.DenseOfArray(posvtOriginal);
            var r1 = p1 * mre;

            return r1.AsArray();
        }

        /// <summary>
        /// 左手坐标变换多个点
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static List<Vector<double>> Rotate6_Multi(double[] pts, double[] pos)
        {
            var mre = GetPosMatrixLeftHand(pos);
            List<Vector<double>> lst = new List<Vector<double>>();
            // pts holds x,y,z triples, and its length must be a multiple of 3, otherwise pts[i+1]
            // or pts[i+2] runs past the end.
            for(int i=0;i<pts.Length;i+=3)
            {
                var posvtOriginal = new double[] { pts[i], pts[i+1], pts[i+2], 1 };
                var p1 = Vector<double>.Build.DenseOfArray(posvtOriginal);
                var r1 = p1 * mre;
                lst.Add(r1);
            }
            

            return lst;
        }

        /// <summary>
        /// Turns x,y,z triples into four-entry vectors ending in 1, the form the 4×4 transform
        /// takes; entries after the last full triple are dropped by the integer division.
        /// </summary>
        private static List<Vector<double>> makevects(double[] pts)
        {
            List<Vector<double>> result = new List<Vector<double>>();

            VectorBuilder<double> vb = Vector<double>.Build;
            // The fourth entry stays 1 because each copy overwrites only the first three.
            double[] odata = new double[] { 0, 0, 0,1 };
            for (int i = 0; i < pts.Length / 3; i++)
            {
                Array.Copy(pts, i * 3, odata, 0, 3);

                result.Add(vb.DenseOfArray(odata));
            }

            return result;

        }
        /// <summary>
        /// 求出6垂距离
        /// </summary>
        /// <param name="topPt"></param>上平台点
        /// <param name="toppos"></param>上平台位姿
        /// <param name="bottomPt"></param>
        /// <param name="botpos"></param>
        /// <param name="cyfixlength"></param>柱塞长度
        /// <returns></returns>
        public static double[] Get6Len(double[] topPt, double[] toppos, double[] bottomPt, double[] botpos, double cyfixlength)
        {
            // Each set is moved by its own pose, so the base can tilt as well; both arrays need
            // six triples.
            List<Vector<double>> toppts = Rotate6_Multi( topPt,toppos);
            List<Vector<double>> bottmpts = Rotate6_Multi(bottomPt, botpos);

            double[] result = new double[6];
            for (int i = 0; i < 6; i++)
            {
                // Both fourth entries are 1 and cancel, so the norm is the plain 3D distance.
                var dif = toppts[i] - bottmpts[i];
                result[i] = Math.Round(dif.L2Norm(),0);
                result[i] = result[i] - cyfixlength;
            }

            return result;
        }
    }
}
