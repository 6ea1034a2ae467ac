/*
 * Exposes the reader to COM scripts by ProgId. Each method deserializes the JSON argument, runs
 * the matching QuavariaReaderService call, and serializes the resulting Dto back to JSON.
 */
using Quavaria.ReaderActiveX.Cmd;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;


namespace Quavaria.ReaderActiveX
{
    [Guid("0F0A620F-781E-4E00-AAE2-610653C083FE")]
    [ComVisible(true)]
    [ProgId("Quavaria.ReaderActiveX.QuavariaReader")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IQuavariaReader))]
    public class QuavariaReader : IQuavariaReader, IObjectSafety//创建并继承实现COM服务端接口
    {
        public string SendCmd(string JsonParameter)
        {
            // Malformed JSON makes DeserializeObject throw, and nothing here catches it; the JSON
            // "null" gives a null parameter, which Reader reports as ParameterError.
            CmdParameter Parameter = JsonConvert.DeserializeObject<CmdParameter>(JsonParameter);
            Dto ReportDto = QuavariaReaderService.Reader(Parameter);
            return JsonConvert.SerializeObject(ReportDto);
        }

        public string SendCmds(string JsonParameter)
        {
            CmdParameters Parameter = JsonConvert.DeserializeObject<CmdParameters>(JsonParameter);
            Dto ReportDto = QuavariaReaderService.Readers(Parameter);
            return JsonConvert.SerializeObject(ReportDto);
        }

        #region IObjectSafety 成员
        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
            INTERFACE_USES_DISPEX = 0x00000004,
            INTERFACE_USES_SECURITY_MANAGER = 0x00000008
        }

        public int GetInterfaceSafetyOptions(ref Guid Id, out int SupportedOptions, out int EnabledOptions)
        {
            // Reports the untrusted-caller and untrusted-data flags as supported and enabled for
            // any interface Id, and returns 0 (S_OK).
            ObjectSafetyOptions Options = ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER | ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_DATA;

            SupportedOptions = (int)Options;
            EnabledOptions = (int)Options;

            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid Id, int OptionSetMask, int EnabledOptions)
        {
            // Accepts any requested options with S_OK and stores nothing.
            return 0;
        }


        #endregion

    }
}
