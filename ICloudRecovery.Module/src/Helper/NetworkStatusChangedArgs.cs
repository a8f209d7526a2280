/*
 * Event arguments holding one bool, fixed at construction and read through IsAvailable.
 */
namespace ICloudRecovery.Module.Helper;

using System;

public class NetworkStatusChangedArgs : EventArgs
{
    private bool isAvailable;

    public NetworkStatusChangedArgs(bool isAvailable)
    {
        this.isAvailable = isAvailable;
    }

    public bool IsAvailable
    {
        get { return this.isAvailable; }
    }
}
