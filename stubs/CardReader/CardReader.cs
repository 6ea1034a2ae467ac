// 发卡机替身（stand-in for the card reader）：本机没有发卡机，本程序在一对伪终端的一端扮演发卡机，
// 控件按路径打开另一端作为 PortName。每个应答都由收到的帧及自身状态计算得出，帧格式见 Cmd/CmdStruct.cs。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Quavaria.ReaderActiveX.Stubs
{
    /// <summary>
    /// 发卡机替身
    /// </summary>
    public class CardReader
    {
        private readonly string SoftwareVersion;
        private readonly uint Password;
        private readonly int EnableIC;
        private readonly byte Status;
        private bool IsLocked;
        private byte[] RandomNumber = new byte[4];
        private int Master;

        /// <param name="SoftwareVersion">固件版本，如 V4.00、V3.14</param>
        /// <param name="Password">读写器密码（十六进制）</param>
        /// <param name="EnableIC">IC卡是否启用密码验证（1 启用）</param>
        /// <param name="Status">普通指令应答的状态码</param>
        public CardReader(string SoftwareVersion, string Password, int EnableIC, byte Status)
        {
            this.SoftwareVersion = SoftwareVersion;
            this.Password = Convert.ToUInt32(Password, 16);
            this.EnableIC = EnableIC;
            this.Status = Status;
            this.IsLocked = this.IsV4();
        }

        public static void Main(string[] Args)
        {
            CardReader Reader = new CardReader(
                Args.Length > 0 ? Args[0] : "V4.00",
                Args.Length > 1 ? Args[1] : "12345678",
                Args.Length > 2 ? int.Parse(Args[2]) : 1,
                Args.Length > 3 ? Convert.ToByte(Args[3], 16) : (byte)0xAA);
            Console.WriteLine(Reader.Start());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 创建伪终端并在后台应答，返回控件应打开的串口路径
        /// </summary>
        public string Start()
        {
            this.Master = posix_openpt(0x102);//O_RDWR | O_NOCTTY
            if (this.Master < 0 || grantpt(this.Master) != 0 || unlockpt(this.Master) != 0)
            {
                throw new InvalidOperationException("无法创建伪终端");
            }

            new Thread(this.Serve) { IsBackground = true }.Start();
            return Marshal.PtrToStringAnsi(ptsname(this.Master));
        }

        private void Serve()
        {
            byte[] Buffer = new byte[4096];
            List<byte> Received = new List<byte>();
            while (true)
            {
                int Length = (int)read(this.Master, Buffer, Buffer.Length);
                if (Length <= 0)//控件一侧已关闭串口
                {
                    Received.Clear();
                    Thread.Sleep(20);
                    continue;
                }

                Received.AddRange(Buffer.Take(Length));
                if (Received.Count >= (this.IsV4() ? 5 : 57) && Received[Received.Count - 1] == 0xEC)//V3 只收固定 57 字节的帧
                {
                    byte[] Answer = this.Answer(Received.ToArray());
                    Received.Clear();
                    if (Answer != null)
                    {
                        write(this.Master, Answer, Answer.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 按收到的帧计算应答帧，包头、包尾或校验和不符时不应答
        /// </summary>
        private byte[] Answer(byte[] Frame)
        {
            byte[] Content = Frame.Skip(3).Take(Frame.Length - 5).ToArray();
            if (Frame[0] != 0xEB || Frame[Frame.Length - 2] != this.CheckSum(Frame[1], Frame[2], Content))
            {
                return null;
            }

            byte CmdCode = Frame[1];
            if (CmdCode == 0x08)
            {
                return this.Frame(CmdCode, 0xAA, this.ReaderInfo());
            }
            if (CmdCode == 0x17 && this.IsV4())
            {
                bool IsMatch = Content.Length >= 8 && Content.Take(8).SequenceEqual(this.UnLockBytes());
                this.IsLocked = this.IsLocked && !IsMatch;
                return this.Frame(CmdCode, IsMatch ? (byte)0xAA : (byte)0x55, new byte[0]);
            }
            return this.Frame(CmdCode, this.IsLocked ? (byte)0x55 : this.Status, Content);
        }

        /// <summary>
        /// 读卡器信息：标识、硬件版本、固件版本；V4 另有锁定标志、其反码及新的随机数
        /// </summary>
        private byte[] ReaderInfo()
        {
            List<byte> Content = new List<byte> { 0x51, 0x56, 0x00, 0x01 };
            Content.AddRange(Encoding.ASCII.GetBytes("H1.00"));
            Content.AddRange(Encoding.ASCII.GetBytes(this.SoftwareVersion));
            if (this.IsV4())
            {
                byte LockFlag = this.IsLocked ? (byte)0 : (byte)1;
                Random.Shared.NextBytes(this.RandomNumber);
                Content.Add(LockFlag);
                Content.Add((byte)~LockFlag);
                Content.AddRange(this.RandomNumber);
            }
            return Content.ToArray();
        }

        /// <summary>
        /// 解锁指令应有的前 8 字节：密码异或随机数（高位在前）及 4 个校验字节
        /// </summary>
        private byte[] UnLockBytes()
        {
            uint Random = (uint)(this.RandomNumber[0] << 24 | this.RandomNumber[1] << 16 | this.RandomNumber[2] << 8 | this.RandomNumber[3]);
            byte[] Bytes = BitConverter.GetBytes(this.Password ^ Random).Reverse().Concat(new byte[4]).ToArray();
            Bytes[4] = (byte)((Bytes[0] + Bytes[1] + Bytes[2] + Bytes[3]) & 0x0F);
            Bytes[5] = (byte)(Bytes[0] ^ Bytes[1] ^ Bytes[2] ^ Bytes[3]);
            Bytes[6] = (byte)((Bytes[4] + Bytes[5]) & 0x0F);
            Bytes[7] = (byte)(Bytes[4] ^ Bytes[5] ^ Bytes[6]);
            if (this.EnableIC != 1)
            {
                Bytes[7] = (byte)~Bytes[7];
            }
            return Bytes;
        }

        private byte[] Frame(byte CmdCode, byte Status, byte[] Content)
        {
            if (!this.IsV4() && Content.Length < 52)
            {
                Content = Content.Concat(new byte[52 - Content.Length]).ToArray();//V3 应答固定 57 字节
            }
            return new byte[] { 0xEB, CmdCode, Status }.Concat(Content).Concat(new byte[] { this.CheckSum(CmdCode, Status, Content), 0xEC }).ToArray();
        }

        private byte CheckSum(byte CmdCode, byte Status, byte[] Content)
        {
            return (byte)(((0xEB + CmdCode + Status + Content.Sum(n => (int)n) + 0xEC) & 0xFF) ^ (this.IsV4() ? 0xDB : 0xAC));
        }

        private bool IsV4()
        {
            return float.Parse(this.SoftwareVersion.Substring(1), System.Globalization.CultureInfo.InvariantCulture) >= 4;
        }

        [DllImport("libc")]
        private static extern int posix_openpt(int Flags);
        [DllImport("libc")]
        private static extern int grantpt(int Fd);
        [DllImport("libc")]
        private static extern int unlockpt(int Fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int Fd);
        [DllImport("libc")]
        private static extern nint read(int Fd, byte[] Buffer, nint Count);
        [DllImport("libc")]
        private static extern nint write(int Fd, byte[] Buffer, nint Count);
    }
}
