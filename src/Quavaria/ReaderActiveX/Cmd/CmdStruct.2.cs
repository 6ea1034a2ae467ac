/*
 * Models one reader frame and converts it to and from its 57-byte wire form: head, command code,
 * status, 52 content bytes, checksum and tail. The checksum is computed the same way for sending
 * and for verifying a reply.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUAVARIA.ReaderActiveX.Cmd
{
    public class CmdStruct
    {
        /// <summary>
        /// 帧头
        /// </summary>
        public byte Head { get; set; }

        /// <summary>
        /// 命令码
        /// </summary>
        public byte CmdCode { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// 命令内容1
        /// </summary>
        public byte[] CmdContent { get; set; }

        /// <summary>
        /// 校验和
        /// </summary>
        public byte CheckSum { get; set; }

        /// <summary>
        /// 帧尾
        /// </summary>
        public byte Tail { get; set; }

        public byte[] GetBytes()
        {
            // The checksum is refreshed on every call, so field changes made since the last call
            // are always reflected.
            CheckSum = CalcCheckSum();
            var cache = new List<byte>();
            cache.Add(Head);
            cache.Add(CmdCode);
            cache.Add(Status);
            cache.AddRange(CmdContent);
            cache.Add(CheckSum);
            cache.Add(Tail);
            return cache.ToArray();
        }

        /// <summary>
        /// Reads fields at fixed offsets, so Bytes must hold at least 57 entries; null or a shorter
        /// array throws. Only the checksum at offset 55 decides acceptance: Head and Tail are taken
        /// as received and included in the sum.
        /// </summary>
        public static CmdStruct GetCmdStruct(byte[] Bytes)
        {
            CmdStruct Struct = new CmdStruct();

            Struct.Head = Bytes[0];
            Struct.CmdCode = Bytes[1];
            Struct.Status = Bytes[2];
            Struct.CmdContent = Bytes.GetPartBytes(3, 52);
            Struct.Tail = Bytes[56];

            byte CheckSum = Struct.CalcCheckSum();

            if (Bytes[55] == CheckSum)
            {
                Struct.CheckSum = CheckSum;
                return Struct;
            }
            else
            {
                return null;
            }
        }

        private byte CalcCheckSum()
        {
            // Sums head, code, status, all content bytes and tail, keeps the low 8 bits, then XORs
            // with 0xAC (& binds tighter than ^). Example: head 0xEB, code 0x08, status 0, zero
            // content and tail 0xEC sum to 0x1DF, and 0xDF ^ 0xAC = 0x73.
            return (byte)((Head + CmdCode + Status + CmdContent.Sum(n => n) + Tail) & 0xff ^ 0xac);
        }
    }
}
