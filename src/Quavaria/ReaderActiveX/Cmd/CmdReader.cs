/*
 * Sends a caller-supplied hex command as is: the first byte is the command code, the second is the
 * status, and the rest is the content. The reply comes back as one hex string.
 */
using System;

namespace Quavaria.ReaderActiveX.Cmd
{
    public class CmdReader : CmdBase
    {
        protected override void BuilderCmd()
        {
            byte[] CmdBytes = Parameter.HexCmd.HexStringToBytes();
            this.Cmd.CmdCode = CmdBytes[0x00];
            this.Cmd.Status = CmdBytes[0x01];
            this.Cmd.CmdContent = CmdBytes.GetPartBytes(0x02);
        }
        protected override Dto Analysis(CmdStruct Struct)
        {
            // Each part is two digits and the whole string is uppercased, so code 0xE6, status
            // 0xAA and content [0x01] give "E6AA01".
            return new Dto
            {
                Code = DtoCode.Success,
                Data = new { Version = Helper.GetVersion(), Response = (Convert.ToString(Struct.CmdCode, 16).PadLeft(2, '0') + Convert.ToString(Struct.Status, 16).PadLeft(2, '0') + Struct.CmdContent.BytesToHexString()).ToUpper() }
            };
        }
    }
}
