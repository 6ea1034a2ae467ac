/*
 * Factory that hands out a fresh command object on each call, typed as CmdBase, for either the
 * raw-frame command or the reader-information command.
 */
namespace QUAVARIA.ReaderActiveX.Cmd
{
    public class CmdAdapter
    {
        public static CmdBase GetCmdReader()
        {
            return new CmdReader();
        }

        public static CmdBase GetCmdReaderInfo()
        {
            return new CmdReaderInfo();
        }
    }
}
