/*
 * Declares the COM contracts. IQuavariaReader is the dual interface scripts call with a JSON
 * string that returns JSON, and IObjectSafety is the imported interface a host queries for
 * scripting options.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Quavaria.ReaderActiveX
{
    public interface ICmd
    {
        void Send();
        void Receive();
    }

    /// <summary>
    /// The GUID and dual interface type fix the COM identity and allow both vtable and IDispatch
    /// calls, so registered clients depend on them.
    /// </summary>
    [Guid("D5338760-0714-4BF3-8DA4-480A2D1847E3")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IQuavariaReader//定义接口声明函数
    {
        string SendCmd(string JsonParameter);
        string SendCmds(string JsonParameter);
    }    
    
    /// <summary>
    /// 表示对象安全（执行ActiveX脚本安全？）
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    interface IObjectSafety
    {
        /// <summary>
        /// 获取接口支持的对象安全选项
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="SupportedOptions"></param>
        /// <param name="EnabledOptions"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(ref Guid Id, out int SupportedOptions, out int EnabledOptions);
        /// <summary>
        /// 设置接口对象安全选项
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="OptionSetMask"></param>
        /// <param name="EnabledOptions"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetInterfaceSafetyOptions(ref Guid Id, int OptionSetMask, int EnabledOptions);
    }
}
