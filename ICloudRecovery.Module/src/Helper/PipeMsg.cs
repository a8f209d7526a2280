using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Reply envelope used by SendMsg: command, status code, message and payload.
    /// </summary>
    public class PipeMsg<T>
    {
        public SByte Cmd { get; set; }
        public Int32 Code  { get; set; }
        public string Msg { get; set; }
        public T Data { get; set; }
    }
}
