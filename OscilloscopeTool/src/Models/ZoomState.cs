namespace OscilloscopeTool.Models
{
    /// <summary>
    /// 一次缩放的坐标轴范围（用于撤销和复位）
    /// </summary>
    public class ZoomState
    {
        /// <summary>
        /// X and Y limits are stored together, so one undo or reset restores both axes.
        /// </summary>
        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
    }
}
