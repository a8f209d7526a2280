/*
 * Caches scanned recovery data as JSON rows in SQLite files under a DataBases folder: one
 * AttachmentCacheSqliteHelper per DataCacheType value, plus two files for data-type item lists.
 * The Add methods serialize each item into an AttachmentCache row tagged with a TypeName. The Get
 * methods read all rows of a type back, group or filter them by TypeName, and deserialize them
 * into view models. TypeName lets several lists share one file; for example, each WeChat chat's
 * messages are stored under its UniqueIdentifyCode. Close, also called from the finalizer, closes
 * every file; after it, per-type reads return empty lists and per-type writes do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using log4net;

namespace ICloudRecovery.Module.Helper
{
    public class DataCacheHelper
    {
        log4net.ILog logger = LogManager.GetLogger("DataCacheHelper");

        /// <summary>
        /// Holds one cache per DataCacheType, filled in the constructor; it is looked up with
        /// TryGetValue, so a type missing from it reads as empty and is written as nothing.
        /// </summary>
        private ConcurrentDictionary<DataCacheType, AttachmentCacheSqliteHelper> _attachmentCache = new ConcurrentDictionary<DataCacheType, AttachmentCacheSqliteHelper>();

        /// <summary>
        /// Holds snapshots of the list saved by AddDataTypeItems; only the last row is read back.
        /// </summary>
        private AttachmentCacheSqliteHelper _dataTypeItemsCache;

        /// <summary>
        /// Holds snapshots of the list saved by AddThreePartDataTypeItems, kept apart from the
        /// DataTypeItems file.
        /// </summary>
        private AttachmentCacheSqliteHelper _threePartDataTypeItems;

        public DataCacheHelper(string path)
        {
            try
            {
                // All database files live in a DataBases subfolder of path; CreateDirectory does
                // nothing if the folder already exists.
                path = Path.Combine(path, "DataBases");
                Directory.CreateDirectory(path);

                foreach (DataCacheType type in System.Enum.GetValues(typeof(DataCacheType)))
                {
                    // The file name is the enum member name, so a member AppPhoto gives
                    // AppPhoto.db.
                    _attachmentCache.TryAdd(type, new AttachmentCacheSqliteHelper(Path.Combine(path, $"{type}.db")));
                }

                _dataTypeItemsCache = new AttachmentCacheSqliteHelper(Path.Combine(path, "DataTypeItems.db"));
                _threePartDataTypeItems = new AttachmentCacheSqliteHelper(Path.Combine(path, "ThreePartDataTypeItems.db"));

            }
            catch (Exception e)
            {
                // Errors are only logged, so a constructor that fails partway leaves the caches it
                // had not yet created unset.
                logger.Error("DataCacheHelper c_tor ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs Close when the object is collected, so the files are closed even when Close is
        /// never called directly.
        /// </summary>
        ~DataCacheHelper()
        {
            logger.Info("释放缓存");
            Close();
        }

        #region 底层插入、读取、遍历操作
        /// <summary>
        /// Writes nothing if the type has no cache, as after Close has cleared the dictionary.
        /// </summary>
        private void Insert(DataCacheType type, List<AttachmentCache> items)
        {
            if (_attachmentCache.TryGetValue(type, out var sqliteHelper))
            {
                sqliteHelper.Insert(items);
            }
        }

        /// <summary>
        /// An unknown or closed type gives an empty list, never null.
        /// </summary>
        private List<AttachmentCache> ReadAll(DataCacheType type)
        {
            if (_attachmentCache.TryGetValue(type, out var sqliteHelper))
            {
                return sqliteHelper.ReadAll();
            }
            return new List<AttachmentCache>();
        }

        #endregion

        #region DataTypeItems缓存

        public void AddDataTypeItems(List<DataModel> data)
        {
            // Each call adds a new row, and GetDataTypeItems reads the last row, so the latest
            // save is returned.
            _dataTypeItemsCache.Insert(new List<AttachmentCache>()
            {
                new AttachmentCache()
                {
                    Json = JsonUtil.ToJson(data)
                }
            });
        }

        /// <summary>
        /// Uses the same append-and-read-last scheme as AddDataTypeItems, in a separate file read
        /// by GetThreePartDataTypeItems.
        /// </summary>
        public void AddThreePartDataTypeItems(List<DataModel> data)
        {
            _threePartDataTypeItems.Insert(new List<AttachmentCache>()
            {
                new AttachmentCache()
                {
                    Json = JsonUtil.ToJson(data)
                }
            });
        }

        public List<DataModel> GetDataTypeItems()
        {
            var data = new List<DataModel>();
            // Only the most recent row counts; an empty cache or empty JSON yields an empty list
            // rather than null.
            var json = _dataTypeItemsCache.ReadAll().LastOrDefault()?.Json;
            if (!string.IsNullOrEmpty(json))
            {
                data = JsonUtil.ToObject<List<DataModel>>(json);
            }
            return data;
        }

        public List<DataModel> GetThreePartDataTypeItems()
        {
            var data = new List<DataModel>();
            // Follows the same rule as GetDataTypeItems: the last snapshot wins, and an empty
            // cache gives an empty list.
            var json = _threePartDataTypeItems.ReadAll().LastOrDefault()?.Json;
            if (!string.IsNullOrEmpty(json))
            {
                data = JsonUtil.ToObject<List<DataModel>>(json);
            }
            return data;
        }

        #endregion

        #region 照片、视频、音频、附件、应用数据的缓存

        /// <summary>
        /// 缓存照片
        /// </summary>
        /// <param name="photos"></param>
        public void AddAttachs(DataCacheType type, List<PhotoModel> photos)
        {
            if (photos == null) return;
            // Every photo row is tagged with the cache type name, so all rows written by this
            // overload share one TypeName.
            var typeName = type.ToString();
            var list = new List<AttachmentCache>();

            foreach (var photo in photos)
            {
                list.Add(new AttachmentCache()
                {
                    TypeName = typeName,
                    Json = JsonUtil.ToJson(photo)
                });
            }

            Insert(type, list);
        }

        /// <summary>
        /// 缓存视频
        /// </summary>
        /// <param name="videos"></param>
        public void AddAttachs(DataCacheType type, List<VideoInfo> videos)
        {
            if (videos == null) return;
            // Uses the same tagging as the photo overload; GetVideos reads the rows back without
            // checking TypeName.
            var typeName = type.ToString();
            var list = new List<AttachmentCache>();
            foreach (var vdo in videos)
            {
                list.Add(new AttachmentCache()
                {
                    TypeName = typeName,
                    Json = JsonUtil.ToJson(vdo)
                });
            }
            
            Insert(type, list);
        }

        /// <summary>
        /// 缓存音频
        /// </summary>
        /// <param name="musics"></param>
        public void AddAttachs(DataCacheType type, List<MusicInfo> musics)
        {
            if (musics == null) return;
            // Music rows are tagged with the cache type name as well; GetMusics ignores the tag on
            // read.
            var typeName = type.ToString();
            var list = new List<AttachmentCache>();
            foreach (var music in musics)
            {
                list.Add(new AttachmentCache()
                {
                    TypeName = typeName,
                    Json = JsonUtil.ToJson(music)
                });
            }
            Insert(type, list);
        }

        /// <summary>
        /// 缓存附件
        /// </summary>
        /// <param name="attachments"></param>
        public void AddAttachs(DataCacheType type, List<AttachmentsModelVM> attachments)
        {
            if (attachments == null) return;
            var list = new List<AttachmentCache>();

            foreach (var attachment in attachments)
            {
                // Rows take their TypeName from the attachment's AttType, so
                // AttachmentsType.Photos becomes "Photos", the key GetAttachs switches on to pick
                // the item class.
                var typeName = attachment.AttType.ToString();
                // Only the items in ItemsFilter are saved; the AttachmentsModelVM wrapper is
                // rebuilt on read.
                foreach (var item in attachment.ItemsFilter)
                {
                    list.Add(new AttachmentCache()
                    {
                        TypeName = typeName,
                        Json = JsonUtil.ToJson(item)
                    });
                }
            }

            Insert(type, list);
        }

        /// <summary>
        /// 缓存应用数据
        /// </summary>
        /// <param name="appDatas"></param>
        public void AddAttachs(DataCacheType type, List<AppDataVM> appDatas)
        {
            if (appDatas == null) return;
            var list = new List<AttachmentCache>();
            foreach (var appData in appDatas)
            {
                // Each AppDataVM's TypeName tags its items, so GetAppDatas can regroup them into
                // one AppDataVM per TypeName.
                foreach (var item in appData.ItemsFilter)
                {
                    list.Add(new AttachmentCache()
                    {
                        TypeName = appData.TypeName,
                        Json = JsonUtil.ToJson(item)
                    });
                }
            }
            Insert(type, list);
        }

        /// <summary>
        /// 获取照片Items
        /// </summary>
        /// <returns></returns>
        public List<PhotoModel> GetPhotos(DataCacheType type)
        {
            // Deserializes every row in the type's file, regardless of TypeName.
            return ReadAll(type).Select(x => JsonUtil.ToObject<PhotoModel>(x.Json)).ToList();
        }
        /// <summary>
        /// 获取视频Items
        /// </summary>
        /// <returns></returns>
        public List<VideoInfo> GetVideos(DataCacheType type)
        {
            return ReadAll(type).Select(x => JsonUtil.ToObject<VideoInfo>(x.Json)).ToList();
        }

        /// <summary>
        /// 获取音频Items
        /// </summary>
        /// <returns></returns>
        public List<MusicInfo> GetMusics(DataCacheType type)
        {
            return ReadAll(type).Select(x => JsonUtil.ToObject<MusicInfo>(x.Json)).ToList();
        }


        /// <summary>
        /// 获取附件Items
        /// </summary>
        /// <returns></returns>
        public List<AttachmentsModelVM> GetAttachs(DataCacheType type)
        {
            List<AttachmentsModelVM> attachs = new List<AttachmentsModelVM>();
            // Groups rows by TypeName and rebuilds one AttachmentsModelVM per group, in the order
            // in which the groups first appear in the file.
            var groups = ReadAll(type).GroupBy(x => x.TypeName);

            foreach (var group in groups)
            {
                var att = new AttachmentsModelVM();
                att.TypeName = group.Key;
                // A TypeName outside the five cases still yields an AttachmentsModelVM with that
                // name, the default AttType and no items.
                switch (group.Key)
                {
                    case "Photos":
                        att.AttType = AttachmentsType.Photos;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachPhotoModel>(item.Json));
                        }
                        break;
                    case "Videos":
                        att.AttType = AttachmentsType.Videos;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachVideoModel>(item.Json));
                        }
                        break;
                    case "Audios":
                        att.AttType = AttachmentsType.Audios;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachAudioModel>(item.Json));
                        }
                        break;
                    case "Documents":
                        att.AttType = AttachmentsType.Documents;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachDocumentModel>(item.Json));
                        }
                        break;
                    case "Others":
                        att.AttType = AttachmentsType.Others;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachOtherDocModel>(item.Json));
                        }
                        break;
                }
                attachs.Add(att);
            }
            return attachs;
        }

        /// <summary>
        /// 获取应用数据Items
        /// </summary>
        /// <returns></returns>
        public List<AppDataVM> GetAppDatas(DataCacheType type)
        {
            List<AppDataVM> datas = new List<AppDataVM>();
            var groups = ReadAll(type).GroupBy(x => x.TypeName);

            foreach (var group in groups)
            {
                var att = new AppDataVM();
                att.TypeName = group.Key;
                // Unlike GetAttachs, this switches on the cache type rather than the group key:
                // the cache type picks the item class and each group keeps its own TypeName. For
                // example, two apps cached under AppPhoto give two AppDataVMs of AttachPhotoModel
                // items. Any other cache type gives groups with no items.
                switch (type)
                {
                    case DataCacheType.AppPhoto:
                        att.AttType = AttachmentsType.Photos;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachPhotoModel>(item.Json));
                        }
                        break;
                    case DataCacheType.AppVideo:
                        att.AttType = AttachmentsType.Videos;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachVideoModel>(item.Json));
                        }
                        break;
                    case DataCacheType.AppAudio:
                        att.AttType = AttachmentsType.Audios;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachAudioModel>(item.Json));
                        }
                        break;
                    case DataCacheType.AppDocument:
                        att.AttType = AttachmentsType.Documents;
                        foreach (var item in group)
                        {
                            att.ItemsFilter.Add(JsonUtil.ToObject<AttachDocumentModel>(item.Json));
                        }
                        break;
                }
                datas.Add(att);
            }
            return datas;
        }

        #endregion

        #region 短信，通话记录，通讯录，微信聊天记录， 微信联系人，备忘录的缓存

        /// <summary>
        /// 缓存指定类型的Items
        /// </summary>
        /// <param name="chats"></param>
        public void AddChats<T>(DataCacheType type, List<T> chats, string typeName = null)
        {
            if (chats == null) return;
            // Without a typeName the rows are tagged with the cache type name, which matches what
            // GetChats uses by default.
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = type.ToString();
            }
            var list = new List<AttachmentCache>();
            foreach (var chat in chats)
            {
                list.Add(new AttachmentCache()
                {
                    TypeName = typeName,
                    Json = JsonUtil.ToJson(chat)
                });
            }
            Insert(type, list);
        }

        /// <summary>
        /// 获取指定类型的Items
        /// </summary>
        /// <returns></returns>
        public List<T> GetChats<T>(DataCacheType type, string typeName = null)
        {
            // The same default applies as in AddChats<T>; rows with any other TypeName are
            // skipped, which is how one file holds several separate lists.
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = type.ToString();
            }
            List<T> items = new List<T>();

            var attachs = ReadAll(type);
            foreach (var attach in attachs)
            {
                if (attach.TypeName == typeName)
                {
                    try
                    {
                        // A row that fails to deserialize is logged and skipped, so the remaining
                        // rows are still returned.
                        items.Add(JsonUtil.ToObject<T>(attach.Json));
                    }
                    catch (Exception e)
                    {
                        logger.Error($"GetChats Ex: {type.ToString()}, {typeName}, " + e.ToString());
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// 缓存微信聊天记录Items
        /// </summary>
        /// <param name="chats"></param>
        /// <param name="nums"></param>
        public void AddChats(DataCacheType type, List<ChatListVM> chats, List<NumberFilterModel> nums)
        {
            foreach (var chat in chats)
            {
                // Each chat's messages go under its UniqueIdentifyCode; a chat whose code is null
                // or empty falls back to the cache type name.
                AddChats(type, chat.FilterItems, chat.UniqueIdentifyCode);
            }

            // Builds copies of the chats that carry only name, account, code and deleted flag,
            // without their messages.
            List<ChatListVM> chatList = new List<ChatListVM>();
            foreach (var chat in chats)
            {
                chatList.Add(new ChatListVM()
                {
                    WeChatName = chat.WeChatName,
                    WeChatAccount = chat.WeChatAccount,
                    UniqueIdentifyCode = chat.UniqueIdentifyCode,
                    IsDeleted = chat.IsDeleted
                });
            }
            // The account list and the number filters are stored under the fixed tags
            // "AccountFileterList" and "NumberFiltersItems", so reading them back with GetChats
            // needs those exact strings.
            AddChats(type, chatList, "AccountFileterList");
            // A null nums list is skipped by the generic AddChats.
            AddChats(type, nums, "NumberFiltersItems");
        }

        #endregion




        /// <summary>
        /// Closes both snapshot caches and every per-type cache, then empties the dictionary so
        /// later per-type calls no longer reach the closed helpers.
        /// </summary>
        public void Close()
        {
            _dataTypeItemsCache?.Close();
            _threePartDataTypeItems?.Close();
            foreach (var item in _attachmentCache)
            {
                item.Value.Close();
            }
            _attachmentCache.Clear();
        }


    }
}
