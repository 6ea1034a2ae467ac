/*
 * Extension and static helpers for the reader's byte frames: padding byte sequences to a fixed
 * length, converting between byte arrays and uppercase hex text, slicing sub-arrays and unpacking
 * a 4-byte bit-packed timestamp. The command classes use HexStringToBytes and GetPartBytes to turn
 * a 108-digit hex command into frame fields. They use BytesToHexString to render replies and to
 * log serial traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAVARIA.ReaderActiveX
{
    /// <summary>
    /// 字节工具类
    /// </summary>
    public static class ByteUtil
    {
        /// <summary>
        /// Returns a new array with the source first and PaddingByte filling the tail up to
        /// TotalLength. A source that is already that long or longer is copied unchanged and never
        /// truncated. Example: {0x12,0x34} padded to length 4 with 0xFF gives
        /// {0x12,0x34,0xFF,0xFF}.
        /// </summary>
        public static byte[] PadRight(this IEnumerable<byte> SourceBytes, int TotalLength, byte PaddingByte)
        {

            if (TotalLength <= SourceBytes.Count())
            {
                return SourceBytes.ToArray();
            }
            var cache = new byte[TotalLength];

            for (int i = 0; i < SourceBytes.Count(); i++)
            {
                cache[i] = SourceBytes.ElementAt(i);
            }

            for (int i = SourceBytes.Count(); i < TotalLength; i++)
            {
                cache[i] = PaddingByte;
            }
            return cache;
        }

        /// <summary>
        /// Mirror of PadRight: the padding goes first and the source is right-aligned. For example,
        /// {0x12,0x34} padded to length 4 with 0x00 gives {0x00,0x00,0x12,0x34}. A TotalLength that
        /// is not larger than the source returns a plain copy.
        /// </summary>
        public static byte[] PadLeft(this IEnumerable<byte> SourceBytes, int TotalLength, byte PaddingByte)
        {
            if (TotalLength <= SourceBytes.Count())
            {
                return SourceBytes.ToArray();
            }

            var cache = new byte[TotalLength];

            for (int i = 0; i < TotalLength - SourceBytes.Count(); i++)
            {
                cache[i] = PaddingByte;
            }

            for (int i = 0; i < SourceBytes.Count(); i++)
            {
                cache[TotalLength - SourceBytes.Count() + i] = SourceBytes.ElementAt(i);
            }
            return cache;
        }
        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static string BytesToHexString(this byte[] Bytes)
        {
            // A null array yields an empty string rather than throwing.
            if (Bytes == null)
            {
                return "";
            }
            var HexString = "";
            for (int i = 0; i < Bytes.Length; i++)
            {
                // The "X" format drops the leading zero for values below 16, so PadLeft restores
                // two digits per byte: {0x0A,0xFF} becomes "0AFF".
                HexString += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return HexString;
        }

        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static string BytesToHexString(this byte[] Bytes, int Offset, int Length)
        {
            var HexString = "";
            // There is no null or range check here, so an Offset + Length past the array end
            // throws IndexOutOfRangeException.
            for (int i = Offset; i < Offset + Length; i++)
            {
                HexString += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return HexString;
        }

        /// <summary>
        /// 字符串转字节数组
        /// </summary>
        /// <param name="HexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string HexStr)
        {
            // Every non-hex character is discarded first, so separators such as spaces or dashes
            // are tolerated. A null string throws when it is enumerated.
            string ValidHexStr = "";
            foreach (char C in HexStr)
            {
                if (Uri.IsHexDigit(C))
                {
                    ValidHexStr += C;
                }
            }
            // An odd digit count gets a leading '0': "A-BC" filters to "ABC", pads to "0ABC" and
            // decodes to {0x0A, 0xBC}. An empty string decodes to an empty array.
            if (ValidHexStr.Length % 2 != 0)
            {
                ValidHexStr = ValidHexStr.PadLeft(ValidHexStr.Length + 1, '0');
            }
            var cache = new byte[ValidHexStr.Length / 2];
            for (int i = 0; i < ValidHexStr.Length; i += 2)
            {
                cache[i / 2] = Convert.ToByte(ValidHexStr.Substring(i, 2), 16);
            }
            return cache;
        }

        /// <summary>
        /// 获取字节序列的一部分
        /// </summary>
        /// <param name="Bytes"></param>
        /// <param name="OffSet"></param>
        /// <param name="Length"></param>
        public static byte[] GetPartBytes(this IEnumerable<byte> Bytes, int OffSet, int Length)
        {
            // Copies Length bytes starting at OffSet into a new array. A range beyond the source
            // makes Array.Copy throw.
            var cache = new byte[Length];
            Array.Copy(Bytes.ToArray(), OffSet, cache, 0, Length);
            return cache;
        }

        /// <summary>
        /// 获取字节序列的一部分
        /// </summary>
        /// <param name="Bytes"></param>
        /// <param name="OffSet"></param>
        public static byte[] GetPartBytes(this IEnumerable<byte> Bytes, int OffSet)
        {
            // Takes everything from OffSet to the end. An OffSet equal to the count gives an empty
            // array.
            var cache = new byte[Bytes.Count() - OffSet];
            Array.Copy(Bytes.ToArray(), OffSet, cache, 0, cache.Length);
            return cache;
        }

        /// <summary>
        /// 字节数组转换为DateTime类型
        /// </summary>
        /// <param name="Bytes"></param>
        /// <param name="Offset"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static DateTime BytesToDateTime(byte[] Bytes, int Offset, int Length)
        {
            try
            {
                // The buffer is fixed at 4 bytes, so a Length above 4 throws and the catch turns
                // that into DateTime.MinValue. A Length below 4 leaves the trailing bytes at zero.
                byte[] cache = new byte[4];
                Array.Copy(Bytes, Offset, cache, 0, Length);
                // The fields are bit-packed. Year is 2000 plus the low 6 bits of byte 0, minute is
                // the low 6 bits of byte 1, and day and hour are the low 5 bits of bytes 2 and 3.
                // Month joins the top 2 bits of byte 0 (as bits 3-2) with the top 2 bits of byte 1
                // (as bits 1-0). Second joins the top 3 bits of bytes 2 and 3 in the same way. The
                // XOR acts as OR because the bit ranges never overlap.
                int year = (cache[0] & 0x3F) + 2000;
                int month = ((cache[0] & 0xC0) >> 4) ^ ((cache[1] & 0xC0) >> 6);
                int day = cache[2] & 0x1f;
                int hour = cache[3] & 0x1f;
                int minute = cache[1] & 0x3f;
                // For example, byte 2 = 0xAF and byte 3 = 0xA9 give day 15, hour 9 and second
                // (0xA0 >> 2) ^ (0xA0 >> 5) = 40 ^ 5 = 45.
                int second = ((cache[2] & 0xE0) >> 2) ^ ((cache[3] & 0xE0) >> 5);

                return new DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                // Any out-of-range field, such as month 0 or day 0, makes the DateTime constructor
                // throw, and that is reported as MinValue instead.
                return DateTime.MinValue;
            }
        }
    }
}
