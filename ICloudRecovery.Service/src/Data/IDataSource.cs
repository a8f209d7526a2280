/*
 * Indexed read access to items: count, item by position, and total data size.
 */
namespace ICloudRecovery.Service.Data
{
    public interface IDataSource
    {
        int GetItemCount();
        object GetItem(int index);
        long GetDataSize();
    }
}
