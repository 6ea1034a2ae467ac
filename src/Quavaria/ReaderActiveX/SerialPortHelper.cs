/*
 * Wraps one SerialPort for synchronous request/reply. Write sends a frame and then blocks on a
 * ManualResetEvent until the DataReceived handler has copied the reply into ReceivedBytes, or
 * until a timeout. For firmware below 4 the handler reads a fixed 57 bytes; otherwise it takes
 * whatever arrived once the input stops growing. Command 0x12 always uses the variable read and a
 * 5-second wait. The connection flag shortens the settling delays, and every SetVersion is also
 * persisted through AppConfig.
 */
using log4net;
using System;
using System.IO.Ports;
using System.Threading;

namespace Quavaria.ReaderActiveX
{
    public class SerialPortHelper
    {

        private static readonly ILog Log = LogManager.GetLogger(typeof(SerialPortHelper));

        private SerialPort SerialPort = new SerialPort();
        private ManualResetEvent QuavariaResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// This field is shared between Write on the caller thread and the handlers on the port's
        /// event thread; the event signal orders the read after the handler's copy.
        /// </summary>
        private byte[] ReceivedBytes = null;
        /// <summary>
        /// True only during Close, so a handler firing mid-close just releases a waiting Write
        /// instead of reading.
        /// </summary>
        private bool IsTryClose = false;
        private bool IsConnected = false;
        private float SoftwareVersion = 0;//当前发卡机固件版本
        /// <summary>
        /// Write copies it from frame byte 1 before sending, and command 0x12 also gets the
        /// 5-second wait.
        /// </summary>
        private byte CmdCode = 0;//指令码，区分串口数据接收方式，固件版本3.14及以下为固定接收方式，4.0及以上可变长度接收方式

        /// <summary>
        /// 串口在配置时是否已打开
        /// </summary>
        public bool BeforeIsOpen { get; private set; }

        public SerialPortHelper()
        {

        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="Parameter">串口配置参数</param>
        /// <returns></returns>
        public bool Open(SerialPortParameter Parameter)
        {
            try
            {
                // Unsubscribing first keeps a repeated Open from attaching the handler twice.
                this.SerialPort.DataReceived -= SerialPort_DataReceived;
                this.SerialPort.DataReceived += SerialPort_DataReceived;

                this.SerialPort.BaudRate = Parameter.BuauRate;
                this.SerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), Parameter.Parity);
                this.SerialPort.DataBits = Parameter.DataBits;
                // Parsing the number as a StopBits value maps 1 to One; an unknown name or a
                // rejected value throws, and Open then closes the port and returns false.
                this.SerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), Parameter.StopBits.ToString());
                this.SerialPort.PortName = Parameter.PortName;
                this.BeforeIsOpen = this.SerialPort.IsOpen;
                if (!this.BeforeIsOpen)
                {
                    this.SerialPort.Open();
                }
                return true;
            }
            catch
            {
                this.Close();
                return false;
            }
        }

        public void SetConnect()
        {
            IsConnected = true;
        }

        public void SetVersion(float SoftwareVersion)
        {
            this.SoftwareVersion = SoftwareVersion;
            AppConfig.SetVersion(SoftwareVersion);//将发卡机版本号保存至本地配置文件
        }

        public float GetVersion()
        {
            return this.SoftwareVersion;
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        /// <param name="WriteBytes">协议数据包</param>
        /// <returns></returns>
        public byte[] Write(byte[] WriteBytes)
        {
            try
            {
                CmdCode = WriteBytes[1];

                // The event is reset before writing so that a signal left over from an earlier
                // reply can't satisfy this wait.
                QuavariaResetEvent.Reset();
                Thread.Sleep(IsConnected ? 100 : 150);
                this.SerialPort.Write(WriteBytes, 0, WriteBytes.Length);
                // On a timeout or any exception the result is null, which GetCmdStruct passes on
                // as null and SendCmd reports as ExternalError.
                return QuavariaResetEvent.WaitOne(CmdCode == 0x12 ? TimeSpan.FromSeconds(5) : TimeSpan.FromSeconds(1)) ? this.ReceivedBytes : null;
            }
            catch
            {
                return null;
            }
        }

        #region 接收数据中

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (CmdCode == 0x12)
            {
                VarDataReceived(sender, e);
            }
            else
            {
                if (SoftwareVersion < 4)
                {
                    FixDataReceived(sender, e);
                }
                else
                {
                    VarDataReceived(sender, e);
                }
            }
        }


        private void FixDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.IsTryClose)
            {
                QuavariaResetEvent.Set();
                return;
            }

            try
            {
                //等待数据接收完全
                int BufferLen = 0, BufferLenTemp = 0;
                // Polls until two BytesToRead samples taken 100 ms apart (150 ms before
                // SetConnect) show no growth, so the reply is buffered before reading.
                do
                {
                    BufferLen = SerialPort.BytesToRead;
                    Thread.Sleep(IsConnected ? 100 : 150);
                    BufferLenTemp = SerialPort.BytesToRead;
                } while (BufferLenTemp > BufferLen);

                int DataLength = 0x39;//数据总长度：57字节

                int ReadLength = 0;
                byte[] Buffer = new byte[DataLength];
                ReceivedBytes = new byte[DataLength];
                int PartLength = 0;
                while (ReadLength < DataLength)
                {
                    // Each pass asks only for the bytes still missing and appends them, for
                    // example 40 and then 17 to reach 57.
                    PartLength = SerialPort.Read(Buffer, 0, Buffer.Length - ReadLength);
                    Array.Copy(Buffer, 0, ReceivedBytes, ReadLength, PartLength);
                    ReadLength += PartLength;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // The event is signalled in every case, so a handler error doesn't make Write wait
                // out its timeout, though ReceivedBytes may then be partly filled.
                QuavariaResetEvent.Set();
            }
        }

        #endregion

        private void VarDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.IsTryClose)
            {
                QuavariaResetEvent.Set();
                return;
            }

            try
            {
                //等待数据接收完全
                int BufferLen = 0, BufferLenTemp = 0;
                do
                {
                    BufferLen = SerialPort.BytesToRead;
                    Thread.Sleep(IsConnected ? 100 : 150);
                    BufferLenTemp = SerialPort.BytesToRead;
                } while (BufferLenTemp > BufferLen);

                // The settled count becomes the reply length; zero gives an empty array, which
                // makes GetCmdStruct throw and SendCmd return InternalError.
                int DataLength = BufferLenTemp;

                int ReadLength = 0;
                byte[] Buffer = new byte[BufferLenTemp];
                ReceivedBytes = new byte[BufferLenTemp];
                int PartLength = 0;
                while (ReadLength < DataLength)
                {
                    PartLength = SerialPort.Read(Buffer, 0, Buffer.Length);
                    Array.Copy(Buffer, 0, ReceivedBytes, ReadLength, PartLength);
                    ReadLength += PartLength;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                QuavariaResetEvent.Set();
            }
        }

        #region 关闭串口

        public void Close()
        {
            if (this.SerialPort.IsOpen)
            {
                // IsTryClose is raised around the close so that a handler triggered meanwhile only
                // signals; an unopened port is left alone.
                this.IsTryClose = true;
                this.SerialPort.DataReceived -= SerialPort_DataReceived;
                this.SerialPort.Close();
                this.IsTryClose = false;
            }
        }

        #endregion
    }
}
