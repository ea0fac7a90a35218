/*
 * Wraps a datagram from the board, reading the function code from byte 4 and the code type from
 * byte 5. It formats the payload as hex from offset 12 or, for register data, from 16.
 */
using System;

namespace Seltara
{
    public class SlaveMessageArgs : EventArgs
    {
        public byte[] data;
        public Enum_FuncCode func;
        public Enum_FuncCodeType functype;
        public SlaveMessageArgs(byte[] b)
        {
            // The datagram must have at least six bytes, or the casts below throw.
            data = b;
            func = (Enum_FuncCode)data[MySettings.Addr_Funcode1];
            functype = (Enum_FuncCodeType)data[MySettings.Addr_Funcode2];
        }
        public string getRegStr()
        {
            return BitConverter.ToString(data, MySettings.Addr_Regdata);
        }
        public override string ToString()
        {
            return string.Format("{0}:{1} {2}", func, functype, BitConverter.ToString(data, MySettings.Addr_Appdata));
        }
    }
}
