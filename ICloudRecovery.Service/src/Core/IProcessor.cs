/*
 * Typed, weighted unit of work run against an IProgressor, returning int, and stoppable.
 */
using System;
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Core
{
    public interface IProcessor
    {
        ProcessorType Type();

        UInt64 Weight();

        int Process(IProgressor progressor);

        void Stop();
    }
}
