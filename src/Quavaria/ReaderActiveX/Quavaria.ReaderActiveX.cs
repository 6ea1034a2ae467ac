/*
 * Service layer behind the COM methods. It turns parsed JSON into a connected SerialPortHelper,
 * runs one or many pass-through commands, and closes the port afterwards. Connecting goes
 * Reader/Readers → GetHelper → Open: Open probes with the info command, retries once under the
 * other checksum scheme, records the firmware version, and unlocks version-4 readers when their
 * lock flags require it. The version persists as the first line of a file in the application base
 * directory and seeds the next probe.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Quavaria.ReaderActiveX.Cmd;


namespace Quavaria.ReaderActiveX
{
    /// <summary>
    /// 程序配置文件操作类
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 写入当前发卡机版本号
        /// </summary>
        /// <param name="Version">版本号</param>
        public static void SetVersion(float Version)
        {
            var FileFullName = AppDomain.CurrentDomain.BaseDirectory + @"\" + "Db.dll";
            if (!File.Exists(FileFullName))
            {
                File.CreateText(FileFullName).Close();
            }

            // A missing file is created empty first; only the first line is rewritten, and any
            // later lines are kept.
            string[] Lines = File.ReadAllLines(FileFullName, System.Text.Encoding.UTF8);
            if (Lines == null || Lines.Length == 0)
            {
                Lines = new string[] { Version.ToString() };
            }
            else
            {
                Lines[0] = Version.ToString();
            }

            File.WriteAllLines(FileFullName, Lines, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// 获取当前发卡机版本号
        /// </summary>
        /// <returns>版本号</returns>
        public static float GetVersion()
        {
            var FileFullName = AppDomain.CurrentDomain.BaseDirectory + @"\" + "Db.dll";
            if (!File.Exists(FileFullName))
            {
                return 0;
            }

            string[] Lines = File.ReadAllLines(FileFullName, System.Text.Encoding.UTF8);
            // A missing or empty file gives 0, which selects the pre-4 checksum and fixed-length
            // receive; a blank or non-numeric first line makes Convert.ToSingle throw.
            return (Lines == null || Lines.Length == 0) ? 0 : Convert.ToSingle(Lines[0]);
        }
    }

    /// <summary>
    /// Parity must be a Parity enum name such as "None", while StopBits is a number parsed as the
    /// enum, so 1 means One. Password and RandomNumber are hex strings of up to eight digits.
    /// </summary>
    public class SerialPortParameter
    {
        /// <summary>
        /// 串口名称（如：COM3旧式 或 \\.\COM10新式）
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 波特率
        /// </summary>
        public int BuauRate { get; set; }
        /// <summary>
        /// 奇偶验证
        /// </summary>
        public string Parity { get; set; }
        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits { get; set; }
        /// <summary>
        /// 停止位
        /// </summary>
        public int StopBits { get; set; }
        /// <summary>
        /// 读写器密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// IC卡是否启用密码验证
        /// </summary>
        public int EnableIC { get; set; }

        /// <summary>
        /// 请求随机数
        /// </summary>
        internal string RandomNumber { get; set; }
    }

    public class CmdParameter
    {
        /// <summary>
        /// 串口配置参数
        /// </summary>
        public SerialPortParameter PortParameter { get; set; }
        /// <summary>
        /// 十六进制指令(16进制字符串，不区分大小写，如：0xE6百分之百的状态指令写成：e600)
        /// </summary>
        public string HexCmd { get; set; }
    }

    public class CmdParameters
    {
        /// <summary>
        /// 串口配置参数
        /// </summary>
        public SerialPortParameter PortParameter { get; set; }
        /// <summary>
        /// 十六进制指令(16进制字符串，不区分大小写，如：0xE6百分之百的状态指令写成：e600)
        /// </summary>
        /// <remarks>
        /// 如果有一个指令执行失败，则后续指令则不执行
        /// </remarks>
        public System.Collections.Generic.List<HexCmdExt> HexCmds { get; set; }
    }
    /// <summary>
    /// Readers writes each sent command's result Dto into HexCmdDto and returns the whole list as
    /// Data.
    /// </summary>
    public class HexCmdExt
    {
        public string HexCmd { get; set; }
        public Dto HexCmdDto { get; set; }
    }

    /// <summary>
    /// 发卡机通讯服务类
    /// </summary>
    public class QuavariaReaderService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QuavariaReaderService));

        /// <summary>
        /// 获取发卡机操作实例
        /// </summary>
        /// <param name="Parameter">串口配置参数，如果串口配置参数未指定端口号，则该方法会自动搜索并获取发卡机实例</param>
        /// <returns></returns>
        private static SerialPortHelper GetHelper(SerialPortParameter Parameter)
        {
            if (Parameter == null)
            {
                throw new ArgumentNullException("Parameter", "不允许为空");
            }

            // A given PortName is opened as is; otherwise each system port is tried in turn, and
            // the first one that answers the info probe is used.
            if (!string.IsNullOrEmpty(Parameter.PortName))
            {
                return Open(Parameter);
            }
            #region 自动搜索串口

            string[] PortNames = SerialPort.GetPortNames();
            foreach (var PortName in PortNames)
            {
                // This overwrites the caller's PortName, so it ends up holding the found port, or
                // the last port tried when none answers.
                Parameter.PortName = PortName;
                SerialPortHelper Helper = Open(Parameter);
                if (Helper != null)
                {
                    Thread.Sleep(100);//保证DataReceived全部执行完毕
                    return Helper;
                }
            }

            #endregion
            // Null means no port answered, which the callers report as ExternalError.
            return null;
        }

        /// <summary>
        /// 根据连接参数连接串口
        /// </summary>
        /// <param name="Parameter">串口配置参数</param>
        /// <returns></returns>
        private static SerialPortHelper Open(SerialPortParameter Parameter)
        {
            SerialPortHelper Helper = new SerialPortHelper();

            // A failed Open (bad settings or a busy port) skips probing and returns null.
            if (Helper.Open(Parameter))
            {
                int Try = 0;
                float SoftwareVersion = AppConfig.GetVersion();
                Helper.SetVersion(SoftwareVersion);
                Dto ConnectReportDto;
                // There are at most two probes: stored 3.14 retries as 4, and stored 4 retries as
                // 0. Each guess is persisted by SetVersion.
                while (true)//为尽可能的保证连接成功，当升级后的发卡机在3.14版本无法连接成功时再按4.0版本重新尝试
                {
                    CmdBase Cmd = CmdAdapter.GetCmdReaderInfo();
                    Cmd.SetHelper(Helper);
                    ConnectReportDto = Cmd.SendCmd();
                    if (ConnectReportDto.Code == DtoCode.Success || Try >= 1)
                    {
                        break;
                    }
                    else
                    {
                        SoftwareVersion = SoftwareVersion < 4 ? 4 : 0;
                        Helper.SetVersion(SoftwareVersion);
                        Try++;
                    }
                }

                if (ConnectReportDto.Code == DtoCode.Success)
                {
                    ReaderInfo ReaderInfo = ConnectReportDto.Data as ReaderInfo;
                    // The reported version replaces the guess that made the probe succeed, so
                    // "V4.01" gives 4.01.
                    Helper.SetVersion(ReaderInfo == null ? 0 : float.Parse(ReaderInfo.SoftwareVersion.Substring(1), System.Globalization.CultureInfo.InvariantCulture));
                    Helper.SetConnect();
                    if (Helper.GetVersion() >= 4)
                    {
                        // Unlocking is skipped only when LockFlag is 1 and LockUnFlag is its
                        // complement, 0xFE; any other pair sends the unlock command with the
                        // random number just received.
                        if (ReaderInfo.LockFlag != 1 || ReaderInfo.LockUnFlag != (byte)~ReaderInfo.LockFlag)
                        {
                            CmdBase Cmd = CmdAdapter.GetCmdReaderUnLock();
                            Cmd.SetHelper(Helper);
                            Parameter.RandomNumber = ReaderInfo.RandomNumber;
                            Cmd.SetParameter(new CmdParameter { PortParameter = Parameter });
                            Dto UnlockReportDto = Cmd.SendCmd();
                            if (UnlockReportDto.Code != DtoCode.Success)
                            {
                                // Open always builds a fresh helper, so BeforeIsOpen is false here
                                // and the port is closed before failing.
                                if (!Helper.BeforeIsOpen)
                                {
                                    Helper.Close();
                                }
                                // Reader and Readers match this exact message text to return
                                // UnLockError, so all three strings must stay identical.
                                throw new Exception("发卡机解锁失败");
                            }
                        }
                    }

                    return Helper;
                }
                else
                {
                    if (!Helper.BeforeIsOpen)
                    {
                        Helper.Close();
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// 发送指令方法
        /// </summary>
        /// <param name="Parameter">串口配置及指令信息</param>
        /// <returns></returns>
        public static Dto Reader(CmdParameter Parameter)
        {
            // Helper is declared outside the try so that the finally can close the port GetHelper
            // opened, on every exit path.
            SerialPortHelper Helper = null;
            try
            {

                if (Parameter == null)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "JsonParameter不允许为空" };
                }

                if (Parameter.PortParameter == null)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "PortParameter不允许为空" };
                }

                Helper = GetHelper(Parameter.PortParameter);
                if (Helper == null)
                {
                    return new Dto { Code = DtoCode.ExternalError, Msg = "未找到发卡机" };
                }

                CmdBase Cmd = CmdAdapter.GetCmdReader();
                Cmd.SetHelper(Helper);
                // SetParameter validates HexCmd, and a rejected command returns its ParameterError
                // before anything is sent.
                Dto ReportDto = Cmd.SetParameter(Parameter);

                if (ReportDto.Code != DtoCode.Success)
                {
                    return ReportDto;
                }

                return Cmd.SendCmd();
            }
            catch (Exception ex)
            {
                // Any other exception falls through to the unknown-error result after the finally
                // closes the port.
                if (ex.Message == "发卡机解锁失败")
                {
                    return new Dto { Code = DtoCode.UnLockError, Msg = "发卡机解锁失败" };
                }
            }
            finally
            {
                if (Helper != null)
                {
                    Helper.Close();
                }
            }

            return new Dto { Code = DtoCode.ReaderUnknownCode, Msg = "未知错误" };
        }

        /// <summary>
        /// 发送指令方法
        /// </summary>
        /// <param name="Parameter">串口配置及指令信息</param>
        /// <returns></returns>
        public static Dto Readers(CmdParameters Parameter)
        {
            SerialPortHelper Helper = null;
            try
            {

                if (Parameter == null)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "JsonParameter不允许为空" };
                }

                if (Parameter.PortParameter == null)
                {
                    return new Dto { Code = DtoCode.ParameterError, Msg = "PortParameter不允许为空" };
                }

                Helper = GetHelper(Parameter.PortParameter);
                if (Helper == null)
                {
                    return new Dto { Code = DtoCode.ExternalError, Msg = "未找到发卡机" };
                }

                // One command object is reused, and BuilderCmd refills its frame from each new
                // parameter.
                CmdBase Cmd = CmdAdapter.GetCmdReader();
                Cmd.SetHelper(Helper);
                bool IsSuccess = true;
                Dto ReportDto = new Dto();
                // A null HexCmds list throws here and ends as the unknown-error result; an empty
                // list returns Success with an empty list as Data.
                foreach (var Hex in Parameter.HexCmds)
                {
                    // A rejected command stops the loop before sending and leaves its HexCmdDto
                    // untouched.
                    ReportDto = Cmd.SetParameter(new CmdParameter { PortParameter = Parameter.PortParameter, HexCmd = Hex.HexCmd });

                    IsSuccess = (ReportDto.Code == DtoCode.Success);

                    if (!IsSuccess)
                    {
                        break;
                    }

                    Hex.HexCmdDto = ReportDto = Cmd.SendCmd();

                    IsSuccess = (Hex.HexCmdDto.Code == DtoCode.Success);

                    if (!IsSuccess)
                    {
                        break;
                    }
                }

                // The code is Success only when every command passed; otherwise the failing Dto's
                // code and message are returned, with the results gathered so far in Data.
                return new Dto { Code =( IsSuccess?DtoCode.Success: ReportDto.Code), Data = Parameter.HexCmds, Msg = ReportDto.Msg };
            }
            catch (Exception ex)
            {
                if (ex.Message == "发卡机解锁失败")
                {
                    return new Dto { Code = DtoCode.UnLockError, Msg = "发卡机解锁失败" };
                }
            }
            finally
            {
                if (Helper != null)
                {
                    Helper.Close();
                }
            }

            return new Dto { Code = DtoCode.ReaderUnknownCode, Msg = "未知错误" };
        }
    }
}
