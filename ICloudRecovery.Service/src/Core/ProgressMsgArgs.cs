/*
 * Holds progress values: Total and Current count items, TotalSpace and TotalProcessed hold
 * unsigned 64-bit amounts, and Obj carries any attached value.
 */
namespace ICloudRecovery.Service.Core
{
    public class ProgressMsgArgs
    {
        public int Total
        {
            get;
            set;
        }
        public int Current
        {
            get;
            set;
        }
        public ulong TotalSpace
        {
            get;
            set;
        }
        public ulong TotalProcessed
        {
            get;
            set;
        }
        public object Obj
        {
            get;
            set;
        }
        public ProgressMsgArgs()
        {
        }
    }
}
