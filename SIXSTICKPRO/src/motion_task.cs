namespace SIXSTICKPRO
{
    /// <summary>
    /// Holds one target and its own time value for each of roll, pitch and yaw.
    /// </summary>
    public class motion_task
    {
        public int time_stamp;
        public float roll_target;
        public int roll_need_time;

        public float pitch_target;
        public int pitch_need_time;

        public float yaw_target;
        public int yaw_need_time;

    }
}
