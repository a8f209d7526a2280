// Stand-in for the iCloud engine's file node (UltDataLibs.iCloudWrapper.iCloudNode): a file of iCloud Drive as the
// code lists it and downloads it by DownloadID.
namespace UltDataLibs.iCloudWrapper
{
    public class iCloudNode
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public int NodeType { get; set; }
        public string URL { get; set; }
        public string DownloadID { get; set; }
    }
}
