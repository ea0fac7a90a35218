namespace SIXSTICKPRO
{
    /// <summary>
    /// 画面运动转成座椅姿态的车辆模型：画面左右移动是转向（横摆和离心侧倾），上下移动是俯仰；
    /// SIMULATE_UAV_M 是车辆的惯量，越大响应越慢，姿态随阻尼回零，限制在 ±30 度
    /// </summary>
    class SIMULATE_UAV
    {
        public float SIMULATE_UAV_M = 1000;
        public float roll_simulate_output;
        public float pitch_simulate_output;
        public float yaw_simulate_output;
        float roll_speed;
        float pitch_speed;

        public void car_simulate(float dRoll, float dPitch)
        {
            roll_speed = roll_speed * 0.9f + 250 * dRoll / SIMULATE_UAV_M;
            pitch_speed = pitch_speed * 0.9f + 250 * dPitch / SIMULATE_UAV_M;
            roll_simulate_output = limit(roll_simulate_output * 0.98f + roll_speed, 30);
            pitch_simulate_output = limit(pitch_simulate_output * 0.98f + pitch_speed, 30);
            yaw_simulate_output = limit(roll_speed, 30);
        }

        static float limit(float value, float max)
        {
            return value > max ? max : value < -max ? -max : value;
        }
    }
}
