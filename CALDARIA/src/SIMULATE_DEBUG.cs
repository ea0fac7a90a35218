/*
 * Simulates six sticks for debugging. Callers push measured lengths in, a background thread steps
 * a target 10 units away from each length every 100 ms, and callers read the targets back one at a
 * time. Call target_direction_init after update_current_length, so that the starting directions
 * use real lengths. It also toggles DEBUG_FLAG and starts the thread only on its first call.
 */
using System.IO.Ports;
using System.Threading;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
namespace CALDARIA
{
    class SIMULATE_DEBUG
    {
        static int sticks_num = 6;
        int[] current_length = new int[sticks_num];
        int[] target_direction = new int[sticks_num];
        int[] target_length = new int[sticks_num];
        public int DEBUG_FLAG = 0; //仿真开关
        int max_length = 0;

        Thread simulate_debug = null;
        public void update_current_length(float[] current, double[] min_length, double[] max_length)
        {
            for (int i = 0; i < sticks_num; i++)
            {
                // Rescales each reading onto a 1100-wide span offset by 700, then clamps it to
                // 600..2300. For example, 1250 with a length range of 1100 stays 1250, while a
                // range of 550 gives 1800. The caller's array is overwritten as well.
                current[i] = (int)(1100.0 * ((current[i] - 700) / (max_length[i] - min_length[i])) + 700);
                if (current[i] > 2300)
                {
                    current[i] = 2300;
                }
                if (current[i] < 600)
                {
                    current[i] = 600;
                }
            }
            for (int i = 0; i < sticks_num; i++)
            {
                current_length[i] = (int)current[i];
            }
        }
        public void update_target_current(int index, ref float target_length_out_put)
        {
            target_length_out_put = target_length[index];
        }
        public void target_direction_init()
        {
            for (int i = 0; i < sticks_num; i++)
            {
                // Lengths above 823 start moving down, and the rest start moving up.
                if (current_length[i] > 823)
                {
                    target_direction[i] = -10;
                }
                else
                {
                    target_direction[i] = 10;
                }
            }
            if (DEBUG_FLAG == 0)
            {
                DEBUG_FLAG = 1;
            }
            else
            {
                DEBUG_FLAG = 0;
            }
            if (simulate_debug == null)
            {
                simulate_debug = new Thread(get_target_current) { IsBackground = true };
                simulate_debug.Start();
            }
        }
        public void get_target_current()
        {
            while (true)
            {
                for (int i = 0; i < sticks_num; i++)
                {
                    if (target_length[i] >= 300)
                    {
                        target_direction[i] = -10;
                    }
                    if (target_length[i] <= -300)
                    {
                        target_direction[i] = 10;
                    }
                    // The target is rebuilt from the latest current length on each cycle rather
                    // than accumulated. A length of 1000 with direction -10 gives 990 on every
                    // tick until a new length arrives.
                    target_length[i] = (short)(current_length[i] + target_direction[i]);
                }
                Thread.Sleep(100);
            }
        }
    }
}
