/*
 * Queries the reader's identity with command code 0x08 and all-zero content, and decodes the reply
 * into a hex version and two text fields. QuavariaReaderService also uses it as a probe to decide
 * whether a port has a reader.
 */
using System;
using System.Text;

namespace QUAVARIA.ReaderActiveX.Cmd
{
    public class CmdReaderInfo : CmdBase
    {
        protected override void BuilderCmd()
        {
            Cmd.CmdCode = 0x08;
            Cmd.Status = 0x00;
        }

        protected override Dto Analysis(CmdStruct Struct)
        {
            var CmdContent = Struct.CmdContent;
            // Content bytes 0-3 become the version as hex, bytes 4-8 the serial number and bytes
            // 9-13 the supplier, decoded with the system default code page.
            return new Dto { Code = DtoCode.Success, Data = new { Version = ByteUtil.BytesToHexString(CmdContent, 0, 4), SerialNumber = Encoding.Default.GetString(CmdContent, 4, 5), Supplier = Encoding.Default.GetString(CmdContent, 9, 5) } };
        }
    }
}
