/*
 * Runs reader requests end to end: it finds and opens a serial port with a responding reader,
 * sends one command or a batch through a CmdReader, and closes the port before returning. A port
 * counts as holding a reader only if the reader-information command succeeds on it. That probe
 * also switches the helper to its shorter receive settle time. Bad input and a missing reader are
 * reported as Dto codes. Other exceptions propagate, with any opened port still closed by the
 * finally blocks.
 */
using System;
using System.Threading;

namespace QUAVARIA.ReaderActiveX
{
    public class QuavariaReaderService
    {
        private static SerialPortHelper GetHelper(SerialPortParameter Parameter)
        {
            if (Parameter == null)
            {
                throw new ArgumentNullException("Parameter", "不允许为空");
            }

            // A given PortName is tried on its own, with no fallback to scanning.
            if (!String.IsNullOrEmpty(Parameter.PortName))
            {
                return Open(Parameter);
            }

            // Without a name, every port the system lists is probed in order and the first one
            // that answers wins. PortName is written into the caller's parameter object, so after
            // a hit it holds the port that was found.
            var PortNames = System.IO.Ports.SerialPort.GetPortNames();

            foreach (var Port in PortNames)
            {

                Parameter.PortName = Port;
                SerialPortHelper serialPort = Open(Parameter);
                if (serialPort != null)
                {
                    Thread.Sleep(100);
                    return serialPort;
                }
            }
            // Null means the list was empty or no port answered; callers report this as
            // ExternalError.
            return null;
        }

        private static SerialPortHelper Open(SerialPortParameter Parameter)
        {
            SerialPortHelper serialPort = new SerialPortHelper();
            // Open reports false on any configuration or open error, and by then it has already
            // closed the port.
            if (serialPort.Open(Parameter))
            {
                var cmd = Cmd.CmdAdapter.GetCmdReaderInfo();
                cmd.SetHelper(serialPort);

                // The reader-information command is the probe. Only a Success reply marks the
                // helper as connected, which shortens its receive settle time from 150 ms to 50
                // ms.
                if (cmd.SendCmd().Code == DtoCode.Success)
                {
                    serialPort.SetConnect();
                    return serialPort;
                }
                else
                {
                    // A port that was already open when Open ran is left open on failure; a port
                    // this helper opened is closed.
                    if (!serialPort.BeforeIsOpen)
                    {
                        serialPort.Close();
                    }
                }
            }
            return null;
        }

        public static Dto Reader(CmdParameter Parameter)
        {
            SerialPortHelper serialPort = null;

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

                // GetHelper returns either an open, probed port or null.
                serialPort = GetHelper(Parameter.PortParameter);
                if (serialPort == null)
                {
                    return new Dto { Code = DtoCode.ExternalError, Msg = "未找到发卡机" };
                }
                var cmd = Cmd.CmdAdapter.GetCmdReader();
                cmd.SetHelper(serialPort);

                // The HexCmd format is checked only after a port has been found and probed, so a
                // malformed command still costs a scan.
                var dto = cmd.SetParameter(Parameter);
                if (dto.Code != DtoCode.Success)
                {
                    return dto;
                }
                return cmd.SendCmd();
            }
            finally
            {
                // The finally closes the port on every return path and on exceptions, so each call
                // opens and releases its own port.
                if (serialPort != null)
                {
                    serialPort.Close();
                }
            }
        }

        public static Dto Readers(CmdParameters Parameter)
        {
            SerialPortHelper serialPort = null;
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

                serialPort = GetHelper(Parameter.PortParameter);
                if (serialPort == null)
                {
                    return new Dto { Code = DtoCode.ExternalError, Msg = "未找到发卡机" };
                }

                // One CmdReader is reused for the whole batch. Each SetParameter call replaces its
                // parameters before the next send.
                var cmd = Cmd.CmdAdapter.GetCmdReader();
                cmd.SetHelper(serialPort);


                bool IsSuccess = true;
                var dto = new Dto();
                // A null HexCmds list throws here. An empty list sends nothing and ends as Success
                // with an empty Msg.
                foreach (var item in Parameter.HexCmds)
                {
                    // A validation failure stops the batch without setting that item's HexCmdDto,
                    // so its error reaches the caller only through the outer Code and Msg.
                    dto = cmd.SetParameter(new CmdParameter { PortParameter = Parameter.PortParameter, HexCmd = item.HexCmd });
                    IsSuccess = (dto.Code == DtoCode.Success);
                    if (!IsSuccess)
                    {
                        break;
                    }

                    // Each sent command's reply is stored on its item. The batch stops at the
                    // first non-Success reply, which leaves later items' HexCmdDto null.
                    item.HexCmdDto = dto = cmd.SendCmd();
                    IsSuccess = (item.HexCmdDto.Code == DtoCode.Success);
                    if (!IsSuccess)
                    {
                        break;
                    }
                }

                // Data always returns the whole list, and Code and Msg come from the last Dto
                // produced. On full success, Msg is therefore the last reply's empty Msg.
                return new Dto { Code = IsSuccess ? DtoCode.Success : dto.Code, Data = Parameter.HexCmds, Msg = dto.Msg };
            }
            finally
            {
                if (serialPort != null)
                {
                    serialPort.Close();
                }
            }
        }
    }
}
