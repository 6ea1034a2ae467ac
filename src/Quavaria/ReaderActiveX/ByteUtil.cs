/*
 * Pads, slices and hex-converts byte sequences for the reader frames, and decodes a bit-packed
 * four-byte date. The Cmd classes use HexStringToBytes and GetPartBytes to build and split frames,
 * and BytesToHexString to render replies. Each method stands alone and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavaria.ReaderActiveX
{
    /// <summary>
    /// 字节扩展类
    /// </summary>
    public static class ByteUtil
    {
        /// <summary>
        /// 按小端模式右补齐
        /// </summary>
        /// <param name="SourceBytes">原数组</param>
        /// <param name="TotalLength">总长度</param>
        /// <param name="PaddingByte">补齐的值</param>
        /// <returns></returns>
        public static byte[] PadRight(this IEnumerable<byte> SourceBytes, int TotalLength, byte PaddingByte)
        {
            // When the source already has TotalLength or more bytes, it comes back as an array
            // unchanged and is never truncated.
            if (TotalLength <= SourceBytes.Count())
            {
                return SourceBytes.ToArray();
            }

            // Source bytes keep their positions from index 0 and PaddingByte fills the tail, so
            // [0x01,0x02] padded to length 4 with 0x00 gives [0x01,0x02,0x00,0x00].
            byte[] Result = new byte[TotalLength];

            for (int i = 0; i < SourceBytes.Count(); i++)
            {
                Result[i] = SourceBytes.ElementAt(i);
            }

            for (int i = SourceBytes.Count(); i < TotalLength; i++)
            {
                Result[i] = PaddingByte;
            }

            return Result;
        }

        /// <summary>
        /// 按小端模式左补齐
        /// </summary>
        /// <param name="SourceBytes">原数组</param>
        /// <param name="TotalLength">总长度</param>
        /// <param name="PaddingByte">补齐的值</param>
        /// <returns></returns>
        public static byte[] PadLeft(this IEnumerable<byte> SourceBytes, int TotalLength, byte PaddingByte)
        {
            // Follows the same no-truncation rule as PadRight when TotalLength is not larger than
            // the source.
            if (TotalLength <= SourceBytes.Count())
            {
                return SourceBytes.ToArray();
            }
            // Padding goes first and the source is right-aligned, so [0x01,0x02] padded to length
            // 4 with 0x00 gives [0x00,0x00,0x01,0x02].
            byte[] Result = new byte[TotalLength];
            for (int i = 0; i < TotalLength - SourceBytes.Count(); i++)
            {
                Result[i] = PaddingByte;
            }
            for (int i = 0; i < SourceBytes.Count(); i++)
            {
                Result[TotalLength - SourceBytes.Count() + i] = SourceBytes.ElementAt(i);
            }

            return Result;
        }

        /// <summary>
        /// 字节数组转16进制
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static string BytesToHexString(this byte[] Bytes)
        {
            // A null array yields an empty string, and so does an empty array.
            if (Bytes == null)
            {
                return "";
            }
            string HexString = "";

            for (int i = 0; i < Bytes.Length; i++)
            {
                // Each byte becomes exactly two uppercase digits, so [0x0A,0xFF] gives "0AFF" and
                // the output is twice the input length.
                HexString += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return HexString;
        }

        /// <summary>
        /// 字节数组转16进制
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static string BytesToHexString(this byte[] Bytes, int Offset, int Length)
        {
            // Bytes must be non-null and hold at least Offset+Length items, otherwise indexing
            // throws; CmdReaderInfo uses this overload for 4-byte slices.
            string HexString = "";

            for (int i = Offset; i < Offset + Length; i++)
            {
                HexString += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return HexString;
        }

        /// <summary>
        /// 十六进制字符串转字节数组
        /// </summary>
        /// <param name="HexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string HexStr)
        {
            string ValidHexStr = "";
            // Every character that is not a hex digit is dropped, so "E6-00" and "E6 00" both
            // become "E600".
            foreach (char c in HexStr)
            {
                if (Uri.IsHexDigit(c))
                    ValidHexStr += c;
            }

            // An odd digit count gets a leading '0', so "E60" becomes "0E60" and yields
            // [0x0E,0x60]; an empty or all-invalid input yields an empty array.
            if (ValidHexStr.Length % 2 != 0)
                ValidHexStr = ValidHexStr.PadLeft(ValidHexStr.Length + 1, '0');

            byte[] Bytes = new byte[ValidHexStr.Length / 2];
            for (int i = 0; i < ValidHexStr.Length; i += 2)
            {
                Bytes[i / 2] = Convert.ToByte(ValidHexStr.Substring(i, 2), 16);
            }
            return Bytes;
        }

        /// <summary>
        /// 字节转数组
        /// </summary>
        /// <param name="Bytes">原数组</param>
        /// <param name="OffSet">偏移量</param>
        /// <param name="Length">长度</param>
        /// <returns></returns>
        public static byte[] GetPartBytes(this IEnumerable<byte> Bytes, int OffSet, int Length)
        {
            // Array.Copy throws when OffSet+Length runs past the source, so callers must size the
            // slice from the real length, as GetCmdStruct does with Length-5.
            byte[] PartBytes = new byte[Length];

            Array.Copy(Bytes.ToArray(), OffSet, PartBytes, 0, Length);

            return PartBytes;
        }

        /// <summary>
        /// 按偏移量获取数组
        /// </summary>
        /// <param name="Bytes">原数组</param>
        /// <param name="OffSet">偏移量</param>
        /// <returns></returns>
        public static byte[] GetPartBytes(this IEnumerable<byte> Bytes, int OffSet)
        {
            // Takes everything from OffSet to the end; OffSet equal to the count gives an empty
            // array, and a larger OffSet throws.
            byte[] PartBytes = new byte[Bytes.Count() - OffSet];
            Array.Copy(Bytes.ToArray(), OffSet, PartBytes, 0, PartBytes.Length);
            
            return PartBytes;
        }

        /// <summary>
        /// 字节数组转日期
        /// </summary>
        /// <param name="Bytes">原数组</param>
        /// <param name="Offset">偏移量</param>
        /// <param name="Length">长度</param>
        /// <returns></returns>
        public static DateTime BytesToDateTime(byte[] Bytes, int Offset, int Length)
        {
            try
            {
                // Length must be at most 4 or Array.Copy throws; a shorter slice leaves the
                // missing trailing bytes zero.
                byte[] DateBcdBytes = new byte[4];

                Array.Copy(Bytes, Offset, DateBcdBytes, 0, Length);
                // The fields are bit-packed: year is the low 6 bits of byte 0 plus 2000, minute is
                // the low 6 bits of byte 1, and day and hour are the low 5 bits of bytes 2 and 3.
                int Year = (DateBcdBytes[0] & 0x3F) + 2000;
                // Month puts byte 0's top two bits in bits 3-2 and byte 1's top two bits in bits
                // 1-0; the parts don't overlap, so XOR acts as OR. Byte 0 = 0x40 and byte 1 = 0x80
                // give 4^2 = 6.
                int Month = ((DateBcdBytes[0] & 0xC0) >> 4) ^ ((DateBcdBytes[1] & 0xC0) >> 6);
                int Day = DateBcdBytes[2] & 0x1F;
                int Hour = DateBcdBytes[3] & 0x1F;
                int Minute = DateBcdBytes[1] & 0x3F;
                // Second puts byte 2's top three bits in bits 5-3 and byte 3's top three bits in
                // bits 2-0, so 0xA0 and 0x40 give 40^2 = 42.
                int Second = ((DateBcdBytes[2] & 0xE0) >> 2) ^ ((DateBcdBytes[3] & 0xE0) >> 5);

                return new DateTime(Year, Month, Day, Hour, Minute, Second);
            }
            catch
            {
                // A too-long slice or an impossible field such as month 0 throws in the copy or
                // the DateTime constructor, and the result is reported as DateTime.MinValue.
                return DateTime.MinValue;
            }
        }
    }
}
