/*
 * Result envelope returned to callers as JSON. The constructor sets empty strings so that unset
 * fields serialise as "" instead of null.
 */
using System;

namespace QUAVARIA.ReaderActiveX
{
    public class Dto
    {
        public Dto()
        {
            Code = "";
            Data = "";
            Msg = "";
        }

        public string Code { get; set; }
        public Object Data { get; set; }
        public string Msg { get; set; }
    }
}
