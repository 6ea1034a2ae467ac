/*
 * String result codes placed in Dto.Code: 200 is success, 100 a rejected parameter, 300 a missing
 * reader or bad checksum, and 500 a caught exception. Codes 550, 551 and 999 map reader status
 * 0x55, status 0x51 and any unrecognised status.
 */
namespace QUAVARIA.ReaderActiveX
{
    public class DtoCode
    {
        public const string ParameterError = "100";
        public const string Success = "200";
        public const string ExternalError = "300";
        /// <summary>
        /// 操作失败
        /// </summary>
        public const string Fail = "400";
        public const string InternalError = "500";
        public const string ReaderFail = "550";
        public const string ReaderNonSystem = "551";
        public const string ReaderUnknownCode = "999";
    }
}
