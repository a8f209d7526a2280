/*
 * Turns each media record reported by a backup scan into list entries for the attachments screen.
 * The handler can be raised off the UI thread. It probes audio durations first, then blocks on a
 * synchronous dispatcher call that does all collection work on the UI thread. Inside, the app kind
 * picks a branch. App photo, video, audio and document records go into sub-groups named after
 * their type string, while message, note, calendar, reminder, calculator, call-recording and
 * third-party chat attachments go into per-kind buckets chosen by media_type. Each branch raises a
 * counter field on this class, copies it into the matching category entry on DataManageVM when
 * that entry exists, and recomputes the folder and main checkboxes in that order; Instagram
 * records are also written to a SQLite record store.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using DeviceProcessor.Enums;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Service.Core;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using TS.Foundation;
using TS.Foundation.Message.iTunesDecrypt;
using TS.MvvmLight.Command;
using UltDataLibs;
using UltDataLibs.DataAnalysis;
using static AppService.Component.Components;
using Interlayers = DeviceProcessor.Enums.Interlayers;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
	public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
	{
        #region 解析备份中的文件

        /// <summary>
        /// Handles one extracted media file from the backup and files it under its app or
        /// attachment group. mediaType selects the group and data.media_type selects the bucket
        /// inside it. UI-bound collections and the category counters are updated only inside the
        /// dispatcher callback below.
        /// </summary>
        public void Wrap_eventAnalysisMedia(object sender, StructMediaData data, System.Enum mediaType)
        {
            // The media_type value 1 is the audio kind, matching the audio branches below. This
            // duration probe reads the file before the dispatcher call, so the file work is not
            // done on the UI thread.
            if (Equals(1, data.media_type))
            {
                AnalysisUtil.GetDuration(data.backup_path);
            }

            // Invoke is synchronous, so the calling thread waits until the item is listed.
            // Collections bound to WPF views must be changed on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                // Any exception is logged with the full item and then rethrown. Invoke carries it
                // back to the thread that raised the event.
                try
                {
                    // An enum value without a case here is neither counted nor listed.
                    switch ((EnumMediaApp)mediaType)
                    {
                        // App照片
                        case EnumMediaApp.APP_PHOTO:
                            // The counter grows for every APP_PHOTO event, but only media_type 0
                            // items are listed below. The displayed count can therefore exceed the
                            // listed items.
                            countAppPhoto++;
                            // Under APP_PHOTO only media_type 0 is treated as a photo. A record of
                            // another kind reaching this branch raises countAppPhoto but skips the
                            // whole block, including the TypeDataCount write and the main checkbox
                            // refresh. The shown count therefore catches up only when the next
                            // media_type 0 record arrives.
                            if (data.media_type == 0)
                            {
                                // The AppPhoto group in AttachmentsVM.AppDataItems must already
                                // exist before photo records arrive. The lookup result is used
                                // without a null check, so a missing group throws on the next
                                // line. The catch then logs the record and rethrows to the thread
                                // that raised the event.
                                var appItem = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);
                                // Declared outside the branches so both the create path and the
                                // reuse path can assign it. Only the reuse path reads IsChecked
                                // afterwards.
                                AppDataVM appType = null;
                                // The sub-group name is the last dot-separated segment of
                                // data.type. For example, "com.example.app" gives "app", and a
                                // value with no dot is used whole.
                                var length = data.type.Split('.').Length - 1;
                                // data.type must not be null, or Split throws inside the try. A
                                // value ending in a dot, such as "com.example.", gives an empty
                                // last segment, so all such records share one sub-group whose
                                // TypeName is the empty string.
                                var typeName = data.type.Split('.')[length];
                                // Sub-groups are keyed by exact, case-sensitive TypeName. The
                                // first item with a new name creates the group.
                                if (!appItem.AppTypes.Any(x => x.TypeName.Equals(typeName)))
                                {
                                    // A new sub-group is created only for the first record whose
                                    // name has no match. No UpdateFolderCheckStatus call follows,
                                    // unlike the attachment buckets below, so the group's own
                                    // checkbox is left as the constructor set it and only the main
                                    // checkbox is recomputed.
                                    appType = new AppDataVM();
                                    appType.TypeName = typeName;
                                    // AttType ties the sub-group to the photo kind. The video,
                                    // audio and document branches set Videos, Audios and Documents
                                    // at the same spot and otherwise build their groups the same
                                    // way.
                                    appType.AttType = AttachmentsType.Photos;
                                    // One model instance goes into both Items and ItemsFilter, so
                                    // a state change on that model is visible through either list.
                                    var photo = new AttachPhotoModel(data);
                                    appType.Items.Add(photo);
                                    // The group receives its first item before it is attached to
                                    // AppTypes and FilterList, so it never appears empty in either
                                    // list.
                                    appType.ItemsFilter.Add(photo);
                                    // A new group goes into both AppTypes and FilterList so the
                                    // filtered view shows it without a refilter.
                                    appItem.AppTypes.Add(appType);
                                    // Each item is added to both Items and ItemsFilter for the
                                    // same reason.
                                    appItem.FilterList.Add(appType);
                                }
                                else
                                {
                                    // Any has just confirmed a group with this exact name, and
                                    // nothing else changes AppTypes between the two calls on the
                                    // dispatcher thread, so this lookup cannot return null.
                                    appType = appItem.AppTypes.FirstOrDefault(x => x.TypeName.Equals(typeName));
                                    var photo = new AttachPhotoModel(data);
                                    // On the reuse path the new item is appended at the end of
                                    // both lists, so items inside a sub-group keep the order in
                                    // which the scan reported them.
                                    appType.Items.Add(photo);
                                    appType.ItemsFilter.Add(photo);
                                    // The new item arrives unselected, so a fully checked group
                                    // becomes indeterminate (null in the tri-state checkbox)
                                    // rather than staying checked.
                                    if (appType.IsChecked == true)
                                        appType.IsChecked = null;
                                }
                                // The top-level counter is written only when the category entry
                                // exists.
                                var aitem = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppPhotos);
                                // The count goes to the list reached through
                                // DataManageVM.Instance, not to this class's own
                                // ThreePartDataTypeItems property. The whole counter is assigned,
                                // not added to. For example, events with kinds 0, 1, 0, 1, 0 list
                                // three photos, yet on the fifth event the entry shows 5. A
                                // missing entry skips only the count, and UpdateMainCheckStatus
                                // still runs.
                                if (aitem != null)
                                    aitem.TypeDataCount = countAppPhoto;
                                // The main checkbox is recomputed after the count and the children
                                // have changed, so it reflects the new item.
                                UpdateMainCheckStatus(DataManageType.AppPhotos);
                            }
                            // Leaving the case here ends handling of the record. For a non-zero
                            // kind under APP_PHOTO nothing beyond the counter has changed.
                            break;
                        // App视频
                        case EnumMediaApp.APP_VIDEO:
                            // The counter grows for every APP_VIDEO event, while only media_type 2
                            // items are listed.
                            countAppVideo++;
                            // The media_type codes in the app branches match the attachment
                            // buckets further down: 0 photo, 1 audio, 2 video, 3 document. A
                            // record under APP_VIDEO with any other code only raises
                            // countAppVideo.
                            if (data.media_type == 2)
                            {
                                // As with photos, the AppVideo group must be present in
                                // AppDataItems before the first video record, because appItem is
                                // dereferenced without a null check.
                                var appItem = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);
                                AppDataVM appType = null;
                                // The sub-group name is the last dot segment of data.type, as in
                                // the photo branch.
                                var length = data.type.Split('.').Length - 1;
                                // The same last-segment rule applies. String.Equals is an ordinal,
                                // case-sensitive match, so "Video" and "video" become two separate
                                // sub-groups.
                                var typeName = data.type.Split('.')[length];
                                if (!appItem.AppTypes.Any(x => x.TypeName.Equals(typeName)))
                                {
                                    // A new video sub-group starts with its first item already
                                    // inside and is added to both AppTypes and FilterList. No
                                    // folder-level check refresh runs for it.
                                    appType = new AppDataVM();
                                    appType.TypeName = typeName;
                                    // Videos is the only AttType this branch uses. A video group
                                    // never holds another kind of model, because this branch is
                                    // reached only for media_type 2.
                                    appType.AttType = AttachmentsType.Videos;
                                    var video = new AttachVideoModel(data);
                                    appType.Items.Add(video);
                                    appType.ItemsFilter.Add(video);
                                    appItem.AppTypes.Add(appType);
                                    appItem.FilterList.Add(appType);
                                }
                                else
                                {
                                    // Reuse path for an existing video sub-group. The Any check
                                    // above guarantees this lookup finds the group.
                                    appType = appItem.AppTypes.FirstOrDefault(x => x.TypeName.Equals(typeName));
                                    var photo = new AttachVideoModel(data);
                                    appType.Items.Add(photo);
                                    appType.ItemsFilter.Add(photo);
                                    // A new unselected item turns a fully checked group
                                    // indeterminate.
                                    if (appType.IsChecked == true)
                                        appType.IsChecked = null;
                                }
                                // The video total goes to the AppVideos entry. As in the photo
                                // branch, the write happens only for media_type 2 records, so
                                // other kinds under APP_VIDEO leave the shown count stale until
                                // the next listed video.
                                var aitem = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppVideos);
                                if (aitem != null)
                                    aitem.TypeDataCount = countAppVideo;
                                UpdateMainCheckStatus(DataManageType.AppVideos);
                            }
                            // A video record with another kind falls through to here with only
                            // countAppVideo raised.
                            break;
                        // App音频
                        case EnumMediaApp.APP_AUDIO:
                            // The counter grows for every APP_AUDIO event, while only media_type 1
                            // items are listed.
                            countAppAudio++;
                            // Audio is media_type 1, the same code that triggers the duration
                            // probe before the dispatcher call. Every listed app audio file has
                            // therefore been probed on the calling thread before it reaches this
                            // list.
                            if (data.media_type == 1)
                            {
                                // Looks up the AppAudio group. If it is absent, the next access
                                // throws and the catch at the bottom logs and rethrows.
                                var appItem = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);
                                AppDataVM appType = null;
                                // The sub-group name is the last dot segment of data.type.
                                var length = data.type.Split('.').Length - 1;
                                var typeName = data.type.Split('.')[length];
                                // Sub-group lookup by exact TypeName. The first audio record for a
                                // name creates the group, and later ones append to it.
                                if (!appItem.AppTypes.Any(x => x.TypeName.Equals(typeName)))
                                {
                                    appType = new AppDataVM();
                                    appType.TypeName = typeName;
                                    // Audios marks the group kind. Apart from the model class, the
                                    // AppAudio group, the AppAudios entry and countAppAudio, this
                                    // branch matches the photo branch.
                                    appType.AttType = AttachmentsType.Audios;
                                    var audio = new AttachAudioModel(data);
                                    appType.Items.Add(audio);
                                    appType.ItemsFilter.Add(audio);
                                    appItem.AppTypes.Add(appType);
                                    // The new group is appended to FilterList as well as AppTypes,
                                    // so it shows in the filtered list at once.
                                    appItem.FilterList.Add(appType);

                                }
                                else
                                {
                                    // Reuse path: the group for this name already exists, so
                                    // FirstOrDefault returns it.
                                    appType = appItem.AppTypes.FirstOrDefault(x => x.TypeName.Equals(typeName));
                                    var photo = new AttachAudioModel(data);
                                    appType.Items.Add(photo);
                                    appType.ItemsFilter.Add(photo);
                                    // A new unselected item turns a fully checked group
                                    // indeterminate.
                                    if (appType.IsChecked == true)
                                        appType.IsChecked = null;
                                }
                                // Because the counter is assigned rather than added to, an
                                // AppAudios entry that was missing on earlier events shows the
                                // full total as soon as it can be found.
                                var aitem = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppAudios);
                                if (aitem != null)
                                    aitem.TypeDataCount = countAppAudio;
                                // Runs once per listed audio record. With many records, the main
                                // checkbox is recomputed for each one on the UI thread while the
                                // scanning thread waits in Invoke.
                                UpdateMainCheckStatus(DataManageType.AppAudios);
                            }
                            break;
                        // App文档
                        case EnumMediaApp.APP_DOCUMENT:
                            // The counter grows for every APP_DOCUMENT event, while only
                            // media_type 3 items are listed.
                            countAppDocument++;
                            // media_type 3 is the document code. Under APP_DOCUMENT other codes
                            // only raise countAppDocument.
                            if (data.media_type == 3)
                            {
                                // Looks up the AppDocument group, which must already exist for the
                                // same reason as the other app groups.
                                var appItem = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);
                                AppDataVM appType = null;
                                // The sub-group name is the last dot segment of data.type.
                                var length = data.type.Split('.').Length - 1;
                                // The last dot segment of data.type names the sub-group. A type
                                // with a single segment is used unchanged.
                                var typeName = data.type.Split('.')[length];
                                // Ordinal, case-sensitive name match. Documents from types that
                                // differ only in letter case go into separate sub-groups.
                                if (!appItem.AppTypes.Any(x => x.TypeName.Equals(typeName)))
                                {
                                    appType = new AppDataVM();
                                    appType.TypeName = typeName;
                                    // Documents marks this group's kind. The document model is
                                    // built from the raw record like the other models.
                                    appType.AttType = AttachmentsType.Documents;
                                    var doc = new AttachDocumentModel(data);
                                    appType.Items.Add(doc);
                                    appType.ItemsFilter.Add(doc);
                                    appItem.AppTypes.Add(appType);
                                    appItem.FilterList.Add(appType);
                                }
                                else
                                {
                                    // Existing document sub-group: the new item is appended after
                                    // the earlier ones.
                                    appType = appItem.AppTypes.FirstOrDefault(x => x.TypeName.Equals(typeName));
                                    var photo = new AttachDocumentModel(data);
                                    appType.Items.Add(photo);
                                    appType.ItemsFilter.Add(photo);
                                    // A new unselected item turns a fully checked group
                                    // indeterminate.
                                    if (appType.IsChecked == true)
                                        appType.IsChecked = null;
                                }
                                // The AppDocuments entry receives the full counter value, which
                                // includes document events of other kinds that were not listed.
                                var aitem = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppDocuments);
                                if (aitem != null)
                                    aitem.TypeDataCount = countAppDocument;
                                // The main document checkbox is recomputed once per listed
                                // document, after the tri-state change on the sub-group.
                                UpdateMainCheckStatus(DataManageType.AppDocuments);
                            }
                            // End of the app-group branches. The attachment branches below group
                            // by media_type instead of by data.type.
                            break;
                        // Viber附件
                        case EnumMediaApp.VIBER_ATTACHMENT:
                            // Attachment groups count every event, whatever its media_type.
                            countAttViber++;
                            // Bucket choice: 0 is photos, 1 audio, 2 video, 3 documents, and any
                            // other value goes to Others. Each bucket is created on its first
                            // item, so buckets appear in the order their kinds first arrive.
                            switch (data.media_type)
                            {
                                // Viber media_type 0 becomes a photo item in the Viber Photos
                                // bucket.
                                case 0:
                                    // p is assigned on both paths below, so it is never null when
                                    // items are added.
                                    AttachmentsModelVM p = null;
                                    // The model is created before the bucket is found or made, so
                                    // it exists even when a new bucket has to be built.
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    // At most one bucket per AttType exists in the list, because
                                    // one is created only when none matches.
                                    if (AttachmentsVM.Instance.ViberAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.ViberAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // First Viber photo: the bucket is built with a localized
                                        // title and a pack URI icon from this module's theme
                                        // images, then appended to ViberAttachItems.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.ViberAttachItems.Add(p);
                                    }
                                    // The same model object goes into Items and ItemsFilter, so
                                    // both lists always hold the same photo instances.
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    // The folder checkbox is recomputed after the item is in both
                                    // Items and ItemsFilter, so the state reflects the new child.
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 is the audio kind. Viber audio records were also probed
                                // for duration before the dispatcher call, as that probe keys only
                                // on media_type.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    // Any and FirstOrDefault use the same predicate, so the second
                                    // call scans ViberAttachItems again but cannot miss.
                                    if (AttachmentsVM.Instance.ViberAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.ViberAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // The audio bucket differs from the photo bucket only in
                                        // the resource key, AttType and icon file.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.ViberAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    // Each case refreshes only the bucket it touched. The other
                                    // Viber buckets keep their current check state.
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 is the video kind. Its bucket is created on the first
                                // Viber video record.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.ViberAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.ViberAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // The Viber Videos bucket, titled from
                                        // ICR_ListView_Document_Videos, with the video icon.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.ViberAttachItems.Add(v);
                                    }
                                    // Adding to both lists comes before the folder refresh, so the
                                    // recomputed state counts this video.
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 goes to a Documents bucket whose title comes from the
                                // resource key ICR_ListView_Document_Phone.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.ViberAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.ViberAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Created only when no Documents bucket exists yet in
                                        // ViberAttachItems, so at most one is ever added.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.ViberAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Unknown media_type values still land somewhere; they are never
                                // dropped.
                                default:
                                    // AttachOtherDocModel is used only for the catch-all bucket.
                                    // Every code outside 0 to 3 lands here.
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.ViberAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.ViberAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // The Others bucket is created on the first unrecognised
                                        // Viber record and reused for all later ones.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.ViberAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The app attachment totals live in ThreePartDataTypeItems. The
                            // system-app attachments further down use DataTypeItems instead.
                            var item = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.ViberAttachment);
                            // Outer case sections share one scope in C#, so each category's lookup
                            // variable has its own name (item, lineAttachmentType and so on).
                            // Reusing a name in another section would not compile.
                            if (item != null)
                                item.TypeDataCount = countAttViber;
                            // The main checkbox is refreshed once per event, after the
                            // bucket-level update.
                            UpdateMainCheckStatus(DataManageType.ViberAttachment);
                            // Viber handling ends after the category-level refresh. Every Viber
                            // record reaches this point with one bucket updated.
                            break;
                        // Line附件
                        case EnumMediaApp.LINE_ATTACHMENT:
                            // Same bucket rules as the Viber group, applied to LineAttachItems.
                            countAttLine++;
                            // Line records only touch LineAttachItems. Each app keeps its own
                            // bucket list, so the same media_type creates a Photos bucket
                            // separately in every app that reports one.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a Line photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    // Searches only LineAttachItems. A Photos bucket in another
                                    // app's list is never reused here.
                                    if (AttachmentsVM.Instance.LineAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.LineAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Buckets are made lazily, so a Line scan that reports
                                        // only audio ends up with a single Audios bucket.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.LineAttachItems.Add(p);
                                    }
                                    // Photo model into both lists, followed by the bucket refresh
                                    // on the next line.
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a Line audio item in the Audios bucket.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.LineAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.LineAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Line Audios bucket: localized title plus the audio icon,
                                        // appended on first use.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.LineAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a Line video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.LineAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.LineAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.LineAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    // Bucket check state is recalculated right after the append,
                                    // while the LineAttachment main checkbox waits until the inner
                                    // switch has finished.
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a Line document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.LineAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.LineAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Line Documents bucket, titled from the same
                                        // ICR_ListView_Document_Phone key as the other apps.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.LineAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Codes outside 0 to 3 are kept as other documents rather than
                                // dropped.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.LineAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.LineAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Line Others bucket, appended the first time an
                                        // unrecognised code arrives.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.LineAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The Line total is written only when its category entry exists.
                            var lineAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.LineAttachment);

                            // With no LineAttachment entry in DataManageVM the count is not shown,
                            // yet the item is already in its bucket and the checkbox refresh below
                            // still runs.
                            if (lineAttachmentType != null)
                                lineAttachmentType.TypeDataCount = countAttLine;
                            // The LineAttachment main checkbox is recomputed after each Line
                            // record.
                            UpdateMainCheckStatus(DataManageType.LineAttachment);
                            break;
                        // Whatsapp附件
                        case EnumMediaApp.WHATSAPP_ATTACHMENT:
                            // Same bucket rules as the Viber group, applied to
                            // WhatsAppAttachItems.
                            countAttWhatsApp++;
                            // Only media_type picks the WhatsApp bucket. data.type is not read in
                            // the attachment branches.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a WhatsApp photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.WhatsAppAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.WhatsAppAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // The first WhatsApp photo creates the Photos bucket, and
                                        // every later photo reuses it.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.WhatsAppAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    // The refresh covers only the Photos bucket of
                                    // WhatsAppAttachItems.
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a WhatsApp audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.WhatsAppAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.WhatsAppAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // WhatsApp Audios bucket with the audio icon, added on
                                        // first use.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.WhatsAppAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a WhatsApp video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.WhatsAppAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.WhatsAppAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // WhatsApp Videos bucket, created lazily.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.WhatsAppAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a WhatsApp document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.WhatsAppAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.WhatsAppAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // WhatsApp Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.WhatsAppAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Any other code lands in the WhatsApp Others bucket.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.WhatsAppAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.WhatsAppAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // WhatsApp Others bucket, created on the first
                                        // unrecognised code.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.WhatsAppAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The total is looked up by SwitchType in the third-party list.
                            // FirstOrDefault takes the first match, so with duplicate entries only
                            // the first is updated.
                            var whatsAppAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsAppAttachment);
                            if (whatsAppAttachmentType != null)
                                whatsAppAttachmentType.TypeDataCount = countAttWhatsApp;
                            // Example: WhatsApp records with codes 0, 0 and 5 leave Photos with
                            // two items and Others with one, and the entry shows 3.
                            UpdateMainCheckStatus(DataManageType.WhatsAppAttachment);
                            break;
                        // KakaoTalk附件
                        case EnumMediaApp.KAKAOTALK_ATTACHMENT:
                            // Same bucket rules as the Viber group, applied to
                            // KakaoTalkAttachItems.
                            countAttKakaoTalk++;
                            // KakaoTalk records fill KakaoTalkAttachItems, using the same
                            // media_type codes as the other chat apps.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a KakaoTalk photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.KakaoTalkAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.KakaoTalkAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // KakaoTalk Photos bucket, appended on the first KakaoTalk
                                        // photo.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.KakaoTalkAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    // Folder-level refresh for the KakaoTalk Photos bucket after
                                    // the photo is in both lists.
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a KakaoTalk audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.KakaoTalkAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.KakaoTalkAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // KakaoTalk Audios bucket, built with the shared audio
                                        // title and icon.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.KakaoTalkAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a KakaoTalk video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.KakaoTalkAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.KakaoTalkAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // KakaoTalk Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.KakaoTalkAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a KakaoTalk document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.KakaoTalkAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.KakaoTalkAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // KakaoTalk Documents bucket with the document icon.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.KakaoTalkAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Unrecognised codes still yield a listed KakaoTalk item.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.KakaoTalkAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.KakaoTalkAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // KakaoTalk Others bucket, created on the first
                                        // unrecognised code.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.KakaoTalkAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }

                            // The KakaoTalkAttachment entry sits in DataManageVM's third-party
                            // list with the other chat-app totals.
                            var kakaoTalkAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalkAttachment);

                            // If the entry is absent, countAttKakaoTalk still holds the total and
                            // a later event writes it once the entry is present.
                            if (kakaoTalkAttachmentType != null)
                                kakaoTalkAttachmentType.TypeDataCount = countAttKakaoTalk;
                            // The KakaoTalk main checkbox is refreshed once per record, after the
                            // bucket refresh.
                            UpdateMainCheckStatus(DataManageType.KakaoTalkAttachment);
                            break;

                        // Instagram附件
                        case EnumMediaApp.INSTAGRAM_ATTACHMENT:
                            // Instagram items are also recorded in a SQLite store keyed by
                            // backup_path, before the UI model is built.
                            countAttInstagram++;
                            // Unlike the other chat apps, every Instagram record is written to
                            // InsFileRecordSqliteHelper before its model is built, whatever its
                            // media_type.
                            switch (data.media_type)
                            {
                                // Code 0 is an Instagram photo. This is the only kind that reads
                                // its stored record back.
                                case 0:
                                    // The record must be inserted before the FirstOrDefault lookup
                                    // below, which reads it back by the same path.
                                    InsFileRecordSqliteHelper.Instance.Insert(data.backup_path, Interlayers.MediaType.Image);
                                    // _insImageNum counts Instagram photos only, while
                                    // countAttInstagram counts every Instagram record. The two
                                    // differ whenever other kinds arrive.
                                    _insImageNum++;
                                    AttachmentsModelVM p = null;
                                    // The photo model is created after the insert, so the
                                    // read-back below can enrich it.
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    // The photo's own file serves as its thumbnail source.
                                    i.ImgSource = data.backup_path;
                                    // Read back by backup_path. Insert runs first in this case, so
                                    // the lookup can find the row just written.
                                    var info = InsFileRecordSqliteHelper.Instance.FirstOrDefault(data.backup_path);

                                    // Info is attached only to photo items. Audio, video and
                                    // document items from Instagram are left without it.
                                    i.Info = info;
                                    // If the lookup finds no record, Info is null and FileName
                                    // becomes null rather than throwing.
                                    i.FileName = i.Info?.FileName;
                                    if (AttachmentsVM.Instance.InstagramAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.InstagramAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Instagram Photos bucket, built with the same title key
                                        // and icon as the other apps' photo buckets.
                                        p = new AttachmentsModelVM
                                        {
                                            TypeName = LanSer.GetString("ICR_ListView_Document_Photos"),
                                            AttType = AttachmentsType.Photos,
                                            ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png"
                                        };
                                        AttachmentsVM.Instance.InstagramAttachItems.Add(p);
                                    }
                                    // The photo goes into Items first and then ItemsFilter. Both
                                    // happen before the bucket's check state is recomputed.
                                    p.Items.Add(i);

                                    p.ItemsFilter.Add(i);

                                    // The bucket refresh sees the enriched photo, since ImgSource,
                                    // Info and FileName were set before the item was added.
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 is Instagram audio. It is stored as MediaType.Audio and
                                // added without a read-back.
                                case 1:
                                    // Audio items are recorded but carry no Info lookup, unlike
                                    // photos.
                                    InsFileRecordSqliteHelper.Instance.Insert(data.backup_path, Interlayers.MediaType.Audio);
                                    // _insAudioNum counts Instagram audio records separately from
                                    // the overall Instagram counter.
                                    _insAudioNum++;
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.InstagramAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.InstagramAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Instagram Audios bucket, created on the first audio
                                        // record.
                                        a = new AttachmentsModelVM
                                        {
                                            TypeName = LanSer.GetString("ICR_ListView_Document_Audios"),
                                            AttType = AttachmentsType.Audios,
                                            ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png"
                                        };
                                        AttachmentsVM.Instance.InstagramAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 is Instagram video.
                                case 2:
                                    // Videos are stored under MediaType.Video, keyed by the same
                                    // backup_path the model is built from.
                                    InsFileRecordSqliteHelper.Instance.Insert(data.backup_path, Interlayers.MediaType.Video);
                                    // _insVideoNum counts Instagram videos. No per-kind counter
                                    // exists for documents or others.
                                    _insVideoNum++;
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.InstagramAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.InstagramAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // Instagram Videos bucket, created lazily.
                                        v = new AttachmentsModelVM
                                        {
                                            TypeName = LanSer.GetString("ICR_ListView_Document_Videos"),
                                            AttType = AttachmentsType.Videos,
                                            ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png"
                                        };
                                        AttachmentsVM.Instance.InstagramAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                case 3:
                                    // Documents are recorded under Document and have no
                                    // per-kind counter. Only image, audio and video counters
                                    // exist.
                                    InsFileRecordSqliteHelper.Instance.Insert(data.backup_path, Interlayers.MediaType.Document);
                                    // Document items receive no Info, unlike Instagram photos.
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.InstagramAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.InstagramAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Instagram Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM
                                        {
                                            TypeName = LanSer.GetString("ICR_ListView_Document_Phone"),
                                            AttType = AttachmentsType.Documents,
                                            ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png"
                                        };
                                        AttachmentsVM.Instance.InstagramAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                default:
                                    // Unrecognised kinds are also recorded as Document, yet
                                    // they are shown in the Others bucket.
                                    InsFileRecordSqliteHelper.Instance.Insert(data.backup_path, Interlayers.MediaType.Document);
                                    AttachmentsModelVM o = null;
                                    // The Others bucket holds AttachOtherDocModel items, though
                                    // the store records them as Document.
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.InstagramAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.InstagramAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Instagram Others bucket, created on the first
                                        // unrecognised code.
                                        o = new AttachmentsModelVM
                                        {
                                            TypeName = LanSer.GetString("ICR_ListView_Document_Others"),
                                            AttType = AttachmentsType.Others,
                                            ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png"
                                        };
                                        AttachmentsVM.Instance.InstagramAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The counter was raised before the insert, so a record whose insert
                            // or read-back throws is still counted even though it was never
                            // listed.
                            var instagramAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.InstagramAttachment);
                            if (instagramAttachmentType != null)
                                instagramAttachmentType.TypeDataCount = countAttInstagram;
                            // The InstagramAttachment main checkbox is refreshed after the store
                            // write and the bucket update.
                            UpdateMainCheckStatus(DataManageType.InstagramAttachment);
                            break;
                        // KIK 附件
                        case EnumMediaApp.KIK_ATTACHMENT:
                            // Same bucket rules as the Viber group, applied to KikAttachItems.
                            countAttKik++;
                            // Kik records fill KikAttachItems. No store write happens for them.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a Kik photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.KikAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.KikAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Kik Photos bucket, appended on the first Kik photo.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.KikAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a Kik audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.KikAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.KikAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Kik Audios bucket with the shared audio title and icon.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.KikAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a Kik video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.KikAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.KikAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // Kik Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.KikAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a Kik document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.KikAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.KikAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Kik Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.KikAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Unrecognised Kik codes go to Others.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.KikAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.KikAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Kik Others bucket, created on first use.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.KikAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The Kik total goes to the KikAttachment entry in the third-party
                            // list.
                            var kikAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KikAttachment);

                            if (kikAttachmentType != null)
                                kikAttachmentType.TypeDataCount = countAttKik;
                            // Runs even when no KikAttachment entry was found, so the checkbox
                            // refresh never depends on the count write.
                            UpdateMainCheckStatus(DataManageType.KikAttachment);
                            break;
                        // WeChat附件
                        case EnumMediaApp.WECHAT_ATTACHMENT:
                            // Same bucket rules as the Viber group, applied to WeChatAttachItems.
                            countAttWeChat++;
                            // WeChat records fill WeChatAttachItems using the shared media_type
                            // codes.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a WeChat photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.WeChatAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.WeChatAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // WeChat Photos bucket, appended on the first WeChat
                                        // photo.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.WeChatAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a WeChat audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.WeChatAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.WeChatAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // WeChat Audios bucket, created lazily.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.WeChatAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a WeChat video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.WeChatAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.WeChatAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // WeChat Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.WeChatAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a WeChat document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.WeChatAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.WeChatAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // WeChat Documents bucket with the document icon.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.WeChatAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Unrecognised WeChat codes go to Others.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.WeChatAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.WeChatAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // WeChat Others bucket, created on the first unrecognised
                                        // code.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.WeChatAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The WeChat total is written to the WeChatAttachment entry when
                            // DataManageVM lists one.
                            var weChatAttachmentType = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChatAttachment);

                            if (weChatAttachmentType != null)
                                weChatAttachmentType.TypeDataCount = countAttWeChat;
                            // The WeChat main checkbox is recomputed after each WeChat record.
                            UpdateMainCheckStatus(DataManageType.WeChatAttachment);
                            break;
                        // Message附件
                        case EnumMediaApp.MESSAGE_ATTACHMENT:
                            // Same bucket rules, applied to MessageAttachItems.
                            countAttSMS++;
                            // Message attachments use countAttSMS and MessageAttachItems. Their
                            // buckets follow the same codes as the chat apps.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a message photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.MessageAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.MessageAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Message Photos bucket, appended on the first photo
                                        // attachment.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.MessageAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a message audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.MessageAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.MessageAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Message Audios bucket, created lazily.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.MessageAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a message video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.MessageAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.MessageAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // Message Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.MessageAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a message document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.MessageAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.MessageAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Message Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.MessageAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Other codes become message attachments in the Others bucket.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.MessageAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.MessageAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Message Others bucket, created on first use.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.MessageAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // Message attachments are a built-in category, so their count is kept
                            // in DataTypeItems, not ThreePartDataTypeItems.
                            var messagesAttachmentType = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.MessagesAttachment);
                            // If no MessagesAttachment entry exists in DataTypeItems, the total is
                            // kept only in countAttSMS until an entry can be found.
                            if (messagesAttachmentType != null)
                                messagesAttachmentType.TypeDataCount = countAttSMS;
                            // The MessagesAttachment main checkbox is refreshed once per message
                            // record.
                            UpdateMainCheckStatus(DataManageType.MessagesAttachment);
                            break;
                        // Notes附件
                        case EnumMediaApp.NOTES_ATTACHMENT:
                            // Notes attachments are counted and listed only when the extracted
                            // file is present on disk. A missing file leaves counts and checkboxes
                            // untouched.
                            if (File.Exists(data.backup_path))
                            {
                                // The counter sits inside the existence check, and every path
                                // below lists the item. countNotesAttachments therefore equals the
                                // number of listed Notes attachments, unlike the app counters
                                // above.
                                countNotesAttachments++;
                                // The bucket choice for Notes follows the same codes as the chat
                                // apps.
                                switch (data.media_type)
                                {
                                    // Code 0 becomes a Notes photo item.
                                    case 0:
                                        AttachmentsModelVM p = null;
                                        AttachPhotoModel i = new AttachPhotoModel(data);
                                        if (AttachmentsVM.Instance.NotesAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                            p = AttachmentsVM.Instance.NotesAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                        else
                                        {
                                            // Notes Photos bucket, appended on the first existing
                                            // photo file.
                                            p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                            AttachmentsVM.Instance.NotesAttachItems.Add(p);
                                        }
                                        p.Items.Add(i);
                                        p.ItemsFilter.Add(i);
                                        UpdateFolderCheckStatus(p);
                                        break;
                                    // Code 1 becomes a Notes audio item.
                                    case 1:
                                        AttachmentsModelVM a = null;
                                        AttachAudioModel au = new AttachAudioModel(data);
                                        if (AttachmentsVM.Instance.NotesAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                            a = AttachmentsVM.Instance.NotesAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                        else
                                        {
                                            // Notes Audios bucket, created lazily.
                                            a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                            AttachmentsVM.Instance.NotesAttachItems.Add(a);
                                        }
                                        a.Items.Add(au);
                                        a.ItemsFilter.Add(au);
                                        UpdateFolderCheckStatus(a);
                                        break;
                                    // Code 2 becomes a Notes video item.
                                    case 2:
                                        AttachmentsModelVM v = null;
                                        AttachVideoModel vi = new AttachVideoModel(data);
                                        if (AttachmentsVM.Instance.NotesAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                            v = AttachmentsVM.Instance.NotesAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                        else
                                        {
                                            // Notes Videos bucket, created once.
                                            v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                            AttachmentsVM.Instance.NotesAttachItems.Add(v);
                                        }
                                        v.Items.Add(vi);
                                        v.ItemsFilter.Add(vi);
                                        UpdateFolderCheckStatus(v);
                                        break;
                                    // Code 3 becomes a Notes document item.
                                    case 3:
                                        AttachmentsModelVM d = null;
                                        AttachDocumentModel doc = new AttachDocumentModel(data);
                                        if (AttachmentsVM.Instance.NotesAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                            d = AttachmentsVM.Instance.NotesAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                        else
                                        {
                                            // Notes Documents bucket, titled from
                                            // ICR_ListView_Document_Phone.
                                            d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                            AttachmentsVM.Instance.NotesAttachItems.Add(d);
                                        }
                                        d.Items.Add(doc);
                                        d.ItemsFilter.Add(doc);
                                        UpdateFolderCheckStatus(d);
                                        break;
                                    // Other codes go to the Notes Others bucket, still only for
                                    // files that exist.
                                    default:
                                        AttachmentsModelVM o = null;
                                        AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                        if (AttachmentsVM.Instance.NotesAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                            o = AttachmentsVM.Instance.NotesAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                        else
                                        {
                                            // Notes Others bucket, created on first use.
                                            o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                            AttachmentsVM.Instance.NotesAttachItems.Add(o);
                                        }
                                        o.Items.Add(odoc);
                                        o.ItemsFilter.Add(odoc);
                                        UpdateFolderCheckStatus(o);
                                        break;
                                }
                                // The total is updated only inside the existence check, so it
                                // counts present files only.
                                var itemNote = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.NotesAttachment);
                                // The NotesAttachment entry lives in DataTypeItems, alongside the
                                // other built-in categories.
                                if (itemNote != null)
                                    itemNote.TypeDataCount = countNotesAttachments;
                                // The main checkbox refresh also sits inside the existence check,
                                // so a missing file triggers no refresh.
                                UpdateMainCheckStatus(DataManageType.NotesAttachment);
                            }
                            // The break is outside the File.Exists block, so a missing file, or a
                            // null or empty backup_path for which File.Exists returns false, ends
                            // the case with nothing changed.
                            break;
                        // Calendars附件
                        case EnumMediaApp.CALENDARS_ATTACHMENT:
                            // Calendar attachments are not checked for existence; every event is
                            // counted and listed.
                            countAttCalendar++;
                            // Calendar attachments are listed even when backup_path does not exist
                            // on disk.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a calendar photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.CalendarAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.CalendarAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Calendar Photos bucket, appended on the first calendar
                                        // photo.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.CalendarAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a calendar audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.CalendarAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.CalendarAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Calendar Audios bucket, created lazily.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.CalendarAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a calendar video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.CalendarAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.CalendarAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // Calendar Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.CalendarAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a calendar document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.CalendarAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.CalendarAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Calendar Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.CalendarAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Other codes go to the calendar Others bucket.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.CalendarAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.CalendarAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Calendar Others bucket, created on first use.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.CalendarAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The total lives in DataTypeItems with the other built-in categories.
                            var itemCal = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalendarsAttachment);

                            // When the CalendarsAttachment entry is absent, only countAttCalendar
                            // keeps the total.
                            if (itemCal != null)
                                itemCal.TypeDataCount = countAttCalendar;
                            // The CalendarsAttachment main checkbox is refreshed after every
                            // calendar record.
                            UpdateMainCheckStatus(DataManageType.CalendarsAttachment);
                            break;
                        // Reminder附件
                        case EnumMediaApp.REMINDERS_ATTACHMENT:
                            // Reminder attachments are not checked for existence; every event is
                            // counted and listed.
                            countAttReminder++;
                            // Reminder attachments fill ReminderAttachItems. Their counter and
                            // listing are not gated on the file existing.
                            switch (data.media_type)
                            {
                                // Code 0 becomes a reminder photo item.
                                case 0:
                                    AttachmentsModelVM p = null;
                                    AttachPhotoModel i = new AttachPhotoModel(data);
                                    if (AttachmentsVM.Instance.ReminderAttachItems.Any(x => x.AttType == AttachmentsType.Photos))
                                        p = AttachmentsVM.Instance.ReminderAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                    else
                                    {
                                        // Reminder Photos bucket, appended on the first reminder
                                        // photo.
                                        p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                        AttachmentsVM.Instance.ReminderAttachItems.Add(p);
                                    }
                                    p.Items.Add(i);
                                    p.ItemsFilter.Add(i);
                                    UpdateFolderCheckStatus(p);
                                    break;
                                // Code 1 becomes a reminder audio item.
                                case 1:
                                    AttachmentsModelVM a = null;
                                    AttachAudioModel au = new AttachAudioModel(data);
                                    if (AttachmentsVM.Instance.ReminderAttachItems.Any(x => x.AttType == AttachmentsType.Audios))
                                        a = AttachmentsVM.Instance.ReminderAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                    else
                                    {
                                        // Reminder Audios bucket, created lazily.
                                        a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                        AttachmentsVM.Instance.ReminderAttachItems.Add(a);
                                    }
                                    a.Items.Add(au);
                                    a.ItemsFilter.Add(au);
                                    UpdateFolderCheckStatus(a);
                                    break;
                                // Code 2 becomes a reminder video item.
                                case 2:
                                    AttachmentsModelVM v = null;
                                    AttachVideoModel vi = new AttachVideoModel(data);
                                    if (AttachmentsVM.Instance.ReminderAttachItems.Any(x => x.AttType == AttachmentsType.Videos))
                                        v = AttachmentsVM.Instance.ReminderAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                    else
                                    {
                                        // Reminder Videos bucket, created once.
                                        v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                        AttachmentsVM.Instance.ReminderAttachItems.Add(v);
                                    }
                                    v.Items.Add(vi);
                                    v.ItemsFilter.Add(vi);
                                    UpdateFolderCheckStatus(v);
                                    break;
                                // Code 3 becomes a reminder document item.
                                case 3:
                                    AttachmentsModelVM d = null;
                                    AttachDocumentModel doc = new AttachDocumentModel(data);
                                    if (AttachmentsVM.Instance.ReminderAttachItems.Any(x => x.AttType == AttachmentsType.Documents))
                                        d = AttachmentsVM.Instance.ReminderAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                    else
                                    {
                                        // Reminder Documents bucket, titled from
                                        // ICR_ListView_Document_Phone.
                                        d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                        AttachmentsVM.Instance.ReminderAttachItems.Add(d);
                                    }
                                    d.Items.Add(doc);
                                    d.ItemsFilter.Add(doc);
                                    UpdateFolderCheckStatus(d);
                                    break;
                                // Other codes go to the reminder Others bucket.
                                default:
                                    AttachmentsModelVM o = null;
                                    AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                    if (AttachmentsVM.Instance.ReminderAttachItems.Any(x => x.AttType == AttachmentsType.Others))
                                        o = AttachmentsVM.Instance.ReminderAttachItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                    else
                                    {
                                        // Reminder Others bucket, created on first use.
                                        o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                        AttachmentsVM.Instance.ReminderAttachItems.Add(o);
                                    }
                                    o.Items.Add(odoc);
                                    o.ItemsFilter.Add(odoc);
                                    UpdateFolderCheckStatus(o);
                                    break;
                            }
                            // The total lives in DataTypeItems with the other built-in categories.
                            var itemRem = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.RemindersAttachment);

                            // The RemindersAttachment entry receives the full counter whenever it
                            // is present.
                            if (itemRem != null)
                                itemRem.TypeDataCount = countAttReminder;
                            // The RemindersAttachment main checkbox is refreshed after every
                            // reminder record.
                            UpdateMainCheckStatus(DataManageType.RemindersAttachment);
                            break;
                        // Calculator附件
                        case EnumMediaApp.CALCULATOR_ATTACHEMENT:
                            // Calculator attachments are counted and listed only when the
                            // extracted file exists on disk.
                            if (File.Exists(data.backup_path))
                            {
                                // Like Notes, this counter grows only for files that exist, so it
                                // matches the number of listed calculator items.
                                countCalculatorAttachments++;

                                // Calculator attachments are bucketed by the same media_type
                                // codes.
                                switch (data.media_type)
                                {
                                    // Code 0 becomes a calculator photo item.
                                    case 0:
                                        AttachmentsModelVM p = null;
                                        AttachPhotoModel i = new AttachPhotoModel(data);
                                        if (AttachmentsVM.Instance.CalculatorAttachementItems.Any(x => x.AttType == AttachmentsType.Photos))
                                            p = AttachmentsVM.Instance.CalculatorAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                        else
                                        {
                                            // Calculator Photos bucket in
                                            // CalculatorAttachementItems, appended on first use.
                                            p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                            AttachmentsVM.Instance.CalculatorAttachementItems.Add(p);
                                        }
                                        p.Items.Add(i);
                                        p.ItemsFilter.Add(i);
                                        UpdateFolderCheckStatus(p);
                                        break;
                                    // Code 1 becomes a calculator audio item.
                                    case 1:
                                        AttachmentsModelVM a = null;
                                        AttachAudioModel au = new AttachAudioModel(data);
                                        if (AttachmentsVM.Instance.CalculatorAttachementItems.Any(x => x.AttType == AttachmentsType.Audios))
                                            a = AttachmentsVM.Instance.CalculatorAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                        else
                                        {
                                            // Calculator Audios bucket, created lazily.
                                            a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                            AttachmentsVM.Instance.CalculatorAttachementItems.Add(a);
                                        }
                                        a.Items.Add(au);
                                        a.ItemsFilter.Add(au);
                                        UpdateFolderCheckStatus(a);
                                        break;
                                    // Code 2 becomes a calculator video item.
                                    case 2:
                                        AttachmentsModelVM v = null;
                                        AttachVideoModel vi = new AttachVideoModel(data);
                                        if (AttachmentsVM.Instance.CalculatorAttachementItems.Any(x => x.AttType == AttachmentsType.Videos))
                                            v = AttachmentsVM.Instance.CalculatorAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                        else
                                        {
                                            // Calculator Videos bucket, created once.
                                            v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                            AttachmentsVM.Instance.CalculatorAttachementItems.Add(v);
                                        }
                                        v.Items.Add(vi);
                                        v.ItemsFilter.Add(vi);
                                        UpdateFolderCheckStatus(v);
                                        break;
                                    // Code 3 becomes a calculator document item.
                                    case 3:
                                        AttachmentsModelVM d = null;
                                        AttachDocumentModel doc = new AttachDocumentModel(data);
                                        if (AttachmentsVM.Instance.CalculatorAttachementItems.Any(x => x.AttType == AttachmentsType.Documents))
                                            d = AttachmentsVM.Instance.CalculatorAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                        else
                                        {
                                            // Calculator Documents bucket, titled from
                                            // ICR_ListView_Document_Phone.
                                            d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                            AttachmentsVM.Instance.CalculatorAttachementItems.Add(d);
                                        }
                                        d.Items.Add(doc);
                                        d.ItemsFilter.Add(doc);
                                        UpdateFolderCheckStatus(d);
                                        break;
                                    // Other codes go to the calculator Others bucket.
                                    default:
                                        AttachmentsModelVM o = null;
                                        AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                        if (AttachmentsVM.Instance.CalculatorAttachementItems.Any(x => x.AttType == AttachmentsType.Others))
                                            o = AttachmentsVM.Instance.CalculatorAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                        else
                                        {
                                            // Calculator Others bucket, created on first use.
                                            o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                            AttachmentsVM.Instance.CalculatorAttachementItems.Add(o);
                                        }
                                        o.Items.Add(odoc);
                                        o.ItemsFilter.Add(odoc);
                                        UpdateFolderCheckStatus(o);
                                        break;
                                }

                                // The total lives in DataTypeItems and is updated only for files
                                // that exist.
                                var calculatorAttachmentType = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalculatorAttachement);

                                // The CalculatorAttachement entry is looked up in DataTypeItems.
                                // Its absence skips only the count write.
                                if (calculatorAttachmentType != null)
                                    calculatorAttachmentType.TypeDataCount = countCalculatorAttachments;
                                // The CalculatorAttachement main checkbox is refreshed only for
                                // calculator files that exist.
                                UpdateMainCheckStatus(DataManageType.CalculatorAttachement);
                            }

                            // Reached for both present and missing files. A missing file has
                            // changed nothing by this point.
                            break;

                        // Call recoring
                        case EnumMediaApp.CALLRECORDING_ATTACHMENT:
                            // Call recordings are counted and listed only when the extracted file
                            // exists on disk.
                            if (File.Exists(data.backup_path))
                            {
                                // The counter grows only for recordings whose file exists, so it
                                // matches the number of listed items.
                                countCallRecordingAttachments++;

                                // No code is special here. A record with media_type 1 goes to
                                // Audios, while other codes still create Photos, Videos, Documents
                                // or Others buckets in CallRecordingAttachementItems.
                                switch (data.media_type)
                                {
                                    // Code 0 becomes a photo item in the call-recording list.
                                    case 0:
                                        AttachmentsModelVM p = null;
                                        AttachPhotoModel i = new AttachPhotoModel(data);
                                        if (AttachmentsVM.Instance.CallRecordingAttachementItems.Any(x => x.AttType == AttachmentsType.Photos))
                                            p = AttachmentsVM.Instance.CallRecordingAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Photos);
                                        else
                                        {
                                            // Photos bucket in CallRecordingAttachementItems,
                                            // created on first use.
                                            p = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Photos"), AttType = AttachmentsType.Photos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Photo.png" };
                                            AttachmentsVM.Instance.CallRecordingAttachementItems.Add(p);
                                        }
                                        p.Items.Add(i);
                                        p.ItemsFilter.Add(i);
                                        UpdateFolderCheckStatus(p);
                                        break;
                                    // Code 1 becomes an audio item. Such files were also probed
                                    // for duration before the dispatcher call.
                                    case 1:
                                        AttachmentsModelVM a = null;
                                        AttachAudioModel au = new AttachAudioModel(data);
                                        if (AttachmentsVM.Instance.CallRecordingAttachementItems.Any(x => x.AttType == AttachmentsType.Audios))
                                            a = AttachmentsVM.Instance.CallRecordingAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Audios);
                                        else
                                        {
                                            // Call-recording Audios bucket, created lazily.
                                            a = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Audios"), AttType = AttachmentsType.Audios, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Audio.png" };
                                            AttachmentsVM.Instance.CallRecordingAttachementItems.Add(a);
                                        }
                                        a.Items.Add(au);
                                        a.ItemsFilter.Add(au);
                                        UpdateFolderCheckStatus(a);
                                        break;
                                    // Code 2 becomes a video item in the call-recording list.
                                    case 2:
                                        AttachmentsModelVM v = null;
                                        AttachVideoModel vi = new AttachVideoModel(data);
                                        if (AttachmentsVM.Instance.CallRecordingAttachementItems.Any(x => x.AttType == AttachmentsType.Videos))
                                            v = AttachmentsVM.Instance.CallRecordingAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Videos);
                                        else
                                        {
                                            // Call-recording Videos bucket, created once.
                                            v = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Videos"), AttType = AttachmentsType.Videos, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Video.png" };
                                            AttachmentsVM.Instance.CallRecordingAttachementItems.Add(v);
                                        }
                                        v.Items.Add(vi);
                                        v.ItemsFilter.Add(vi);
                                        UpdateFolderCheckStatus(v);
                                        break;
                                    // Code 3 becomes a document item in the call-recording list.
                                    case 3:
                                        AttachmentsModelVM d = null;
                                        AttachDocumentModel doc = new AttachDocumentModel(data);
                                        if (AttachmentsVM.Instance.CallRecordingAttachementItems.Any(x => x.AttType == AttachmentsType.Documents))
                                            d = AttachmentsVM.Instance.CallRecordingAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Documents);
                                        else
                                        {
                                            // Call-recording Documents bucket, titled from
                                            // ICR_ListView_Document_Phone.
                                            d = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Phone"), AttType = AttachmentsType.Documents, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Document.png" };
                                            AttachmentsVM.Instance.CallRecordingAttachementItems.Add(d);
                                        }
                                        d.Items.Add(doc);
                                        d.ItemsFilter.Add(doc);
                                        UpdateFolderCheckStatus(d);
                                        break;
                                    // Other codes go to the call-recording Others bucket.
                                    default:
                                        AttachmentsModelVM o = null;
                                        AttachOtherDocModel odoc = new AttachOtherDocModel(data);
                                        if (AttachmentsVM.Instance.CallRecordingAttachementItems.Any(x => x.AttType == AttachmentsType.Others))
                                            o = AttachmentsVM.Instance.CallRecordingAttachementItems.FirstOrDefault(x => x.AttType == AttachmentsType.Others);
                                        else
                                        {
                                            // Call-recording Others bucket, created on first use.
                                            o = new AttachmentsModelVM { TypeName = LanSer.GetString("ICR_ListView_Document_Others"), AttType = AttachmentsType.Others, ImgSource = "/ICloudRecovery.Module;component/Themes/Images/Attachments/Other.png" };
                                            AttachmentsVM.Instance.CallRecordingAttachementItems.Add(o);
                                        }
                                        o.Items.Add(odoc);
                                        o.ItemsFilter.Add(odoc);
                                        UpdateFolderCheckStatus(o);
                                        break;
                                }
                                // The total lives in DataTypeItems and is updated only for files
                                // that exist.
                                var callRecordingAttachmentType = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecordingAttachment);

                                // The CallRecordingAttachment entry in DataTypeItems takes the
                                // counter when present.
                                if (callRecordingAttachmentType != null)
                                    callRecordingAttachmentType.TypeDataCount = countCallRecordingAttachments;
                                // The CallRecordingAttachment main checkbox is refreshed only for
                                // recordings that exist on disk.
                                UpdateMainCheckStatus(DataManageType.CallRecordingAttachment);
                            }
                            // Last case of the outer switch. Enum values without a case fall out
                            // of the switch with no effect.
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The whole media record is logged as JSON first, so the failing input can be
                    // reproduced from the log.
                    Logger.Info(JsonUtil.ToJson(data));
                    // The log message tags the enum value, for example
                    // "Wrap_eventAnalysisMedia:VIBER_ATTACHMENT", so the failing branch can be
                    // found without reading the JSON. Counters are raised at the top of each case,
                    // so a failure later in the case leaves the counter one higher than the listed
                    // items.
                    Logger.Error($"Wrap_eventAnalysisMedia:{mediaType}", e);
                    // Nothing done before the failure is undone. Collections, counters and any
                    // Instagram store row keep the changes made by the part of the case that ran.
                    throw e;
                }
            }));
        }

        #endregion
    }
}
