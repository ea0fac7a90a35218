/*
 * Frames and parses a byte protocol through a ring buffer. make_a_common_frame builds an 11-byte
 * header, appends the payload and ends with a 16-bit byte-sum checksum. Incoming bytes are queued
 * with write_a_arry, then cop_run_main feeds them one at a time through cop_put_char_in. That
 * state machine moves from idle to header to payload to done and assembles the frame in the frame
 * buffer. The getters and get_crc_is_reight then read that same buffer, and the caller must set
 * the status back to idle before parsing can resume.
 */
using System;
using System.Collections.Generic;
using static SIXSTICKPRO.coplink;

namespace SIXSTICKPRO
{
    public class coplink
    {
        public const byte E_IDEL = 0;
        public const byte E_HEAD = 1;
        public const byte E_PLAYLOAD = 2;
        public const byte E_RECEIVE_DONE = 3;        
        public int frame_num;

        public const byte HEADER_MAGIC_WORD = 0x55;
        /// <summary>
        /// Read and write indices wrap at MAX_FIFO_LENGTH (40960); it still fits the UInt16 count.
        /// </summary>
        public const UInt32 MAX_FIFO_LENGTH = 1024 * 40;
        public const UInt32 MAX_FRAME_LENGTH = 1024 * 15;
        /// <summary>
        /// Header layout: 0x55, 4-byte little-endian total length, a zero byte, then type, source,
        /// destination, set and id.
        /// </summary>
        public const UInt16 PACKET_HEADER_SIZE = 11;
        public byte[] fifo = new byte[MAX_FIFO_LENGTH * 10];
        public byte[] frame = new byte[MAX_FRAME_LENGTH * 10];
        public UInt32 write;
        /// <summary>
        /// read == write means the buffer is empty.
        /// </summary>
        public UInt32 read;
        public byte status;
        public UInt16 curent_length;
        public UInt16 target_length;
        public UInt32 debug_data_receive_num;
        public UInt32 debug_packet_receive_num;
        public UInt32 debug_data_receive_error_num;
        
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
        /// Count of queued bytes; when write has wrapped past the end, the count is the tail plus
        /// the head.
        /// </summary>
        public UInt16 u16_get_can_read_length()
        {
            UInt32 fifo_start;
            UInt32 fifo_end;
            fifo_end = this.write;
            fifo_start = this.read;
            if (fifo_end >= fifo_start) return ((UInt16)(fifo_end - fifo_start));
            else
                return ((UInt16)(MAX_FIFO_LENGTH - fifo_start + fifo_end));

        }
        
        /// <summary>
        /// The length is split least-significant byte first.
        /// </summary>
        private byte[] make_a_common_header(int frame_length, byte cmd_type, byte cmd_set, byte cmd_id, byte cmd_src, byte cmd_dst)
        {
            int t = frame_length;
            return new byte[] { HEADER_MAGIC_WORD, (byte)(t), (byte)(t >> 8), (byte)(t >> 16), (byte)(t >> 24), 0x00, cmd_type, cmd_src, cmd_dst, cmd_set, cmd_id };
        }
        public byte[] make_a_common_frame(int playLoad_length, byte[] playload,
            byte cmd_type, byte cmd_set, byte cmd_id, byte cmd_src, byte cmd_dst)
        {
            UInt16 crc16 = 0;
            // The length covers header, payload and checksum: a 4-byte payload gives 4 + 11 + 2 =
            // 17.
            int FrameLength = playLoad_length + PACKET_HEADER_SIZE + 2;
            byte[] test = new byte[FrameLength];
            make_a_common_header(FrameLength, cmd_type, cmd_set, cmd_id, cmd_src, cmd_dst).CopyTo(test, 0);
            if (playload != null)
            {
                playload.CopyTo(test, PACKET_HEADER_SIZE);
            }
            // The sum wraps modulo 65536 and is stored low byte first; a sum of 300 gives 0x2C
            // then 0x01.
            for (int i = 0; i < FrameLength - 2; i++)
            {
                crc16 += test[i];
            }
            test[FrameLength - 2] = (byte)(crc16 & 0xFF);
            test[FrameLength - 1] = (byte)((crc16 >> 8) & 0xFF);
            return test;
        }
        /// <summary>
        /// Returns 0 when empty, which can't be told apart from a real zero byte, so callers check
        /// the length first.
        /// </summary>
        public byte read_a_data()
        {
            byte rev = 0;
            UInt16 read_can_read_length = u16_get_can_read_length();
            if (read_can_read_length == 0)
            {
                return rev;
            }
            rev = fifo[read];
            read++;
            if (read >= MAX_FIFO_LENGTH)
                read = 0;
            return rev;
        }
        private void write_a_data(byte data)
        {
            // A write is refused while one or fewer slots are free. This keeps write from catching
            // up to read, which would look like an empty buffer. Refused bytes are counted as
            // errors.
            UInt16 write_can_write_length = (UInt16)(MAX_FIFO_LENGTH - u16_get_can_read_length());
            if (write_can_write_length <= 1)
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
        /// The type, sender and receiver getters read the array passed in. The set, id and length
        /// getters read the parser's own frame buffer.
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
        /// <summary>
        /// Header byte 9 holds cmd_set, matching the order make_a_common_header writes.
        /// </summary>
        public byte get_cmd_set()
        {
            return frame[9];

        }
        public byte get_cmd_id()
        {
            return frame[10];
        }
        /// <summary>
        /// Only the low two of the four length bytes are used, as in the parser.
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

        /// <summary>
        /// Drains queued bytes through the state machine until a frame completes, and leaves that
        /// frame for the caller, who reads it and sets the status back to idle (set_status) before
        /// the next call.
        /// </summary>
        public void cop_run_main()
        { 
            UInt16 for_u16_can_read_length = u16_get_can_read_length();
            for (; for_u16_can_read_length > 0 && status != get_E_RECEIVE_DONE_status(); for_u16_can_read_length = u16_get_can_read_length())
            {
                cop_put_char_in(read_a_data());
            }
        }
        public UInt16 cop_get_frame_length()
        {
            UInt16 frame_length = (UInt16)(frame[1] + frame[2] * 256);
            return frame_length;
        }
        /// <summary>
        /// Returns 0 for lengths below 13 (header plus checksum) or above MAX_FRAME_LENGTH.
        /// </summary>
        public UInt16 cop_get_frame_crc16()
        {
            int frame_length = cop_get_frame_length();
            if (frame_length < 13)
            {
                return 0;
            }

            if (frame_length > MAX_FRAME_LENGTH)
            {
                return 0;
            }
            UInt16 crc16_lsb = frame[frame_length - 2];
            UInt16 crc16_msb = frame[frame_length - 1];
            return (UInt16)(crc16_lsb + crc16_msb * 256);
        }
        /// <summary>
        /// Recomputes the byte sum over the received frame and compares it with the stored
        /// checksum. A rejected length is never right.
        /// </summary>
        public bool get_crc_is_reight()
        {
            UInt16 crc16 = 0;
            int frame_length = cop_get_frame_length();
            // A rejected length has no stored checksum, so it never checks out.
            if (frame_length < 13 || frame_length > MAX_FRAME_LENGTH)
            {
                return false;
            }
            for (int i = 0; i < frame_length - 2; i++)
            {
                crc16 += frame[i];
            }
            if (crc16 == cop_get_frame_crc16())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Keeps curent_length as the write position in frame and target_length as the byte count
        /// needed to leave the current state.
        /// </summary>
        public void cop_put_char_in(byte data)
        {
            if (status == get_E_IDEL_status())
            {
                // Non-header bytes in idle are dropped, which resynchronises on the next 0x55.
                if (data == HEADER_MAGIC_WORD)
                {
                    frame[curent_length] = data;
                    curent_length++;
                    target_length = PACKET_HEADER_SIZE;
                    status = get_HEAD_status();
                }
                else
                {
                    curent_length = 0;
                    target_length = 0;
                }
            }
            else if (status == get_HEAD_status())
            {
                frame[curent_length] = data;
                curent_length++;
                // Once 11 header bytes are in, the declared total length becomes the target.
                if (curent_length >= target_length)
                {
                    target_length = (UInt16)(frame[1] + frame[2] * 256);
                    // An oversize length drops the partial frame and returns to idle to wait for
                    // the next 0x55.
                    if (target_length < MAX_FRAME_LENGTH)
                    {
                        status = get_E_PLAYLOAD_status();
                    }
                    else
                    {
                        status = get_E_IDEL_status();
                        curent_length = 0;
                        target_length = 0;
                    }

                }
            }
            else if (status == get_E_PLAYLOAD_status())
            {
                frame[curent_length] = data;
                curent_length++;
                // The check comes after storing, so a declared length of 11 or less still takes
                // one payload byte. The frame then completes at 12 bytes, which get_crc_is_reight
                // rejects.
                if (curent_length >= target_length)
                {
                    status = get_E_RECEIVE_DONE_status();
                    curent_length = 0;
                    target_length = 0;
                }
            }

        }
    }
}
