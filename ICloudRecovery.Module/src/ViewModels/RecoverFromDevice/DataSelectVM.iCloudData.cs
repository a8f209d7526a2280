/*
 * Turns iCloud file listings into categorized groups inside the iCloud entry of the attachments
 * view. A background consumer drains a shared node queue about once a second. It sorts each batch
 * into document, photo, video, audio, archive or other groups by file extension, merges those
 * groups into the existing ones under a lock, and restores the configured folder order. Files
 * found under the user's local iCloudDrive folder go through the same categorize-and-merge path
 * and are added to the iCloud item count. They are also written out as JSON pages of 100, whose
 * paths go into an index file once that file appears.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceProcessor; 
using DeviceProcessor.Utils;
using AppService.VVM;
using AppService.Component;
using System.Windows;
using System.Windows.Interop;
using System.Threading;
using System.IO;
using TS.Foundation;
using TS.Json;
using System.Runtime.InteropServices;
using System.Text;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Service.Core;
using UltDataLibs.iCloudWrapper;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using TS.Foundation.Message.iTunesDecrypt;
using TS.ControlLibV2.Extends;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice {
	public partial class DataSelectVM : ViewModelBase, IProgressor,
        IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>,
        IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage> {

        /// <summary>
        /// Serializes merges into the shared AppTypes and FilterList collections, because the queue
        /// consumer and the local-folder scan run at the same time and both update the same iCloud
        /// item.
        /// </summary>
        private readonly object _groupMergeLock = new object();

        /// <summary>
        /// Consumer loop for the node queue. It ends when the stop flag is raised, when the iCloud
        /// item is missing, or when IsFinish is set and a drain comes back empty. Each one-second
        /// round handles whatever nodes arrived since the last round as one batch.
        /// </summary>
        public void NodesTask() {
            // Cleared here so the loop can only end after a producer sets it again; a value left
            // over from an earlier run would end the loop on its first empty drain.
            iCloudDataSelectVM.Instance.IsFinish = false;
            InitNetworkFileInfo();
            while (true) {
                if (iCloudDataSelectVM.Instance.IsStopped) return;
                Thread.Sleep(1000);
                List<iCloudNode> nodes = new List<iCloudNode>();
                // Drains everything queued right now into one batch; nodes enqueued during the
                // drain also join it, because TryDequeue keeps going until the queue is empty.
                while (_nodes.TryDequeue(out iCloudNode node)) {
                    if (iCloudDataSelectVM.Instance.IsStopped) return;
                    nodes.Add(node);
                }
                // Finishing needs both conditions. If IsFinish is set but nodes were still
                // drained, the batch is processed and the loop checks again a second later, so
                // trailing nodes are still handled.
                if (iCloudDataSelectVM.Instance.IsFinish && object.Equals(0, nodes.Count))
                    break;
                if (object.Equals(0, nodes.Count))
                    continue;
                // Without an iCloud entry there is nowhere to merge the batch, so the consumer
                // quits and leaves any remaining queued nodes unprocessed.
                var data = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                if (data is null)
                    return;
                var dics = new Dictionary<string, List<iCloudFileModel>>();
                // Takes the save folder's last path segment up to its first underscore, e.g. a
                // path ending in "abc_123" gives "abc"; with no save path the name is empty.
                string groupName = string.IsNullOrEmpty(CommonVar.iColudSavePath) ? "" : Path.GetFileName(CommonVar.iColudSavePath)?.Split('_').FirstOrDefault();
                // 文件拓展名
                string? extension = null;
                foreach (var node in nodes) {
                    if (iCloudDataSelectVM.Instance.IsStopped) return;
                    // Lowercased before the category lookups below; the local-folder scan compares
                    // extensions without this step.
                    extension = node.Extension?.ToLower();
                    var fileModel = new iCloudFileModel{
                        Node = node,
                        GroupName = groupName
                    };
                    // A node whose DownloadID matches a known network file is marked as already
                    // downloaded and given that file's path; other nodes keep the model's default
                    // status.
                    var find = _allNetworkFiles?.FirstOrDefault(x => x.DownloadID == node.DownloadID);
                    if (find is not null) {
                        fileModel.Status = DownloadFileStatus.DownloadSuccess;
                        fileModel.Path = find.Path;
                    }
                    // Categories are tested in a fixed order: documents, images, videos, audios,
                    // then archives. An extension listed in two sets goes to the first match, and
                    // anything unmatched goes to others. Lists are created on first use, so dics
                    // holds only the categories present in this batch.
                    if (CommonVar.Docs.Contains(extension)) {
                        if (!dics.TryGetValue("ICR_ListView_Document_Phone", out var docs)) {
                            Logger.Info(" === NodesTask 2: new docs");
                            docs = new List<iCloudFileModel>();
                            dics.Add("ICR_ListView_Document_Phone", docs);
                        }
                        docs.Add(fileModel);
                    } else if (CommonVar.Images.Contains(extension)) {
                        if (!dics.TryGetValue("ICR_ListView_Document_Photos", out var images)) {
                            Logger.Info(" === NodesTask 3: new images");
                            images = new List<iCloudFileModel>();
                            dics.Add("ICR_ListView_Document_Photos", images);
                        }
                        images.Add(fileModel);
                    } else if (CommonVar.Videos.Contains(extension)) {
                        if (!dics.TryGetValue("ICR_ListView_Document_Videos", out var videos)) {
                            Logger.Info(" === NodesTask 4: new videos");
                            videos = new List<iCloudFileModel>();
                            dics.Add("ICR_ListView_Document_Videos", videos);
                        }
                        videos.Add(fileModel);
                    } else if (CommonVar.Audios.Contains(extension)) {
                        if (!dics.TryGetValue("ICR_ListView_Document_Audios", out var audios)) {
                            Logger.Info(" === NodesTask 5: new audios");
                            audios = new List<iCloudFileModel>();
                            dics.Add("ICR_ListView_Document_Audios", audios);
                        }
                        audios.Add(fileModel);
                    } else if (CommonVar.Files.Contains(extension)) {
                        if (!dics.TryGetValue("ICR_Archives", out var archives)) {
                            Logger.Info(" === NodesTask 6: new archives");
                            archives = new List<iCloudFileModel>();
                            dics.Add("ICR_Archives", archives);
                        }
                        archives.Add(fileModel);
                    } else {
                        if (!dics.TryGetValue("ICR_ListView_Document_Others", out var others)) {
                            Logger.Info(" === NodesTask 7: new others");
                            others = new List<iCloudFileModel>();
                            dics.Add("ICR_ListView_Document_Others", others);
                        }
                        others.Add(fileModel);
                    }
                }
                Logger.Info($" === NodesTask 8: {nodes.Count}, {dics.Count}");
                // Merge and reorder run as one step under the lock, so the other writer never sees
                // a half-merged list.
                lock (_groupMergeLock) {
                foreach (var kv in dics) {
                    if (iCloudDataSelectVM.Instance.IsStopped) return;
                    var group = data.AppTypes.FirstOrDefault(x => x.TypeKey == kv.Key);
                    // A category seen for the first time becomes a new group. Its ItemsFilter and
                    // Items both start with this batch, and its title is the localized string for
                    // the key.
                    if (group is null) {
                        Logger.Info(" === NodesTask 9: new dir");
                        group = new AppDataVM{
                            TypeKey = kv.Key,
                            TypeName = Components.LanSer.GetString(kv.Key),
                            ItemsFilter = new List<object>(kv.Value),
                            Items = new BindableCollection<object>(kv.Value)
                        };
                        data.AppTypes.Add(group);
                        data.FilterList.Add(group);
                    } else {
                        Logger.Info($" === NodesTask 10: {group.ItemsFilter.Count}, {group.Items.Count}, {kv.Value.Count}");
                        group.ItemsFilter.AddRange(kv.Value);
                        group.Items.AddRange(kv.Value);
                        Logger.Info($" === NodesTask 11: {group.ItemsFilter.Count}, {group.Items.Count}, {kv.Value.Count}");
                        // A group that was fully checked becomes indeterminate (null) once new
                        // files join it; unchecked or already mixed groups are left as they are.
                        if (group.IsChecked is true) group.IsChecked = null;
                    }
                }
                // Snapshot taken before the collections are cleared, so the reorder below can
                // still pick groups from it.
                var temps = data.FilterList.ToList();
                var keys = temps?.Where(x => x is not null).Select(x => x.TypeKey).ToList();
                keys ??= new List<string>();
                // Comparing JSON text checks the key lists in order. A different order, or any key
                // missing from or extra to the configured sort, triggers a rebuild. For example,
                // keys [Photos, Phone] against a sort of [Phone, Photos] differ and are rebuilt as
                // [Phone, Photos].
                if (JsonUtil.ToJson(keys) != JsonUtil.ToJson(CommonVar.iCloudFolderSorts)) {
                    Logger.Info(" === NodesTask 12: not same");
                    data.FilterList.Clear();
                    data.AppTypes.Clear();
                    // Only keys present in the snapshot are re-added, so a group whose key is
                    // absent from iCloudFolderSorts drops out of both collections.
                    foreach (var key in CommonVar.iCloudFolderSorts) {
                        if (iCloudDataSelectVM.Instance.IsStopped) return;
                        var model = temps.FirstOrDefault(x => x.TypeKey == key);
                        if (model != null) {
                            Logger.Info(" === NodesTask 13: add " + key);
                            data.AppTypes.Add(model);
                            data.FilterList.Add(model);
                        }
                    }
                }
                }
                // Adds the batch size to the iCloud entry's running count; if that entry is
                // missing, the count is skipped.
                var result2 = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => object.Equals(DataManageType.iCloud, x.SwitchType));
                if (result2 is not null) result2.TypeDataCount += nodes.Count;
                // Runs only after a processed batch, because empty rounds leave through the
                // continue above.
                GC.Collect();
            }
        }

        /// <summary>
        /// Starts the queue consumer in the background, then scans the local iCloudDrive folder on
        /// the calling thread and merges the results into the same iCloud item. If the folder is
        /// missing, the method returns after starting the consumer and writes no JSON pages.
        /// </summary>
        public void ReadiCloudLocalData(string savePath) {
            Task.Run(() => {
                NodesTask();
            });
            var searchDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "iCloudDrive");
            if (!Directory.Exists(searchDir)) return;
            string directory = "ICR_iCloudLocal";
            var list = new List<iCloudFileModel>();
            // Fills list with the files found under searchDir, tagged with the local group label.
            ICR_FilePathHelper.GetDirector(searchDir, null, directory, ref list);
            if (iCloudDataSelectVM.Instance.IsStopped) return;
            var data = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
            if (data is null)
                return;
            var dics = new Dictionary<string, List<iCloudFileModel>>();
            foreach (var item in list) {
                if (iCloudDataSelectVM.Instance.IsStopped) return;
                // Uses the same category order as NodesTask, but compares the extension as stored
                // on the node, without lowercasing.
                if (CommonVar.Docs.Contains(item.Node.Extension)) {
                    if (!dics.TryGetValue("ICR_ListView_Document_Phone", out var docs)) {
                        docs = new List<iCloudFileModel>();
                        dics.Add("ICR_ListView_Document_Phone", docs);
                    }
                    docs.Add(item);
                } else if (CommonVar.Images.Contains(item.Node.Extension)) {
                    if (!dics.TryGetValue("ICR_ListView_Document_Photos", out var images)) {
                        images = new List<iCloudFileModel>();
                        dics.Add("ICR_ListView_Document_Photos", images);
                    }
                    images.Add(item);
                } else if (CommonVar.Videos.Contains(item.Node.Extension)) {
                    if (!dics.TryGetValue("ICR_ListView_Document_Videos", out var videos)) {
                        videos = new List<iCloudFileModel>();
                        dics.Add("ICR_ListView_Document_Videos", videos);
                    }
                    videos.Add(item);
                } else if (CommonVar.Audios.Contains(item.Node.Extension)) {
                    if (!dics.TryGetValue("ICR_ListView_Document_Audios", out var audios)) {
                        audios = new List<iCloudFileModel>();
                        dics.Add("ICR_ListView_Document_Audios", audios);
                    }
                    audios.Add(item);
                } else if (CommonVar.Files.Contains(item.Node.Extension)) {
                    if (!dics.TryGetValue("ICR_Archives", out var archives)) {
                        archives = new List<iCloudFileModel>();
                        dics.Add("ICR_Archives", archives);
                    }
                    archives.Add(item);
                } else {
                    if (!dics.TryGetValue("ICR_ListView_Document_Others", out var others)) {
                        others = new List<iCloudFileModel>();
                        dics.Add("ICR_ListView_Document_Others", others);
                    }
                    others.Add(item);
                }
            }
            lock (_groupMergeLock) {
            foreach (var kv in dics) {
                if (iCloudDataSelectVM.Instance.IsStopped) return;
                var group = data.AppTypes.FirstOrDefault(x => x.TypeKey == kv.Key);
                if (group is null) {
                    group = new AppDataVM{
                        TypeKey = kv.Key,
                        TypeName = Components.LanSer.GetString(kv.Key),
                        ItemsFilter = new List<object>(kv.Value),
                        Items = new BindableCollection<object>(kv.Value)
                    };
                    data.AppTypes.Add(group);
                    data.FilterList.Add(group);
                } else {
                    // Unlike in NodesTask, an existing group's check state is not changed here.
                    group.ItemsFilter.AddRange(kv.Value);
                    group.Items.AddRange(kv.Value);
                }
            }
            var temps = data.FilterList.ToList();
            // Same ordered comparison and rebuild as in NodesTask, so local and queued groups end
            // up in the configured order whichever writer merged last.
            if (JsonUtil.ToJson(temps.Select(x => x.TypeKey).ToList()) != JsonUtil.ToJson(CommonVar.iCloudFolderSorts)) {
                data.FilterList.Clear();
                data.AppTypes.Clear();
                foreach (var key in CommonVar.iCloudFolderSorts) {
                    if (iCloudDataSelectVM.Instance.IsStopped) return;
                    var model = temps.FirstOrDefault(x => x.TypeKey == key);
                    if (model != null) {
                        data.AppTypes.Add(model);
                        data.FilterList.Add(model);
                    }
                }
            }
            }
            if (iCloudDataSelectVM.Instance.IsStopped) return;
            var result2 = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => object.Equals(DataManageType.iCloud, x.SwitchType));
            // Equals the total across all groups, because each scanned file went into exactly one
            // group.
            result2.TypeDataCount += list?.Count ?? 0;

            // 创建json
            var allNodes = new List<iCloudFileModel>();
            // Pages are built from the grouped lists, so files come out category by category
            // rather than in scan order.
            foreach (var kv in dics) {
                allNodes.AddRange(kv.Value);
            }
            // Ceiling division by 100: 250 files give 250 / 100 = 2 with remainder 50, so 3 pages
            // of 100, 100 and 50. Zero files give no pages and an empty path list.
            int count = 100;
            int countPage = allNodes.Count / count;
            if (allNodes.Count % count > 0) {
                countPage++;
            }
            List<string> jsonPaths = new List<string>();
            // Pages are named iCloudLocal_1.json upward in savePath, and WriteAllText overwrites
            // any existing page of the same name.
            for (int i = 0; i < countPage; i++) {
                var jsonPath = Path.Combine(savePath, $"iCloudLocal_{i + 1}.json");
                File.WriteAllText(jsonPath, JsonUtil.ToJson(allNodes.Skip(i * count).Take(count)));
                jsonPaths.Add(jsonPath);
            }
            var indexFilePath = Path.Combine(savePath, "index_file.json");
            // This method does not create index_file.json. The task polls every three seconds
            // until the file exists, then rewrites it once with the page paths. If the file never
            // appears, the polling continues.
            Task.Run(() => {
                while (true) {
                    Thread.Sleep(3000);
                    if (File.Exists(indexFilePath)) {
                        var indexModel = JsonUtil.ToObject<IndexFileModel>(File.ReadAllText(indexFilePath));
                        // Replaces any earlier iCloudLocal list in the index rather than appending
                        // to it.
                        indexModel.iCloudLocal = jsonPaths;
                        File.WriteAllText(indexFilePath, JsonUtil.ToJson(indexModel));
                        break;
                    }
                }
            });
        }
	}
}
