/*
 * Queries the reader's identity and decodes the reply into a ReaderInfo.
 * QuavariaReaderService.Open uses this command as its connection probe and to decide whether to
 * unlock the reader.
 */
using System.Text;

namespace Quavaria.ReaderActiveX.Cmd
{
    public class CmdReaderInfo : CmdBase
    {
        protected override void BuilderCmd()
        {
            this.Cmd.CmdCode = 0x08;
            this.Cmd.Status = 0x00;
            // 0x34 = 52 content bytes make a 57-byte frame, which is the length the fixed-length
            // receiver waits for.
            this.Cmd.CmdContent = new byte[0x34];//指令参数为空
        }
        protected override Dto Analysis(CmdStruct Struct)
        {
            Dto ReportDto = new Dto() { Code = DtoCode.Success };
            ReaderInfo ReaderInfo = new ReaderInfo()
            {
                DeviceId = ByteUtil.BytesToHexString(Struct.CmdContent, 0, 4),
                HardwareVersion = Encoding.Default.GetString(Struct.CmdContent, 4, 5),
                SoftwareVersion = Encoding.Default.GetString(Struct.CmdContent, 9, 5)
            };

            #region 升级固件后才有的字段

            // The software version text after its first character is parsed as a float, so "V4.01"
            // gives 4.01. From 4 upwards, bytes 14-15 hold the lock flags and bytes 16-19 hold a
            // random number. Non-numeric text throws, which SendCmd reports as InternalError.
            if (!string.IsNullOrEmpty(ReaderInfo.SoftwareVersion) && float.Parse(ReaderInfo.SoftwareVersion.Substring(1), System.Globalization.CultureInfo.InvariantCulture) >= 4)
            {
                ReaderInfo.LockFlag = Struct.CmdContent[14];
                ReaderInfo.LockUnFlag = Struct.CmdContent[15];
                ReaderInfo.RandomNumber = ByteUtil.BytesToHexString(Struct.CmdContent, 16, 4);
            }

            #endregion

            ReportDto.Data = ReaderInfo;

            return ReportDto;
        }
    }

    public class ReaderInfo
    {
        /// <summary>
        /// 读卡器标识
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 硬件版本号
        /// </summary>
        public string HardwareVersion { get; set; }
        /// <summary>
        /// 固件版本号 V**
        /// </summary>
        public string SoftwareVersion { get; set; }

        internal byte LockFlag { get; set; }

        internal byte LockUnFlag { get; set; }

        internal string RandomNumber { get; set; }
    }
}
