// Stand-in for the host shell's view-model interface (AppService.VVM.IViewModel); the module only implements it.
namespace AppService.VVM
{
    public interface IViewModel
    {
    }
}
