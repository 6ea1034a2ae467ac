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
            if (Bytes == null)
            {
                return "";
            }
            var s = "";
            for (int i = 0; i < Bytes.Length; i++)
            {
                s += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return s;
        }

        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static string BytesToHexString(this byte[] Bytes, int Offset, int Length)
        {
            var s = "";
            for (int i = Offset; i < Offset + Length; i++)
            {
                s += Bytes[i].ToString("X").PadLeft(2, '0');
            }
            return s;
        }

        /// <summary>
        /// 字符串转字节数组
        /// </summary>
        /// <param name="HexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string HexStr)
        {
            string S = "";
            foreach (char C in HexStr)
            {
                if (Uri.IsHexDigit(C))
                {
                    S += C;
                }
            }
            if (S.Length % 2 != 0)
            {
                S = S.PadLeft(S.Length + 1, '0');
            }
            var cache = new byte[S.Length / 2];
            for (int i = 0; i < S.Length; i += 2)
            {
                cache[i / 2] = Convert.ToByte(S.Substring(i, 2), 16);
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
        public static DateTime BytesToDateTime(Byte[] Bytes, int Offset, int Length)
        {
            try
            {
                byte[] cache = new byte[4];
                Array.Copy(Bytes, Offset, cache, 0, Length);
                int year = (cache[0] & 0x3F) + 2000;
                int month = ((cache[0] & 0xC0) >> 4) ^ ((cache[1] & 0xC0) >> 6);
                Int32 day = cache[2] & 0x1f;
                Int32 hour = cache[3] & 0x1f;
                Int32 minute = cache[1] & 0x3f;
                Int32 date = ((cache[2] & 0xE0) >> 2) ^ ((cache[3] & 0xE0) >> 5);

                return new DateTime(year, month, day, hour, minute, date);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
