using SqlSugar;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// The saved scan of one iCloud account: Key is the MD5 of the account name, Value the
    /// ICloudHistoryInfo as JSON.
    /// </summary>
    public class ICloudHistory
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
