/*
 * Byte values carried in packet headers: function codes at byte 4, code type at byte 5, and board
 * DOF or register parameter type at byte 7.
 */
namespace Seltara
{
    public enum Enum_BoardDof:int { Three = 0, Six = 1, Any = 2 }
    
    /// <summary>
    /// 功能代码
    /// </summary>
    public enum Enum_FuncCode : int
    {
        读控制器寄存器 = 0x11,
        写控制器寄存器 = 0x12,
        绝对时间运动 = 0x13,
        相对时间运动 = 0x14,
        绝对时间震动 = 0x18,
        相对时间震动 = 0x19,
        读伺服 = 0x21,
        写伺服 = 0x22,
    }

    public enum Enum_FuncCodeType : int
    {
        /// <summary>
        /// Host marks outgoing packets; the other values come back in replies.
        /// </summary>
        Host = 0x01,
        控制器回应OK = 0x02,
        控制器回应Err = 0x03,
        控制器急停起效 = 0x04,
        指令错误或控制器异常 = 0x05
    }

    public enum Enum_ParmType : int
    {
        DPxx = 0x00,
        PAxx = 0x01,
        DPFx = 0x02
    }
}
