// Stand-in for the host shell's purchasable-product record (AppService.GoodsInfo); the module only holds a list of them.
namespace AppService
{
    public class GoodsInfo
    {
    }
}
