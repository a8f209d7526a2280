/*
 * Holds assignable delegates for start, progress (a double plus a payload) and cancellation
 * checks.
 */
using System;

namespace ICloudRecovery.Service.Core
{
    public interface IEventProgressor
    {
        Func<object, bool> FuncProcessStarted { get; set; }

        Action<double, object> ActionProgressUpdated { get; set; }

        Func<bool> FuncProcessCancelled { get; set; }
    }
}
