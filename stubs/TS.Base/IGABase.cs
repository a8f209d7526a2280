// Stand-in for the base library's analytics port (TS.Base.IGABase); the host supplies it.
namespace TS.Base
{
    public interface IGABase
    {
    }
}
