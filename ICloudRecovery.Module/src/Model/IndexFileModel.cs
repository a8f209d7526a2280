using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// index_file.json of an iCloud download folder. The module sets only iCloudLocal (the paths of
    /// the local iCloud Drive pages); the other entries are carried over unchanged when the file is written back.
    /// </summary>
    public class IndexFileModel
    {
        public List<string> iCloudLocal { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Entries { get; set; }
    }
}
