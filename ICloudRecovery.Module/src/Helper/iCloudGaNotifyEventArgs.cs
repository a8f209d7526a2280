/*
 * Event data carrying a category, an action, a function name and string labels. Labels stays null
 * until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace ICloudRecovery.Module.Helper
{
    public class iCloudGaNotifyEventArgs : EventArgs
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Func_name { get; set; }
        public Dictionary<string, string> Labels { get; set; }
    }
}
