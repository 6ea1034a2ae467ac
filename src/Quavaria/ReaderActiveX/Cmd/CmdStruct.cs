/*
 * Models one reader frame: head, command code, status, variable content, checksum and tail.
 * GetBytes computes the checksum and serializes the fields in that order. GetCmdStruct splits a
 * received buffer the same way and returns it only when the recomputed checksum matches the
 * second-to-last byte.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quavaria.ReaderActiveX.Cmd
{
    /// <summary>
    /// 指令结构
    /// </summary>
    public class CmdStruct
    {
        /// <summary>
        /// 包头 0xEB
        /// </summary>
        public byte Head { get; set; }
        /// <summary>
        /// 命令码
        /// </summary>
        public byte CmdCode { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public byte Status { get; set; }
        /// <summary>
        /// 命令内容
        /// </summary>
        public byte[] CmdContent { get; set; }
        /// <summary>
        /// 校验码
        /// </summary>
        public byte CheckSum { get; set; }
        /// <summary>
        /// 包尾 0xEC
        /// </summary>
        public byte Tail { get; set; }
        /// <summary>
        /// 获取字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes(float SoftwareVersion)
        {
            // The checksum is recomputed and stored on every call, so it covers any fields changed
            // since the last send.
            CheckSum = CalcCheckSum(SoftwareVersion);
            List<byte> WriteBytes = new List<byte>();
            WriteBytes.Add(Head);
            WriteBytes.Add(CmdCode);
            WriteBytes.Add(Status);
            WriteBytes.AddRange(CmdContent);
            WriteBytes.Add(CheckSum);
            WriteBytes.Add(Tail);
            return WriteBytes.ToArray();
        }

        /// <summary>
        /// 获取发卡机解析后的实体对象
        /// </summary>
        /// <param name="Bytes">包含了数据协议的二进制流</param>
        /// <returns></returns>
        public static CmdStruct GetCmdStruct(byte[] Bytes, float SoftwareVersion)
        {
            if (Bytes == null)
            {
                return null;
            }

            CmdStruct Struct = new CmdStruct();
            Struct.Head = Bytes[0x00];          //包头
            Struct.CmdCode = Bytes[0x01];       //指令码
            Struct.Status = Bytes[0x02];        //状态码
            // The content is everything between the three leading bytes and the two trailing ones,
            // so a 57-byte reply has 52 content bytes; a buffer under 5 bytes throws.
            Struct.CmdContent = Bytes.GetPartBytes(0x03, Bytes.Length - 0x05);//剩余指令

            Struct.Tail = Bytes[Bytes.Length - 0x01];//包尾

            // Head and tail enter the sum, but only the checksum byte is compared to accept the
            // frame.
            byte CheckSum = Struct.CalcCheckSum(SoftwareVersion);//校验和

            if (Bytes[Bytes.Length - 0x02] == CheckSum)
            {
                Struct.CheckSum = CheckSum;
                return Struct;
            }
            return null;
        }

        private byte CalcCheckSum(float SoftwareVersion)
        {
            if (SoftwareVersion < 4)
            {
                // & binds tighter than ^, so the low byte of the sum is XORed with a constant
                // chosen by version; below 4, a sum of 0x1D7 gives 0xD7 ^ 0xAC = 0x7B.
                return (byte)((Head + CmdCode + Status + CmdContent.Sum(n => (int)n) + Tail) & 0xFF ^ 0xac);
            }
            else
            {
                return (byte)((Head + CmdCode + Status + CmdContent.Sum(n => (int)n) + Tail) & 0xFF ^ 0xdb);
            }
            
        }
    }
}
