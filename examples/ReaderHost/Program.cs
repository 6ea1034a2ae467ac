// 示例宿主：代替承载 ActiveX 控件的网页（stands in for the page that hosts the ActiveX control）。
// 与浏览器一样创建 Quavaria.ReaderActiveX.QuavariaReader，先询问控件是否可安全用于脚本，再传入 JSON 并打印返回的 JSON。
// 用法：ReaderHost SendCmd|SendCmds '<JSON>'
using System;

namespace Quavaria.ReaderActiveX.Examples
{
    public static class Program
    {
        public static int Main(string[] Args)
        {
            // Exit code 2 marks a usage error, apart from 1 for a refused control and 0 for
            // success.
            if (Args.Length < 2)
            {
                Console.Error.WriteLine("用法：ReaderHost SendCmd|SendCmds '<JSON>'");
                return 2;
            }

            QuavariaReader Reader = new QuavariaReader();
            Guid Id = typeof(IQuavariaReader).GUID;
            // Queries the options for the IQuavariaReader interface ID; SupportedOptions is
            // returned but never examined.
            Reader.GetInterfaceSafetyOptions(ref Id, out int SupportedOptions, out int EnabledOptions);
            // Only the enabled bit for untrusted callers decides loading; if the control leaves it
            // clear, no JSON is sent.
            if ((EnabledOptions & (int)QuavariaReader.ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER) == 0)
            {
                Console.Error.WriteLine("控件未声明可安全用于脚本，页面不加载它");
                return 1;
            }

            // Any first argument other than exactly "SendCmds" (for example "sendcmds") falls
            // through to SendCmd.
            Console.WriteLine(Args[0] == "SendCmds" ? Reader.SendCmds(Args[1]) : Reader.SendCmd(Args[1]));
            return 0;
        }
    }
}
