// Stand-in for the engine's JSON helper (UltDataLibs.JsonAnalysis): serializes the list of backup files the code
// hands to DataAnalysisWrapper.AddFile.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UltDataLibs.JsonAnalysis
{
    public class FileInfoItem
    {
        public string src_fullpath { get; set; }
        public string relative_fullpath { get; set; }
    }

    public class JsonAnalysisWrapper
    {
        public string serialization_add_file_info(List<FileInfoItem> items)
        {
            return JsonConvert.SerializeObject(items);
        }
    }
}
