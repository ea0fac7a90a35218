/*
 * Runs a 1.5-second G-value curve that starts at 1, falls to 0 at the midpoint and returns to 1,
 * printing each step. The async version also publishes the current value in
 * static_anmiation_action_up_down and raises the flag while it runs. The blocking version only
 * prints.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SIXSTICKPRO
{
    class animation_action
    {
        public int static_anmiation_action_up_down_flag;
        public float static_anmiation_action_up_down;

        public async Task SimulateWeightlessnessAsync()
        {
            static_anmiation_action_up_down_flag = 1;
            Console.WriteLine("失重感模拟开始...");
            Console.WriteLine("时间(ms)\tG值");

            // 总模拟时间（秒）
            double totalTime = 1.5;
            // 更新频率（毫秒）
            int updateInterval = 16;
            // 1500 / 16 = 93.75 truncates to 93 steps; with the inclusive loop, that gives 94
            // updates about 16 ms apart.
            int totalSteps = (int)(totalTime * 1000 / updateInterval);

            for (int i = 0; i <= totalSteps; i++)
            {
                double currentTime = (double)i / totalSteps * totalTime;
                double gValue = CalculateGValue(currentTime, totalTime);
                static_anmiation_action_up_down = (float)gValue;
                Console.WriteLine($"{currentTime * 1000:F0}\t\t{gValue:F3}g");
                
                await Task.Delay(updateInterval);
            }
            static_anmiation_action_up_down_flag = 0;
            Console.WriteLine("失重感模拟结束");
        }
        private double CalculateGValue(double currentTime, double totalTime)
        {
            // 使用余弦函数创建 smooth 的周期性变化
            double cosValue = Math.Cos((currentTime / totalTime) * Math.PI * 2);
            double minG = 0.5;
            double G = ((1.5 - minG) / 2);
            // G is 0.5, so at the midpoint cos is -1 and the result is 1 + 0.5 * (-2) = 0.
            return 1 + (G * (cosValue - 1));
        }
        public void SimulateWeightlessness()
        {
            Console.WriteLine("失重感模拟开始...");
            Console.WriteLine("时间(ms)\tG值");

            // 总模拟时间（秒）
            double totalTime = 1.5;
            int totalSteps = 100;

            for (int i = 0; i <= totalSteps; i++)
            {
                double currentTime = (double)i / totalSteps * totalTime;
                double gValue = CalculateGValue(currentTime, totalTime);
                Console.WriteLine($"{currentTime * 1000:F0}\t\t{gValue:F3}g");
                // 15 ms per step over 101 steps blocks the calling thread for a little over 1.5 s.
                Thread.Sleep((int)(totalTime * 1000 / totalSteps));
            }

            Console.WriteLine("失重感模拟结束");
        }
    }
}
