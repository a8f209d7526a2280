// Stand-in for the control library's page-transition direction (TS.ControlLibV2.Enums.Direction).
namespace TS.ControlLibV2.Enums
{
    public enum Direction
    {
        Up,
        Left,
        Right
    }
}
