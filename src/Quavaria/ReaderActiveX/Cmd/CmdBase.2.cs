/*
 * Base for reader commands: it owns a 57-byte frame template (head 0xEB, code, status, 52 content
 * bytes, checksum, tail 0xEC), the serial helper used to send it and the caller's parameters.
 * Callers first set the helper and, where needed, the parameters, then call SendCmd. SendCmd lets
 * the subclass fill the frame in BuilderCmd, writes it, checks the reply's checksum and status
 * byte, and hands a valid reply to the subclass's Analysis. Every outcome, including exceptions,
 * comes back as a Dto rather than being thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace QUAVARIA.ReaderActiveX.Cmd
{
    /// <summary>
    /// 命令基类
    /// </summary>
    public abstract class CmdBase
    {
        /// <summary>
        /// 正则表达式：表示字符本身只能是数字字母多位，不允许有别的字符
        /// </summary>
        protected const string HexPattern = @"^[0-9a-fA-F]{1,}$";

        /// <summary>
        /// Outgoing frame. Subclasses overwrite its fields in BuilderCmd, and it persists between
        /// SendCmd calls on the same instance.
        /// </summary>
        protected CmdStruct Cmd;

        protected SerialPortHelper Helper;

        protected CmdParameter Parameter;

        public CmdBase()
        {
            Cmd = new CmdStruct
            {
                Head = 0xeb,
                CmdContent = new byte[52],
                Tail = 0xec
            };

            // Placeholder helper with no port opened; SetHelper replaces it with a connected one.
            Helper = new SerialPortHelper();
        }

        public virtual void SetHelper(SerialPortHelper Helper)
        {
            this.Helper = Helper;
        }

        public virtual Dto SetParameter(CmdParameter Parameter)
        {
            if (Parameter == null || Parameter.PortParameter == null)
            {
                return new Dto { Code = DtoCode.ParameterError, Msg = "JOSN格式不正确或未发现PortParameter参数" };
            }

            if (!String.IsNullOrEmpty(Parameter.HexCmd))
            {
                if (!Regex.IsMatch(Parameter.HexCmd, HexPattern))
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "非法字符" };
                }

                // 108 hex digits are exactly 54 bytes: the command code, the status and the 52
                // content bytes. A null or empty HexCmd skips both checks and is accepted.
                if (Parameter.HexCmd.Length != 108)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "HexCmd长度错误" };
                }
            }

            this.Parameter = Parameter;
            return new Dto { Code = DtoCode.Success };
        }

        /// <summary>
        /// 生成命令
        /// </summary>
        protected abstract void BuilderCmd();

        /// <summary>
        /// 解析结果
        /// </summary>
        /// <param name="Struct"></param>
        /// <returns></returns>
        protected abstract Dto Analysis(CmdStruct Struct);

        public Dto SendCmd()
        {
            try
            {
                BuilderCmd();
                // GetBytes recomputes the checksum before serialising. If the write times out,
                // Helper.Write returns null and GetCmdStruct throws, which ends in the
                // InternalError branch below.
                var ReceivedStruct = CmdStruct.GetCmdStruct(Helper.Write(Cmd.GetBytes()));

                if (ReceivedStruct != null)
                {
                    // A reply status of 0xAA means success, and only then is the content analysed.
                    // Status 0x55 maps to the reader-failure code and 0x51 to the non-system-card
                    // code.
                    if (ReceivedStruct.Status == 0xaa)
                    {
                        return Analysis(ReceivedStruct);
                    }
                    else if (ReceivedStruct.Status == 0x55)
                    {
                        return new Dto { Code = DtoCode.ReaderFail, Msg = "读写器操作失败" };
                    }
                    else if (ReceivedStruct.Status == 0x51)
                    {
                        return new Dto { Code = DtoCode.ReaderNonSystem, Msg = "非本系统卡" };
                    }
                    else
                    {
                        return new Dto { Code = DtoCode.ReaderUnknownCode, Msg = "未知状态码" };
                    }
                }
                else
                {
                    // GetCmdStruct returns null only on a checksum mismatch.
                    return new Dto { Code = DtoCode.ExternalError, Msg = "读写器返回的数据校验失败" };
                }
            }
            catch (Exception ex)
            {
                return new Dto { Code = DtoCode.InternalError, Msg = ex.Message };
            }
        }
    }
}
