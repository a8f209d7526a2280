// Stand-in for the control library's load-state enum (TS.ControlLibV2.Enums.FileLoadedState).
namespace TS.ControlLibV2.Enums
{
    public enum FileLoadedState
    {
        Unload,
        Waiting,
        Loading,
        Success,
        Succeeded,
        Fail,
        Failed,
        Error
    }
}
