namespace QUAVARIA.ReaderActiveX
{
    /// <summary>
    /// 串口参数
    /// </summary>
    public class SerialPortParameter
    {
        /// <summary>
        /// 串口名
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 波特率
        /// </summary>
        public int BuauRate { get; set; }
        /// <summary>
        /// 奇偶检验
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
    }
}
