/*
 * Builds unlock command 0x17, whose first eight payload bytes derive from the configured password
 * and the reader's random number; only the reply status decides success.
 */
using System;
using System.Text;

namespace Quavaria.ReaderActiveX.Cmd
{
    internal class CmdReaderUnLock : CmdBase
    {
        protected override void BuilderCmd()
        {
            this.Cmd.CmdCode = 0x17;
            this.Cmd.Status = 0x00;
            this.Cmd.CmdContent = new byte[40 + 8 + 4];
            // Hex strings become Int32 values; BitConverter on a little-endian machine puts the
            // low byte first, so reading index 3 first sends big-endian order. PadLeft leaves
            // these 4-byte arrays as they are.
            byte[] Password = BitConverter.GetBytes(Convert.ToInt32(Parameter.PortParameter.Password, 16)).PadLeft(4, 0x00);
            byte[] RandomNumber = BitConverter.GetBytes(Convert.ToInt32(Parameter.PortParameter.RandomNumber, 16)).PadLeft(4, 0x00);

            // For example, password "12345678" with random number "00000001" gives 0x12, 0x34,
            // 0x56, 0x79.
            this.Cmd.CmdContent[0] = (byte)(Password[3] ^ RandomNumber[3]);
            this.Cmd.CmdContent[1] = (byte)(Password[2] ^ RandomNumber[2]);
            this.Cmd.CmdContent[2] = (byte)(Password[1] ^ RandomNumber[1]);
            this.Cmd.CmdContent[3] = (byte)(Password[0] ^ RandomNumber[0]);
            if (Parameter.PortParameter.EnableIC == 1)
            {
                // Continuing the example: byte 4 = 0x115 & 0x0F = 0x05, byte 5 = 0x09, byte 6 =
                // 0x0E, and byte 7 = 0x05^0x09^0x0E = 0x02.
                this.Cmd.CmdContent[4] = (byte)((Cmd.CmdContent[0] + Cmd.CmdContent[1] + Cmd.CmdContent[2] + Cmd.CmdContent[3]) & 0x0F);
                this.Cmd.CmdContent[5] = (byte)(Cmd.CmdContent[0] ^ Cmd.CmdContent[1] ^ Cmd.CmdContent[2] ^ Cmd.CmdContent[3]);
                this.Cmd.CmdContent[6] = (byte)((Cmd.CmdContent[4] + Cmd.CmdContent[5]) & 0x0F);
                this.Cmd.CmdContent[7] = (byte)(Cmd.CmdContent[4] ^ Cmd.CmdContent[5] ^ Cmd.CmdContent[6]);
            }
            else
            {
                this.Cmd.CmdContent[4] = (byte)((Cmd.CmdContent[0] + Cmd.CmdContent[1] + Cmd.CmdContent[2] + Cmd.CmdContent[3]) & 0x0F);
                this.Cmd.CmdContent[5] = (byte)(Cmd.CmdContent[0] ^ Cmd.CmdContent[1] ^ Cmd.CmdContent[2] ^ Cmd.CmdContent[3]);
                this.Cmd.CmdContent[6] = (byte)((Cmd.CmdContent[4] + Cmd.CmdContent[5]) & 0x0F);
                // Only byte 7 differs from the EnableIC branch: it is bitwise inverted, which
                // gives 0xFD in the example.
                this.Cmd.CmdContent[7] = (byte)~(Cmd.CmdContent[4] ^ Cmd.CmdContent[5] ^ Cmd.CmdContent[6]);
            }
        }

        protected override Dto Analysis(CmdStruct Struct)
        {
            return new Dto
            {
                Code = Struct != null && Struct.Status == 0xAA ? DtoCode.Success : DtoCode.Fail
            };
        }
    }
}
