using ICloudRecovery.Module.Enum;
using SqlSugar;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// One stored setting of the module.
    /// </summary>
    public class Config
    {
        [SugarColumn(IsPrimaryKey = true)]
        public ConfigKey Key { get; set; }

        public string Value { get; set; }
    }
}
