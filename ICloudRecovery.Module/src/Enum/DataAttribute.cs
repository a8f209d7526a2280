using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Two strings attached to an enum value: a display name and a lookup key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataAttribute : Attribute
    {
        public DataAttribute(string name, string key)
        {
            Name = name;
            Key = key;
        }

        public string Name { get; }

        public string Key { get; }
    }
}
