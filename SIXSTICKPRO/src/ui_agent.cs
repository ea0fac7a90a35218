namespace SIXSTICKPRO
{
    /// <summary>
    /// 13 个滑块面板的数据，由 sixsticks_v2.set_public_ui_Agent 换算成增益：
    /// 0 升降 1 横滚 2 俯仰 3 偏航 4 加速 5 离心 6 起落架 7 悬架 8 路感 9 换挡 10 发动机 11 机炮（1000 为 1 倍），
    /// 12 总比例（100 为 1 倍）；ReverseFlag 为反向
    /// </summary>
    public class ui_agent
    {
        public class ui_param
        {
            public int Value;
            public bool ReverseFlag;
        }

        public ui_param[] g_paramsArray = new ui_param[13];

        public ui_agent()
        {
            for (int i = 0; i < g_paramsArray.Length; i++)
            {
                g_paramsArray[i] = new ui_param { Value = i == 12 ? 100 : 1000 };
            }
        }
    }
}
