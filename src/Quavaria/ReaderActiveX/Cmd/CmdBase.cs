/*
 * Runs one request/reply exchange with the reader. A subclass fills the shared Cmd frame in
 * BuilderCmd, and SendCmd writes the frame through Helper. The reply is then parsed using the
 * helper's firmware version and its status byte is mapped to a Dto code. Only status 0xAA reaches
 * the subclass's Analysis. Callers set an opened helper with SetHelper and, where BuilderCmd reads
 * Parameter, call SetParameter first.
 */
using System;

namespace Quavaria.ReaderActiveX.Cmd
{
    public abstract class CmdBase
    {
        protected const string HexPattern = "^[0-9a-fA-F]{1,}$";

        protected SerialPortHelper Helper = new SerialPortHelper();

        protected CmdParameter Parameter;

        /// <summary>
        /// Head and Tail are set once, while BuilderCmd overwrites the other fields on each
        /// SendCmd, so one instance can send several commands in turn, as Readers does.
        /// </summary>
        protected CmdStruct Cmd = new CmdStruct() { Head = 0xEB, Tail = 0xEC };//创建指令结构体，赋值包头包尾

        /// <summary>
        /// 构建指令
        /// </summary>
        protected abstract void BuilderCmd();

        /// <summary>
        /// 解析串口接收到的字节数组
        /// </summary>
        /// <param name="Struct">指令结构体</param>
        /// <returns></returns>
        protected abstract Dto Analysis(CmdStruct Struct);

        public virtual void SetHelper(SerialPortHelper Helper)
        {
            this.Helper = Helper;
        }

        /// <summary>
        /// 解析JSON参数，获取串口及HEX指令数据
        /// </summary>
        /// <param name="Parameter">JSON对象</param>
        /// <returns></returns>
        public virtual Dto SetParameter(CmdParameter Parameter)
        {
            if (Parameter == null || Parameter.PortParameter == null)
            {
                return new Dto { Code = DtoCode.ParameterError, Msg = "JOSN格式不正确或未发现PortParameter参数" };
            }

            if (!string.IsNullOrEmpty(Parameter.HexCmd))
            {
                // Only hex digits pass, and the count must be even, so HexStringToBytes later
                // splits the string into whole bytes; a null or empty HexCmd skips both checks.
                if (!System.Text.RegularExpressions.Regex.IsMatch(Parameter.HexCmd, HexPattern))
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "非法字符" };
                }
                if (Parameter.HexCmd.Length % 2 != 0)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "HexCmd长度错误" };
                }
            }

            this.Parameter = Parameter;

            return new Dto { Code = DtoCode.Success };
        }

        /// <summary>
        /// 发送命令并返回数据
        /// </summary>
        /// <returns></returns>
        public Dto SendCmd()
        {
            try
            {
                BuilderCmd();//构建指令

                // The same firmware version selects the checksum constant for the outgoing frame
                // and for checking the reply.
                byte[] BackBytes = Helper.Write(this.Cmd.GetBytes(Helper.GetVersion()));//发送指令

                CmdStruct ReceivedStruct = CmdStruct.GetCmdStruct(BackBytes, Helper.GetVersion());//解析指令
                // Null means no reply (timeout or write failure) or a checksum mismatch, and both
                // cases end as ExternalError.
                if (ReceivedStruct != null)//校验和为真
                {
                    if (ReceivedStruct.Status == 0xAA)//读卡器操作成功
                    {
                        return Analysis(ReceivedStruct);
                    }
                    else if (ReceivedStruct.Status == 0x55)//读卡器操作失败
                    {
                        return new Dto { Code = DtoCode.ReaderFail, Msg = "读写器操作失败" };
                    }
                    else if (ReceivedStruct.Status == 0x51)
                    {
                        return new Dto { Code = DtoCode.ReaderNonSystem, Msg = "非本系统卡" };
                    }
                    else if (ReceivedStruct.Status == 0x52)
                    {
                        return new Dto { Code = DtoCode.WriteCardError, Msg = "写卡失败" };
                    }
                    else
                    {
                        return new Dto { Code = DtoCode.ReaderUnknownCode, Msg = "未知状态码" };
                    }
                }
                else
                {
                    return new Dto { Code = DtoCode.ExternalError, Msg = "读写器返回的数据校验失败" };
                }
            }
            catch (Exception ex)
            {
                // Exceptions from BuilderCmd, frame parsing or Analysis, such as a reply under 5
                // bytes or a HexCmd under two bytes, become InternalError with the exception
                // message.
                return new Dto { Code = DtoCode.InternalError, Msg = ex.Message };
            }
        }
    }
}
