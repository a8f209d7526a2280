// Stand-in for the control library's image-processing hook (TS.ControlLibV2.Bases.InterfaceDefaultImplements):
// the default process leaves the image as it is.
namespace TS.ControlLibV2.Bases.InterfaceDefaultImplements
{
    public interface ISourceImageProcess
    {
    }

    public class DefaultSourceImageProcessBase : ISourceImageProcess
    {
    }
}
