/*
 * Copies the first six bytes of stick_data, which must hold at least six, into a fixed 20-byte
 * frame at even offsets 2 through 12.
 */
namespace SIXSTICKPRO
{
    public class StickDataFrame
    {
        public int amc_enable;
        public byte[] amc_get_data_form_stick_length(byte[] stick_data)
        {
            byte[] arduino_str = new byte[] { 63, 63, 127, 63, 127, 63, 127, 63, 127, 63, 127, 63, 127, 63, 127, 63, 127, 63, 10, 13 };
            for (int i = 0; i < 6; i++)
            {
                arduino_str[2 + i * 2] = stick_data[i];
            }
            return arduino_str;
        }
    }
}
