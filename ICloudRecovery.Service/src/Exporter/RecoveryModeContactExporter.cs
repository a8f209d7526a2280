/*
 * Declares an exporter class with no members, so it has no behaviour.
 */
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Message;
using TS.Foundation.Data.Contact;

namespace ICloudRecovery.Service.Exporter
{
    public class RecoveryModeContactExporter
    {
    }
}
