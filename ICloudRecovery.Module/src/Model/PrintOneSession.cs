using System.Collections.Generic;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// One chat to print: its kind, title, the other party's name and the selected messages.
    /// </summary>
    public class PrintOneSession
    {
        public DataManageType session_type;
        public string session_title;
        public string session_name;
        public List<PrintOneMessage> session_messages;
    }

    /// <summary>
    /// One printed message: the text, the send time as shown, and whether it was received or sent.
    /// </summary>
    public class PrintOneMessage
    {
        public string msg_content;
        public string msg_time;
        public MessageState msg_state;
    }
}
