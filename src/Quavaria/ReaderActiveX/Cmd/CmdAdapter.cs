/*
 * Hands out a fresh command object on each call, typed as CmdBase, so callers drive it through
 * SetHelper, SetParameter and SendCmd.
 */
namespace Quavaria.ReaderActiveX.Cmd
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
        public static CmdBase GetCmdReaderUnLock()
        {
            return new CmdReaderUnLock();
        }
    }
}
