/*
 * Frames and unframes packets for a byte-stream link. make_a_common_frame builds an outgoing
 * packet: an 11-byte header starting with 0x55 and carrying a length, then the payload, then a
 * 16-bit sum of all earlier bytes. Incoming bytes go into a ring buffer through write_a_arry, and
 * cop_run_main drains them into the cop_put_char_in state machine, which assembles one packet in
 * frame and stops at E_RECEIVE_DONE. The caller then checks it with get_crc_is_reight, reads its
 * fields, and sets the status back to E_IDEL so parsing can go on.
 */
using System;
using System.Collections.Generic;

namespace Lunacher
{
    internal class coplink
    {
        /// <summary>
        /// Parser states: idle waiting for 0x55, header, payload, and a complete frame held for the
        /// caller.
        /// </summary>
        public const byte E_IDEL = 0;
        public const byte E_HEAD = 1;
        public const byte E_PLAYLOAD = 2;
        public const byte E_RECEIVE_DONE = 3;


        public const byte HEADER_MAGIC_WORD = 0X55;

        public const uint MAX_FIFO_LENGTH = 40 * 1024;



        public const uint MAX_FRAME_LENGTH = 15 * 1024;


        /// <summary>
        /// Header layout: magic byte, 32-bit little-endian total length, a zero byte, then type,
        /// sender, receiver, set and id.
        /// </summary>
        public const ushort PACKET_HEADER_SIZE = 11;



        public int frame_num = 0;
        public byte[] fifo = new byte[10 * MAX_FIFO_LENGTH];
        public byte[] frame = new byte[10 * MAX_FRAME_LENGTH];
        /// <summary>
        /// Ring indices into fifo that wrap at MAX_FIFO_LENGTH; write equal to read means the ring
        /// is empty.
        /// </summary>
        public uint write;
        public uint read;
        public byte status;
        /// <summary>
        /// Bytes stored in frame so far, and the count at which the current parser state ends.
        /// </summary>
        public ushort curent_length;
        public ushort target_length;


        /// <summary>
        /// Count bytes stored into the ring and bytes dropped because it was full.
        /// </summary>
        public uint debug_data_receive_num;
        public uint debug_packet_receive_num;
        public uint debug_data_receive_error_num;


        public byte get_E_IDEL_status()
        {
            return E_IDEL;
        }
        public byte get_HEAD_status()
        {
            return E_HEAD;
        }
        public byte get_E_PLAYLOAD_status()
        {
            return E_PLAYLOAD;
        }
        public byte get_E_RECEIVE_DONE_status()
        {
            return E_RECEIVE_DONE;
        }

        /// <summary>
        /// Wrapped case example: with read 40950 and write 10 the ring holds 40960 - 40950 + 10 =
        /// 20 bytes; the result fits a ushort because the ring never holds 40960 bytes.
        /// </summary>
        public ushort u16_get_can_read_length()
        {
            if (write >= read)
            {
                return ((ushort)(write - read));
            }
            else
            {
                return ((ushort)((MAX_FIFO_LENGTH - read + write)));
            }

        }

        /// <summary>
        /// The length is the whole frame, header and checksum included, written low byte first.
        /// </summary>
        private byte[] make_a_common_header(int frame_length, byte cmd_type, byte cmd_set, byte cmd_id, byte cmd_src, byte cmd_dst)
        {

            int cmd_length = frame_length;
            return new byte[]{
              HEADER_MAGIC_WORD,
              (byte)cmd_length,
              (byte)(cmd_length>>8),
              (byte)(cmd_length>>16),
              (byte)(cmd_length>>24),
              0x00,
              cmd_type,
              cmd_src,
              cmd_dst,
              cmd_set,
              cmd_id,
              };
        }

        /// <summary>
        /// A 3-byte payload makes a 16-byte frame, with 16 in byte 1, the payload at 11 to 13 and
        /// the sum at 14 and 15. The sum adds every earlier byte into a ushort, wrapping past
        /// 65535, and is stored low byte first.
        /// </summary>
        public byte[] make_a_common_frame(int playLoad_length, byte[] playload, byte cmd_type, byte cmd_set, byte cmd_id, byte cmd_src, byte cmd_dst)
        {
            ushort all_data_sum = 0;
            int frame_length = playLoad_length + PACKET_HEADER_SIZE + 2;
            byte[] data = new byte[frame_length];
            make_a_common_header(frame_length, cmd_type, cmd_set, cmd_id, cmd_src, cmd_dst).CopyTo(data, 0);
            if (playload != null)
            {
                playload.CopyTo(data, PACKET_HEADER_SIZE);
            }

            for (int i = 0; i < frame_length - 2; i++)
            {
                all_data_sum += data[i];
            }

            data[frame_length - 2] = (byte)(all_data_sum & 0xff);
            data[frame_length - 1] = (byte)((all_data_sum >> 8) & 0xff);

            return data;
        }



        /// <summary>
        /// Returns 0 when the ring is empty, which cannot be told apart from a real zero byte, so
        /// callers check the length first as cop_run_main does.
        /// </summary>
        public byte read_a_data()
        {
            byte data = 0;
            if (u16_get_can_read_length() == 0)
            {
                return data;
            }
            data = fifo[read];
            read++;
            if (read >= MAX_FIFO_LENGTH)
            {
                read = 0;
            }
            return data;
        }

        /// <summary>
        /// The ring counts as full at MAX_FIFO_LENGTH - 1 bytes, keeping one slot free so a full
        /// ring is not mistaken for an empty one; the byte is then dropped and counted.
        /// </summary>
        private void write_a_data(byte data)
        {
            if (u16_get_can_read_length() == MAX_FIFO_LENGTH - 1)
            {
                debug_data_receive_error_num++;
                return;
            }
            debug_data_receive_num++;
            fifo[write] = data;
            write++;
            if (write >= MAX_FIFO_LENGTH)
            {
                write = 0;
            }
        }

        public void write_a_arry(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                write_a_data(data[i]);
            }
        }

        /// <summary>
        /// These three read from the array passed in, while get_cmd_set, get_cmd_id and
        /// get_cmd_length read the instance frame buffer.
        /// </summary>
        public byte get_cmd_typer(byte[] frame)
        {
            return frame[6];
        }

        public byte get_cmd_sender(byte[] frame)
        {
            return frame[7];
        }

        public byte get_cmd_receiver(byte[] frame)
        {
            return frame[8];
        }
        public byte get_cmd_set()
        {
            return frame[9];
        }
        public byte get_cmd_id()
        {
            return frame[10];
        }
        /// <summary>
        /// Only bytes 1 and 2 of the length field are read, so lengths above 65535 are not seen;
        /// cop_get_frame_length does the same.
        /// </summary>
        public int get_cmd_length()
        {
            return frame[1] + frame[2] * 256;
        }

        public byte get_status()
        {
            return status;
        }

        public void set_status(byte put_status)
        {
            status = put_status;
        }

        public void cop_run_main()
        {
            // Stops at a finished frame and leaves it in the frame buffer for the caller, who
            // reads it and sets the status back to idle (set_status) before the next call.
            for (ushort data_legth = u16_get_can_read_length(); data_legth > 0 && status != E_RECEIVE_DONE; data_legth = u16_get_can_read_length())
            {
                cop_put_char_in(read_a_data());
            }

        }
        public ushort cop_get_frame_length()
        {
            return (ushort)(frame[1] + frame[2] * 256);
        }

        public ushort cop_get_frame_crc16()
        {
            int length = cop_get_frame_length();
            // Lengths outside the valid range give 0.
            if (length < PACKET_HEADER_SIZE + 2)
            {
                return 0;
            }
            if (length > MAX_FRAME_LENGTH)
            {
                return 0;
            }
            byte L = frame[length - 2];
            ushort H = frame[length - 1];
            return (ushort)((L) + H * 256);

        }

        /// <summary>
        /// Recomputes the same wrapping 16-bit sum the builder writes and compares it with the two
        /// stored bytes.
        /// </summary>
        public bool get_crc_is_reight()
        {
            ushort data_sum = 0;
            int length = cop_get_frame_length();
            // A length outside the valid range has no stored checksum, so it never checks out.
            if (length < PACKET_HEADER_SIZE + 2 || length > MAX_FRAME_LENGTH)
            {
                return false;
            }
            for (int i = 0; i < length - 2; i++)
            {
                data_sum += frame[i];
            }
            if (data_sum == cop_get_frame_crc16())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Bytes other than 0x55 are discarded while idle. Once 11 header bytes are in, the length
        /// field sets the target, and a length at or above MAX_FRAME_LENGTH drops the frame and
        /// returns to idle. In the payload state the frame completes when the stored count reaches
        /// the total length; the counters reset while frame keeps the data. In E_RECEIVE_DONE no
        /// branch matches, so bytes passed in are ignored.
        /// </summary>
        public void cop_put_char_in(byte data)
        {
            if (status == E_IDEL)
            {
                if (data == HEADER_MAGIC_WORD)
                {
                    frame[curent_length] = data;
                    curent_length++;
                    target_length = PACKET_HEADER_SIZE;
                    status = E_HEAD;
                    return;
                }
                else
                {
                    curent_length = 0;
                    target_length = 0;
                    return;
                }
            }
            else if (status == E_HEAD)
            {
                frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    target_length = (ushort)(frame[1] + frame[2] * 256);
                    if (target_length < MAX_FRAME_LENGTH)
                    {
                        status = E_PLAYLOAD;
                    }
                    else
                    {
                        status = E_IDEL;
                        curent_length = 0;
                        target_length = 0;
                    }
                    return;
                }
            }
            else if (status == E_PLAYLOAD)
            {
                frame[curent_length] = data;
                curent_length++;
                if (curent_length >= target_length)
                {
                    status = E_RECEIVE_DONE;
                    curent_length = 0;
                    target_length = 0;
                }
            }
        }





    }
}
