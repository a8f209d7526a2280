using SqlSugar;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// A cached scan item: its type tag and the item as JSON.
    /// </summary>
    public class AttachmentCache
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        public string TypeName { get; set; }

        public string Json { get; set; }
    }
}
