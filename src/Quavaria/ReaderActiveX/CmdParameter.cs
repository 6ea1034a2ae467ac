/*
 * JSON request shapes. CmdParameter carries one hex command, and CmdParameters carries a batch
 * that shares one port setting. Each HexCmdExt in a batch receives its own reply Dto after it is
 * sent.
 */
using System.Collections.Generic;

namespace QUAVARIA.ReaderActiveX
{
    public class CmdParameter
    {
        public SerialPortParameter PortParameter { get; set; }

        public string HexCmd { get; set; }
    }

    public class CmdParameters
    {
        public SerialPortParameter PortParameter { get; set; }

        public List<HexCmdExt> HexCmds { get; set; }
    }

    public class HexCmdExt
    {
        public string HexCmd { get; set; }

        public Dto HexCmdDto { get; set; }
    }
}
