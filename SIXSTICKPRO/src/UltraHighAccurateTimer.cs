using System.Diagnostics;

namespace SIXSTICKPRO
{
    /// <summary>
    /// 高精度定时器：独立线程按 Interval（毫秒）的节拍调用 Tick，节拍按开始时刻累计，不随处理时间漂移
    /// </summary>
    class UltraHighAccurateTimer
    {
        public delegate void ManualTimerEventHandler(object sender);
        public event ManualTimerEventHandler Tick;
        public int Interval = 1;

        public void Start()
        {
            new Thread(() =>
            {
                Stopwatch clock = Stopwatch.StartNew();
                for (long n = 1; ; n++)
                {
                    long due = n * Interval;
                    while (clock.ElapsedMilliseconds < due)
                    {
                        Thread.Sleep(due - clock.ElapsedMilliseconds > 1 ? 1 : 0);
                    }
                    Tick?.Invoke(this);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
