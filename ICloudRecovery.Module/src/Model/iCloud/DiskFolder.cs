using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// A folder of the iCloud scan tree: the root, a category folder, or a file-kind folder
    /// inside a category. Files are held by id (their objects live in ICloudDataHelper.FileDic).
    /// </summary>
    public class DiskFolder : DiskBase
    {
        public DiskFolder()
        {
            IsFolder = true;
        }

        /// <summary>
        /// Depth in the tree; the root is 0.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// The category folders of the root.
        /// </summary>
        public List<DiskFolder> Children { get; } = new List<DiskFolder>();

        /// <summary>
        /// Sub folders by name.
        /// </summary>
        public ConcurrentDictionary<string, DiskFolder> ChildFolderDic { get; } = new ConcurrentDictionary<string, DiskFolder>();

        /// <summary>
        /// Ids of the files directly in this folder.
        /// </summary>
        public List<int> ChildFileIds { get; } = new List<int>();

        public int ChildFileCount => ChildFileIds.Count;
    }
}
