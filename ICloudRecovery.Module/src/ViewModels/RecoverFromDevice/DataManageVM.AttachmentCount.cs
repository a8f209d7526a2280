/*
 * Counts the attachments picked for recovery and adds up the disk space their backup files need.
 * It walks each attachment group that is not explicitly unchecked, then each item inside it,
 * handling audio, document, photo, video and other-document entries the same way. Every selected
 * item is reported to the shared DataRecoverVM instance with its SortSize and adds one to the
 * returned count. Only files that exist on disk add to the space total.
 */
using AppService.VVM;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Helper;
using System.Windows.Controls;
using DeviceProcessor;
using System.Security.Cryptography;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// The method adds to lSpaceNeed and never resets it, so the caller's starting value is
        /// kept and the method's sizes are added on top. Each call also reports again to
        /// DataRecoverVM, so calling it twice for the same selection counts the items twice there.
        /// </summary>
        private int GetAttachmentCount(ref long lSpaceNeed, List<AttachmentsModelVM> items)
        {
            int count = 0;
            foreach (AttachmentsModelVM current in items.Where<AttachmentsModelVM>((AttachmentsModelVM n) =>
            {
                bool? isChecked = n.IsChecked;

                // A null IsChecked passes the filter as well as true, so partly checked groups are
                // walked and only groups set to false are skipped.
                return isChecked != false;
            }))
            {
                // Items holds plain objects, so each entry's type is tested in turn to pick the
                // right model.
                foreach (object item in current.Items)
                {
                    if (item is AttachAudioModel)
                    {
                        AttachAudioModel attachAudioModel = item as AttachAudioModel;
                        if (attachAudioModel.IsSelected)
                        {
                            // The item is counted here before its backup file is checked, so an
                            // item with no file on disk still counts but adds no bytes.
                            DataRecoverVM.Instance.AddFileCount(1, attachAudioModel.SortSize);
                            count++;
                            // File.Exists returns false for a null path, so a missing Data or
                            // backup_path skips the size and does not throw.
                            if (File.Exists(attachAudioModel.Data?.backup_path))
                            {
                                FileInfo fileInfo = new FileInfo(attachAudioModel.Data?.backup_path);
                                // For example, two selected photos with 1,000 and 2,500 byte
                                // backups add 3,500 to lSpaceNeed.
                                lSpaceNeed += fileInfo.Length;
                            }
                        }
                    }
                    else if (item is AttachDocumentModel)
                    {
                        AttachDocumentModel attachDocumentModel = item as AttachDocumentModel;
                        if (attachDocumentModel.IsSelected)
                        {
                            DataRecoverVM.Instance.AddFileCount(1, attachDocumentModel.SortSize);
                            count++;
                            if (File.Exists(attachDocumentModel.Data?.backup_path))
                            {
                                FileInfo fileInfo2 = new FileInfo(attachDocumentModel.Data?.backup_path);
                                lSpaceNeed += fileInfo2.Length;
                            }
                        }
                    }
                    else if (item is AttachPhotoModel)
                    {
                        AttachPhotoModel attachPhotoModel = item as AttachPhotoModel;
                        if (attachPhotoModel.IsSelected)
                        {
                            DataRecoverVM.Instance.AddFileCount(1, attachPhotoModel.SortSize);
                            count++;
                            if (File.Exists(attachPhotoModel.Data?.backup_path))
                            {
                                FileInfo fileInfo3 = new FileInfo(attachPhotoModel.Data?.backup_path);
                                lSpaceNeed += fileInfo3.Length;
                            }
                        }
                    }
                    else if (item is AttachVideoModel)
                    {
                        AttachVideoModel attachVideoModel = item as AttachVideoModel;
                        if (attachVideoModel.IsSelected)
                        {
                            DataRecoverVM.Instance.AddFileCount(1, attachVideoModel.SortSize);
                            count++;
                            if (File.Exists(attachVideoModel.Data?.backup_path))
                            {
                                FileInfo fileInfo4 = new FileInfo(attachVideoModel.Data?.backup_path);
                                lSpaceNeed += fileInfo4.Length;
                            }
                        }
                    }
                    else
                    {
                        // The `as` cast gives null for any type not matched above, so those items
                        // are ignored.
                        AttachOtherDocModel attachOtherDocModel = item as AttachOtherDocModel;
                        if (attachOtherDocModel != null && attachOtherDocModel.IsSelected)
                        {
                            DataRecoverVM.Instance.AddFileCount(1, attachOtherDocModel.SortSize);
                            count++;
                            if (File.Exists(attachOtherDocModel.Data?.backup_path))
                            {
                                FileInfo fileInfo5 = new FileInfo(attachOtherDocModel.Data?.backup_path);
                                lSpaceNeed += fileInfo5.Length;
                            }
                        }
                    }
                }
            }

            // This is the same as the number of AddFileCount calls made during this run.
            return count;
        }
    }
}
