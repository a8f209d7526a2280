/*
 * A protobuf-serializable, selectable record pairing a fixed-width integer id with a phone number
 * that includes its dial code.
 */
using ProtoBuf;
using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    [ProtoContract]
    public class PhoneInfo : SelectedBindBase
    {
        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string NumberWithDialCode { get; set; }
    }
}
