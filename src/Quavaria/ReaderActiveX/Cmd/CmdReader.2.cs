/*
 * Passes a caller-supplied 108-digit hex string to the reader as one frame. It returns the reply
 * frame, without head, checksum and tail, as 108 uppercase hex digits.
 */
using System;

namespace QUAVARIA.ReaderActiveX.Cmd
{
    public class CmdReader : CmdBase
    {
        protected override void BuilderCmd()
        {
            // Byte 0 becomes the command code, byte 1 the status and the remaining 52 the content.
            // An empty HexCmd decodes to no bytes, so the indexing throws and SendCmd reports
            // InternalError.
            var parameterBytes = ByteUtil.HexStringToBytes(Parameter.HexCmd);

            Cmd.CmdCode = parameterBytes[0];
            Cmd.Status = parameterBytes[1];
            Cmd.CmdContent = parameterBytes.GetPartBytes(2);
        }

        protected override Dto Analysis(CmdStruct Struct)
        {
            // Convert.ToString(byte, 16) is lowercase and unpadded, hence PadLeft and ToUpper, so
            // the reply matches the input format.
            return new Dto { Code = DtoCode.Success, Data = new { HexCmd = (Convert.ToString(Struct.CmdCode, 16).PadLeft(2, '0') + Convert.ToString(Struct.Status, 16).PadLeft(2, '0') + Struct.CmdContent.BytesToHexString()).ToUpper() } };
        }
    }
}
