/*
 * COM/ActiveX entry point registered under a fixed ProgId. Scripts pass a JSON string, which is
 * deserialised into CmdParameter or CmdParameters and handed to QuavariaReaderService. The
 * resulting Dto is returned serialised as JSON. The class also implements IObjectSafety so a host
 * can query its scripting safety flags: it reports both flags as supported and enabled, and
 * accepts any request to set them.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QUAVARIA.ReaderActiveX
{
    /// <summary>
    /// The GUIDs on the interface and the class fix the COM identity, so changing them means
    /// re-registering the control and updating anything that binds to the old identifiers.
    /// </summary>
    [Guid("D5338760-0714-4BF3-8DA4-480A2D1847E3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IQuavariaReader
    {
        string SendCmd(string JsonParameter);
        string SendCmds(string JsonParameter);
    }

    [ComVisible(true)]
    [Guid("0F0A620F-781E-4E00-AAE2-610653C083FE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IQuavariaReader))]
    [ProgId("QUAVARIA.ReaderActiveX.QuavariaReader")]
    public class QuavariaReader : IQuavariaReader, IObjectSafety
    {
        public string SendCmd(string JsonParameter)
        {
            // Malformed JSON makes the deserializer throw out of this method, because nothing here
            // catches it. A JSON null yields a null parameter, which the service answers with
            // ParameterError.
            return JsonConvert.SerializeObject(QuavariaReaderService.Reader(JsonConvert.DeserializeObject<CmdParameter>(JsonParameter)));
        }

        public string SendCmds(string JsonParameter)
        {
            return JsonConvert.SerializeObject(QuavariaReaderService.Readers(JsonConvert.DeserializeObject<CmdParameters>(JsonParameter)));
        }

        public int GetInterfaceSafetyOptions(ref Guid Id, out int SupportedOptions, out int EnabledOptions)
        {
            // Returns 0 (S_OK) with flags 1 | 2 = 3 in both outputs, whatever interface Id is
            // asked about.
            var options = ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER | ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            SupportedOptions = ((int)options);
            EnabledOptions = ((int)options);
            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid Id, int OptionSetMask, int EnabledOptions)
        {
            // Returns S_OK without storing anything, so any requested option mask is accepted.
            return 0;
        }

        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 2,
            INTERFACE_USES_DISPEX = 4,
            INTERFACE_USES_SECURITY_MANAGER = 8
        }
    }

    /// <summary>
    /// Imported declaration of the standard COM IObjectSafety interface. PreserveSig keeps the int
    /// return as the raw HRESULT instead of turning failures into exceptions.
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IObjectSafety
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(ref Guid Id, out int SupportedOptions, out int EnabledOptions);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetInterfaceSafetyOptions(ref Guid Id, int OptionSetMask, int EnabledOptions);
    }
}
