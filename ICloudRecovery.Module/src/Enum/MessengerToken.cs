/*
 * Holds a single token, so the type's default value is that token.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum MessengerToken
    {
        DataManageFindFileCount
    }
}
