// Stand-in for the control library's image enums (TS.ControlLibV2.Enums.ImageState / GroupSubItemType).
namespace TS.ControlLibV2.Enums
{
    public enum ImageState
    {
        Default,
        Empty,
        Loading,
        Loaded,
        Success,
        Error,
        LoadError
    }

    /// <summary>Kind of a grouped item; the callers only carry it.</summary>
    public enum GroupSubItemType
    {
    }
}
