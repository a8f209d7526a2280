using System.Collections.Generic;

namespace ICloudRecovery.Service.Data
{
    public class ListDataSource : IDataSource
    {
        /// <summary>
        /// The list reference is stored, not copied, so later changes to the caller's list show
        /// through Count and GetItem.
        /// </summary>
        private ListDataSource(ref List<object> data)
        {
            this.data = data;
        }

        public int GetItemCount()
        {
            return this.data.Count;
        }

        public object GetItem(int index)
        {
            return this.data[index];
        }

        /// <summary>
        /// The items are plain objects that carry no byte size, so the list reports none.
        /// </summary>
        public long GetDataSize()
        {
            return 0;
        }

        private List<object> data;
    }
}
