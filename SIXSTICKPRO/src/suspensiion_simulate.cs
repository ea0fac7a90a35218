namespace SIXSTICKPRO
{
    /// <summary>
    /// 起落架悬挂：单位质量的弹簧阻尼，受冲击激励后回弹并衰减，返回位移
    /// </summary>
    class suspensiion_simulate
    {
        float stiffness = 100;   // 固有频率 10 rad/s
        float damping = 4;       // 阻尼比 0.2
        float position;
        float speed;

        public float suspensiion_simulate_update(float excitation, float dt)
        {
            speed += (excitation - stiffness * position - damping * speed) * dt;
            position += speed * dt;
            return position;
        }
    }
}
