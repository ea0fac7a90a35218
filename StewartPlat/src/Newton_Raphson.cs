/*
 * Finds a polynomial root by Newton's method. fnx evaluates the polynomial and its derivative, and
 * Newton_iterative steps x − f/f′ until |f| is within tolerance or the step cap is passed.
 */
using System;

namespace StewartPlat
{
    class Newton_Raphson
    {
        /// <summary>
        /// Coefficients run from the highest power down to the constant: {1, 0, -2} is X² − 2,
        /// giving {X² − 2, 2X}. Each derivative term is i·c·X^i/X, so X must be non-zero.
        /// </summary>
        private static double[] fnx(double X, double[] idv_coeffi)//idv_coeffi为系数数组，1*n数组
        {
            double re_X = 1 / X;
            int n = idv_coeffi.Length;
            double tem_pow = 0, tem_pow_de = 0;

            double[] tem_arraypow = new double[n];//计算X的次方数，下标小值，x的次方低，也就是从X的0次方，开始算起
            double pow_result=1;

            for (int i = 0; i < n; i++)
            {
                if (i > 0)
                {
                    pow_result *= X;//前一个值的计算结果和X在相乘          
                }
                tem_arraypow[i] = pow_result;
                
                tem_pow += idv_coeffi[n - 1 - i] * tem_arraypow[i];
                tem_pow_de += i * idv_coeffi[n - 1 - i] * tem_arraypow[i] * re_X;
            }
            double[] arrayout = new double[2];
            arrayout[0] = tem_pow;
            arrayout[1] = tem_pow_de;
            return arrayout;
        }
        public double Newton_iterative(double[] idv_coefficient, double idv_startvalue, double idv_tolerance, int iiv_MaxNum)
        {
            double[] coefficient = idv_coefficient;//定义系数摄动矢量
            double startvalue = idv_startvalue;//迭代初值
            double tolerance = idv_tolerance;//迭代误差
            double MaxNum = iiv_MaxNum;//最大迭代次数

            double[] fny = fnx(startvalue, coefficient);
            // One step is taken before any check: for X² − 2 starting at 1, it gives 1.5.
            double endvalue = startvalue - fny[0] / fny[1];

            int num = 1;

            double[] tem_y = fnx(endvalue, coefficient);

            while (Math.Abs(tem_y[0]) > tolerance)//牛顿迭代过程
            {
                startvalue = endvalue;
                endvalue = startvalue - tem_y[0] / tem_y[1];
                num = num + 1;
                // num counts the steps already made, so up to MaxNum + 1 steps run, and the last
                // result is returned without its residual being checked.
                if (num > MaxNum)
                {
                    break;
                }
                tem_y = fnx(endvalue, coefficient);
            }
            return endvalue;
        }


    }
}
