// Stand-in for iCloudUltdataService.exe, the maker's iCloud account-data engine (Apple sign-in and the download of
// iCloud Drive, Photos, Contacts, Notes, Reminders and Calendars) that NamedPipeiCloudScan starts as
// "iCloudUltdataService.exe <pid>". Neither the engine nor Apple's sign-in is rebuilt: it opens the pipes, the shared
// memory and the events the client connects to, answers each command in the client's format, refuses sign-in, codes
// and downloads as "no network" (10, the client's network-error result), reports no phones, and its scans find nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;

namespace iCloudUltdataService
{
    internal static class Program
    {
        /// <summary>
        /// The client reads 10 as a network error (iCloudLoginViewVM, iCloudCodeDialogVM).
        /// </summary>
        private const int NoNetwork = 10;

        /// <summary>
        /// The client reads one reply of at most this size (NamedPipeiCloudScan.ReveiveBufferSize).
        /// </summary>
        private const int BufferSize = 1024 * 1024;

        /// <summary>
        /// The client maps a view of this size from offset 0 of the shared memory.
        /// </summary>
        private const long SharedMemorySize = 90L * 1024 * 1024;

        /// <summary>
        /// The count frame the client waits for after RefreshType, per requested type.
        /// </summary>
        private static readonly Dictionary<ICloudTypeNumber, ICloudDataType> CountFrames = new Dictionary<ICloudTypeNumber, ICloudDataType>
        {
            [ICloudTypeNumber.NUMBER_DISK] = ICloudDataType.DiskNumber,
            [ICloudTypeNumber.NUMBER_PHOTO] = ICloudDataType.PhotoNumber,
            [ICloudTypeNumber.NUMBER_CONTACT] = ICloudDataType.ContactNumber,
            [ICloudTypeNumber.NUMBER_NOTE] = ICloudDataType.NoteNumber,
            [ICloudTypeNumber.NUMBER_REMINDER] = ICloudDataType.ReminderNumber,
            [ICloudTypeNumber.NUMBER_CALENDAR] = ICloudDataType.CalendarNumber,
        };

        private static readonly object FrameLock = new object();
        private static MemoryMappedFile _sharedMemory;
        private static MemoryMappedViewStream _sharedStream;
        /// <summary>
        /// Set here when a frame is in the shared memory; the client resets it after reading.
        /// </summary>
        private static EventWaitHandle _readEvent;
        /// <summary>
        /// Set by the client once it has read a frame.
        /// </summary>
        private static EventWaitHandle _writeEvent;

        [STAThread]
        private static int Main(string[] args)
        {
            // The pipe, memory and event names carry the caller's process id, its only argument.
            if (args == null || args.Length == 0)
            {
                return -1;
            }
            string processId = args[0];
            try
            {
                // Created before the pipes: the client opens them as soon as its pipes connect.
                string sharedName = "icloud_ultdata_service_shared_mem_" + processId;
                _sharedMemory = MemoryMappedFile.CreateNew(sharedName, SharedMemorySize, MemoryMappedFileAccess.ReadWrite);
                _sharedStream = _sharedMemory.CreateViewStream(0, SharedMemorySize, MemoryMappedFileAccess.ReadWrite);
                _readEvent = new EventWaitHandle(false, EventResetMode.ManualReset, sharedName + "_event_r");
                _writeEvent = new EventWaitHandle(false, EventResetMode.AutoReset, sharedName + "_event_w");

                // Downloads come on their own pipe pair, which the client opens at its first download.
                new Thread(() => Serve("icloud_ultdata_service_recovery_receive_" + processId, "icloud_ultdata_service_recovery_return_" + processId))
                {
                    IsBackground = true
                }.Start();
                // Ends when the module closes its command pipes; the module's job object ends this
                // process with the caller's.
                Serve("icloud_ultdata_service_receive_" + processId, "icloud_ultdata_service_return_" + processId);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The client connects the receive pipe first, then the return pipe; it writes one JSON
        /// PipeMsg&lt;string&gt; per command and reads one JSON PipeMsg&lt;string&gt; back.
        /// </summary>
        private static void Serve(string receiveName, string returnName)
        {
            try
            {
                using (var receivePipe = new NamedPipeServerStream(receiveName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, BufferSize, BufferSize))
                {
                    receivePipe.WaitForConnection();
                    using (var returnPipe = new NamedPipeServerStream(returnName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, BufferSize, BufferSize))
                    {
                        returnPipe.WaitForConnection();
                        byte[] buffer = new byte[4096];
                        var message = new MemoryStream();
                        while (receivePipe.IsConnected)
                        {
                            message.SetLength(0);
                            int count;
                            do
                            {
                                count = receivePipe.Read(buffer, 0, buffer.Length);
                                message.Write(buffer, 0, count);
                            } while (count > 0 && !receivePipe.IsMessageComplete);
                            if (message.Length == 0)
                            {
                                continue;
                            }
                            PipeMsg<string> request = SerializableHelper.JsonDerialize<PipeMsg<string>>(Encoding.UTF8.GetString(message.ToArray()));
                            if (request == null)
                            {
                                continue;
                            }
                            Answer(request, returnPipe);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static void Answer(PipeMsg<string> request, NamedPipeServerStream returnPipe)
        {
            var cmd = (ICloudCmd)request.Cmd;
            int code;
            switch (cmd)
            {
                case ICloudCmd.RefreshType:
                case ICloudCmd.StartScan:
                case ICloudCmd.StopScan:
                case ICloudCmd.StopRecovery:
                    code = (int)PipCommandResult.Success;
                    break;
                default:
                    // Login, LoginCode, PhoneMessage, SendVerify and StartRecovery need Apple's servers.
                    code = NoNetwork;
                    break;
            }
            byte[] reply = Encoding.UTF8.GetBytes(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = request.Cmd,
                Code = code,
                Msg = code == NoNetwork ? "no network" : string.Empty
            }));
            returnPipe.Write(reply, 0, reply.Length);
            returnPipe.Flush();
            returnPipe.WaitForPipeDrain();

            if (cmd == ICloudCmd.RefreshType)
            {
                // The account holds nothing: a count of 0 for each requested type.
                var types = SerializableHelper.JsonDerialize<Tuple<List<ICloudTypeNumber>>>(request.Data);
                foreach (ICloudTypeNumber type in types?.Item1 ?? new List<ICloudTypeNumber>())
                {
                    if (CountFrames.TryGetValue(type, out ICloudDataType frame))
                    {
                        WriteFrame(frame, 0);
                    }
                }
            }
            else if (cmd == ICloudCmd.StartScan)
            {
                // Nothing found: the scan ends at once; the client's Start waits for this frame.
                WriteFrame(ICloudDataType.ScanResult, (int)PipCommandResult.Success);
            }
        }

        /// <summary>
        /// A frame is a 4-byte type, a 4-byte length and the payload, from offset 0; the next frame
        /// waits until the client has read this one.
        /// </summary>
        private static void WriteFrame(ICloudDataType type, int value)
        {
            lock (FrameLock)
            {
                byte[] payload = BitConverter.GetBytes(value);
                _sharedStream.Seek(0, SeekOrigin.Begin);
                _sharedStream.Write(BitConverter.GetBytes((int)type), 0, 4);
                _sharedStream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
                _sharedStream.Write(payload, 0, payload.Length);
                _sharedStream.Flush();
                _readEvent.Set();
                _writeEvent.WaitOne();
            }
        }
    }
}
