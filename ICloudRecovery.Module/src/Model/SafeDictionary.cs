using System.Collections.Concurrent;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// A dictionary that several threads can read and write at once.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
