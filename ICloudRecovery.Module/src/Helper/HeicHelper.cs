/*
 * Decides whether a message or note attachment is a HEIC image and, if so, maps it to a JPEG path
 * in a temp folder under the save path, queuing the conversion through DeviceManager on the UI
 * dispatcher. Both methods return at once: the original path for non-HEIC input, otherwise the
 * JPEG path, which may not exist yet because the conversion runs later.
 */
using System.IO;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using AppService.Core;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Note;

namespace ICloudRecovery.Module.Helper
{
    public class HeicHelper
    {
        /// <summary>
        /// 判断短信中附件是不是HEIC格式，如果是，则开始转换，不是直接返回原路径
        /// </summary>
        /// <param name="model"></param>
        /// <param name="originFile">当前文件路径</param>
        /// <returns></returns>
        public static string JudgeHeic_SMS(MessageModel model, string originFile, int heicQuality)
        {
            // Detection only happens when model.Data is a StructSMSItemMedia; any other payload
            // keeps isHeic false, so the original path is returned.
            bool isHeic = false;

            if (model.Data is StructSMSItemMedia item)
            {
                // transfer_name is used when it is set, otherwise filename.
                string name = string.IsNullOrWhiteSpace(item.transfer_name) ? item.filename : item.transfer_name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // The check is by suffix only, ignoring case, so "IMG_1.HEIC" matches while
                    // "IMG_1.heic.jpg" does not.
                    if (name.ToLower().EndsWith(".heic"))
                    {
                        isHeic = true;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(item.mime_type) && item.mime_type.ToLower().Equals("image/heic"))
                {
                    // The MIME type is consulted only when both names are blank; a non-blank name
                    // without the .heic suffix is never overridden by an image/heic MIME type.
                    isHeic = true;
                }
            }

            if (!isHeic)
            {
                return originFile;
            }

            // Converted files go to a "temp" folder under the path from ICR_DiskSpaceHelper,
            // created on first use.
            string tempPath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            // Output is named after the source file plus a key of its full path, so sources with the
            // same base name in different folders get separate JPEGs.
            string strAfterConvert = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(originFile) + "_" + CmdHelper.GenerateMD5ForString(originFile.ToLowerInvariant()) + ".jpg");
            if (!File.Exists(strAfterConvert))
            {
                // BeginInvoke queues the conversion on the UI thread and returns at once, so the
                // JPEG path can reach the caller before the file is written; heicQuality is passed
                // through unchanged.
                App.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    Singleton<DeviceManager>.GetInstance().ConverterHeicPhoto(originFile, strAfterConvert, heicQuality);
                }));
            }
            return strAfterConvert;
        }

        /// <summary>
        /// 判断备忘录中附件是不是HEIC格式，如果是，则开始转换，不是直接返回原路径
        /// </summary>
        /// <param name="model"></param>
        /// <param name="originFile"></param>
        /// <param name="heicQuality"></param>
        /// <returns></returns>
        public static string JudgeHeic_Note(NoteItemModel model, string originFile, int heicQuality)
        {
            bool isHeic = false;
            // Notes are judged only by the suffix of AttachName, with no MIME fallback as for
            // messages; a blank name returns originFile.
            string name = model.AttachName;
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (name.ToLower().EndsWith(".heic"))
                {
                    isHeic = true;
                }
            }

            if (!isHeic)
            {
                return originFile;
            }

            string tempPath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            // An existing JPEG for this source is reused without converting again; the name
            // carries a key of the full path, as for messages.
            string strAfterConvert = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(originFile) + "_" + CmdHelper.GenerateMD5ForString(originFile.ToLowerInvariant()) + ".jpg");
            if (!File.Exists(strAfterConvert))
            {
                // Queued the same way as for messages, so the caller gets the path before the JPEG
                // exists.
                App.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    Singleton<DeviceManager>.GetInstance().ConverterHeicPhoto(originFile, strAfterConvert, heicQuality);
                }));
            }
            return strAfterConvert;
        }
    }
}
