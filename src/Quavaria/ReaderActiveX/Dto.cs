namespace Quavaria.ReaderActiveX
{
    /// <summary>
    /// 数据传输类
    /// </summary>
    public class Dto
    {
        /// <summary>
        /// Empty defaults keep Code, Data and Msg from serializing as null when a path sets only
        /// some of them.
        /// </summary>
        public Dto()
        {
            // Codes are plain strings compared by equality, so callers must match values such as
            // "200" exactly.
            Code = "";
            Data = "";
            Msg = "";
        }
        /// <summary>
        /// 状态码（参考状态码常量定义）
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Msg { get; set; }
    }

    /// <summary>
    /// 状态码
    /// </summary>
    public class DtoCode
    {
        /// <summary>
        /// 参数错误
        /// </summary>
        public const string ParameterError = "100";
        /// <summary>
        /// 成功
        /// </summary>
        public const string Success = "200";
        /// <summary>
        /// 外部错误（接口之外的）
        /// </summary>
        public const string ExternalError = "300";
        /// <summary>
        /// 失败
        /// </summary>
        public const string Fail = "400";
        /// <summary>
        /// 内部错误（接口之内的）
        /// </summary>
        public const string InternalError = "500";
        /// <summary>
        /// 读写器内部操作失败
        /// </summary>
        public const string ReaderFail = "550";
        /// <summary>
        /// 非本系统卡
        /// </summary>
        public const string ReaderNonSystem = "551";
        /// <summary>
        /// 写卡失败
        /// </summary>
        public const string WriteCardError = "552";
        /// <summary>
        /// 未知状态码
        /// </summary>
        public const string ReaderUnknownCode = "999";
        /// <summary>
        /// 发卡机解锁失败
        /// </summary>
        public const string UnLockError = "403";
    }
}
