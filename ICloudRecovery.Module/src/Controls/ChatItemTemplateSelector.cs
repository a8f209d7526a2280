/*
 * Options for the scroll axis and for where gaps go between laid-out items.
 */
namespace ICloudRecovery.Module.Controls
{
    public enum ScrollDirection
    {
        Vertical,
        Horizontal
    }
    public enum SpacingMode
    {
        None,
        Uniform,
        BetweenItemsOnly,
        StartAndEndOnly
    }
}
