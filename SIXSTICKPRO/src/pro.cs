/*
 * Defines a fixed 56-byte motion frame, converts it to and from bytes, and declares an empty form
 * type. FillData takes three offsets and three angles in degrees, stores the angles as radians and
 * zeroes the six reserved floats. ToByteArray writes a four-byte header, then the twelve floats
 * and the time value, in BinaryWriter's little-endian order. FromByteArray reads the same layout
 * back.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection.Emit;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace SIXSTICKPRO
{
    class MotionFrame
    {
        public float ForwardOffset;
        public float HorizontalOffset;
        public float VerticalOffset;
        public float RollRadians;
        public float PitchRadians;
        public float YawRadians;
        public float Reserved1;
        public float Reserved2;
        public float Reserved3;
        public float Reserved4;
        public float Reserved5;
        public float Reserved6;
        public int time;

        /// <summary>
        /// The header and command bytes are written first by ToByteArray; FillData leaves them as
        /// set here.
        /// </summary>
        public byte start1 = 0x55;
        public byte start2 = 0xAA;
        public byte start3 = 0xBB;
        public byte cmd = 0x06;

        /// <summary>
        /// 90 degrees gives pi/2, about 1.5708.
        /// </summary>
        public static float DegreesToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180.0);
        }

        public void FillData(float fowrawd, float horizen, float vertical, float roll, float pitch, float yaw, int time)
        {
            ForwardOffset = fowrawd;
            HorizontalOffset = horizen;
            VerticalOffset = vertical;
            RollRadians = DegreesToRadians(roll);
            PitchRadians = DegreesToRadians(pitch);
            YawRadians = DegreesToRadians(yaw);
            // time is stored as given, with no conversion.
            this.time = time;

            Reserved1=0; Reserved2=0; Reserved3=0; Reserved4=0; Reserved5=0; Reserved6=0;
        }

        public byte[] ToByteArray()
        {
            // 4 header bytes, 12 floats of 4 bytes each and a 4-byte int add up to 56, so the
            // writes fill the buffer exactly. A fixed-size MemoryStream throws if more is written.
            byte[] buffer = new byte[56];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(start1);
                bw.Write(start2);
                bw.Write(start3);
                bw.Write(cmd);
                bw.Write(ForwardOffset);
                bw.Write(HorizontalOffset);
                bw.Write(VerticalOffset);
                bw.Write(RollRadians);
                bw.Write(PitchRadians);
                bw.Write(YawRadians);
                bw.Write(Reserved1);
                bw.Write(Reserved2);
                bw.Write(Reserved3);
                bw.Write(Reserved4);
                bw.Write(Reserved5);
                bw.Write(Reserved6);
                bw.Write(time);
            }
            return buffer;
        }

        public bool FromByteArray(byte[] data)
        {
            // Null or shorter than 56 bytes returns false without changing any field; longer input
            // is read from its first 56 bytes only.
            if (data == null || data.Length < 56) return false;

            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (BinaryReader br = new BinaryReader(ms))
                {
                    start1 = br.ReadByte();
                    start2 = br.ReadByte();
                    start3 = br.ReadByte();
                    cmd = br.ReadByte();
                    ForwardOffset = br.ReadSingle();
                    HorizontalOffset = br.ReadSingle();
                    VerticalOffset = br.ReadSingle();
                    RollRadians = br.ReadSingle();
                    PitchRadians = br.ReadSingle();
                    YawRadians = br.ReadSingle();
                    Reserved1 = br.ReadSingle();
                    Reserved2 = br.ReadSingle();
                    Reserved3 = br.ReadSingle();
                    Reserved4 = br.ReadSingle();
                    Reserved5 = br.ReadSingle();
                    Reserved6 = br.ReadSingle();
                    time = br.ReadInt32();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class PaymentForm : Form
    {
        public PaymentForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }
    }
}
