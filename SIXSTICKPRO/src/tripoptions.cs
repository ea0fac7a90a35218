namespace glasses.tripoptions
{
    /// <summary>
    /// 自动飞行状态（0 为未开始）
    /// </summary>
    public enum Fly_status_type
    {
        auto_mode_fence = 1,        // 电子围栏
        auto_mode_main = 2,         // 航点任务
        auto_mode_low_key_safe = 3, // 返航
        auto_mode_finish = 4        // 结束
    }

    /// <summary>
    /// 自动飞行协议：帧头和命令号（4 为上报）
    /// </summary>
    public enum Proto_IO_Commands : byte
    {
        id_fence = 0,
        id_main = 1,
        id_ctrl_ack = 2,
        id_status = 3,
        id_head = 0x55
    }
}
