/*
 * Byte offsets for building and parsing board packets. Motor pulses start at 20: after the 12-byte
 * header, a 4-byte field holding 1 and the 4-byte time.
 */
namespace Seltara
{
    public static class MySettings
    {
        public const int HeaderLen = 12;

        public const int Addr_Funcode1 = 4;
        public const int Addr_Funcode2 = 5;
        public const int Addr_Object1 = 6;
        public const int Addr_Object2 = 7;
        public const int Addr_Accept1 = 8;
        public const int Addr_Accept2 = 9;
        public const int Addr_Reply1 = 10;
        public const int Addr_Reply2 = 11;
        public const int Addr_Appdata = 12;
        public const int Addr_Regdata = 16;
        public const int Addr_MotorPos = 20;

        public static int UpDownlength = 5000;
        public static int UpDowntime = 5000;
        public static int Actinterval = 20;
    }
}
