/*
 * Wraps a single SerialPort for request/reply exchanges with the reader. Write sends a frame and
 * blocks for up to one second on a ManualResetEvent. The DataReceived handler waits until incoming
 * data stops growing, reads exactly 57 bytes into a fresh buffer and sets the event so Write can
 * return that buffer. Close coordinates with the handler through IsTryClose and IsReceive so the
 * port is not closed while a read is running. Open must be called before Write, and SetConnect is
 * called once a probe has succeeded.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace QUAVARIA.ReaderActiveX
{
    public class SerialPortHelper
    {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SerialPortHelper));

        /// <summary>
        /// True when the port was already open at the last Open call. Callers use it to decide
        /// whether to close the port after a failed probe.
        /// </summary>
        public bool BeforeIsOpen { get; private set; }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="Parameter">串口参数</param>
        /// <returns></returns>
        public bool Open(SerialPortParameter Parameter)
        {
            try
            {
                // Removing before adding keeps the handler registered only once, even if Open is
                // called again on the same helper.
                SerialPort.DataReceived -= SerialPort_DataReceived;
                SerialPort.DataReceived += SerialPort_DataReceived;

                SerialPort.BaudRate = Parameter.BuauRate;
                // Parity must be an enum member name such as "None" or "Even". StopBits is an int
                // converted through its text, so 1 parses to StopBits.One. An unknown value throws
                // and lands in the catch.
                SerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), Parameter.Parity);
                SerialPort.DataBits = Parameter.DataBits;
                SerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), Parameter.StopBits.ToString());
                SerialPort.PortName = Parameter.PortName;

                BeforeIsOpen = SerialPort.IsOpen;
                if (!BeforeIsOpen)
                {
                    SerialPort.Open();
                }
                return true;
            }
            catch
            {
                // Any failure closes the port if it was open, and reports false instead of
                // throwing.
                Close();
                return false;
            }
        }


        /// <summary>
        /// IsReceive is true while the handler is reading a reply, and IsTryClose is true while
        /// Close is shutting the port. Both are shared between the event thread and the caller's
        /// thread.
        /// </summary>
        private bool IsReceive;
        private bool IsTryClose;
        /// <summary>
        /// Set by SetConnect after a successful probe; it shortens the handler's settle wait.
        /// </summary>
        private bool IsConnected;

        public void SetConnect()
        {
            IsConnected = true;
        }
        private SerialPort SerialPort = new SerialPort();

        /// <summary>
        /// Signalled by the receive handler, or during a close, to release a waiting Write.
        /// </summary>
        private ManualResetEvent QuavariaResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Always 57 bytes, one whole frame. The handler assigns a new array for each reply.
        /// </summary>
        private byte[] ReceivedBytes = new byte[57];
        public byte[] Write(byte[] WriteBytes)
        {
            try
            {
                // Reset before writing so that a signal left over from an earlier exchange cannot
                // release this wait early.
                QuavariaResetEvent.Reset();
                Log.InfoFormat("写入数据:[{0}]", WriteBytes.BytesToHexString());
                SerialPort.Write(WriteBytes, 0, WriteBytes.Length);
                // No signal within one second means no reply. Null is returned, and
                // CmdBase.SendCmd then fails while parsing it.
                if (!QuavariaResetEvent.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    return null;
                }
                Log.InfoFormat("返回数据:[{0}]", ReceivedBytes.BytesToHexString());
                return ReceivedBytes;
            }
            catch
            {
                return null;
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // During Close the handler reads nothing and only releases any waiting Write.
            if (IsTryClose)
            {
                QuavariaResetEvent.Set();
                return;
            }

            try
            {
                int before;
                int after;
                // Polls BytesToRead across a pause of 50 ms (150 ms before the first successful
                // probe) and repeats while the count still grows, so the whole frame has usually
                // arrived before reading starts.
                do
                {
                    before = SerialPort.BytesToRead;
                    Thread.Sleep(IsConnected ? 50 : 150);
                    after = SerialPort.BytesToRead;
                }
                while (after > before);
                IsReceive = true;

                int ReadLength = 0;
                var cache = new byte[57];
                ReceivedBytes = new byte[57];

                int PartLength = 0;
                // Read returns whatever is available, up to the remaining count, into the start of
                // cache. Each chunk is appended at ReadLength until all 57 bytes are in, and Read
                // blocks while no bytes are available.
                while (ReadLength < 57)
                {
                    PartLength = SerialPort.Read(cache, 0, cache.Length - ReadLength);
                    Array.Copy(cache, 0, ReceivedBytes, ReadLength, PartLength);
                    ReadLength += PartLength;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Set on every path, including exceptions, so Write is woken as soon as handling
                // ends.
                QuavariaResetEvent.Set();
                IsReceive = false;
            }
        }

        public void Close()
        {
            if (SerialPort.IsOpen)
            {
                // IsTryClose makes any handler call that starts from now on return at once, and
                // unhooking stops the handler from being raised again.
                IsTryClose = true;
                SerialPort.DataReceived -= SerialPort_DataReceived;
                // Pumps the Windows message loop while a handler read is in progress, so the close
                // waits for it while the calling thread's message queue keeps being serviced.
                while (IsReceive)
                {
                    Application.DoEvents();
                }
                SerialPort.Close();
                IsTryClose = false;
            }
        }
    }
}
