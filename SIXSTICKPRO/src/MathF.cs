namespace SIXSTICKPRO
{
    /// <summary>
    /// float 版数学函数（.NET Core 才有 System.MathF，net48 用这里的）
    /// </summary>
    static class MathF
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float x)
        {
            return (float)Math.Sin(x);
        }
    }
}
